/*
 * Opens and configures every enumerated camera device through the ThridLibray SDK, except models
 * whose name contains "D520" or "D502". Each device has its trigger turned off and is set to the
 * Mono8 pixel format. Exposure, frame rate, gain and gamma then come from the application's camera
 * settings. mDevList and m_iCameraCount grow together, and every Modify method walks the first
 * m_iCameraCount entries, only logging any device that is not open. OpenStream attaches
 * OnImageGrabbed, which forwards each frame's width, height and raw pointer to UpdateFrame.
 * CloseCamera stops grabbing, closes the open devices and empties the list.
 */
namespace BrameVio._3P.Camera.Barcode
{
    using System;
    using System.Collections.Generic;
    using ThridLibray;
    using BrameVio._3P.Tools.Log;

    internal class DahuaMVSDKCamera
    {
        private Config.SystemSetting config = Config.ApplicationConfig.Instance().config;
        public Action<int, int, IntPtr> UpdateFrame;

        // 设备列表
        private List<IDevice> mDevList = new List<IDevice>();

        // 摄像头数
        private int m_iCameraCount = 0;

        /// <summary>
        /// Display object created once per instance through the SDK's Tools helper.
        /// </summary>
        private IDisplay _Display = Tools.CreateDisplay();

        public DahuaMVSDKCamera()
        {
            // Any failure to open is reflected only in InitCamera's return value, which is
            // discarded here.
            this.InitCamera();
        }

        private void OnConnectLoss(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// 初始化相机设备
        /// </summary>
        private bool InitCamera()
        {
            try
            {
                var deviceInfos = Enumerator.EnumerateDevices();
                m_iCameraCount = 0;
                // Iterates by enumeration index, so the SDK's device order decides the order of
                // mDevList.
                for (int i = 0; i < deviceInfos.Count; i++)
                {
                    IDevice dev = Enumerator.GetDeviceByIndex(i);
                    if (dev.DeviceInfo.Model.Contains("D520") || dev.DeviceInfo.Model.Contains("D502"))
                    {
                        continue;
                    }
                    // The handler has an empty body, so a lost connection is not reported
                    // anywhere.
                    dev.ConnectionLost += OnConnectLoss;

                    if (!dev.Open())
                    {
                        // Returns at the first device that fails to open. Devices already added
                        // stay in mDevList, later ones are never opened, and none of the settings
                        // below are applied.
                        return false;
                    }

                    // Turns trigger mode off so that the device acquires continuously rather than
                    // waiting for a trigger.
                    dev.TriggerSet.Close();

                    // Each parameter handle is disposed right after its value is set, and every
                    // Modify method follows the same pattern.
                    using (IEnumParameter pixelFormat = dev.ParameterCollection[ParametrizeNameSet.ImagePixelFormat])
                    {
                        pixelFormat.SetValue("Mono8");
                    }

                    mDevList.Add(dev);
                    m_iCameraCount++;
                }
                // The four settings are applied in this order once all devices are open, each
                // reading its value from the shared config.
                this.ModifyCameraExposureTime();
                this.ModifyCameraFrameRate();
                this.ModifyCameraGainRaw();
                this.ModifyCameraGamma();
            }
            catch (Exception e)
            {
                // Exceptions from enumeration or configuration are shown and logged, and the
                // method then reports success.
                Catcher.Show(e);
                LogHelper<DahuaMVSDKCamera>.Debug("InitCamera. 异常信息：" + e.Message);
            }

            return true;
        }

        private void OpenStream()
        {
            for (int i = 0; i < m_iCameraCount; i++)
            {
                if (null != mDevList[i] && mDevList[i].IsOpen)
                {
                    // The handler is added on every call, so calling OpenStream twice would
                    // deliver each frame twice.
                    mDevList[i].StreamGrabber.ImageGrabbed += OnImageGrabbed;

                    if (!mDevList[i].GrabUsingGrabLoopThread())
                    {
                        LogHelper<DahuaMVSDKCamera>.Debug("OpenStream. 开启码流失败：" + i.ToString());
                    }
                }
            }
        }

        private void OnImageGrabbed(object sender, GrabbedEventArgs e)
        {
            IGrabbedRawData rawData = e.GrabResult;
            int width = rawData.Width;
            int height = rawData.Height;
            // No subscriber means frames are simply ignored.
            if (null != UpdateFrame)
            {
                UpdateFrame(width, height, rawData.Raw);
            }
            return;
        }

        /// <summary>
        /// 设置相机的曝光时间
        /// </summary>
        public void ModifyCameraExposureTime()
        {
            for (int i = 0; i < m_iCameraCount; i++)
            {
                if (null != mDevList[i] && mDevList[i].IsOpen)
                {
                    // Selects timed exposure and disables auto exposure so that the fixed
                    // configured time stays in effect. The configured value is converted to double
                    // for the SDK.
                    using (var p = mDevList[i].ParameterCollection[ParametrizeNameSet.ExposureMode]) p.SetValue("Timed");


                    using (var p = mDevList[i].ParameterCollection[ParametrizeNameSet.ExposureTime])
                                p.SetValue(Convert.ToDouble(config.cameraSetting.ExposureTime));
                    using (var p = mDevList[i].ParameterCollection[ParametrizeNameSet.ExposureAuto]) p.SetValue("Off");
                }
                else
                {
                    LogHelper<DahuaMVSDKCamera>.Debug("mDevList设置曝光时间失败. iDev:" + i.ToString());
                }
            }
        }

        /// <summary>
        /// 设置增益
        /// </summary>
        public void ModifyCameraGainRaw()
        {
            for (int i = 0; i < m_iCameraCount; i++)
            {
                if (null != mDevList[i] && mDevList[i].IsOpen)
                {
                    using (var p = mDevList[i].ParameterCollection[ParametrizeNameSet.GainRaw]) p.SetValue(config.cameraSetting.Gain);
                }
                else
                {
                    LogHelper<DahuaMVSDKCamera>.Debug("mDevList设置增益失败. iDev:" + i.ToString());
                }
            }
        }

        /// <summary>
        /// 设置伽玛
        /// </summary>
        public void ModifyCameraGamma()
        {
            for (int i = 0; i < m_iCameraCount; i++)
            {
                if (null != mDevList[i] && mDevList[i].IsOpen)
                {
                    using (var p = mDevList[i].ParameterCollection[ParametrizeNameSet.Gamma]) p.SetValue(config.cameraSetting.Gamma);
                }
                else
                {
                    LogHelper<DahuaMVSDKCamera>.Debug("mDevList设置伽马失败. iDev:" + i.ToString());
                }
            }
        }

        /// <summary>
        /// 设置相机的帧率
        /// </summary>
        public void ModifyCameraFrameRate()
        {
            for (int i = 0; i < m_iCameraCount; i++)
            {
                if (null != mDevList[i] && mDevList[i].IsOpen)
                {
                    // The frame-rate enable flag must be true for the AcquisitionFrameRate value
                    // to take effect on the device.
                    using (var p = mDevList[i].ParameterCollection[ParametrizeNameSet.AcquisitionFrameRateEnable])
                                p.SetValue(true);

                    using (var p = mDevList[i].ParameterCollection[ParametrizeNameSet.AcquisitionFrameRate])
                                p.SetValue(Convert.ToDouble(config.cameraSetting.AcquisitionFrameRate));
                }
                else
                {
                    LogHelper<DahuaMVSDKCamera>.Debug("mDevList设置帧率失败. iDev:" + i.ToString());
                }
            }
        }

        /// <summary>
        /// 关闭视频流
        /// </summary>
        public void CloseCamera()
        {
            try
            {
                for (int i = 0; i < m_iCameraCount; i++)
                {
                    // Devices that are not open are skipped rather than reported.
                    if (null != mDevList[i] && mDevList[i].IsOpen)
                    {
                        if (null == mDevList[i])
                        {
                            throw new InvalidOperationException("Device is invalid");
                        }

                        // 关闭码流
                        mDevList[i].ShutdownGrab();

                        // 关闭设备
                        mDevList[i].Close();
                    }
                }
                // The list is cleared, but m_iCameraCount keeps its old value.
                mDevList.Clear();
            }
            catch (Exception excep)
            {
                Catcher.Show(excep);
            }
        }
    }
}
