/*
 * Connects the volume camera to the rest of the program. InitializeVolume builds the optional LED
 * sender and the camera, then starts a background thread that runs the camera's polling loop. Each
 * reading from that loop reaches GetVolumeCallBack on the same thread. The callback converts units
 * as configured, fills one shared event-args object, forwards the dimensions to the LED and raises
 * SendVolume. UnInitializeVolume hands shutdown to the camera, which stops and joins that thread.
 */
using System;
using System.Drawing;
using BrameVio._3P.Config;
using BrameVio._3P.Tools.Log;
using BrameVio._3P.Interface.Volume;
using System.Threading;
using BrameVio._3P.Interface.EventArgsModule;
using BrameVio._3P.Tools.Util;
using BrameVio._3P.Volume.VolumeCamera;
using BrameVio._3P.Global;

namespace BrameVio._3P.Volume
{
    public  class VolumeAdapter : IVolume
    {
        #region 字段

        /// <summary>
        /// Stays null when the LED option is off or its constructor throws; GetVolumeCallBack
        /// checks for null before sending.
        /// </summary>
        private VolumeSendLED volumeSendLED = null;
        private SystemSetting config = ApplicationConfig.Instance().config;
        /// <summary>
        /// One instance is reused for every reading, so all SendVolume subscribers receive the same
        /// object, and the next poll overwrites its values.
        /// </summary>
        private VolumeInfoEventArgs volumeInfoEventArgs = new VolumeInfoEventArgs();
        private DahuaDynamicVolumeCamera mDHDynamicVolumeCamera = null;

        #endregion

        #region 线程/

        private Thread GetVolumeThread;

        #endregion

        #region 事件
        public event Action<VolumeInfoEventArgs> SendVolume;

        public event Action<Bitmap> SendVolumeRGBImage;

        public event Action<Bitmap> SendVolumeImage;

        public event EventHandler<DeviceStatusEventArgs> UpdateDeviceStatus;

        #endregion



        /// <summary>
        /// Sets up the LED first, then the camera, and starts polling even when camera init fails;
        /// the polling loop then ends at once.
        /// </summary>
        public bool InitializeVolume()
        {
            #region 初始化LED控制模块

            // Any exception from the LED setup is swallowed here, so a failing serial port leaves
            // volumeSendLED null and camera initialization still goes ahead.
            try
            {
                if (config.volumeSetting.VolumeTransferLed)
                    volumeSendLED = new VolumeSendLED(config.volumeSetting.VolumeTransferCOM);
            }
            catch { }

            #endregion

            bool init = false;

            //大华动态体积测量仪初始化

            mDHDynamicVolumeCamera = new DahuaDynamicVolumeCamera();

            if (mDHDynamicVolumeCamera != null)
            {
                init = mDHDynamicVolumeCamera.Init();
                // The callback is assigned before Start, so the first poll's result is not lost.
                mDHDynamicVolumeCamera.GetVolumeCallBack = GetVolumeCallBack;
                // The thread runs GetVolume, so every GetVolumeCallBack call executes on it rather
                // than on the caller's thread; IsBackground lets the process exit without waiting
                // for it.
                GetVolumeThread = new Thread(mDHDynamicVolumeCamera.GetVolume);
                GetVolumeThread.IsBackground = true;
                // Handed to the camera so that its Uninit can join this thread before finishing
                // the SDK handle.
                mDHDynamicVolumeCamera.GetVolumeThread = GetVolumeThread;
                GetVolumeThread.Start();
            }

            // The global status is written only on success; on failure it keeps whatever value it
            // had before.
            if (init) GlobalsStaticObject.VOLCAMERA_STATUS = 0;
            return init;
        }

        public void TriggerCalcOnceVolume()
        {
        }
        public bool UnInitializeVolume()
        {
            // Returns true whatever happens inside Uninit, which logs its own exceptions.
            if (mDHDynamicVolumeCamera!=null) mDHDynamicVolumeCamera.Uninit();
            return true;
        }



        /// <summary>
        /// Receives values the camera has already rounded to two places; a call with all zeros
        /// means that poll produced no result.
        /// </summary>
        private void GetVolumeCallBack(double len, double wid, double hei, double vol)
        {
            try
            {
                //单位转换
                if (config.volumeSetting.CompanyVolModule == 0)
                {
                    // Mode 0 keeps the camera's units and only rounds.
                    len = Math.Round(len, 2);
                    wid = Math.Round(wid, 2);
                    hei = Math.Round(hei, 2);
                    vol= Math.Round(vol,2);
                }
                else if (config.volumeSetting.CompanyVolModule == 1)
                {
                    // Mode 1 divides lengths by 10 and volume by 1000, e.g. 1234.5 becomes 123.45
                    // and 2500000 becomes 2500. Any mode other than 0, 1 or 2 leaves all four
                    // values unconverted and unrounded.
                    len = Math.Round(len / 10.0, 2);
                    wid = Math.Round(wid / 10.0, 2);
                    hei = Math.Round(hei / 10.0, 2);
                    vol = Math.Round(vol / 1000.0, 2);
                }
                else if (config.volumeSetting.CompanyVolModule == 2)
                {
                    // Mode 2 divides lengths by 1000 and volume by 10^9, e.g. 1234.5 becomes
                    // 1.2345 and rounds to 1.23.
                    len = Math.Round(len / 1000.0, 2);
                    wid = Math.Round(wid / 1000.0, 2);
                    hei = Math.Round(hei / 1000.0, 2);
                    vol = Math.Round(vol / 1000000000.0, 2);
                }
                LogHelper<VolumeAdapter>.Debug("GetVolumeCallBack " + len + "-" + wid + "-" + hei);
                volumeInfoEventArgs.Length = len;
                volumeInfoEventArgs.Width = wid;
                volumeInfoEventArgs.Height = hei;
                // Without integral volume, Vol is the product of the converted dimensions and is
                // not rounded, e.g. 12.3 × 4.5 × 6.7 = 370.845.
                if (config.volumeSetting.EnableIntegralVolume)
                    volumeInfoEventArgs.Vol = vol;
                else
                    volumeInfoEventArgs.Vol = len * wid * hei;
                //发LED
                if (config.volumeSetting.VolumeTransferLed && volumeSendLED != null)
                    volumeSendLED.SendVolumeToLED(len, wid, hei);
                //通知外部
                SendVolume?.Invoke(volumeInfoEventArgs);
            }
            catch (Exception ex)
            {
                LogHelper<VolumeAdapter>.Error("【异常】GetVolumeCallBack.", ex);
            }
        }
    }
}
