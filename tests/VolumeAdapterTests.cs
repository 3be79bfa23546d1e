/*
 * Runs VolumeAdapter against boxes listed in the file named by STUB_VOLUME_BOXES, one "length
 * width height" line in millimetres per box. The tests check unit conversion, how the volume is
 * rounded, the text sent to the LED board, failed starts and that stopping silences events. The
 * handler counts every event in m_events and queues only the non-zero sizes for NextSizes.
 */
namespace BrameVio._3P.Tests
{
    using System;
    using System.Collections.Concurrent;
    using System.Diagnostics;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using BrameVio._3P.Config;
    using BrameVio._3P.Global;
    using BrameVio._3P.Volume;
    using Xunit;

    public class VolumeAdapterTests : IDisposable
    {
        /// <summary>
        /// GetTempFileName creates the file empty; each test writes its boxes before starting.
        /// </summary>
        private readonly string m_boxes = Path.GetTempFileName();
        private readonly VolumeSetting m_setting = ApplicationConfig.Instance().config.volumeSetting;
        private readonly VolumeAdapter m_adapter = new VolumeAdapter();
        private readonly BlockingCollection<double[]> m_sizes = new BlockingCollection<double[]>();
        /// <summary>
        /// The count is raised on the event thread, hence Interlocked.
        /// </summary>
        private int m_events;
        private bool m_stopped;

        public VolumeAdapterTests()
        {
            // The LED is off by default so that no serial port is opened; these fields belong to
            // the shared VolumeSetting.
            m_setting.VolumeTransferLed = false;
            m_setting.CompanyVolModule = 1;
            m_setting.EnableIntegralVolume = true;
            Environment.SetEnvironmentVariable("STUB_VOLUME_BOXES", m_boxes);
            m_adapter.SendVolume += e =>
            {
                Interlocked.Increment(ref m_events);
                if (e.Length != 0 || e.Width != 0 || e.Height != 0)
                {
                    m_sizes.Add(new[] { e.Length, e.Width, e.Height, e.Vol });
                }
            };
        }

        /// <summary>
        /// m_stopped keeps Dispose from stopping an adapter that a test has already stopped.
        /// </summary>
        public void Dispose()
        {
            if (!m_stopped)
            {
                m_adapter.UnInitializeVolume();
            }
            File.Delete(m_boxes);
        }

        private double[] NextSizes()
        {
            Assert.True(m_sizes.TryTake(out double[] sizes, 5000), "no measurement arrived");
            return sizes;
        }

        private static void AssertSizes(double[] expected, double[] actual)
        {
            for (int i = 0; i < expected.Length; i++)
            {
                // Six decimal places absorb floating-point noise, such as in 1.23 * 0.46 * 0.08.
                Assert.Equal(expected[i], actual[i], 6);
            }
        }

        [Fact]
        public void EachBoxIsReportedOnceInCentimetres()
        {
            // In centimetres 1234 456 78 gives 123.4, 45.6 and 7.8, and 123.4 * 45.6 * 7.8 =
            // 43890.912, reported as 43890.91.
            File.WriteAllText(m_boxes, "1234 456 78\n300 200 100\n");

            Assert.True(m_adapter.InitializeVolume());
            Assert.Equal(0, GlobalsStaticObject.VOLCAMERA_STATUS);
            AssertSizes(new[] { 123.4, 45.6, 7.8, 43890.91 }, NextSizes());
            AssertSizes(new[] { 30.0, 20.0, 10.0, 6000.0 }, NextSizes());
            // No third read within 500 ms shows that each line is reported once.
            Assert.False(m_sizes.TryTake(out _, 500));
        }

        /// <summary>
        /// In millimetres the volume is 1234 * 456 * 78 = 43890912. In metres the sizes show two
        /// decimals (0.456 gives 0.46). With integral volume on, the raw product 0.043890912 is
        /// kept to two decimals, 0.04; with it off, the volume is the product of the shown sizes,
        /// 0.045264.
        /// </summary>
        [Theory]
        [InlineData(0, true, 1234, 456, 78, 43890912)]
        [InlineData(2, true, 1.23, 0.46, 0.08, 0.04)]
        [InlineData(2, false, 1.23, 0.46, 0.08, 1.23 * 0.46 * 0.08)]
        public void SizesFollowTheUnitAndVolumeSettings(int mode, bool integral, double length, double width, double height, double vol)
        {
            m_setting.CompanyVolModule = mode;
            m_setting.EnableIntegralVolume = integral;
            File.WriteAllText(m_boxes, "1234 456 78\n");

            m_adapter.InitializeVolume();
            AssertSizes(new[] { length, width, height, vol }, NextSizes());
        }

        [Fact]
        public void InitializeFailsWithoutBoxesAndLeavesStatus()
        {
            // A failed start must leave VOLCAMERA_STATUS as it was, here 7.
            Environment.SetEnvironmentVariable("STUB_VOLUME_BOXES", null);
            GlobalsStaticObject.VOLCAMERA_STATUS = 7;

            Assert.False(m_adapter.InitializeVolume());
            Assert.Equal(7, GlobalsStaticObject.VOLCAMERA_STATUS);
        }

        [Fact]
        public void NothingIsPolledWhenTheCameraFailsToStart()
        {
            // holder takes the device first, so the second start fails; only m_adapter carries the
            // counting handler, so m_events counts its events alone.
            var holder = new VolumeAdapter();
            File.WriteAllText(m_boxes, "1234 456 78\n");
            try
            {
                Assert.True(holder.InitializeVolume());
                Assert.False(m_adapter.InitializeVolume());
                Thread.Sleep(300);
                // Over 300 ms the adapter that failed to start raises nothing, not even an
                // all-zero event.
                Assert.Equal(0, m_events);
            }
            finally
            {
                holder.UnInitializeVolume();
            }
        }

        [Fact]
        public async Task LedBoardReceivesTheSizes()
        {
            string port = m_boxes + ".led";
            // Climbs four folders from the test output directory to the repository's stubs folder.
            string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/LedBoard/ledboard.sh");
            var board = Process.Start(new ProcessStartInfo("bash", "\"" + script + "\" \"" + port + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            try
            {
                // Waits up to five seconds, 50 times 100 ms, for the board script to create the
                // port file.
                for (int i = 0; i < 50 && !File.Exists(port); i++)
                {
                    Thread.Sleep(100);
                }
                m_setting.VolumeTransferLed = true;
                m_setting.VolumeTransferCOM = port;
                File.WriteAllText(m_boxes, "1234 456 78\n");

                m_adapter.InitializeVolume();
                Task<string> line = board.StandardOutput.ReadLineAsync();
                // Assert.Same checks that the line task finished before the 5 s delay, so a silent
                // board fails the test instead of hanging it.
                Assert.Same(line, await Task.WhenAny(line, Task.Delay(5000)));
                // ReadLine drops the CR LF that SendVolumeToLED appends.
                Assert.Equal("L:123.4 W:45.6 H:7.8", await line);
            }
            finally
            {
                // Killed in finally so the script does not outlive a failing test.
                board.Kill();
            }
        }

        [Fact]
        public void SizesArriveWhenTheLedPortIsMissing()
        {
            m_setting.VolumeTransferLed = true;
            // VolumeSendLED's constructor throws for a port that can't be opened, yet the
            // measurement must still arrive.
            m_setting.VolumeTransferCOM = m_boxes + ".missing";
            File.WriteAllText(m_boxes, "1234 456 78\n");

            m_adapter.InitializeVolume();
            Assert.Equal(123.4, NextSizes()[0], 6);
        }

        [Fact]
        public void NoEventsArriveAfterUnInitialize()
        {
            m_adapter.InitializeVolume();
            m_adapter.UnInitializeVolume();
            m_stopped = true;
            // The first wait lets events already in flight finish before the count is taken; the
            // second gives a new box time to show up if polling had gone on.
            Thread.Sleep(300);
            int events = m_events;
            File.WriteAllText(m_boxes, "1234 456 78\n");
            Thread.Sleep(500);

            Assert.Equal(events, m_events);
        }

        [Fact]
        public void UnInitializeWaitsForTheMeasurementInHand()
        {
            var inHand = new ManualResetEventSlim();
            bool handled = false;
            // This handler sleeps 300 ms inside the first non-zero event; handled being true after
            // UnInitializeVolume returns shows that stopping waits for the event being handled.
            m_adapter.SendVolume += e =>
            {
                if (e.Length != 0 && !inHand.IsSet)
                {
                    inHand.Set();
                    Thread.Sleep(300);
                    handled = true;
                }
            };
            File.WriteAllText(m_boxes, "1234 456 78\n");

            m_adapter.InitializeVolume();
            Assert.True(inHand.Wait(5000), "no measurement arrived");
            m_adapter.UnInitializeVolume();
            m_stopped = true;
            Assert.True(handled);
        }
    }
}
