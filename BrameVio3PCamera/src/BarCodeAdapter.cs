/*
 * Turns barcode results from a camera device manager into UpdateBarCodeInfo events.
 * InitializeCamera builds a single-camera SDK wrapper, which opens and configures devices in its
 * constructor, and closes it straight away. It then sets up the multi-camera manager for one
 * camera and routes its barcode callbacks to DHProcessTicket. DHProcessTicket, holding a static
 * lock, collects the code strings, fills the detected regions in green on the grabbed image and
 * passes both to OutputBarCode. OutputBarCode strips a configured number of leading characters,
 * filters the codes through ValidBarcodeHelper and raises the event. InitializeCamera must run
 * first because it creates the lock and the event-args object that the callbacks use.
 */
namespace BrameVio._3P.Camera
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using Camera.Barcode;
    using Config;
    using Interface.BarCode;
    using Interface.BarCode.Module;
    using Interface.EventArgsModule;
    using Tools.Log;
    using Tools.Media;
    using Tools.Util;
    using BrameVio._3P.Global;

    public class BarCodeAdapter : ICamera
    {
        private DahuaMultiIndustrialCameras mDHMultiIndustrialCameras;
        private DahuaMVSDKCamera m_dhMVViewerSDK;
        /// <summary>
        /// A single instance reused for every event, so handlers that keep it will see its fields
        /// overwritten by the next barcode result.
        /// </summary>
        private CameraEventArgs cameraEventArgs;
        /// <summary>
        /// Static, yet recreated on each InitializeCamera call. Callbacks that run before the first
        /// initialization would lock on null.
        /// </summary>
        private static object lockThis;

        public event EventHandler<CameraEventArgs> UpdateBarCodeInfo;
        public event Action<Bitmap> UpdataPanoramicBitmap;
        public event EventHandler<DeviceStatusEventArgs> UpdateDeviceStatus;

        public bool InitializeCamera()
        {
            lockThis = new object();
            cameraEventArgs = new CameraEventArgs();
            m_dhMVViewerSDK = new DahuaMVSDKCamera();
            // The constructor has already enumerated, opened and configured the matching devices,
            // so this call shuts their grabbing down and closes them again.
            m_dhMVViewerSDK.CloseCamera();

            mDHMultiIndustrialCameras = new DahuaMultiIndustrialCameras();
            if (null != mDHMultiIndustrialCameras)
            {
                mDHMultiIndustrialCameras.SetCameraNumber(1);
                // Throws if the manager cannot be opened or started. No catch surrounds it, so the
                // exception leaves InitializeCamera and the status below is not set.
                mDHMultiIndustrialCameras.InitCameras();
                // Wired after InitCameras has subscribed to the manager's barcode event, so
                // results arriving in between find no handler and are dropped.
                mDHMultiIndustrialCameras.ProcessTicketInformation = DHProcessTicket;

                GlobalsStaticObject.CAMERA_STATUS = 1;
            }
            else
            {
                LogHelper<BarCodeAdapter>.Error("MultiScannerAdapter. new DahuaMVMultiCameras失败");
                return false;
            }

            return true;
        }

        private void DHProcessTicket(MvView.Core.BarCodeEventArgs e)
        {
            List<string> barcode = new List<string>();
            string barCode = null;
            if (null == e)
            {
                LogHelper<BarCodeAdapter>.Debug("BarCodeEventArgs is null");
                return;
            }

            try
            {
                lock (lockThis)
                {
                    // An invalid result with a data-conversion error still carries readable codes,
                    // one per ExceptionMessage entry. Null or empty entries are skipped.
                    if (!e.Result.Valid && e.Result.InternalException == MvView.Core.DetectExceptionType.ConvertDataError)
                    {
                        for (int i = 0; i < e.Result.ExceptionMessage.Length; i++)
                        {
                            barCode = e.Result.ExceptionMessage[i];
                            if (String.IsNullOrEmpty(barCode))
                            {
                                continue;
                            }

                            // Truncates at the first NUL, so "ABC\0\0" becomes "ABC". Because the
                            // test is > 0, a string that starts with NUL, such as "\0ABC", is kept
                            // unchanged.
                            barCode = barCode.IndexOf('\0') > 0 ? barCode.Substring(0, barCode.IndexOf('\0')) : barCode;
                            barcode.Add(barCode);
                        }
                    }
                    else
                    {
                        // A valid result, or any other failure, contributes at most its single
                        // Code. If Code is empty the list stays empty, yet the image is still sent
                        // on.
                        if (!string.IsNullOrEmpty(e.Result.Code))
                        {
                            barCode = e.Result.Code.IndexOf('\0') > 0 ? e.Result.Code.Substring(0, e.Result.Code.IndexOf('\0')) : e.Result.Code;
                            barcode.Add(barCode);
                        }
                    }
                    Bitmap b24Bitmap = ImageUtilities.FillBarcodeRegion(Color.Green, e.Result.OriginalGrabImage, e.Result.Regions);
                    // The event's CameraIndex is always 0 here. The result's CameraIndex travels
                    // in the CameraTriggerNumber slot.
                    this.OutputBarCode(b24Bitmap, 0, barcode, e.Result.CameraIndex);
                }
            }
            catch (Exception ex)
            {
                LogHelper<BarCodeAdapter>.Error("DHProcessTicket。 异常信息：" + ex.Message);
            }
        }

        /// <summary>
        /// 输出条码
        /// </summary>
        private void OutputBarCode(System.Drawing.Bitmap bmp, int cameraIndex, List<String> barcodeList, int cameraTriggerNumber)
        {
            try
            {
                if (barcodeList.Count > 0)
                {
                    LogHelper<BarCodeAdapter>.Debug(
                        "底层条码：" + string.Join(",", barcodeList)
                        );
                }

                List<string> validBarCodeList = new List<string>();

                // With CutNum 2, "XY12345" becomes "12345". Codes no longer than CutNum are
                // dropped entirely. With CutNum at 0 or below, the incoming list itself is passed
                // on.
                if (config.cameraSetting.CutNum > 0)
                {
                    foreach (var BMscanCode in barcodeList)
                    {
                        if (BMscanCode.Length > config.cameraSetting.CutNum)
                        {
                            validBarCodeList.Add(BMscanCode.Substring(config.cameraSetting.CutNum));
                        }
                    }
                }
                else
                {
                    validBarCodeList = barcodeList;
                }

                cameraEventArgs.barCodeList = ValidBarcodeHelper.
                                          GetInstance().
                                          GetValidBarcode(validBarCodeList);

                cameraEventArgs.barCodeImage = bmp;
                cameraEventArgs.CameraIndex = cameraIndex;
                cameraEventArgs.CameraTriggerNumber = cameraTriggerNumber;

                // Raised even when no codes were found, so subscribers also receive images that
                // carry an empty code list.
                this.UpdateBarCodeInfo?.Invoke(this, cameraEventArgs);
            }
            catch (Exception e)
            {
                LogHelper<BarCodeAdapter>.Error("OutputBarCode:" + e.ToString());
            }
        }

        public bool UnInitializeCamera()
        {
            // Only the manager is released here. The SDK wrapper was already closed during
            // initialization.
            mDHMultiIndustrialCameras?.Close();
            return true;
        }

        private Config.SystemSetting config = Config.ApplicationConfig.Instance().config;
    }
}
