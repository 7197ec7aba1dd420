/*
 * Fixed I2C addresses and register numbers for four chip types, plus a builder for a memory-access
 * packet. Each 8-bit address is the 7-bit address shifted left by one, with bit 0 set for read:
 * 0x70 gives write 0xE0 and read 0xE1, and 0x53 gives 0xA6 and 0xA7.
 */
namespace Dorvetec.Trinethra.DeviceManager.I2C
{
    public static class PCA9538
    {
		/// <summary>
		/// Device ADDR (7bit)
		/// </summary>
		public static int I2C_DEV_ADDR = 0x70;
		public static int I2C_DEV_READ_ADDR = 0xE1;
		public static int I2C_DEV_WRITE_ADDR = 0xE0;	// 8bit addr in + 1 bit Write

		/// <summary>
		/// Input pin
		/// </summary>
		public static int I2C_INPUT_PIN_ADDR = 0x00;
		public static int I2C_OUTPUT_PORT_ADDR = 0x01;
		public static int I2C_POLARITY_INVERT_ADDR = 0x02;

		/// <summary>
		/// config pin
		/// </summary>
		public static int I2C_DDR_ADDR = 0x03;      // 1 Input, 0 Output
		/// <summary>
		/// Under the DDR rule above, 0xE0 (binary 1110 0000) makes bits 5 to 7 inputs and bits 0 to
		/// 4 outputs.
		/// </summary>
		public static int I2C_DEFAULT_PIN_CONFIG = 0xE0;
	}

	public static class MCP24AA025
	{
		public static int I2C_DEV_ADDR = 0x53;
		public static int I2C_DEV_READ_ADDR = 0xA7;
		public static int I2C_DEV_WRITE_ADDR = 0xA6;
	}

	public static class MCP24LC024
	{
		public static int I2C_DEV_ADDR = 0x57;
		public static int I2C_DEV_READ_ADDR = 0xAF;
		public static int I2C_DEV_WRITE_ADDR = 0xAE;
		/// <summary>
		/// The _1 set repeats the MCP24AA025 addresses 0x53, 0xA6 and 0xA7.
		/// </summary>
		public static int I2C_DEV_ADDR_1 = 0x53;
		public static int I2C_DEV_READ_ADDR_1 = 0xA7;
		public static int I2C_DEV_WRITE_ADDR_1 = 0xA6;
	}
	public static class MCP4561_103E_MS

    {
		/// <summary>
		/// Device ADDR (7bit)
		/// </summary>
		public static int I2C_DEV_ADDR = 0x2E;
		public static int I2C_DEV_WRITE_ADDR = 0x5C;
		public static int I2C_DEV_READ_ADDR = 0x5D;

		public static int I2C_OUTPUT_PORT_ADDR = 0x00;
	}

	#region  Data Command Packet

	public static class DataPacket
	{
		/// <summary>
		/// Byte 0 is the device address, byte 1 the address type, bytes 2 and 3 the memory address
		/// high then low, and bytes 4 and 5 the first two data bytes; any further bytes stay zero.
		/// packetLength must be at least 6 and data must hold two bytes, or an
		/// IndexOutOfRangeException is thrown. With SIXTEEN, memAddr 0x1234 gives 0x12, 0x34. ZERO
		/// and EIGHT write 0x00 and the low byte only, so 0x1234 becomes 0x00, 0x34. Any other type
		/// leaves bytes 2 and 3 zero.
		/// </summary>
		public static byte[] Create(int devAddr, AddrType type, int memAddr, byte[] data, int packetLength)
		{
			byte[] packet = new byte[packetLength];
			packet[0] = (byte)devAddr;
			packet[1] = (byte)type;

			switch (type)
			{
				case AddrType.ZERO:
				case AddrType.EIGHT:
					packet[2] = 0x00;
					packet[3] = (byte)memAddr;
					break;

				case AddrType.SIXTEEN:
					packet[2] = (byte)(memAddr >> 8);
					packet[3] = (byte)memAddr;
					break;
			}

			packet[4] = data[0];
			packet[5] = data[1];
			return packet;
		}
	}

    #endregion
}
