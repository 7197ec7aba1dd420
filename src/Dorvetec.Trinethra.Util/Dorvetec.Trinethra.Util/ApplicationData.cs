/*
 * Holds process-wide application state as static members that any code can read or overwrite:
 * device and license status, product selection, the current patient, capture results and numeric
 * device settings. Nothing here loads or checks values. Each member keeps whatever was last
 * assigned, and the property wrappers over private fields add nothing beyond a plain get and set.
 */
using Dorvetec.Trinethra.Com;
using System;
using System.Collections.Generic;

namespace Dorvetec.Trinethra.Util
{
    /// <summary>
    /// Being static, one copy of every value is shared by all callers in the process and lasts
    /// until the process ends, so a value set in one place stays visible everywhere until it is
    /// overwritten.
    /// </summary>
    public static class ApplicationData
    {
        private static bool isDeviceConnected;
        private static bool isOem;
        private static bool isPlayerOpen;
        private static int cameraResult;
        /// <summary>
        /// Typed as object, so readers must cast to whatever type the writer stored; null means no
        /// patient has been assigned yet.
        /// </summary>
        private static object currentPatient;
        /// <summary>
        /// Starts as an empty string rather than null, so string checks on it work before any
        /// capture has happened.
        /// </summary>
        public static string capturedImagePath = "";
        public static Exception ThreadException;
        public static Dictionary<string, string> ImageMetaData;
        public static DateTime AppLaunchTime;
        public static bool IsDeviceConnected
        {
            get
            {
                return isDeviceConnected;
            }

            set
            {
                isDeviceConnected = value;
            }
        }

        public static bool IsOem
        {
            get
            {
                return isOem;
            }

            set
            {
                isOem = value;
            }
        }

        /// <summary>
        /// Also typed as object, so readers must know and cast to the type the writer stored.
        /// </summary>
        public static object CurrentDeviceData { get; set; }
        public static string ProductCode { get; set; }
        public static string TempProductCode { get; set; }
        public static LicenseType CurrentLicense { get; set; }
        public static bool IsPlayerOpen
        {
            get
            {
                return isPlayerOpen;
            }

            set
            {
                isPlayerOpen = value;
            }
        }
        public static int ImagePreviewDuration { get; set; }
        public static int CameraResult
        {
            get
            {
                return cameraResult;
            }

            set
            {
                cameraResult = value;
            }
        }

        public static bool IsUnitTestPassed = false;
        public static bool TeleSoftwareUpgradeAvailable = false;

        public static string meibomianGlandCaptureMode { get; set; }

        /// <summary>
        /// All of these numeric settings start at 0 and stay 0 until other code assigns them, so a
        /// reader cannot tell a real 0 from a value that was never set.
        /// </summary>
        public static int Intensity_ApertureHome_whiteLight = 0;
        public static int Intensity_ApertureHome_whiteLight_min = 0;
        public static int Intensity_ApertureHome_whiteLight_max = 0;
        public static int Intensity_blueLight_default = 0;
        public static int Intensity_blueLight_default_min = 0;
        public static int Intensity_blueLight_default_max = 0;
        public static int Default_Focus_Value = 0;
        public static int Focus_Value_min = 0;
        public static int Focus_Value_max = 0;
        public static int sftX = 0;
        public static int sftY = 0;
        public static int Switch2HOME = 0;
        public static int Originalbacklash = 0;
        public static bool NVRAMreadOnce = false;           /*  To check whether the NVRAM Loading is done already */
        public static int XposMask_Global = 0;
        public static int YposMask_Global = 0;
        public static Double RenderWidth_Global = 0;
        public static Double RenderHeight_Global = 0;

        public static object CurrentPatient
        {
            get
            {
                return currentPatient;
            }

            set
            {
                currentPatient = value;
            }
        }

        public static CustomPreSet AppliedCustomPreSet { get; set; }
    }
}
