/*
 * Drives the IDS peak sensor class through connect, preset loading, parameter reads and writes,
 * and live acquisition. The collection attribute places these tests in one xUnit collection, so
 * they run one after another. Every test closes the sensor in finally so that the next test can
 * connect.
 */
using System.Threading;
using Dorvetec.Trinethra.IdsPeak;
using Dorvetec.Trinethra.ImagingApi;
using Dorvetec.Trinethra.Util;
using Xunit;

namespace Trinethra.Tests.Device
{
    /// <summary>
    /// The IDS peak sensor as the BIO player drives it, on the stand-in camera with the presets in ../data/UserSet.
    /// </summary>
    [Collection("CurrentFolder")]
    public class CameraTests
    {
        [Fact]
        public void SensorConnectsSavesTheFaPresetAndClampsParameters()
        {
            var sensor = new SensorIdsPeak();
            Assert.Equal(0, sensor.Connect());
            try
            {
                // BitsPerPixel is read here and must hold the USB3 value of CameraUSBVersion.
                sensor.Get(SensorPRM.BitsPerPixel, null, out object usb);
                Assert.Equal((int)CameraUSBVersion.USB3, usb);

                // Loading the FA preset must set exposure and digital green to 60 and 2.5.
                Assert.Equal(0, sensor.Set(SensorPRM.LoadSettings, CustomPreSet.FA));
                sensor.Get(SensorPRM.Exposure, null, out object exposure);
                sensor.Get(SensorPRM.DigitalGreen, null, out object green);
                Assert.Equal(60.0, exposure);
                Assert.Equal(2.5, green);

                // An exposure above the limit is accepted with status 0 but reads back clamped, so
                // 5000 becomes 1000.
                Assert.Equal(0, sensor.Set(SensorPRM.Exposure, 5000.0));
                sensor.Get(SensorPRM.Exposure, null, out exposure);
                Assert.Equal(1000.0, exposure);
            }
            finally
            {
                sensor.Close();
            }
        }

        [Fact]
        public void LiveFramesArriveWithoutAUserSetLoad()
        {
            var sensor = new SensorIdsPeak();
            Assert.Equal(0, sensor.Connect());
            int width = 0;
            // The frame arrives as a Bitmap in the sender argument, and any nonzero width shows
            // that a frame came in.
            sensor.OnFrameArrived += (s, e) => width = ((System.Drawing.Bitmap)s).Width;
            try
            {
                sensor.StartAcquisition();
                // Polls up to 50 times at 100 ms, about five seconds.
                for (int i = 0; i < 50 && width == 0; i++)
                {
                    Thread.Sleep(100);
                }
                Assert.NotEqual(0, width);
            }
            finally
            {
                sensor.Close();
            }
        }

        [Fact]
        public void StartingAcquisitionTwiceRunsOneCaptureLoop()
        {
            var sensor = new SensorIdsPeak();
            Assert.Equal(0, sensor.Connect());
            int inside = 0, overlaps = 0, frames = 0;
            // inside counts handlers running at the same time. Each handler sleeps 150 ms, so a
            // second capture loop would enter while the first is still inside and raise overlaps.
            sensor.OnFrameArrived += (s, e) =>
            {
                if (Interlocked.Increment(ref inside) > 1)
                {
                    Interlocked.Increment(ref overlaps);
                }
                Thread.Sleep(150);
                Interlocked.Increment(ref frames);
                Interlocked.Decrement(ref inside);
            };
            try
            {
                sensor.StartAcquisition();
                // A second start on a running sensor must not add a loop. In 3 s a single loop
                // fits about 20 frames of 150 ms, and none may overlap.
                sensor.StartAcquisition();
                Thread.Sleep(3000);
                Assert.True(frames > 0);
                Assert.Equal(0, overlaps);
            }
            finally
            {
                sensor.Close();
            }
        }
    }
}
