/*
 * Pins the exact byte layout of three outgoing device formats: the HID report, the fixed 16-byte
 * framed packet and the I2C data packet.
 */
using System.Linq;
using System.Text;
using Dorvetec.Trinethra.DeviceManager;
using Dorvetec.Trinethra.DeviceManager.I2C;
using Xunit;

namespace Trinethra.Tests.Device
{
    public class DeviceFrameTests
    {
        [Fact]
        public void HidReportIsReportIdThenCommandThenFivePayloadBytes()
        {
            var report = new Commands().GetCommand(Commands.FLASH_WHITE, new byte[] { 1, 2, 3, 4, 5 });

            // Report ID 0 comes first, then the ASCII characters of the command, then the five
            // payload bytes unchanged.
            Assert.Equal(new byte[] { 0x00, (byte)'C', (byte)'0', (byte)'0', 1, 2, 3, 4, 5 }, report);
        }

        [Fact]
        public void FramedPacketIsHeaderCommandAndPayloadInSixteenBytes()
        {
            var packet = Commands.GetCommand(Commands.NeoHD_HEADER, Commands.MODE_CHANGE, new byte[] { Commands.MODE_CHANGE_FFA_BLUE });
            var empty = Commands.GetCommand(Commands.ULTIMA_HEADER, Commands.FIRMWARE_DATA, null);

            // Seven ASCII bytes of header and command, then the payload from index 7, zero-padded
            // to 16. A null payload leaves all 9 trailing bytes zero.
            Assert.Equal(16, packet.Length);
            Assert.Equal("3nN1S21", Encoding.UTF8.GetString(packet, 0, 7));
            Assert.Equal(Commands.MODE_CHANGE_FFA_BLUE, packet[7]);
            Assert.Equal("3nU0S20", Encoding.UTF8.GetString(empty, 0, 7));
            Assert.Equal(new byte[9], empty.Skip(7).ToArray());
        }

        [Fact]
        public void I2cPacketSplitsSixteenBitAddressesAndZeroesTheHighByteOfEightBitOnes()
        {
            var eeprom = DataPacket.Create(MCP24LC024.I2C_DEV_ADDR, AddrType.SIXTEEN, 0x1234, new byte[] { 0xAA, 0xBB }, 8);
            var expander = DataPacket.Create(PCA9538.I2C_DEV_ADDR, AddrType.EIGHT, PCA9538.I2C_DDR_ADDR, new byte[] { (byte)PCA9538.I2C_DEFAULT_PIN_CONFIG, 0 }, 8);

            // Device address, address type, address high byte then low byte, data, then zero
            // padding to length 8. 0x1234 splits into 0x12 and 0x34, and the eight-bit address
            // 0x03 gets a high byte of 0x00.
            Assert.Equal(new byte[] { 0x57, (byte)AddrType.SIXTEEN, 0x12, 0x34, 0xAA, 0xBB, 0, 0 }, eeprom);
            Assert.Equal(new byte[] { 0x70, (byte)AddrType.EIGHT, 0x00, 0x03, 0xE0, 0x00, 0, 0 }, expander);
        }
    }
}
