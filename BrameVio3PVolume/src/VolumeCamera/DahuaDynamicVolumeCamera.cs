/*
 * Wraps a native depth-camera SDK through P/Invoke. Init creates a handle, attaches an
 * online-state callback and applies fixed algorithm parameters. GetVolume then polls the SDK for
 * single volume results in a loop and reports each one through GetVolumeCallBack. Uninit stops the
 * loop, joins the polling thread and finishes the handle. The handle and the m_running flag are
 * shared between the caller's thread and the polling thread, and Init must complete first, since
 * the loop exits at once while the handle is zero or m_running is false.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using BrameVio._3P.Tools.Log;

namespace BrameVio._3P.Volume.VolumeCamera
{
    internal class DahuaDynamicVolumeCamera
    {
        #region 相机接口库的文件路径
        /// <summary>
        /// Every import below loads its entry point from this one library by the declared path.
        /// </summary>
        private const string SdkFilePath = ".\\VolumeDepthSdk.dll";
        #endregion

        /// <summary>
        /// 相机句柄
        /// </summary>
        private IntPtr handle = IntPtr.Zero;//创建相机回话句柄
        /// <summary>
        /// Loop flag for GetVolume. Init sets it before checking the handle and clears it when SDK
        /// initialization fails; Uninit clears it to end polling.
        /// </summary>
        private bool m_running = false;

        private VolumeData.IVolumeBox volume = new VolumeData.IVolumeBox();//体积结果

        #region 相机离线回调定义
        //离线消息
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int VslbCameraOnlineInfoCB(ref VolumeData.cameraOnlineType cameraOnlineInfos);
        /// <summary>
        /// Held in a field so the delegate given to the SDK stays reachable as long as this object
        /// does; the native side keeps only a function pointer to it.
        /// </summary>
        VslbCameraOnlineInfoCB offlineCallback;
        #endregion


        #region 相机SDK以及BFL接口函数申明

        #region 相机接口函数声明
        /// <summary>
        /// 创建对象
        /// </summary>
        /// <returns>相机句柄</returns>
        [DllImport(SdkFilePath, CallingConvention = CallingConvention.StdCall, EntryPoint = "vslbVolumeDepthCreate")]
        public static extern IntPtr vslbVolumeDepthCreate();

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="handle">相机句柄</param>
        /// <param name="volumeDepthParameter">初始化参数</param>
        /// <returns></returns>
        [DllImport(SdkFilePath, CallingConvention = CallingConvention.StdCall, EntryPoint = "vslbVolumeDepthInit")]
        public static extern int vslbVolumeDepthInit(IntPtr handle, ref VolumeData.IVolumeDepthParameter volumeDepthParameter);

        /// <summary>
        /// 获取 体积计算结果
        /// </summary>
        /// <param name="handle">相机句柄</param>
        /// <param name="volumebox">体积结果</param>
        /// <param name="confidence">置信度</param>
        /// <param name="effectiveArea">有效区域</param>
        /// <param name="maxEffectiveArea">最大有效区域</param>
        /// <param name="rectRoiThr">，标准物区域filtername给1时生效，范围1-的float数值，表示标准物区域和皮带区域相差的最大阈值。</param>
        /// <returns></returns>
        [DllImport(SdkFilePath, CallingConvention = CallingConvention.StdCall, EntryPoint = "vslbVolumeDepthRun")]
        public static extern int vslbVolumeDepthRun(IntPtr handle, ref VolumeData.IVolumeBox volumebox, ref int confidence, ref VolumeData.VsRectangle effectiveArea,
            ref VolumeData.VsRectangle maxEffectiveArea, float rectRoiThr);

        /// <summary>
        /// 释放相机句柄
        /// </summary>
        /// <param name="handle">相机句柄</param>
        [DllImport(SdkFilePath, CallingConvention = CallingConvention.StdCall, EntryPoint = "vslbVolumeDepthDestroy")]
        public static extern void vslbVolumeDepthDestroy(IntPtr handle);
        /// <summary>
        /// 关闭相机
        /// </summary>
        /// <param name="handle">相机句柄</param>
        /// <returns></returns>
        [DllImport(SdkFilePath, CallingConvention = CallingConvention.StdCall, EntryPoint = "vslbVolumeDepthFini")]
        public static extern int vslbVolumeDepthFini(IntPtr handle);

        /// <summary>
        /// 设置 标准物或托盘尺寸
        /// </summary>
        /// <param name="handle">相机句柄</param>
        /// <param name="roiRect">尺寸区域</param>
        [DllImport(SdkFilePath, CallingConvention = CallingConvention.StdCall, EntryPoint = "vslbVolumeDepthSetStdScale")]
        public static extern void vslbVolumeDepthSetStdScale(IntPtr handle, ref VolumeData.VsRectangle roiRect);

        /// <summary>
        /// 获取深度图数据(用于显示)
        /// </summary>
        /// <param name="handle">实例指针</param>
        /// <param name="image">返回的图片</param>
        [DllImport(SdkFilePath, CallingConvention = CallingConvention.StdCall, EntryPoint = "vslbVolumeDepthGetFrame")]
        public static extern void vslbVolumeDepthGetFrame(IntPtr handle, ref VolumeData.VsImage image);

        /// <summary>
        /// 获取一次性体积结果,实际体积大于最大体积值，会输出255
        /// </summary>
        /// <param name="handle">相机句柄</param>
        /// <param name="volumebox">体积结果</param>
        /// <returns></returns>
        [DllImport(SdkFilePath, CallingConvention = CallingConvention.StdCall, EntryPoint = "vslbVolumeDepth_get_once_volume")]
        public static extern int vslbVolumeDepth_get_once_volume(IntPtr handle, ref VolumeData.IVolumeBox volumebox);

        #endregion

        #region 离线相机回调函数 
        /// <summary>
        /// 设置相机掉线回调函数
        /// </summary>
        /// <param name="handle">相机句柄</param>
        /// <param name="cameraOnlineInfoCB">离线回调函数</param>
        /// <returns></returns>
        [DllImport(SdkFilePath, CallingConvention = CallingConvention.StdCall, EntryPoint = "attachCameraOnlineStateCB")]
        public static extern int attachCameraOnlineStateCB(IntPtr handle, VslbCameraOnlineInfoCB cameraOnlineInfoCB);
        //掉线信息接收
        private int onCameraStateChanged(ref VolumeData.cameraOnlineType cameraOnlineInfos)
        {
            // These strings come from fixed-size native buffers converted by the marshaller, so
            // each is at most the declared buffer length.
            string vender = cameraOnlineInfos.vender;
            string product = cameraOnlineInfos.name;
            bool recvState = cameraOnlineInfos.onlineState;

            // Joins the reported identity fields into text of the form
            // vendor_:model_:vid_:pid_UserId:id for the log line.
            string CamInfo = vender + "_:" + product + "_:" + cameraOnlineInfos.usbVendorId + "_:" + cameraOnlineInfos.usbProductId + "_UserId:" + cameraOnlineInfos.cameraUserId;
            // Both going online and going offline are logged at Error level, and the SDK gets 0
            // back in either case.
            if (recvState)
            {
                {//上线成功
                    LogHelper<DahuaDynamicVolumeCamera>.Error(DateTime.Now.ToLongTimeString() + "相机" + CamInfo + " 上线成功");
                }
            }
            else//掉线
            {
                LogHelper<DahuaDynamicVolumeCamera>.Error(DateTime.Now.ToLongTimeString() + "相机" + CamInfo + " 断连掉线");
            }

            return 0;
        }
        #endregion
        #endregion

        public Action<double, double, double, double> GetVolumeCallBack;

        /// <summary>
        /// The thread that runs GetVolume, created and handed in by VolumeAdapter; Uninit joins it
        /// before releasing the handle.
        /// </summary>
        internal Thread GetVolumeThread;
        #region 函数
        /// <summary>
        /// 初始化
        /// </summary>
        public bool Init()
        {
            // A zero handle means the SDK could not create an instance. m_running is still set
            // true, but the polling loop also requires a non-zero handle, so it ends at once.
            handle = vslbVolumeDepthCreate();

            m_running = true;

            if (handle == IntPtr.Zero)
            {
                LogHelper<DahuaDynamicVolumeCamera>.Error(DateTime.Now.ToLongTimeString() + " 创建失败，检查环境及配置");
                return false;
            }
            //初始化动态体积测量仪传感器及动态体积测量算法
            offlineCallback = onCameraStateChanged;
            // The return value of the attach call is not checked, so initialization goes on
            // whether or not the callback was registered.
            attachCameraOnlineStateCB(handle, offlineCallback);//设置离线回调

            VolumeData.IVolumeDepthParameter camPara = new VolumeData.IVolumeDepthParameter();

            // These values are fixed in code and are not read from SystemSetting.
            camPara.areaTh = 768;//识别最小面积阈值
            camPara.thresh = 20;//深度图去噪小于此数值的噪声点
            camPara.minH = 5;//可测最小高度，此场景设置5cm
            camPara.maxH = 2200;//可测最大高度，此场景设置22m
            camPara.jamTh = 30;//堵包点识别阈值
            camPara.squareTh = 15;//使物体表面更平整，6为.1456,7为.1645-.1280，9为.1596-.1280，15为.1283-.1223，20为.1512-.1166  ,25默认为0
            camPara.depthModify = 0;//深度图公式补偿
            // Passed by reference with sequential layout, so the field order declared in
            // VolumeData must match the native definition; the order of the assignments above does
            // not matter.
            int ret = vslbVolumeDepthInit(handle, ref camPara);
            // A non-zero result means failure. The handle stays allocated until Uninit, and
            // polling stops.
            if (ret != 0)
            {
                m_running = false;
                LogHelper<DahuaDynamicVolumeCamera>.Error(DateTime.Now.ToLongTimeString() + " 启动失败，检查环境及配置");
                return false;
            }
            LogHelper<DahuaDynamicVolumeCamera>.Error(DateTime.Now.ToLongTimeString() + " 启动成功");

            return true;
        }

        public void GetVolume()
        {
            // Both conditions are read again before each poll, so clearing m_running ends the loop
            // once the current query and its sleeps finish.
            while (m_running && handle != IntPtr.Zero)
            {
                // A fresh zeroed struct for each poll means a field the SDK leaves unset reads as
                // zero, not as a value from an earlier poll.
                VolumeData.IVolumeBox volume = new VolumeData.IVolumeBox();
                // A non-zero return is taken as a result and reported. A zero return sends all
                // zeros instead, so subscribers are called on every poll either way.
                if (vslbVolumeDepth_get_once_volume(handle, ref volume) != 0)
                {
                    LogHelper<DahuaDynamicVolumeCamera>.Error("体积" + Math.Round(volume.length, 2).ToString() + "-" + Math.Round(volume.width, 2).ToString() + "-" + Math.Round(volume.height, 2)
                        + "-" + Math.Round(volume.vol, 2).ToString());
                    // Values are rounded to two places here, and the adapter may divide and round
                    // them again.
                    GetVolumeCallBack?.Invoke(Math.Round(volume.length, 2), Math.Round(volume.width, 2), Math.Round(volume.height, 2), Math.Round(volume.vol, 2));

                    // After a result the loop waits 50 ms plus the 100 ms below, so results are at
                    // least 150 ms apart; without a result, polls are about 100 ms apart plus the
                    // query time.
                    Thread.Sleep(50);
                }
                else
                {
                    GetVolumeCallBack?.Invoke(0, 0, 0, 0);
                }
                Thread.Sleep(100);
            }
        }
        /// <summary>
        /// 结束
        /// </summary>
        public void Uninit()
        {

            try
            {
                // 停止线程
                m_running = false;
                // Clearing m_running stops the loop; the join waits for a query in progress.
                if (GetVolumeThread != null && GetVolumeThread.IsAlive)
                {
                    // Join has no timeout, so Uninit blocks until the loop has seen m_running
                    // false. Calling it from the polling thread itself would make that thread wait
                    // on its own end.
                    GetVolumeThread.Join(); // 等待线程结束
                }

                // 销毁句柄
                int _ret = vslbVolumeDepthFini(handle);
                // The handle is destroyed only when the SDK reports a finish result of 0;
                // otherwise it stays allocated and no retry is made.
                if (_ret == 0)
                {
                    vslbVolumeDepthDestroy(handle);
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged and the exception is not rethrown, so callers see a
                // normal return.
                LogHelper<DahuaDynamicVolumeCamera>.Error("Fini. 异常信息：" + ex.Message);
            }
        }


        #endregion
    }
}
