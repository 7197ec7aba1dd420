namespace Dorvetec.Trinethra.DeviceManager.I2C
{
    /// <summary>
    /// Width of the memory (register) address an I2C device takes; sent as the packet's second byte.
    /// </summary>
    public enum AddrType
    {
        ZERO = 0,
        EIGHT = 1,
        SIXTEEN = 2
    }
}
