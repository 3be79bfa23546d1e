namespace BrameVio._3P.Tools.Util
{
    using System.Globalization;
    using System.IO.Ports;

    /// <summary>
    /// Shows the sizes on the LED board over a serial line.
    /// </summary>
    public class VolumeSendLED
    {
        private SerialPort m_port;

        /// <summary>
        /// Opens the port at 9600 8N1; throws when it can't.
        /// </summary>
        public VolumeSendLED(string com)
        {
            m_port = new SerialPort(com, 9600, Parity.None, 8, StopBits.One);
            m_port.Open();
        }

        /// <summary>
        /// Writes one line per measurement, such as "L:123.4 W:45.6 H:7.8".
        /// </summary>
        public void SendVolumeToLED(double len, double wid, double hei)
        {
            m_port.Write(string.Format(CultureInfo.InvariantCulture, "L:{0} W:{1} H:{2}\r\n", len, wid, hei));
        }
    }
}
