// Stands in for the program's side of the serial line, whose port Windows finds through WMI (absent on Mono):
// opens the named port into SerialPortHelper.sp as initMicroController does once WMI has named it, then sends
// each command given through the project's SerialPortHelper.Write_Command and prints its reply.
using System;
using System.IO.Ports;
using Dorvetec.Trinethra.DeviceManager.Serial;

namespace SerialBoard
{
    public static class Host
    {
        public static void Run(string portName, string[] commands)
        {
            SerialPortHelper.sp = new SerialPort();
            SerialPortHelper.sp.PortName = portName;
            SerialPortHelper.sp.Open();
            SerialPortHelper.sp.BaudRate = 9600;
            SerialPortHelper.sp.RtsEnable = true;
            SerialPortHelper.sp.ReadTimeout = 1000;
            foreach (string command in commands)
            {
                Console.WriteLine(command + "=" + SerialPortHelper.Write_Command(command, new byte[5]));
            }
            SerialPortHelper.sp.Close();
        }
    }
}
