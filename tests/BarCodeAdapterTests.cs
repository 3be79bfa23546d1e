/*
 * Runs BarCodeAdapter end to end. Each test points STUB_BARCODE_FRAMES at a fresh temp folder and
 * STUB_CAMERA_MODELS at two models, drops generated CODE_128 images into the folder and waits for
 * the reads that the handler queues from the grab thread. CameraSetting is the single instance
 * shared by the whole process, so tests that change it rely on Dispose to put CutNum and
 * BarcodeRegex back.
 */
namespace BrameVio._3P.Tests
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using BrameVio._3P.Camera;
    using BrameVio._3P.Config;
    using ThridLibray;
    using Xunit;
    using ZXing;
    using ZXing.Common;

    public class BarCodeAdapterTests : IDisposable
    {
        private readonly string m_frames = Path.Combine(Path.GetTempPath(), "frames-" + Guid.NewGuid());
        /// <summary>
        /// This is the live object behind ApplicationConfig.Instance(), so edits made here reach
        /// every reader in the process.
        /// </summary>
        private readonly CameraSetting m_setting = ApplicationConfig.Instance().config.cameraSetting;
        private readonly string m_regex;
        private readonly BarCodeAdapter m_adapter = new BarCodeAdapter();
        /// <summary>
        /// The blocking queue lets the test thread wait for reads that are raised on another
        /// thread.
        /// </summary>
        private readonly BlockingCollection<List<string>> m_reads = new BlockingCollection<List<string>>();
        private Bitmap m_image;

        public BarCodeAdapterTests()
        {
            // The pattern from config.xml is saved here so Dispose can restore it; CutNum is
            // simply reset to 0.
            m_regex = m_setting.BarcodeRegex;
            Directory.CreateDirectory(m_frames);
            Environment.SetEnvironmentVariable("STUB_BARCODE_FRAMES", m_frames);
            Environment.SetEnvironmentVariable("STUB_CAMERA_MODELS", "MV-CA050;MV-D520");
            m_adapter.UpdateBarCodeInfo += (s, e) =>
            {
                m_image = e.barCodeImage;
                m_reads.Add(new List<string>(e.barCodeList));
            };
        }

        public void Dispose()
        {
            // The adapter is stopped before the folder it reads frames from is deleted.
            m_adapter.UnInitializeCamera();
            m_setting.CutNum = 0;
            m_setting.BarcodeRegex = m_regex;
            Directory.Delete(m_frames, true);
        }

        private void DropFrame(string name, string code)
        {
            // With no code the frame is a blank white 400 by 120 image, which still yields a read.
            Bitmap frame = new Bitmap(400, 120);
            if (code == null)
            {
                using (Graphics g = Graphics.FromImage(frame))
                {
                    g.Clear(Color.White);
                }
            }
            else
            {
                var writer = new BarcodeWriter { Format = BarcodeFormat.CODE_128, Options = new EncodingOptions { Width = 400, Height = 120 } };
                frame = writer.Write(code);
            }
            // Written beside the folder's images first, so the grabber never takes half a file.
            string path = Path.Combine(m_frames, name);
            // ".part" is not one of the extensions the grabber takes, so the file is skipped until
            // the rename gives it its real name.
            frame.Save(path + ".part", ImageFormat.Png);
            File.Move(path + ".part", path);
        }

        private List<string> NextRead()
        {
            // Waits up to 5000 ms and fails with "no read arrived" when none comes.
            Assert.True(m_reads.TryTake(out List<string> read, 5000), "no read arrived");
            return read;
        }

        [Fact]
        public void StartUpConfiguresEachCameraAndLeavesD520Alone()
        {
            Assert.True(m_adapter.InitializeCamera());

            // Index 0 is MV-CA050, the first model listed in the constructor.
            var camera = (Device)Enumerator.GetDeviceByIndex(0);
            Assert.Equal("Mono8", camera.Values[ParametrizeNameSet.ImagePixelFormat]);
            // The int settings are expected as doubles; Assert.Equal on boxed values uses Equals,
            // so a boxed int would not equal them.
            Assert.Equal((double)m_setting.ExposureTime, camera.Values[ParametrizeNameSet.ExposureTime]);
            Assert.Equal((double)m_setting.AcquisitionFrameRate, camera.Values[ParametrizeNameSet.AcquisitionFrameRate]);
            Assert.Equal(m_setting.Gain, camera.Values[ParametrizeNameSet.GainRaw]);
            Assert.Equal(m_setting.Gamma, camera.Values[ParametrizeNameSet.Gamma]);
            Assert.False(camera.IsOpen);
            // The second model, MV-D520, must get no parameter at all.
            Assert.Empty(((Device)Enumerator.GetDeviceByIndex(1)).Values);
        }

        [Fact]
        public void FrameWithCodeIsReportedCutWithMarkedImage()
        {
            // With CutNum 3, "XYZ12345" becomes "12345".
            m_setting.CutNum = 3;
            m_adapter.InitializeCamera();
            DropFrame("a.png", "XYZ12345");

            Assert.Equal(new[] { "12345" }, NextRead());
            Assert.Equal(PixelFormat.Format24bppRgb, m_image.PixelFormat);
            // Finding any pixel of exactly Color.Green shows that the region was filled on the
            // 24-bit copy.
            bool green = false;
            for (int x = 0; x < m_image.Width && !green; x++)
            {
                for (int y = 0; y < m_image.Height && !green; y++)
                {
                    green = m_image.GetPixel(x, y).ToArgb() == Color.Green.ToArgb();
                }
            }
            Assert.True(green);
        }

        [Fact]
        public void FrameWithoutCodeIsReportedEmpty()
        {
            m_adapter.InitializeCamera();
            DropFrame("a.png", null);

            Assert.Empty(NextRead());
        }

        [Fact]
        public void NoReadsArriveAfterUnInitialize()
        {
            m_adapter.InitializeCamera();
            m_adapter.UnInitializeCamera();
            DropFrame("a.png", "XYZ12345");

            // A second with no read is taken to mean that nothing was raised after stopping.
            Assert.False(m_reads.TryTake(out _, 1000));
        }

        /// <summary>
        /// The cases expect trailing NUL characters to be gone ("AB12\0\0" gives "AB12"), a code
        /// cut down to nothing to give no entry, and a code that fails the pattern to be dropped.
        /// </summary>
        [Theory]
        [InlineData("AB12\0\0", 0, "^[0-9A-Za-z-]+$", "AB12")]
        [InlineData("XYZ", 3, "^[0-9A-Za-z-]+$", null)]
        [InlineData("AB-12", 0, "^[0-9]+$", null)]
        public void CodesFollowTheRules(string code, int cutNum, string regex, string expected)
        {
            m_setting.CutNum = cutNum;
            m_setting.BarcodeRegex = regex;
            m_adapter.InitializeCamera();
            DropFrame("a.png", code);

            Assert.Equal(expected == null ? new string[0] : new[] { expected }, NextRead());
        }

        [Fact]
        public void InitializeThrowsWithoutFramesFolder()
        {
            // Assert.Throws needs exactly Exception, not a subclass, when the frame folder is
            // missing.
            Environment.SetEnvironmentVariable("STUB_BARCODE_FRAMES", m_frames + "-missing");

            Assert.Throws<Exception>(() => m_adapter.InitializeCamera());
        }
    }
}
