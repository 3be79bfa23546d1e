#!/usr/bin/env bash
# Stand-in for the LED board: a pty pair made with socat; its port end is named $1 (the
# VolumeTransferCOM setting, /tmp/ledboard by default) and what the board receives is printed.
# Mono's SerialPort opens the port only with libLedBoardPty.so (built beside each program)
# preloaded: LD_PRELOAD=/path/to/libLedBoardPty.so mono Program.exe
exec socat -u "pty,link=${1:-/tmp/ledboard},raw,echo=0" STDOUT
