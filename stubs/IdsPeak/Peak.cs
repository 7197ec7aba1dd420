// Stands in for the IDS peak SDK's entry points (peak.Library, peak.DeviceManager): the one simulated camera of
// Camera.cs is the only device found; it opens once at a time.
using System;
using System.Collections.Generic;

namespace peak
{
    public static class Library
    {
        internal static bool IsInitialized { get; private set; }

        public static void Initialize()
        {
            IsInitialized = true;
        }

        public static void Close()
        {
            IsInitialized = false;
        }
    }

    public class DeviceManager
    {
        private static readonly DeviceManager instance = new DeviceManager();
        private readonly List<DeviceDescriptor> devices = new List<DeviceDescriptor>();

        public static DeviceManager Instance()
        {
            return instance;
        }

        public void Update()
        {
            if (!Library.IsInitialized)
            {
                throw new InvalidOperationException("peak library is not initialized");
            }
            devices.Clear();
            devices.Add(new DeviceDescriptor(core.Camera.Attached));
        }

        public IList<DeviceDescriptor> Devices()
        {
            return devices.AsReadOnly();
        }
    }

    public class DeviceDescriptor
    {
        private readonly core.Camera camera;

        internal DeviceDescriptor(core.Camera camera)
        {
            this.camera = camera;
        }

        public bool IsOpenable()
        {
            return !camera.IsOpen;
        }

        /// <summary>
        /// The access type is ignored, and every call goes straight to camera.Open(). The peak SDK
        /// opens the device with the access that was asked for, such as read-only or exclusive
        /// control.
        /// </summary>
        public core.Device OpenDevice(core.DeviceAccessType accessType)
        {
            return camera.Open();
        }
    }
}
