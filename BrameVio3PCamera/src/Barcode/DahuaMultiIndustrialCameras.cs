/*
 * Drives the process-wide DeviceManager singleton for barcode detection. SetCameraNumber must be
 * called before InitCameras, because that count, 4 by default, is passed to the manager's
 * Initialization together with "NoScale". InitCameras opens and starts the manager, throwing if
 * either step fails. It then subscribes GetBarCodeInfo, which relays every barcode event to
 * ProcessTicketInformation. Close uninitializes and disposes the shared manager.
 */
namespace BrameVio._3P.Camera.Barcode
{
    using System;
    using MvView.Core;
    using BrameVio._3P.Tools.Log;

    internal class DahuaMultiIndustrialCameras
    {
        private int m_iCameraNumber = 4;

        public Action<BarCodeEventArgs> ProcessTicketInformation;

        /// <summary>
        /// Static, so every instance of this class shares and closes the same manager.
        /// </summary>
        public static DeviceManager manager = DeviceManager.Instance;

        public DahuaMultiIndustrialCameras()
        {
        }

        public void InitCameras()
        {
            if (!manager.Initialization(m_iCameraNumber, "NoScale"))
            {
                // An initialization failure is only logged. Execution still goes on to open and
                // start.
                LogHelper<DahuaMultiIndustrialCameras>.Error("initialize failed. m_iCameraNumber:" + m_iCameraNumber.ToString());
            }
            else
            {
                LogHelper<DahuaMultiIndustrialCameras>.Debug("initialize success");
            }

            if (!manager.IsOpen)
            {
                if (!manager.Open())
                {
                    LogHelper<DahuaMultiIndustrialCameras>.Error("Open Failed");
                    throw new Exception("DahuaMultiIndustrialCameras Open Failed");
                }
                else
                {
                    LogHelper<DahuaMultiIndustrialCameras>.Debug("open success");
                }
            }
            // Start is attempted only when the manager reports open, and its failure throws.
            if (manager.IsOpen)
            {
                if (!manager.Start())
                {
                    LogHelper<DahuaMultiIndustrialCameras>.Error("Start Failed");
                    throw new Exception("DahuaMultiIndustrialCameras Start Failed");
                }
                else
                {
                    LogHelper<DahuaMultiIndustrialCameras>.Debug("start success");
                }
            }

            // Each InitCameras call adds one more subscription, so repeated calls would relay each
            // result more than once.
            manager.BarCodeHandle += GetBarCodeInfo;
        }

        public void GetBarCodeInfo(Object sender, BarCodeEventArgs e)
        {
            ProcessTicketInformation?.Invoke(e);
        }

        public void Close()
        {
            manager.UnInitialization();
            manager.Dispose();
        }

        public void SetCameraNumber(int iCameraNumber)
        {
            m_iCameraNumber = iCameraNumber;
        }

        public int GetCameraNumber()
        {
            return m_iCameraNumber;
        }
    }
}
