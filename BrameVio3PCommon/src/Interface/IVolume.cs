namespace BrameVio._3P.Interface.Volume
{
    using System;
    using System.Drawing;
    using Interface.EventArgsModule;

    /// <summary>
    /// A volume-measuring device as the host program drives it.
    /// </summary>
    public interface IVolume
    {
        event Action<VolumeInfoEventArgs> SendVolume;
        event Action<Bitmap> SendVolumeRGBImage;
        event Action<Bitmap> SendVolumeImage;
        event EventHandler<DeviceStatusEventArgs> UpdateDeviceStatus;

        bool InitializeVolume();
        void TriggerCalcOnceVolume();
        bool UnInitializeVolume();
    }
}
