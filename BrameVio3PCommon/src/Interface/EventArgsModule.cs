namespace BrameVio._3P.Interface.EventArgsModule
{
    using System;

    public class DeviceStatusEventArgs : EventArgs
    {
    }

    /// <summary>
    /// One measurement, in the unit that CompanyVolModule selects.
    /// </summary>
    public class VolumeInfoEventArgs : EventArgs
    {
        public double Length;
        public double Width;
        public double Height;
        public double Vol;
    }
}
