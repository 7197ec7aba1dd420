/*
 * Wraps one serial port, found through WMI, behind the IPeripheral interface. Connect searches
 * Win32_SerialPort for a fixed USB ID string, opens the match at 19200 baud, and records success
 * in a static flag that Write checks. Open and Close map Connect and Disconnect to return codes.
 * The port and the flag are static, so all instances share them, and the static Write_Command
 * works once Connect has opened the port. Write_Command sends an eight-byte frame and returns the
 * single reply byte as a decimal string.
 */
using System;
using System.IO.Ports;
using System.Management;
using Dorvetec.Trinethra.ImagingApi;

namespace Dorvetec.Trinethra.DeviceManager.Serial
{
    public class Peripheral : IPeripheral
    {
        /// <summary>
        /// Replaced by each Connect call and null until the first one.
        /// </summary>
        public static SerialPort SP;

        private static bool IsConnect;

        public int DataLength
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public int HeaderLength
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public int PacketLength
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public int Close()
        {
            Disconnect();
            return 0;
        }

        public bool Connect()
        {
            try
            {
                SP = new SerialPort();
                IsConnect = false;
                ManagementObjectSearcher serialSearcher = new ManagementObjectSearcher("SELECT * FROM WIN32_SerialPort");
                int nDevices = serialSearcher.Get().Count;
                foreach (ManagementObject item in serialSearcher.Get())
                {
                    // Only the first port whose PNPDeviceID contains the ID string is considered,
                    // because the loop breaks after it either way.
                    if (item["PNPDeviceID"].ToString().Contains("VID_2341&PID_8099&MI"))
                    {
                        SP.PortName = item["DeviceId"].ToString();
                        // A match named COM1 is left unopened, so Connect returns false for it.
                        if (SP.PortName == "COM1" && !string.IsNullOrEmpty(SP.PortName))
                        {
                            break;
                        }
                        else
                        {
                            SP.BaudRate = 19200;
                            SP.ReadTimeout = 5000;
                            SP.RtsEnable = true;
                            // If Open throws, IsConnect stays false and Connect returns false. The
                            // 5000 ms ReadTimeout makes a missing reply raise TimeoutException
                            // after five seconds.
                            SP.Open();
                            IsConnect = true;
                            break;
                        }
                    }
                }
                return IsConnect;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool Disconnect()
        {
            try
            {
                // If Connect never ran, SP is null; the resulting exception is caught and
                // Disconnect returns false.
                if (SP.IsOpen)
                {
                    SP.Close();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public int Open()
        {
            return Connect() ? 0 : -1;
        }

        public int Read(byte[] packet, ref byte[] data)
        {
            // packet is ignored. One byte is read into data[0], blocking until it arrives or
            // ReadTimeout expires, and the exception is not caught here.
            SP.Read(data, 0, 1);
            return 0;
        }

        public int Write(byte[] packet)
        {
            // When not connected nothing is sent, yet 0 is still returned.
            if (IsConnect)
            {
                SP.Write(packet, 0, packet.Length);
            }
            return 0;
        }

        public string BulkRead(byte[] packet)
        {
            throw new NotImplementedException();
        }

        #region Peripheral Class

        /// <summary>
        /// For write only byte command
        /// </summary>
        /// <returns> single byte value, Sucess = '1', Fail = '-1', Wrong-Command = '0'</returns>
        public static string Write_Command(string cmdString, byte[] payload)
        {
            // Bytes 0 to 2 of the frame are the first three characters of cmdString and bytes 3 to
            // 7 are payload[0] to payload[4]; a shorter string or payload throws and the exception
            // message is returned. The reply byte comes back as its decimal value, so an ASCII '1'
            // reads "49". "null" means the port was closed.
            try
            {
                if (SP.IsOpen)
                {
                    // Locking SP keeps each write-then-read exchange whole among callers that also
                    // lock SP, so their replies are not interleaved.
                    lock (SP)
                    {
                        byte[] Command = new byte[8];
                        for (int i = 0; i < 8; i++)
                        {
                            if (i < 3)
                            {
                                Command[i] = Convert.ToByte(cmdString[i]);
                            }
                            else
                                Command[i] = payload[i - 3];
                        }
                        SP.Write(Command, 0, 8);
                        byte[] buffer1 = new byte[1];
                        SP.Read(buffer1, 0, 1);
                        return Convert.ToString(buffer1[0]);
                    }
                }
            }
            catch (Exception e)
            {
                return (e.Message);
            }
            return ("null");
        }

        #endregion
    }
}
