// Stand-in for the barcode-reading SDK, which can't be had here. Open fails unless
// STUB_BARCODE_FRAMES names an existing folder; after Start, each image file in that folder is one
// grabbed frame, taken once, in name order, decoded with ZXing.Net and raised as BarCodeHandle.
namespace MvView.Core
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using ZXing;

    public enum DetectExceptionType
    {
        None,
        ConvertDataError
    }

    public class BarCodeResult
    {
        public bool Valid;
        public DetectExceptionType InternalException;
        public string[] ExceptionMessage = new string[0];
        public string Code = "";
        public Bitmap OriginalGrabImage;
        /// <summary>
        /// Per code, the four corners of the area it was read in.
        /// </summary>
        public List<Point[]> Regions = new List<Point[]>();
        public int CameraIndex;
    }

    public class BarCodeEventArgs : EventArgs
    {
        public BarCodeResult Result;
    }

    public class DeviceManager : IDisposable
    {
        private static readonly string[] m_imageTypes = { ".png", ".bmp", ".jpg", ".jpeg" };
        private const int m_margin = 5;

        private string m_folder;
        private HashSet<string> m_taken;
        private Thread m_grabThread;
        private volatile bool m_running;
        private readonly BarcodeReader m_reader = new BarcodeReader { Options = { TryHarder = true } };

        public static DeviceManager Instance { get; } = new DeviceManager();

        public bool IsOpen { get; private set; }

        public event EventHandler<BarCodeEventArgs> BarCodeHandle;

        public bool Initialization(int cameraNumber, string scale)
        {
            return cameraNumber > 0;
        }

        public bool Open()
        {
            m_folder = Environment.GetEnvironmentVariable("STUB_BARCODE_FRAMES");
            IsOpen = Directory.Exists(m_folder);
            m_taken = new HashSet<string>();
            return IsOpen;
        }

        public bool Start()
        {
            if (!IsOpen)
            {
                return false;
            }
            m_running = true;
            m_grabThread = new Thread(Grab) { IsBackground = true };
            m_grabThread.Start();
            return true;
        }

        private void Grab()
        {
            while (m_running)
            {
                var frames = Directory.GetFiles(m_folder)
                    .Where(f => m_imageTypes.Contains(Path.GetExtension(f).ToLowerInvariant()) && !m_taken.Contains(f))
                    .OrderBy(f => f, StringComparer.Ordinal);
                foreach (string frame in frames)
                {
                    Bitmap image;
                    try
                    {
                        using (var stream = new MemoryStream(File.ReadAllBytes(frame)))
                        using (var loaded = Image.FromStream(stream))
                        {
                            image = new Bitmap(loaded);
                        }
                    }
                    catch (Exception)
                    {
                        // Still being written: taken at a later pass.
                        continue;
                    }
                    m_taken.Add(frame);
                    BarCodeHandle?.Invoke(this, new BarCodeEventArgs { Result = Decode(image) });
                }
                Thread.Sleep(100);
            }
        }

        private BarCodeResult Decode(Bitmap image)
        {
            var result = new BarCodeResult { OriginalGrabImage = image };
            Result read = m_reader.Decode(image);
            if (read != null)
            {
                result.Valid = true;
                result.Code = read.Text;
                int left = (int)read.ResultPoints.Min(p => p.X) - m_margin;
                int top = (int)read.ResultPoints.Min(p => p.Y) - m_margin;
                int right = (int)read.ResultPoints.Max(p => p.X) + m_margin;
                int bottom = (int)read.ResultPoints.Max(p => p.Y) + m_margin;
                result.Regions.Add(new[] { new Point(left, top), new Point(right, top), new Point(right, bottom), new Point(left, bottom) });
            }
            return result;
        }

        /// <summary>
        /// Stops grabbing and closes the folder.
        /// </summary>
        public void UnInitialization()
        {
            m_running = false;
            m_grabThread?.Join();
            m_grabThread = null;
            IsOpen = false;
        }

        /// <summary>
        /// Releases the receivers of BarCodeHandle.
        /// </summary>
        public void Dispose()
        {
            BarCodeHandle = null;
        }
    }
}
