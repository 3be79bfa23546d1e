namespace BrameVio._3P.Config
{
    using System.IO;
    using System.Xml.Serialization;

    /// <summary>
    /// The settings, read once from config.xml beside the assemblies.
    /// </summary>
    public class ApplicationConfig
    {
        private static readonly ApplicationConfig m_instance = new ApplicationConfig();

        public SystemSetting config;

        private ApplicationConfig()
        {
            string path = Path.Combine(Path.GetDirectoryName(typeof(ApplicationConfig).Assembly.Location), "config.xml");
            using (var stream = File.OpenRead(path))
            {
                config = (SystemSetting)new XmlSerializer(typeof(SystemSetting)).Deserialize(stream);
            }
        }

        public static ApplicationConfig Instance()
        {
            return m_instance;
        }
    }

    public class SystemSetting
    {
        public CameraSetting cameraSetting = new CameraSetting();
        public VolumeSetting volumeSetting = new VolumeSetting();
    }

    public class CameraSetting
    {
        /// <summary>
        /// How many leading characters are cut from each code; 0 keeps them.
        /// </summary>
        public int CutNum;
        public int ExposureTime;
        public int AcquisitionFrameRate;
        public double Gain;
        public double Gamma;
        /// <summary>
        /// The pattern that a valid code matches.
        /// </summary>
        public string BarcodeRegex;
    }

    public class VolumeSetting
    {
        public bool VolumeTransferLed;
        public string VolumeTransferCOM;
        /// <summary>
        /// 0: millimetres, 1: centimetres, 2: metres.
        /// </summary>
        public int CompanyVolModule;
        public bool EnableIntegralVolume;
    }
}
