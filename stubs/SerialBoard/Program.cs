// Stands in for the device's microcontroller board on the serial port: reads 8-byte command frames
// (3 ASCII command characters + 5 payload bytes) and answers each with one byte, '1' when the firmware
// knows the command (the codes of Commands and HIDReports), '0' (wrong command) otherwise.
using System;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Text;
using Dorvetec.Trinethra.DeviceManager;
using Dorvetec.Trinethra.DeviceManager.HID;

namespace SerialBoard
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length > 1 && args[0] == "--host")
            {
                Host.Run(args[1], args.Skip(2).ToArray());
                return;
            }
            var known = new[] { typeof(Commands), typeof(HIDReports) }
                .SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Static))
                .Where(f => f.FieldType == typeof(string))
                .Select(f => (string)f.GetValue(null))
                .ToList();
            using (var port = new SerialPort(args[0], args.Length > 1 ? int.Parse(args[1]) : 9600))
            {
                port.ReadTimeout = SerialPort.InfiniteTimeout;
                port.Open();
                Console.WriteLine("READY " + args[0]);
                var frame = new byte[8];
                while (true)
                {
                    int read = 0;
                    while (read < frame.Length)
                    {
                        read += port.Read(frame, read, frame.Length - read);
                    }
                    string command = Encoding.ASCII.GetString(frame, 0, 3);
                    bool accepted = known.Contains(command);
                    port.Write(new[] { (byte)(accepted ? '1' : '0') }, 0, 1);
                    Console.WriteLine(command + (accepted ? " 1" : " 0"));
                }
            }
        }
    }
}
