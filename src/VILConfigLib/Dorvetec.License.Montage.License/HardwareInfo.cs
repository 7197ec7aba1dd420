/*
 * Reads the serial number of the first baseboard reported by the WMI class Win32_BaseBoard, which
 * is used as the workstation identifier. Returns an empty string when no board is listed or the
 * query throws.
 */
using Microsoft.Win32;
using System;
using System.Management;

namespace Dorvetec.License.Montage.License
{
    public class HardwareInfo
    {
        public static String GetMotherboardID()
        {
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select SerialNumber From Win32_BaseBoard");
                ManagementObjectCollection win32_BaseBoard = searcher.Get();
                string ly = string.Empty;
                foreach (ManagementObject share in win32_BaseBoard)
                {
                    // Only the first result is used. A null SerialNumber throws inside the try, so
                    // it also yields an empty string.
                    ly = share["SerialNumber"].ToString();
                    break;
                }

                return ly;
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
