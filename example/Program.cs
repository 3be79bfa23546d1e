/*
 * Attaches console handlers to both adapters before starting them, so reports raised during
 * start-up are not missed, then blocks on input and stops the camera side before the volume side.
 */
namespace BrameVio._3P.Example
{
    using System;
    using System.Drawing.Imaging;
    using BrameVio._3P.Camera;
    using BrameVio._3P.Global;
    using BrameVio._3P.Volume;

    /// <summary>
    /// The host program's part: starts both adapters, prints what they report and stops them at
    /// Enter or the end of the input.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            var barCodeAdapter = new BarCodeAdapter();
            var volumeAdapter = new VolumeAdapter();
            int imageCount = 0;

            barCodeAdapter.UpdateBarCodeInfo += (sender, e) =>
            {
                // Each read gets a numbered file, barcode-1.png, barcode-2.png and so on, in the
                // working directory; names from an earlier run are written over.
                string file = "barcode-" + ++imageCount + ".png";
                e.barCodeImage.Save(file, ImageFormat.Png);
                Console.WriteLine("barcode: camera " + e.CameraIndex + ", trigger " + e.CameraTriggerNumber
                    + ", codes [" + string.Join(", ", e.barCodeList) + "], image " + file);
            };
            volumeAdapter.SendVolume += e =>
            {
                // An all-zero measurement is treated as no box and is not printed.
                if (e.Length != 0 || e.Width != 0 || e.Height != 0 || e.Vol != 0)
                {
                    Console.WriteLine("volume: length " + e.Length + ", width " + e.Width + ", height " + e.Height + ", volume " + e.Vol);
                }
            };

            // InitializeCamera can throw when its device can't be opened; catching it here lets
            // the volume side still start and shows the status reached.
            try
            {
                Console.WriteLine("InitializeCamera: " + barCodeAdapter.InitializeCamera() + ", CAMERA_STATUS " + GlobalsStaticObject.CAMERA_STATUS);
            }
            catch (Exception ex)
            {
                Console.WriteLine("InitializeCamera failed: " + ex.Message + ", CAMERA_STATUS " + GlobalsStaticObject.CAMERA_STATUS);
            }
            // InitializeVolume reports failure by returning false, so it needs no try block.
            Console.WriteLine("InitializeVolume: " + volumeAdapter.InitializeVolume() + ", VOLCAMERA_STATUS " + GlobalsStaticObject.VOLCAMERA_STATUS);

            Console.ReadLine();
            barCodeAdapter.UnInitializeCamera();
            volumeAdapter.UnInitializeVolume();
        }
    }
}
