/*
 * Tracks whether the imaging device is attached by watching Windows Plug and Play through WMI, and
 * reports changes through a callback: 111 for connected, 100 for disconnected. SetHandler stores
 * the camera and optional board ID fragments, starts a removal watcher and an insertion watcher on
 * Win32_PnPEntity, stores the callback, and then runs one full scan. With a board ID the device
 * counts as connected only when both camera and board have been seen; without one, the camera
 * alone decides. All state is static and shared by the watcher callbacks and the scan.
 */
using System;
using System.Management;
using Dorvetec.Trinethra.Loging;
namespace Dorvetec.Trinethra.DeviceManager.USB
{

    public static class Sniffer
    {
        /// <summary>
        /// isCameraConnected and isBoardConnected are read and written only on the paths taken when
        /// a board ID is set.
        /// </summary>
        private static bool isCameraConnected = false;
        private static bool isBoardConnected = false;
        private static bool isDeviceConnected = false;
        private static bool isCameraReady = false;
        private static string cameraVidPid = "";
        private static string boardVidPid = "";

        /// <summary>
        /// Both setup methods assign their watcher here, so after SetHandler it holds the insertion
        /// watcher.
        /// </summary>
        private static ManagementEventWatcher w = null;
        private static Action<int> notification = null;
        /// <summary>
        /// A non-null VidPid needs at least two entries: [0] the camera fragment, [1] the board
        /// fragment or null. A null VidPid keeps the fragments from an earlier call. The callback
        /// is stored before SniffForDevice, which calls it on every path.
        /// </summary>
        public static void SetHandler(Action<int> deviceNotifcation, string[] VidPid)
        {

            if (VidPid != null)
            {
                cameraVidPid = VidPid[0];
                if (VidPid[1] != null)
                {
                    boardVidPid = VidPid[1];
                }
                else
                {
                    boardVidPid = null;
                }
            }

            SetRemoveHandler();
            SetInsertHandler();
            notification = deviceNotifcation;
            SniffForDevice();
        }

        private static void SetRemoveHandler()
        {
            WqlEventQuery query;
            ManagementScope scope = new ManagementScope("root\\CIMV2");
            scope.Options.EnablePrivileges = true;
            try
            {
                query = new WqlEventQuery();
                query.EventClassName = "__InstanceDeletionEvent";
                // WITHIN 2 has WMI poll for deletions every two seconds, so a removal can be
                // reported up to about two seconds late.
                query.WithinInterval = new TimeSpan(0, 0, 2);
                query.Condition = "TargetInstance ISA 'Win32_PnPEntity'";
                w = new ManagementEventWatcher(scope, query);
                w.EventArrived += new EventArrivedEventHandler(USBRemoved);
                w.Start();
            }
            catch (Exception)
            {
                if (w != null)
                    w.Stop();
            }
        }

        private static void SetInsertHandler()
        {
            WqlEventQuery query;
            ManagementScope scope = new ManagementScope("root\\CIMV2");
            scope.Options.EnablePrivileges = true;
            try
            {
                query = new WqlEventQuery();
                query.EventClassName = "__InstanceCreationEvent";
                query.WithinInterval = new TimeSpan(0, 0, 2);
                query.Condition = @"TargetInstance ISA 'Win32_PnPEntity'";

                w = new ManagementEventWatcher(scope, query);
                w.EventArrived += new EventArrivedEventHandler(USBAdded);
                w.Start();
            }
            catch (Exception)
            {
                if (w != null)
                    w.Stop();
            }
        }

        private static void USBRemoved(object sender, EventArrivedEventArgs e)
        {
            try
            {
                // Only the removed device is examined.
                ManagementBaseObject instance = (ManagementBaseObject)e.NewEvent["TargetInstance"];
                if (boardVidPid != null)
                {
                    // The loop repeats the same PNPDeviceID check once per property, so the
                    // outcome equals a single check. The camera test comes first, so an ID
                    // containing both fragments clears only the camera flag.
                    foreach (PropertyData Property in instance.Properties)
                    {
                        string pnpId = instance.GetPropertyValue("PNPDeviceID").ToString();
                        if (pnpId.Contains(cameraVidPid))
                        {
                            isCameraConnected = false;
                        }
                        else if (pnpId.Contains(boardVidPid))
                        {
                            isBoardConnected = false;
                        }
                    }
                    // Losing either part marks the device disconnected.
                    if (!isCameraConnected || !isBoardConnected)
                    {
                        isDeviceConnected = false;
                    }
                }
                else
                {
                    foreach (PropertyData Property in instance.Properties)
                    {
                        if (instance.GetPropertyValue("PNPDeviceID").ToString().Contains(cameraVidPid))
                        {
                            isDeviceConnected = false;
                        }
                    }
                }
                // Any removal event while the device is marked disconnected sends 100 again, even
                // one for an unrelated device.
                if (!isDeviceConnected)
                    notification(100);          //sending device status as disconnected
            }
            catch (Exception) { }
        }

        private static void USBAdded(object sender, EventArrivedEventArgs e)
        {
            try
            {
                // An insertion rescans all PnP entities instead of reading the inserted instance.
                using (ManagementObjectSearcher searcher =
            new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity"))
                {
                    var USBDeclist = searcher.Get();
                    if (boardVidPid != null)
                    {
                        // The flags are only set true here; only removal events clear them.
                        foreach (ManagementBaseObject device in USBDeclist)
                        {

                            string pnpId = device.GetPropertyValue("PNPDeviceID").ToString();
                            if (pnpId.Contains(cameraVidPid))
                            {
                                isCameraConnected = true;
                            }
                            else if (pnpId.Contains(boardVidPid))
                            {
                                isBoardConnected = true;
                            }

                        }
                        if (isCameraConnected && isBoardConnected)
                        {
                            isDeviceConnected = true;
                        }
                        else
                        {
                            isDeviceConnected = false;
                        }
                    }
                    else
                    {
                        // With no board, isDeviceConnected is only ever set true here, so a scan
                        // that finds no camera leaves the previous value.
                        foreach (ManagementBaseObject device in USBDeclist)
                        {

                            if (device.GetPropertyValue("PNPDeviceID").ToString().Contains(cameraVidPid))
                            {
                                isDeviceConnected = true;

                            }
                        }
                    }
                }

                // Each insertion event of any device while the device is connected sends 111
                // again.
                if (isDeviceConnected)
                    notification(111);          // device status as connected
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Runs the same scan as USBAdded but always reports a status, 111 or 100; with no board it
        /// stops at the first camera match.
        /// </summary>
        private static void SniffForDevice()
        {
            try
            {
                using (ManagementObjectSearcher searcher =
           new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity"))
                {
                    var USBDeclist = searcher.Get();
                    if (boardVidPid != null)
                    {
                        foreach (ManagementBaseObject device in USBDeclist)
                        {

                            string pnpId = device.GetPropertyValue("PNPDeviceID").ToString();
                            if (pnpId.Contains(cameraVidPid))
                            {
                                isCameraConnected = true;
                            }
                            else if (pnpId.Contains(boardVidPid))
                            {
                                isBoardConnected = true;
                            }

                        }
                        if (isCameraConnected && isBoardConnected)
                        {
                            isDeviceConnected = true;
                        }
                        else
                        {
                            isDeviceConnected = false;
                        }
                    }
                    else
                    {
                        foreach (ManagementBaseObject device in USBDeclist)
                        {

                            if (device.GetPropertyValue("PNPDeviceID").ToString().Contains(cameraVidPid))
                            {
                                isDeviceConnected = true;
                                break;
                            }
                        }
                    }
                }
                if (isDeviceConnected)
                    notification(111);            //sending device status as connected
                else
                    notification(100);            //sending device status as disconnected
            }
            catch (Exception e)
            {
                // On any error the status is reported as 100 and the exception is logged.
                notification(100);            //sending device status as disconnected
                Logger.LogError("Error while checking device connection through sniffer", e);
            }
        }
    }
}
