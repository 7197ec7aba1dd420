namespace Dorvetec.Trinethra.ImagingApi
{
    /// <summary>
    /// USB link a camera runs on, as a sensor reports it (SensorPRM.USB_SPEED); a player refuses anything but USB3.
    /// </summary>
    public enum CameraUSBVersion
    {
        USB2 = 2,
        USB3 = 3
    }
}
