/*
 * Finds the microcontroller's serial port through WMI and offers static send and receive helpers
 * over it. The port lives in the static field sp, which initMicroController builds and the
 * constructor calls, so GetInstance's first call or any new instance rebuilds it. Each exchange
 * starts with an eight-byte command frame answered by one status byte. The array helpers go on
 * only when that byte is ASCII '1' ("49"); they then stream the data bytes and read a trailing
 * status byte. Errors come back as strings: an exception message, "null" for a closed port, or
 * "false" for a refused command.
 */
using System;
using System.IO.Ports;
using System.Management;
using System.Threading;

namespace Dorvetec.Trinethra.DeviceManager.Serial
{
    public class SerialPortHelper
    {
        #region Peripheral Class
        public static SerialPort sp;
        private static SerialPortHelper _instance = null;
        public static SerialPortHelper GetInstance()
        {
            // The instance is created only on the first call; later calls return the same object.
            if (_instance == null)
            {
                _instance = new SerialPortHelper();
            }
            return _instance;
        }
        /// <summary>
        /// The constructor is public, so each direct construction also rebuilds sp.
        /// </summary>
        public SerialPortHelper()
        {
            initMicroController();
        }

        public static void initMicroController()
        {
            // A new SerialPort replaces sp on every call, even when no device is found.
            sp = new SerialPort();
            ManagementObjectCollection ports;
            bool found = false;
            using (var searcher = new ManagementObjectSearcher("Select * From Win32_SerialPort"))
            {
                //connect through USB 
                ports = searcher.Get();
            }
            foreach (ManagementBaseObject port in ports)
            {
                string name = port.GetPropertyValue("Description").ToString();
                string deviceIdUC = port["PNPDeviceID"].ToString();
                // PNPDeviceID is split on backslash and its middle part on '&'. For example,
                // "USB\VID_2341&PID_0043\X" gives vid "VID_2341" and pid "PID_0043". An ID with no
                // backslash leaves both empty.
                string[] vidpid = deviceIdUC.Split('\\');
                vidpid = vidpid.Length > 1 ? vidpid[1].Split('&') : new string[0];
                string vid = vidpid.Length > 0 ? vidpid[0] : "";
                string pid = vidpid.Length > 1 ? vidpid[1] : "";
                // A port matches on a fixed word in its Description or on an exact vid and pid;
                // the first match wins.
                if (name.Contains("Dorvetec")|| (vid=="VID_2341"&& pid=="PID_0043"))
                {
                    sp.PortName = (port.GetPropertyValue("DeviceID").ToString());
                    found = true;
                    break;
                }
            }
            if (found && sp.PortName != null && sp.PortName != "")
            {
                try
                {
                    // Baud rate, RTS and the 1000 ms read timeout are applied after Open. If Open
                    // throws, sp is closed and disposed and the error goes only to the console.
                    sp.Open();
                    sp.BaudRate = 9600;
                    sp.RtsEnable = true;
                    sp.ReadTimeout = 1000;
                }
                catch (Exception e)
                {
                    sp.Close();
                    sp.Dispose();
                    Console.WriteLine(e.Message);
                }
            }
        }

        /// <summary>
        /// For write only byte command
        /// </summary>
        /// <returns> single byte value, Sucess = '1', Fail = '-1', Wrong-Command = '0'</returns>
        public static string Write_Command(string cmdString, byte[] payload)
        {
            try
            {
                // If no port was opened, IsOpen is false and the method returns "null".
                if (sp.IsOpen)
                {
                    lock (sp)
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
                        sp.Write(Command, 0, 8);
                        byte[] buffer1 = new byte[1];
                        sp.Read(buffer1, 0, 1);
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

        /// <summary>
        /// Sends the first eight bytes of payload and reads no reply; "" means sent. A payload
        /// under eight bytes makes Write throw, and the message is returned.
        /// </summary>
        public static string Write_Command(byte[] payload)
        {
            try
            {
                if (sp.IsOpen)
                {
                    lock (sp)
                    {
                        sp.Write(payload, 0, 8);
                        return "";
                    }
                }

            }
            catch (Exception e)
            {
                return (e.Message);
            }
            return ("null");
        }

        /// <summary>
        /// Read Data Array from microcontroller
        /// </summary>
        /// <param name="cmdString">a 3 byte command</param>
        /// <param name="payload">a 8 byte payload</param>
        /// <param name="buffer">byte array output from peripheral</param>
        /// <param name="length">byte array length</param>
        public static string Read_Data_Array(string cmdString, byte[] payload, ref byte[] buffer, Int16 length)
        {
            try
            {
                lock (sp)
                {
                    // Write_Command takes the lock on sp again. Monitor locks are re-entrant on
                    // the same thread, so this does not block, and the outer lock keeps the data
                    // phase in the same exchange. A closed port makes Write_Command return "null",
                    // which leads to "false" here.
                    if (Write_Command(cmdString, payload) == "49")
                    {
                        byte[] buffer1 = new byte[1];
                        // The number of bytes read is buffer.Length, one byte per read with a 5 ms
                        // pause. A timeout of 1000 ms on any read ends the loop with the exception
                        // message and leaves buffer partly filled.
                        for (int i = 0; i < buffer.Length; i++)
                        {
                            sp.Read(buffer1, 0, 1);
                            buffer[i] = buffer1[0];
                            Thread.Sleep(5);
                        }
                        byte[] testVal = new byte[1];
                        // The byte after the data is returned as its decimal string, for example
                        // "49" for '1'.
                        sp.Read(testVal, 0, 1);

                        return testVal[0].ToString();
                    }
                    return ("false");

                }
            }
            catch (Exception e)
            {
                return (e.Message);
            }
        }

        public static string Write_Data_Array(string cmdString, byte[] payload, byte[] buffer, Int16 length)
        {
            try
            {
                lock (sp)
                {
                    if (Write_Command(cmdString, payload) == "49")
                    {
                        byte[] buffer1 = new byte[1];
                        // Data bytes go out one per Write call with no pause, buffer.Length of
                        // them.
                        for (int i = 0; i < buffer.Length; i++)
                        {
                            buffer1[0] = buffer[i];
                            sp.Write(buffer1, 0, 1);
                        }
                        byte[] testVal = new byte[1];
                        // The trailing status byte is read and returned as a decimal string, as in
                        // Read_Data_Array.
                        sp.Read(testVal, 0, 1);
                        return testVal[0].ToString();
                    }
                    return ("false");
                }
            }
            catch (Exception e)
            {
                return (e.Message);
            }
        }
        #endregion
    }
}
