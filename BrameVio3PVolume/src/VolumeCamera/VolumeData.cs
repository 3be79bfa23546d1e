/*
 * Holds managed mirrors of the native SDK's structures and their size constants; the class itself
 * has no members beyond these constants and nested types. Each struct uses sequential layout, so
 * marshalling copies fields in declaration order. Field order, types and fixed sizes must
 * therefore match the native side.
 */
using System;
using System.Runtime.InteropServices;

namespace BrameVio._3P.Volume.VolumeCamera
{
    public class VolumeData
    {
        #region 变量
        //最大列数
        private const int VSLB_ARRAY_MAX_SIZE = 100;
        // 字符长度。
        private const int VSLB_STRING_SIZ = 256;

        #region 类型定义

        /// <summary>
        /// 体积测量相机初始化参数设置
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct IVolumeDepthParameter
        {
            /// <summary>
            /// Filled in by Init and passed by reference to vslbVolumeDepthInit. The native side
            /// sees the fields in this declared order, which differs from the order Init assigns
            /// them in.
            /// </summary>
            public int areaTh;//识别最小面积阈值
            public int thresh;//深度图去噪小于此数值的噪声点
            public int minH;//体积最小高度cm
            public int maxH;//体积最大高度cm
            public int squareTh;//使物体表面更平整，6为.1456,7为.1645-.1280，9为.1596-.1280，15为.1283-.1223，20为.1512-.1166  ,25默认为0
            public int depthModify;//深度图公式补偿
            public int jamTh;       // 堵包点检测阈值
        }

        /// <summary>
        /// 体积大小结构体
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct IVolumeBox
        {
            public double length; //长
            public double width; //宽
            public double height; //高
            /// <summary>
            /// By default a bool inside a marshalled struct becomes a 4-byte Win32 BOOL, and that
            /// size sets the offsets of vol and bStableVolume that follow.
            /// </summary>
            public bool is_single; // 单件
            public double vol; // 体积
            public bool bStableVolume; //是否稳定体积
        }

        /// <summary>
        /// 多列体积大小结构
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct IrealColInfos
        {
            /// <summary>
            /// Marshalled inline as a fixed block of VSLB_ARRAY_MAX_SIZE (100) structs inside this
            /// struct, not as a pointer to a separate array.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = VSLB_ARRAY_MAX_SIZE)]
            public IVolumeBox[] volInfos;   // n*n顶视图 体积结构体
            public int realNum;	//单列真实的顶视图几个节点
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct VsImage
        {
            /// <summary>
            /// SysInt makes the field pointer-sized, 4 bytes in a 32-bit process and 8 in a 64-bit
            /// one, matching a native pointer.
            /// </summary>
            [MarshalAs(UnmanagedType.SysInt)]
            public IntPtr data;
            public int dataSize;
            public int width;
            public int height;
            public int type; // 0: RGB24 1:COLOR_RGB8 2:COLOR_YCbCr411_8_CbYYCrYY 3.YUV422_YUYV 4.YUV422_UYUV
            public bool autoDel;	//c++库是否自动释放，若autoDel为真，c++库释放并将data设为空，若为假，c++库不释放，可直接使用
                                    // 但环境有更改时需重新获取，c#对应环境为x86模式下，Any CPU，AnyCPU(首选32位),x64位上，Any CPU，X64
        }
        /// <summary>
        /// 相机回调函数上传结构体
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        [Serializable]
        public struct cameraOnlineType
        {
            /// <summary>
            /// Each string is an inline buffer of VSLB_STRING_SIZ (256) characters, not a pointer.
            /// With the default ANSI charset, a value holds at most 255 characters plus the
            /// terminator.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = VSLB_STRING_SIZ)]
            public string Uri;					//相机唯一标识 usb -vid _ usb- pid  _ device vender - _ device  product  _ userId
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = VSLB_STRING_SIZ)]
            public string vender;					//vender
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = VSLB_STRING_SIZ)]
            public string name;					//相机型号
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = VSLB_STRING_SIZ)]
            public string cameraUserId;			//相机 安装位置、方位标识符
            public int usbVendorId;					//USB VID
            public int usbProductId;					//USBPID
            public bool onlineState;					//当前相机上下线状态（上线true、下线 false）
            /// <summary>
            /// The reserved buffer is 100 characters rather than VSLB_STRING_SIZ. Its size is part
            /// of the struct's total size.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
            public string reserved;				//预留字符串
        };
        #endregion
        #endregion

        /// <summary>
        /// 标准物体积Rect
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct VsRectangle
        {
            /// <summary>
            /// Six doubles in this order, passed by reference to vslbVolumeDepthRun and
            /// vslbVolumeDepthSetStdScale.
            /// </summary>
            public double cx;
            public double cy;
            public double lx;
            public double ly;
            public double ra;
            public double ska;
        }
    }
}
