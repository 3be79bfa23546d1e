// Stand-in for the industrial-camera SDK, which can't be had here. Its cameras are the models
// named in STUB_CAMERA_MODELS (separated by ';'); each camera keeps and prints the parameter
// values it is given. It has no image source, so grabbing yields no frames.
namespace ThridLibray
{
    using System;
    using System.Collections.Generic;

    public static class ParametrizeNameSet
    {
        public const string ImagePixelFormat = "PixelFormat";
        public const string ExposureMode = "ExposureMode";
        public const string ExposureTime = "ExposureTime";
        public const string ExposureAuto = "ExposureAuto";
        public const string GainRaw = "GainRaw";
        public const string Gamma = "Gamma";
        public const string AcquisitionFrameRateEnable = "AcquisitionFrameRateEnable";
        public const string AcquisitionFrameRate = "AcquisitionFrameRate";
    }

    public interface IDeviceInfo
    {
        string Model { get; }
    }

    public interface IEnumParameter : IDisposable
    {
        bool SetValue(object value);
    }

    public interface IDisplay
    {
    }

    public interface IGrabbedRawData
    {
        int Width { get; }
        int Height { get; }
        IntPtr Raw { get; }
    }

    public class GrabbedEventArgs : EventArgs
    {
        public IGrabbedRawData GrabResult { get; set; }
    }

    public class StreamGrabber
    {
        public event EventHandler<GrabbedEventArgs> ImageGrabbed;
    }

    public interface IDevice
    {
        IDeviceInfo DeviceInfo { get; }
        bool IsOpen { get; }
        Device.Trigger TriggerSet { get; }
        Device.Parameters ParameterCollection { get; }
        StreamGrabber StreamGrabber { get; }
        event EventHandler ConnectionLost;
        bool Open();
        bool Close();
        bool GrabUsingGrabLoopThread();
        bool ShutdownGrab();
    }

    public class Device : IDevice, IDeviceInfo
    {
        /// <summary>
        /// The parameter values set on this camera, by name.
        /// </summary>
        public readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public Device(string model)
        {
            Model = model;
            TriggerSet = new Trigger(this);
            ParameterCollection = new Parameters(this);
        }

        public string Model { get; }
        public IDeviceInfo DeviceInfo => this;
        public bool IsOpen { get; private set; }
        public Trigger TriggerSet { get; }
        public Parameters ParameterCollection { get; }
        public StreamGrabber StreamGrabber { get; } = new StreamGrabber();
        public event EventHandler ConnectionLost;

        public bool Open()
        {
            IsOpen = true;
            return true;
        }

        public bool Close()
        {
            IsOpen = false;
            return true;
        }

        public bool GrabUsingGrabLoopThread()
        {
            return IsOpen;
        }

        public bool ShutdownGrab()
        {
            return true;
        }

        private bool Set(string name, object value)
        {
            Values[name] = value;
            Console.WriteLine("camera " + Model + ": " + name + " = " + value);
            return true;
        }

        public class Trigger
        {
            private readonly Device m_device;

            internal Trigger(Device device)
            {
                m_device = device;
            }

            public bool Close()
            {
                return m_device.Set("TriggerMode", "Off");
            }
        }

        public class Parameters
        {
            private readonly Device m_device;

            internal Parameters(Device device)
            {
                m_device = device;
            }

            public IEnumParameter this[string name] => new Parameter(m_device, name);
        }

        private class Parameter : IEnumParameter
        {
            private readonly Device m_device;
            private readonly string m_name;

            public Parameter(Device device, string name)
            {
                m_device = device;
                m_name = name;
            }

            public bool SetValue(object value)
            {
                return m_device.Set(m_name, value);
            }

            public void Dispose()
            {
            }
        }
    }

    public static class Enumerator
    {
        private static List<Device> m_devices = new List<Device>();

        /// <summary>
        /// Reads STUB_CAMERA_MODELS anew and lists one camera per model.
        /// </summary>
        public static List<IDeviceInfo> EnumerateDevices()
        {
            string models = Environment.GetEnvironmentVariable("STUB_CAMERA_MODELS") ?? "";
            m_devices = new List<Device>();
            foreach (string model in models.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                m_devices.Add(new Device(model.Trim()));
            }
            return m_devices.ConvertAll(d => (IDeviceInfo)d);
        }

        public static IDevice GetDeviceByIndex(int index)
        {
            return m_devices[index];
        }
    }

    public static class Tools
    {
        public static IDisplay CreateDisplay()
        {
            return new Display();
        }

        private class Display : IDisplay
        {
        }
    }

    public static class Catcher
    {
        public static void Show(Exception e)
        {
            Console.WriteLine(e);
        }
    }
}
