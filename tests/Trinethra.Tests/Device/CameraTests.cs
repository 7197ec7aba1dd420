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
                sensor.Get(SensorPRM.BitsPerPixel, null, out object usb);
                Assert.Equal((int)CameraUSBVersion.USB3, usb);

                Assert.Equal(0, sensor.Set(SensorPRM.LoadSettings, CustomPreSet.FA));
                sensor.Get(SensorPRM.Exposure, null, out object exposure);
                sensor.Get(SensorPRM.DigitalGreen, null, out object green);
                Assert.Equal(60.0, exposure);
                Assert.Equal(2.5, green);

                Assert.Equal(0, sensor.Set(SensorPRM.Exposure, 5000.0));
                sensor.Get(SensorPRM.Exposure, null, out exposure);
                Assert.Equal(1000.0, exposure);
            }
            finally
            {
                sensor.Close();
            }
        }
    }
}
