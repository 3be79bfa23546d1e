namespace BrameVio._3P.Global
{
    /// <summary>
    /// Device states shared across the program; -1 until an adapter has started.
    /// </summary>
    public static class GlobalsStaticObject
    {
        public static int CAMERA_STATUS = -1;
        public static int VOLCAMERA_STATUS = -1;
    }
}
