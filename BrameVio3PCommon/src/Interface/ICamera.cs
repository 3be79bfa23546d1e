namespace BrameVio._3P.Interface.BarCode
{
    using System;
    using System.Drawing;
    using Interface.BarCode.Module;
    using Interface.EventArgsModule;

    /// <summary>
    /// A barcode-reading device as the host program drives it.
    /// </summary>
    public interface ICamera
    {
        event EventHandler<CameraEventArgs> UpdateBarCodeInfo;
        event Action<Bitmap> UpdataPanoramicBitmap;
        event EventHandler<DeviceStatusEventArgs> UpdateDeviceStatus;

        bool InitializeCamera();
        bool UnInitializeCamera();
    }
}

namespace BrameVio._3P.Interface.BarCode.Module
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;

    /// <summary>
    /// One read: the valid codes and the frame with their regions marked.
    /// </summary>
    public class CameraEventArgs : EventArgs
    {
        public List<string> barCodeList;
        public Bitmap barCodeImage;
        public int CameraIndex;
        public int CameraTriggerNumber;
    }
}
