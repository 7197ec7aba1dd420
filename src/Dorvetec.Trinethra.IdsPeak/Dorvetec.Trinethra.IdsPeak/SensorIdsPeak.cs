/*
 * Drives an IDS peak camera through the ISensor and IPeripheral interfaces. Connect initializes
 * the peak library, opens the first openable device with control access, forces RGB8 output and
 * opens the device's first data stream. Set and Get map SensorPRM values onto named nodes of the
 * remote node map, and many setters clamp the input to the node's range first. StartAcquisition
 * queues buffers, locks transport parameters, starts the stream and then the camera, and launches
 * a background GrabFrame loop that turns each finished buffer into a BGRA Bitmap and raises
 * OnFrameArrived. StopAcquisition, Disconnect and Close clear the shared running flag and pause
 * briefly so the loop can see it before buffers are revoked; Close also disposes the device and
 * closes the library, so Connect must run again afterwards.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.ExceptionServices;
using System.IO;

using Dorvetec.Trinethra.ImagingApi;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Util;
using peak.core;
using peak.core.nodes;
using peak.ipl;
using peak.afl;

namespace Dorvetec.Trinethra.IdsPeak
{
    /// <summary>
    /// Class for IDS peak.
    /// </summary>
    public class SensorIdsPeak : ISensor, IPeripheral
    {
        #region Member Variables
        // USB link speed values reported by the camera
        private long SuperSpeed = 500000000;
        private long HighSpeed = 60000000;

        /// <summary>
        /// Relative to the process's current working directory, so it points at a data/UserSet
        /// folder beside that directory. Both methods that save user sets create the folder if it
        /// is missing.
        /// </summary>
        private string userSetPath = ".." + Path.DirectorySeparatorChar + "data" + Path.DirectorySeparatorChar + "UserSet";

        //Device
        private Device device = null;

        /// <summary>
        /// Opened in Connect from the device's first data stream and set to null by DisposeObjects.
        /// StartAcquisition, StopAcquisition and the user-set branches of Set all read through it.
        /// </summary>
        private DataStream dataStream = null;

        /// <summary>
        /// First node map of the remote device. Every property read and write goes through it, so
        /// it is null before Connect and again after Close.
        /// </summary>
        private NodeMap nodeMapRemoteDevice = null;

        //Buffers
        private peak.core.Buffer buffer = null;

        // ipl image class
        private peak.ipl.Image iplImg;

        // mirror class instance
        private ImageTransformer m_mirror = new ImageTransformer();

        // hot pixel class
        private HotpixelCorrection m_hotpixelCorrection = new HotpixelCorrection();

        // AFL features
        private peak.afl.Manager _autoFeatureManager = null;

        /// <summary>
        /// Created by InitCameraHostAutoFeature, and only when the manager reports that a gain
        /// controller is supported.
        /// </summary>
        private peak.afl.Controller _brightnessController = null;

        //Gain.
        private peak.ipl.Gain iplGain = null;

        /// <summary>
        /// Condition of the GrabFrame loop. PauseAcquisition, StopAcquisition, Disconnect and Close
        /// clear it, and most of them then sleep 100 ms so the loop can notice before buffers are
        /// torn down.
        /// </summary>
        private bool running = false;

        /// <summary>
        /// Guards Connect: while it is true, Connect returns 0 without touching the library or the
        /// device.
        /// </summary>
        private bool isCameraOpened = false;

        /// <summary>
        /// Set to true by a successful Connect. While true, GrabFrame flips every converted frame
        /// upside down in software.
        /// </summary>
        private bool isMirroring = false;

        /// <summary>
        /// Connect resets this to false. When it is true, GrabFrame runs hot-pixel detection and
        /// correction on every frame before conversion.
        /// </summary>
        private bool isHotPixel = false;

        /// <summary>
        /// LoadUserSet sets width, height and bufferSize together for the selected preset.
        /// GrabFrame recomputes stride for every frame.
        /// </summary>
        private int width;

        private int height;

        private int stride;

        private int bufferSize;

        private Bitmap image = null;

        /// <summary>
        /// LoadUserSet reallocates this at three bytes per pixel. For example, a 2000×1500 preset
        /// gives 9,000,000 bytes.
        /// </summary>
        private byte[] image_bytes;

        /// <summary>
        /// Maps preset names to .cset paths. Every Connect that gets as far as the data stream
        /// appends the full set again, and SaveUserSet stops at the first matching key, so the
        /// repeated entries do not change which file is used.
        /// </summary>
        List<KeyValuePair<string, string>> UserSettingsFilePath = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Held only while LoadUserSet runs from Set, so two user-set loads cannot interleave on
        /// the node map.
        /// </summary>
        private readonly object _cameraLock = new object();

        /// <summary>
        /// GrabFrame holds this for its whole loop. A loop started by a later StartAcquisition
        /// therefore waits until the previous loop has exited.
        /// </summary>
        private readonly object _grabLock = new object();

        /// <summary>
        /// StartAcquisition replaces this source and its token each time. GrabFrame compares the
        /// token it captured with the current field and exits once a newer acquisition has started.
        /// </summary>
        private CancellationTokenSource liveFramesCtsource;

        private CancellationToken liveFramesCtoken;
        #endregion

        #region Events
        public event EventHandler NotificationEvent;

        //Event for frame arrived.
        private event EventHandler onFrame;

        /// <summary>
        /// GrabFrame raises the event on the grab thread, passing the Bitmap as sender and null as
        /// the event args. The bitmap is disposed as soon as the handlers return, so a handler that
        /// needs the pixels later must copy them.
        /// </summary>
        public event EventHandler OnFrameArrived
        {
            add
            {
                this.onFrame += value;
            }
            remove
            {
                this.onFrame -= value;
                this.onFrame = null;
            }
        }

        #endregion

        #region Member Methods

        /// <summary>
        /// Connect to camera.
        ///
        /// <returns>
        /// <para>
        /// -1 - Error while connecting camera
        /// </para>0 - Camera successfully connected.
        /// </returns>
        /// </summary>
        public int Connect()
        {
            // Any exception from library init, enumeration or opening ends here: Connect returns
            // -1 and the camera is marked closed.
            try
            {
                // An already open camera is left as it is, and Connect returns 0.
                if (!this.isCameraOpened)
                {
                    // The library must be initialized before the device manager is used. Each
                    // early -1 return below, except the no-data-stream case, closes it again.
                    peak.Library.Initialize();

                    //Check for camera connection available.
                    peak.DeviceManager deviceManager_instance = peak.DeviceManager.Instance();
                    // Update rescans the bus, so Devices() lists the cameras attached now rather
                    // than at an earlier scan.
                    deviceManager_instance.Update();

                    //If camera is not connected.
                    if (!deviceManager_instance.Devices().Any())
                    {
                        this.isCameraOpened = false;
                        peak.Library.Close();
                        Logger.LogInfo("No camera found");
                        return -1;
                    }

                    //Get the device count.
                    int device_count = deviceManager_instance.Devices().Count();

                    //If camera is connected, try to open with camera
                    for (int i = 0; i < device_count; i++)
                    {
                        // check if device is ready to open (e.g. it is not already opened exclusively by someone else)
                        if (deviceManager_instance.Devices()[i].IsOpenable())
                        {
                            // The first openable device wins and the loop stops there. Control
                            // access is enough to read and write nodes and to open a data stream.
                            this.device = deviceManager_instance.Devices()[i].OpenDevice(DeviceAccessType.Control);
                            this.nodeMapRemoteDevice = this.device.RemoteDevice().NodeMaps()[0];
                            this.isCameraOpened = true;
                            break;
                        }
                        else
                        {
                            // The method gives up only when the last device is also not openable.
                            // With three busy devices, the check succeeds at i == 2 and Connect
                            // returns -1; device is still null at that point, so Dispose is
                            // skipped.
                            if (i == (device_count - 1))
                            {
                                //Camera device not openable.
                                this.isCameraOpened = false;
                                this.device?.Dispose();
                                peak.Library.Close();
                                Logger.LogInfo("Camera could not be openend");
                                return -1;
                            }
                        }
                    }

                    if (device != null)
                    {
                        //Get the current pixel format.
                        string currentpixelformat = nodeMapRemoteDevice
                            .FindNode<EnumerationNode>("PixelFormat").CurrentEntry().SymbolicValue();

                        // Forces RGB8 on every connect, whatever format the camera held before.
                        // This matches the three bytes per pixel that LoadUserSet sizes its
                        // buffers for.
                        nodeMapRemoteDevice.FindNode<EnumerationNode>("PixelFormat").SetCurrentEntry("RGB8");

                        //Get the available datastreams.
                        var datastreams = device.DataStreams();
                        // A device without a data stream cannot deliver frames, so Connect returns
                        // -1 at this point.
                        if (!datastreams.Any())
                        {
                            Logger.LogInfo("Camera has no DataStream");
                            return -1;
                        }

                        //Use first open the dataStream.
                        this.dataStream = datastreams[0].OpenDataStream();

                        // A failure in this block is logged and clears isCameraOpened, but Connect
                        // still falls through to return 0.
                        try
                        {
                            this.AddUserSettingsFilePaths();

                            // NONE is turned into VANTAGE_DIGITAL. Any other preset already
                            // applied is kept.
                            if (ApplicationData.AppliedCustomPreSet == CustomPreSet.NONE)
                            {
                                ApplicationData.AppliedCustomPreSet = CustomPreSet.VANTAGE_DIGITAL;
                            }
                        }
                        catch (Exception ex)
                        {
                            this.isCameraOpened = false;
                            Logger.LogError("Error on setting UserSet on camera connect", ex);
                        }
                        // These flags are reset on every fresh open: acquisition is stopped,
                        // software mirroring is on and hot-pixel correction is off.
                        this.running = false;
                        this.isMirroring = true;
                        this.isHotPixel = false;
                    }
                }
            }
            catch (Exception ex)
            {
                this.isCameraOpened = false;
                Logger.LogError("Error on connecting camera", ex);
                return -1;
            }
            // Returns 0 both after a fresh open and when the camera was already open.
            return 0;
        }

        private void InitCameraHostAutoFeature()
        {
            // Every failure is logged and swallowed. The method returns nothing, so a caller
            // cannot tell whether auto gain was configured.
            try
            {
                //getting values from app.config
                double gainMin = Convert.ToDouble(ConfigurationManager.AppSettings.Get("AnalogGainMin"));
                // A missing key yields a null string, which Convert turns into 0. Non-numeric text
                // throws and ends in the catch. Parsing uses the current culture, so the decimal
                // separator in app.config has to match it.
                double gainMax = Convert.ToDouble(ConfigurationManager.AppSettings.Get("AnalogGainMax"));
                int skipFrames = Convert.ToInt32(ConfigurationManager.AppSettings.Get("SkipFrames"));
                int percentile = Convert.ToInt32(ConfigurationManager.AppSettings.Get("AutoPercentile"));
                int target = Convert.ToInt32(ConfigurationManager.AppSettings.Get("AutoTarget"));
                int tolerance = Convert.ToInt32(ConfigurationManager.AppSettings.Get("AutoTolerance"));

                // The selector is set only when the camera has it, so that the gain limits below
                // act on the analog gain.
                if (nodeMapRemoteDevice.HasNode("GainSelector"))
                {
                    nodeMapRemoteDevice.FindNode<EnumerationNode>("GainSelector");
                    nodeMapRemoteDevice.FindNode<EnumerationNode>("GainSelector").SetCurrentEntry("AnalogAll");
                }

                // Initialize AFL if not done before
                peak.afl.Library.Init();

                // Create auto feature manager for device
                _autoFeatureManager = new peak.afl.Manager(nodeMapRemoteDevice);

                // Initialize gain
                iplGain = new peak.ipl.Gain();
                // The ipl gain object is handed to the manager, and the field keeps a reference to
                // it for as long as the manager uses it.
                _autoFeatureManager.SetGainIPL(iplGain);

                // Check for brightness controller
                if (_autoFeatureManager.IsControllerSupported(peak_afl_controllerType.peak_afl_controllerType_Gain))
                {
                    _brightnessController = _autoFeatureManager.CreateController(
                        peak_afl_controllerType.peak_afl_controllerType_Gain);
                }

                // Each option is written only when the controller reports support for it;
                // unsupported options keep the controller's defaults.
                if (_brightnessController.IsAlgorithmSupported())
                    _brightnessController.SetBrightnessAlgorithm(
                        peak_afl_controller_brightness_algorithm.peak_afl_controller_brightness_algorithm_Default);

                if (_brightnessController.IsGainLimitSupported())
                {
                    // The current limit struct is read first and only min and max are replaced, so
                    // any other fields keep the values the controller reported.
                    peak_afl_double_limit gainLimits = _brightnessController.GetGainAnalogLimit();

                    gainLimits.min = gainMin;
                    gainLimits.max = gainMax;
                    _brightnessController.SetGainAnalogLimit(gainLimits);
                }

                // The int settings are cast to uint unchecked. A configured -1 would therefore
                // become 4294967295.
                if (_brightnessController.IsSkipFramesSupported())
                    _brightnessController.SetSkipFrames((uint)skipFrames);

                if (_brightnessController.IsAutoPercentileSupported())
                    _brightnessController.SetAutoPercentile((double)percentile);

                if (_brightnessController.IsAutoTargetSupported())
                    _brightnessController.SetAutoTarget((uint)target);

                if (_brightnessController.IsAutoToleranceSupported())
                    _brightnessController.SetAutoTolerance((uint)tolerance);

                Logger.LogInfo(string.Format("Host auto gain config params: GainMin: {0}, GainMax: {1}, SkipFrames: {2}, Percentile: {3}, Target: {4}, Tolerance: {5}", gainMin, gainMax, skipFrames, percentile, target, tolerance));
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while initializing the camera host auto features", ex);
            }
        }

        /// <summary>
        /// Sets ReverseX and ReverseY on the camera, flipping the sensor image both horizontally
        /// and vertically. This is separate from the software up-down flip that GrabFrame applies.
        /// </summary>
        private void SetMirroring()
        {
            nodeMapRemoteDevice.FindNode<BooleanNode>("ReverseX").Value();
            nodeMapRemoteDevice.FindNode<BooleanNode>("ReverseX").SetValue(true);

            nodeMapRemoteDevice.FindNode<BooleanNode>("ReverseY").Value();
            nodeMapRemoteDevice.FindNode<BooleanNode>("ReverseY").SetValue(true);
        }



        /// <summary>
        /// Keys are the enum member names produced by ToString, and SaveUserSet compares them with
        /// exact string equality.
        /// </summary>
        private void AddUserSettingsFilePaths()
        {
            // The trailing separator lets each file name be appended directly, for example
            // ../data/UserSet/Custom1.cset where the separator is '/'. This is the same folder as
            // userSetPath.
            string m_filePath = ".." + Path.DirectorySeparatorChar + "data" + Path.DirectorySeparatorChar + "UserSet" + Path.DirectorySeparatorChar;
            // NONE and VANTAGE_DIGITAL point to the same file.
            UserSettingsFilePath.Add(new KeyValuePair<string, string>(CustomPreSet.NONE.ToString(), m_filePath + "VantageDigital.cset"));
            UserSettingsFilePath.Add(new KeyValuePair<string, string>(CustomPreSet.CUSTOM_1.ToString(), m_filePath + "Custom1.cset"));
            UserSettingsFilePath.Add(new KeyValuePair<string, string>(CustomPreSet.CUSTOM_2.ToString(), m_filePath + "Custom2.cset"));
            UserSettingsFilePath.Add(new KeyValuePair<string, string>(CustomPreSet.CUSTOM_3.ToString(), m_filePath + "Custom3.cset"));
            UserSettingsFilePath.Add(new KeyValuePair<string, string>(CustomPreSet.CUSTOM_4.ToString(), m_filePath + "Custom4.cset"));
            UserSettingsFilePath.Add(new KeyValuePair<string, string>(CustomPreSet.OPTIC_DISC.ToString(), m_filePath + "OpticsDisc.cset"));
            UserSettingsFilePath.Add(new KeyValuePair<string, string>(CustomPreSet.CORNEAL_SECTION.ToString(), m_filePath + "CornealSection.cset"));
            UserSettingsFilePath.Add(new KeyValuePair<string, string>(CustomPreSet.PRESET3.ToString(), m_filePath + "Preset3.cset"));
            UserSettingsFilePath.Add(new KeyValuePair<string, string>(CustomPreSet.PRESET4.ToString(), m_filePath + "Preset4.cset"));
            UserSettingsFilePath.Add(new KeyValuePair<string, string>(CustomPreSet.PRESET5.ToString(), m_filePath + "Preset5.cset"));
            UserSettingsFilePath.Add(new KeyValuePair<string, string>(CustomPreSet.VANTAGE_DIGITAL.ToString(), m_filePath + "VantageDigital.cset"));
            UserSettingsFilePath.Add(new KeyValuePair<string, string>(CustomPreSet.FLUOROSCEIN_ANGIOGRAPHY.ToString(), m_filePath + "FA.cset"));
        }


        /// <summary>
        /// Function to load user settings(cset) to camera.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private void LoadUserSet(string value)
        {
            try
            {
                // Without a node map the call only logs and returns. The sizes and byte buffer
                // keep their previous values.
                if (nodeMapRemoteDevice == null)
                {
                    Logger.LogInfo("nodeMapRemoteDevice is null in LoadUserSet function");
                    return;
                }
                // Both names for the angiography preset select camera slot UserSet1 and the
                // high-resolution capture size. Any other string, including an unknown one,
                // selects UserSet0 and the standard size.
                if (value == CustomPreSet.FLUOROSCEIN_ANGIOGRAPHY.ToString() || value == CustomPreSet.FA.ToString())
                {
                    nodeMapRemoteDevice.FindNode<EnumerationNode>("UserSetSelector").SetCurrentEntry("UserSet1");
                    this.image_bytes = new byte[ImageBuffers.CaptureWidthHighRes * ImageBuffers.CaptureHeightHighRes * 3];
                    this.width = ImageBuffers.CaptureWidthHighRes;
                    this.height = ImageBuffers.CaptureHeightHighRes;
                    this.bufferSize = ImageBuffers.CaptureWidthHighRes * ImageBuffers.CaptureHeightHighRes * 3;
                }
                else
                {
                    nodeMapRemoteDevice.FindNode<EnumerationNode>("UserSetSelector").SetCurrentEntry("UserSet0");
                    this.image_bytes = new byte[ImageBuffers.CaptureWidth * ImageBuffers.CaptureHeight * 3];
                    this.width = ImageBuffers.CaptureWidth;
                    this.height = ImageBuffers.CaptureHeight;
                    // The standard branch takes bufferSize from LiveBufferSize instead of
                    // computing width × height × 3 as the other branch does.
                    this.bufferSize = ImageBuffers.LiveBufferSize;
                }

                // The load runs only after the selector is set, because the selector decides which
                // slot is loaded. WaitUntilDone blocks until the camera has applied the set, so a
                // restart by the caller sees the new settings.
                nodeMapRemoteDevice.FindNode<CommandNode>("UserSetLoad").Execute();
                nodeMapRemoteDevice.FindNode<CommandNode>("UserSetLoad").WaitUntilDone();
            }
            catch (AccessViolationException e)
            {
                // Together with the HandleProcessCorruptedStateExceptions attribute, this lets an
                // access violation from native code land here on .NET Framework. The exception is
                // stored in ApplicationData.ThreadException for other code to pick up.
                ApplicationData.ThreadException = e;
                Logger.LogError("AccessViolationException during loading of camera user set", e);
            }
            catch (Exception e)
            {
                ApplicationData.ThreadException = e;
                Logger.LogError("Error during loading of camera user set", e);
            }
        }

        
        /// <summary>
        /// Function to save user set(read4camera.cset) to file.
        /// </summary>
        private void SaveUserSet2File()
        {
            // Writes the whole current node map to Read4camera.cset in userSetPath, creating the
            // folder first if needed. Errors are only logged.
            try
            {
                if (!System.IO.Directory.Exists(userSetPath))
                {
                    System.IO.Directory.CreateDirectory(userSetPath);
                }
                string userSetFile = userSetPath + System.IO.Path.DirectorySeparatorChar + "Read4camera.cset";
                nodeMapRemoteDevice.StoreToFile(userSetFile);
            }
            catch (Exception e)
            {
                Logger.LogError("Error during loading of camera user set", e);
            }
        }

        /// <summary>
        /// Function to save the CSET settings to camera
        /// </summary>
        private int SaveUserSet2Camera(string value)
        {
            try
            {
                int result = 0;
                // "FA" saves the angiography preset. "STANDARD_FUNDUS" and any other string save
                // the VANTAGE_DIGITAL preset.
                switch (value)
                {
                    case "STANDARD_FUNDUS":
                        result = SaveUserSet(CustomPreSet.VANTAGE_DIGITAL.ToString());
                        Logger.LogInfo("STANDARD_FUNDUS camera User set calibrated successfully ");
                        break;
                    case "FA":
                        result = SaveUserSet(CustomPreSet.FLUOROSCEIN_ANGIOGRAPHY.ToString());
                        Logger.LogInfo("FA camera User set calibrated successfully ");
                        break;
                    default:
                        result = SaveUserSet(CustomPreSet.VANTAGE_DIGITAL.ToString());
                        Logger.LogInfo("STANDARD_FUNDUS camera User set calibrated successfully ");
                        break;
                }
                // Passes SaveUserSet's code through unchanged: 0 on success, -2 when the preset is
                // not listed, -1 on error.
                return result;


            }
            catch (Exception e)
            {
                Logger.LogError("Error while saving CSET files to camera", e);
                return -1;
            }
        }

        /// <summary>
        /// Function to load the cset file of a preset to camera and save it as camera user set.
        /// </summary>
        /// <param name="selectedUserSet">Preset name.</param>
        /// <returns>0 - On success, -2 - Preset not found, -1 - On error.</returns>
        private int SaveUserSet(string selectedUserSet)
        {
            try
            {
                if (!System.IO.Directory.Exists(userSetPath))
                {
                    System.IO.Directory.CreateDirectory(userSetPath);
                }
                string userSetFile = userSetPath + System.IO.Path.DirectorySeparatorChar + "Read4camera.cset";
                // An empty list, as when Connect has not reached AddUserSettingsFilePaths, returns
                // -2 without touching the camera.
                if (UserSettingsFilePath != null && UserSettingsFilePath.Count > 0)
                {
                    for (int i = 0; i <= UserSettingsFilePath.Count - 1; i++)
                    {
                        string key = UserSettingsFilePath[i].Key.ToString();
                        if (key == selectedUserSet)
                        {

                            userSetFile = UserSettingsFilePath[i].Value.ToString();
                            Logger.LogInfo("File path: " + userSetFile);
                            // Loading the file applies its settings to the running camera. The
                            // steps below then store those live settings into a persistent slot.
                            nodeMapRemoteDevice.LoadFromFile(userSetFile);
                            Logger.LogInfo("Loaded user settings from file to camera");
                            // Uses the same slot choice as LoadUserSet: the angiography preset
                            // goes to UserSet1 and everything else to UserSet0, so a later load
                            // finds what was saved here.
                            if (key == CustomPreSet.FLUOROSCEIN_ANGIOGRAPHY.ToString())
                            {
                                nodeMapRemoteDevice.FindNode<EnumerationNode>("UserSetSelector").SetCurrentEntry("UserSet1");
                            }
                            else
                            {
                                nodeMapRemoteDevice.FindNode<EnumerationNode>("UserSetSelector").SetCurrentEntry("UserSet0");
                            }

                            // WaitUntilDone makes the method return only after the camera has
                            // finished writing the slot.
                            nodeMapRemoteDevice.FindNode<CommandNode>("UserSetSave").Execute();
                            nodeMapRemoteDevice.FindNode<CommandNode>("UserSetSave").WaitUntilDone();
                            return 0;
                        }
                    }
                    return -2;
                }
                return -2;
            }
            catch (Exception e)
            {
                // A missing .cset file, a file the camera rejects, or a failed node access all end
                // here with -1.
                Logger.LogError("Error during loading of camera user set: " + selectedUserSet, e);
                return -1;
            }
        }

        /// <summary>
        /// Disconnect function to close camera device
        /// by releasing all object memory.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                // Clearing the flag and sleeping gives the grab loop time to stop before
                // CloseDevice kills its wait and revokes buffers. Unlike Close, this does not
                // dispose the device or close the library.
                running = false;
                Thread.Sleep(100);
                CloseDevice();
                liveFramesCtsource.Dispose();
            }
            catch (Exception e)
            {
                this.isCameraOpened = false;
                Logger.LogError("Error on camera disconnetion: ", e);
            }
        }

        /// <summary>
        /// Get the specified camera properties from camera.
        /// </summary>
        /// <param name="property">Camera Property to be queried from camera.</param>
        /// <param name="param">Input parameter value</param>
        /// <param name="value">Output parameter value</param>
        /// <returns>0 - On success. On failure error code returned.</returns>
        public int Get(SensorPRM property, object param, out object value)
        {
            // Unhandled properties leave value null and still return 0. Most getters catch their
            // own errors and return fallbacks, so -1 comes mainly from the digital gain getters,
            // which do not catch.
            value = null;
            try
            {
                switch (property)
                {
                    case SensorPRM.USB_SPEED:
                        // The USB version is returned as a boxed int, not as the enum.
                        value = this.GetUSBSpeed();
                        break;
                    case SensorPRM.FRAMERATE:
                        value = this.GetFramerate();
                        break;
                    case SensorPRM.EXPOSURE:
                        value = this.GetExposure();
                        break;
                    case SensorPRM.ANALOG_GAIN:
                        value = this.GetAnalogGain();
                        break;
                    case SensorPRM.DIGITAL_RED_GAIN:
                        value = this.GetRedGain();
                        break;
                    case SensorPRM.DIGITAL_BLUE_GAIN:
                        value = this.GetBlueGain();
                        break;
                    case SensorPRM.DIGITAL_GREEN_GAIN:
                        value = this.GetGreenGain();
                        break;
                    case SensorPRM.DIGITAL_GAIN_ALL:
                        value = this.GetDigitalGain();
                        break;
                    case SensorPRM.GAMMA:
                        value = this.GetGamma();
                        break;
                    case SensorPRM.BRIGHTNESS_AUTO_PERCENTILE:
                        value = this.GetBrightnessAutoPercentile();
                        break;
                    case SensorPRM.BRIGHTNESS_AUTO_TARGET:
                        value = this.GetBrightnessAutoTarget();
                        break;
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error on getting camera parameters: " + property.ToString(), e);
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Frames reach callers only through OnFrameArrived. This returns default(T), which is null
        /// for reference types.
        /// </summary>
        public T GetFrame<T>()
        {
            // No need to be implemented for camera.
            return default(T);
        }

        public int Open()
        {
            // No need to be implemented for camera.
            return 0;
        }

        /// <summary>
        /// Only the grab loop stops here, after its current wait of up to 1000 ms. The stream and
        /// camera keep acquiring, so the next StartAcquisition skips setup and just starts a new
        /// loop.
        /// </summary>
        public void PauseAcquisition()
        {
            this.running = false;
        }

        public int Read(byte[] packet, ref byte[] data)
        {
            // No need to be implemented for camera.
            return 0;
        }

        /// <summary>
        /// Set the camera property to camera.
        /// </summary>
        /// <param name="property">Camera Property to set to camera.</param>
        /// <param name="value">value to set at camera.</param>
        /// <returns>0 - Value set successfully</returns>
        public int Set(SensorPRM property, object value)
        {
            // The private setters log and return -1 themselves, but that code is not passed on.
            // Callers get 0 unless an exception reaches this method's catch, for example from
            // Convert or from a null dataStream.
            try
            {
                switch (property)
                {
                    case SensorPRM.FRAMERATE:
                        this.SetFrameRate(Convert.ToDouble(value));
                        break;
                    case SensorPRM.EXPOSURE:
                        this.SetExposure(Convert.ToDouble(value));
                        break;
                    case SensorPRM.ANALOG_GAIN:
                        this.SetAnalogGain(Convert.ToDouble(value));
                        break;
                    case SensorPRM.DIGITAL_RED_GAIN:
                        this.SetRedGain(Convert.ToDouble(value));
                        break;
                    case SensorPRM.DIGITAL_GREEN_GAIN:
                        this.SetGreenGain(Convert.ToDouble(value));
                        break;
                    case SensorPRM.DIGITAL_BLUE_GAIN:
                        this.SetBlueGain(Convert.ToDouble(value));
                        break;
                    case SensorPRM.GAMMA:
                        this.SetGamma(Convert.ToDouble(value));
                        break;
                    case SensorPRM.LOAD_USERSET:
                        // Acquisition is paused around the load so buffers are not in use while
                        // the camera reconfigures, and it is resumed only if it was running
                        // before.
                        bool wasGrabbing = false;
                        if (this.dataStream.IsGrabbing())
                        {
                            this.StopAcquisition();
                            wasGrabbing = true;
                        }

                        //protect camera using smart multi-threading
                        if (value != null)
                        {
                            lock (_cameraLock)
                            {
                                // Accepts either an enum value or a string, because LoadUserSet
                                // compares the ToString result with preset names.
                                LoadUserSet(value.ToString());
                            }
                        }

                        // The 500 ms settle also runs when acquisition was not active.
                        Thread.Sleep(500);
                        // Restarting reallocates buffers from the new PayloadSize, which covers
                        // presets with a different resolution.
                        if(wasGrabbing) this.StartAcquisition();

                        break;
                    case SensorPRM.SAVE_USER_SET_2_CAMERA:
                        bool wasGrabbing1 = false;
                        if (this.dataStream.IsGrabbing())
                        {
                            this.StopAcquisition();
                            wasGrabbing1 = true;
                        }
                        // A null value throws here. The catch then returns -1 and acquisition
                        // stays stopped.
                        int saveResponse =  SaveUserSet2Camera(value.ToString());
                        Thread.Sleep(500);
                        if(wasGrabbing1) this.StartAcquisition();
                        return saveResponse;
                    case SensorPRM.BINNING:
                        // SetBinning stops and restarts acquisition on its own, based on the
                        // running flag.
                        SetBinning(Convert.ToInt32(value));
                        break;
                    case SensorPRM.DIGITAL_GAIN_ALL:
                        this.SetDigitalGain(Convert.ToDouble(value));
                        break;
                    case SensorPRM.AUTO_GAIN:
                        // A direct cast, so a value that is not a bool throws and Set returns -1.
                        this.SetAutoGain((Boolean)value);
                        break;
                    case SensorPRM.BRIGHTNESS_AUTO_PERCENTILE:
                        this.SetBrightnessAutoPercentile(Convert.ToDouble(value));
                        break;
                    case SensorPRM.BRIGHTNESS_AUTO_TARGET:
                        this.SetBrightnessAutoTarget(Convert.ToInt32(value));
                        break;
                    case SensorPRM.BRIGHTNESS_AUTO_TOLERANCE:
                        this.SetBrightnessAutoTolerance(Convert.ToInt32(value));
                        break;
                    case SensorPRM.BLACK_LEVEL:
                        this.SetBlackLevel(Convert.ToDouble(value));
                        break;
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error on setting camera property: " + property.ToString(), e);
                return -1;
            }
            return 0;
        }

        #region Camera Setting Methods

        /// <summary>
        /// Function to start the image grabbing (raw data).
        /// This function will leads to calling GrabFrame
        /// function.
        /// </summary>
        public void StartAcquisition()
        {
            try
            {
                // Setup runs only when a stream exists and is idle. If the stream is already
                // grabbing, as after PauseAcquisition, only a new grab loop is started.
                if (this.dataStream != null && this.dataStream.IsGrabbing() == false)
                {

                    //Function Call to allocate and announce buffers.
                    this.AllocAndAnnounceBuffers();

                    // Lock critical features to prevent them from changing during acquisition
                    this.nodeMapRemoteDevice.FindNode<IntegerNode>("TLParamsLocked").SetValue(1);

                    //Starting the acquisition.
                    this.dataStream.StartAcquisition();

                    // Order matters: buffers are queued and the host stream started before the
                    // camera is told to start, so the first frames have somewhere to land. The
                    // TLParamsLocked lock is released again by StopAcquisition and CloseDevice.
                    this.nodeMapRemoteDevice.FindNode<CommandNode>("AcquisitionStart").Execute();
                    this.nodeMapRemoteDevice.FindNode<CommandNode>("AcquisitionStart").WaitUntilDone();
                }
            }
            catch (Exception ex)
            {
                // A failed start is only logged and stored. The code below still runs, so a grab
                // loop starts anyway.
                Logger.LogError("Exception on start acquisition: " + ex.Message);
                ApplicationData.ThreadException = ex;
            }

            //Now grab frames.
            this.running = true;
            // A fresh token makes any earlier GrabFrame loop leave at its next condition check,
            // because that loop compares its captured token with this field.
            this.liveFramesCtsource = new CancellationTokenSource();
            this.liveFramesCtoken = liveFramesCtsource.Token;
            // GrabFrame runs on a pool thread after a short delay, and StartAcquisition returns
            // without waiting for any frame.
            Task.Factory.StartNew(async () =>
            {
                await Task.Delay(1);
                GrabFrame();
            }, liveFramesCtoken);
        }

        /// <summary>
        /// Stop the image grabbing process.
        /// </summary>
        public void StopAcquisition()
        {
            try
            {
                // The sleep lets the grab loop see the cleared flag before the stream is stopped
                // underneath it.
                this.running = false;
                Thread.Sleep(100);

                if (dataStream.IsGrabbing())
                {
                    dataStream.StopAcquisition();
                }

                // The camera is stopped after the host stream, the reverse of the start order.
                // Unlocking afterwards lets binning, ROI and user sets be changed. Buffers stay
                // announced until the next AllocAndAnnounceBuffers or CloseDevice revokes them.
                nodeMapRemoteDevice.FindNode<CommandNode>("AcquisitionStop").Execute();

                // Unlock parameters after acquisition stop
                nodeMapRemoteDevice.FindNode<IntegerNode>("TLParamsLocked").SetValue(0);
            }
            catch (Exception ex)
            {
                Logger.LogError("Exception on stop acquisition: " + ex.Message);
                ApplicationData.ThreadException = ex;
            }
        }

        #endregion

        #region Read & Write functions

        public int Write(byte[] packet)
        {
            // No need to be implemented for camera.
            return 0;
        }

        /// <summary>
        /// The camera has no packet protocol, so all three lengths are 0.
        /// </summary>
        public int DataLength { get { return 0; } }

        public int HeaderLength { get { return 0; } }

        public int PacketLength { get { return 0; } }

        public string BulkRead(byte[] packet)
        {
            // No need to be implemented for camera.
            return string.Empty;
        }
        #endregion

        public int Close()
        {
            try
            {
                // Once this returns, node map, stream and device are null and the library is
                // closed. Connect must run again before any other call.
                this.running = false;
                this.isCameraOpened = false;
                Thread.Sleep(100);
                //Close the device.
                CloseDevice();
                //Release device memory.
                DisposeObjects();
                //Close the library.
                peak.Library.Close();
                return 0;
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while closing camera", ex);
                return -1;
            }

        }

        /// <summary>
        /// Function called while camera workings to grab images.
        /// </summary>
        private void GrabFrame()
        {
            // The token is captured once at entry. The loop ends when running is cleared or when
            // StartAcquisition has replaced the token. Holding _grabLock around the whole loop
            // keeps a second loop from reading the same stream at the same time.
            CancellationToken token = this.liveFramesCtoken;
            lock (_grabLock)
            while (running && token == this.liveFramesCtoken)
            {
                try
                {
                    // The wait returns a filled buffer or gives up after 1000 ms. An exception
                    // anywhere in an iteration, including one from a wait aborted by KillWait, is
                    // swallowed by the empty catch, and the loop then re-checks its condition.
                    this.buffer = dataStream.WaitForFinishedBuffer(1000);

                    //Pack the buffer filled by camera into ipl image.
                    iplImg = new peak.ipl.Image(
                    (peak.ipl.PixelFormatName)buffer.PixelFormat(),
                    buffer.BasePtr(),
                    buffer.Size(),
                    buffer.Width(),
                    buffer.Height()
                    );

                    // Detection runs again on every frame, on the RGB8 image, before conversion.
                    if (isHotPixel)
                    {
                        //Apply Hot pixel
                        var hotPixelList = m_hotpixelCorrection.Detect(iplImg);
                        iplImg = m_hotpixelCorrection.Correct(iplImg, hotPixelList);
                    }
                    //Convert to display 32 format
                    iplImg = iplImg.ConvertTo(PixelFormatName.BGRA8);

                    // The buffer goes back to the stream only after hot-pixel correction and the
                    // BGRA8 conversion have read from it. If an exception is thrown earlier in the
                    // iteration, this buffer is not requeued.
                    dataStream.QueueBuffer(buffer);

                    // Flips rows in place on the converted BGRA8 image. The left-right order is
                    // not changed.
                    if (isMirroring)
                    {
                        //Apply mirroring.
                        m_mirror.MirrorUpDownInPlace(iplImg);
                    }


                    // Bytes per row of the BGRA8 image, four per pixel. A 1920-pixel-wide frame
                    // gives a stride of 7680.
                    stride = Convert.ToInt32(iplImg.PixelFormat().CalculateStorageSizeOfPixels((UInt64)iplImg.Width()));
                    // This Bitmap constructor uses the supplied pixel memory instead of owning a
                    // copy, so the bitmap is valid only while iplImg and its data live.
                    // Format32bppArgb matches BGRA8's byte order in memory.
                    image = new Bitmap(Convert.ToInt32(iplImg.Width()), Convert.ToInt32(iplImg.Height()), stride, System.Drawing.Imaging.PixelFormat.Format32bppArgb, iplImg.Data());

                    // Handlers run synchronously on the grab thread, and the next buffer is not
                    // waited for until they return. The bitmap is disposed right after this call.
                    onFrame(image, null);


                    //To release the queued image.
                    image.Dispose();
                }
                catch (Exception)
                {
                    //Case for device buffers are revoked MANUALLY
                }
            }
        }

        /// <summary>
        /// Allocate and announce camera buffers(memory).
        /// </summary>
        private bool AllocAndAnnounceBuffers()
        {
            // Old buffers are revoked first, so repeated starts do not keep adding announced
            // buffers. PayloadSize is read fresh, so format, binning or ROI changes made since the
            // last start are reflected.
            try
            {
                //Flush the datastream.
                FlushDataStream();

                //Get the payload size.
                uint payload_size = Convert.ToUInt32(nodeMapRemoteDevice.FindNode<IntegerNode>("PayloadSize").Value());

                //Get the min. buffer count
                uint buffer_count_max = dataStream.NumBuffersAnnouncedMinRequired();

                // Allocate and announce buffers and queue them
                for (int i = 0; i < buffer_count_max; i++)
                {
                    // This local shadows the buffer field, which only GrabFrame assigns. Each
                    // buffer is queued as soon as it is announced, so all of them are ready when
                    // acquisition starts.
                    peak.core.Buffer buffer = dataStream.AllocAndAnnounceBuffer(payload_size, IntPtr.Zero);
                    dataStream.QueueBuffer(buffer);
                }
                SetDataStream(dataStream);
                SetNodemapRemoteDevice(nodeMapRemoteDevice);

                return true;
            }
            catch (Exception e)
            {
                // Failure is reported as false and stored in ApplicationData.ThreadException.
                Logger.LogInfo("Error during allocation of camera buffers", e);
                ApplicationData.ThreadException = e;
                return false;
            }
        }

        /// <summary>
        /// KillWait comes first to wake a GrabFrame call blocked in WaitForFinishedBuffer. The
        /// stream is then stopped and every buffer discarded from the queues, so each announced
        /// buffer can be revoked.
        /// </summary>
        private void FlushDataStream()
        {
            // Flush queue and prepare all buffers for revoking
            this.dataStream.KillWait();
            if (dataStream.IsGrabbing())
                dataStream.StopAcquisition(AcquisitionStopMode.Default);
            dataStream.Flush(DataStreamFlushMode.DiscardAll);

            // Clear and revoke buffers
            foreach (var buffer in dataStream.AnnouncedBuffers())
            {
                dataStream.RevokeBuffer(buffer);
            }
        }

        /// <summary>
        /// Set the camera datastream.
        /// </summary>
        /// <param name="dataStream">Datastream to set.</param>
        private void SetDataStream(DataStream dataStream)
        {
            this.dataStream = dataStream;
        }

        /// <summary>
        ///  Set new memory to nodemap remote device.
        /// </summary>
        /// <param name="nodeMap">Nodemap to set.</param>
        private void SetNodemapRemoteDevice(NodeMap nodeMap)
        {
            this.nodeMapRemoteDevice = nodeMap;
        }

        /// <summary>
        /// Close the device.
        /// </summary>
        private void CloseDevice()
        {
            // Teardown has three stages, each in its own try, so a failure in one is logged and
            // the others still run: stop the camera, release the host stream buffers, unlock
            // parameters.
            if (device != null)
            {
                try
                {
                    if (nodeMapRemoteDevice != null)
                    {
                        nodeMapRemoteDevice.FindNode<CommandNode>("AcquisitionStop").Execute();
                        nodeMapRemoteDevice.FindNode<CommandNode>("AcquisitionStop").WaitUntilDone();
                    }
                }
                catch (Exception ee)
                {
                    Logger.LogError("Exception on stopping acquisition during close camera : " + ee.Message);
                }
            }

            //Stop the datastream
            //Clear the queue and revoke all buffers
            if (dataStream != null)
            {
                try
                {
                    // Same sequence as FlushDataStream: wake any waiter, stop, discard, then
                    // revoke each announced buffer.
                    dataStream.KillWait();

                    //To stop the stream
                    if (dataStream.IsGrabbing())
                        dataStream.StopAcquisition(AcquisitionStopMode.Default);

                    //To flush the stream.
                    dataStream.Flush(DataStreamFlushMode.DiscardAll);

                    //revoke buffers
                    foreach (var singleBuffer in dataStream.AnnouncedBuffers())
                    {
                        dataStream.RevokeBuffer(singleBuffer);
                    }
                }
                catch (Exception ee)
                {
                    Logger.LogError("Exception on releasing buffer on close camera: " + ee.Message);
                }
            }

            try
            {
                //unlock parameters to enable controlling using XML files
                if (nodeMapRemoteDevice != null)
                {
                    // Unlocking leaves the camera's transport parameters writable for the next
                    // session and for loading .cset files.
                    nodeMapRemoteDevice.FindNode<IntegerNode>("TLParamsLocked").SetValue(0);
                    Logger.LogInfo("TL Params UnLocked on close camera: ");
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Exception on unlock of camera parameters on close camera: " + e.Message);
            }
        }

        /// <summary>
        /// Release all object memories (.Net Objects) - not from camera.
        /// </summary>
        private void DisposeObjects()
        {
            // Only the device is disposed. Stream and node map are dropped as references, so later
            // calls that use them throw inside their own try blocks and report failure.
            device?.Dispose();

            //Make device object to null.
            nodeMapRemoteDevice = null;
            device = null;
            dataStream = null;
        }
        #endregion

        #region Set property methods
        private int SetFrameRate(double inputValue)
        {
            try
            {
                double maxValue = 0;

                maxValue = nodeMapRemoteDevice.FindNode<FloatNode>("AcquisitionFrameRate").Maximum();

                // Only the upper bound is enforced. For example, 500 against a maximum of 60
                // becomes 60, while a value below the node's minimum goes to the camera unchanged
                // and any rejection ends in -1.
                if (inputValue > maxValue)
                {
                    inputValue = maxValue;
                }

                nodeMapRemoteDevice.FindNode<FloatNode>("AcquisitionFrameRate").SetValue(inputValue);
            }
            catch (Exception e)
            {
                Logger.LogError("Error on setting framerate", e);
                return -1;
            }
            return 0;
        }

        private int SetAnalogGain(double inputValue)
        {
            try
            {
                double maxValue = 0;

                // GainSelector decides which gain the shared Gain node refers to, and the choice
                // stays on the camera. The maximum is read only after selecting, because each
                // selector entry has its own range.
                nodeMapRemoteDevice.FindNode<EnumerationNode>("GainSelector").SetCurrentEntry("AnalogAll");
                maxValue = nodeMapRemoteDevice.FindNode<FloatNode>("Gain").Maximum();

                if (inputValue > maxValue)
                {
                    inputValue = maxValue;
                }

                nodeMapRemoteDevice.FindNode<FloatNode>("Gain").SetValue(inputValue);
            }
            catch (Exception e)
            {
                Logger.LogError("Error on setting analog gain", e);
                return -1;
            }
            return 0;
        }

        private int SetDigitalGain(double inputValue)
        {
            try
            {
                double maxValue = 0;

                // Same select, clamp and write sequence as SetAnalogGain, applied to the overall
                // digital gain.
                nodeMapRemoteDevice.FindNode<EnumerationNode>("GainSelector").SetCurrentEntry("DigitalAll");
                maxValue = nodeMapRemoteDevice.FindNode<FloatNode>("Gain").Maximum();

                if (inputValue > maxValue)
                {
                    inputValue = maxValue;
                }

                nodeMapRemoteDevice.FindNode<FloatNode>("Gain").SetValue(inputValue);
            }
            catch (Exception e)
            {
                Logger.LogError("Error on setting digital gain", e);
                return -1;
            }
            return 0;
        }

        private int SetAutoGain(bool enable)
        {
            try
            {
                // Switches the camera's own GainAuto feature, which is separate from the host-side
                // controller that InitCameraHostAutoFeature sets up.
                if (enable)
                {
                    nodeMapRemoteDevice.FindNode<EnumerationNode>("GainAuto").SetCurrentEntry("Continuous");
                }
                else
                {
                    nodeMapRemoteDevice.FindNode<EnumerationNode>("GainAuto").SetCurrentEntry("Off");
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error on setting auto gain", e);
                return -1;
            }
            return 0;
        }

        private int SetRedGain(double inputValue)
        {
            try
            {
                double maxValue = 0;

                // The red channel's digital gain has its own range, so the maximum is read after
                // the selector changes.
                nodeMapRemoteDevice.FindNode<EnumerationNode>("GainSelector").SetCurrentEntry("DigitalRed");
                maxValue = nodeMapRemoteDevice.FindNode<FloatNode>("Gain").Maximum();

                if (inputValue > maxValue)
                {
                    inputValue = maxValue;
                }

                nodeMapRemoteDevice.FindNode<FloatNode>("Gain").SetValue(inputValue);
            }
            catch (Exception e)
            {
                Logger.LogError("Error on setting red gain", e);
                return -1;
            }
            return 0;
        }

        private int SetGreenGain(double inputValue)
        {
            try
            {
                double maxValue = 0;

                nodeMapRemoteDevice.FindNode<EnumerationNode>("GainSelector").SetCurrentEntry("DigitalGreen");
                maxValue = nodeMapRemoteDevice.FindNode<FloatNode>("Gain").Maximum();

                if (inputValue > maxValue)
                {
                    inputValue = maxValue;
                }

                nodeMapRemoteDevice.FindNode<FloatNode>("Gain").SetValue(inputValue);
            }
            catch (Exception e)
            {
                Logger.LogError("Error on setting green gain", e);
                return -1;
            }
            return 0;
        }

        private int SetBlueGain(double inputValue)
        {
            try
            {
                double maxValue = 0;

                nodeMapRemoteDevice.FindNode<EnumerationNode>("GainSelector").SetCurrentEntry("DigitalBlue");
                maxValue = nodeMapRemoteDevice.FindNode<FloatNode>("Gain").Maximum();

                if (inputValue > maxValue)
                {
                    inputValue = maxValue;
                }

                nodeMapRemoteDevice.FindNode<FloatNode>("Gain").SetValue(inputValue);
            }
            catch (Exception e)
            {
                Logger.LogError("Error on setting blue gain", e);
                return -1;
            }
            return 0;
        }

        private int SetExposure(double inputValue)
        {
            try
            {
                // The input is in milliseconds and ExposureTime takes microseconds, hence the
                // factor of 1000. 40 ms becomes 40000 before clamping.
                inputValue *= 1000.0;
                double minValue = 0;
                double maxValue = 0;


                minValue = nodeMapRemoteDevice.FindNode<FloatNode>("ExposureTime").Minimum();
                maxValue = nodeMapRemoteDevice.FindNode<FloatNode>("ExposureTime").Maximum();
                double exp = nodeMapRemoteDevice.FindNode<FloatNode>("ExposureTime").Value();

                // Clamped on both sides. An input of 0.0005 ms becomes 0.5 and is raised to the
                // node minimum, and anything above the maximum is lowered to it.
                if (inputValue > maxValue)
                {
                    inputValue = maxValue;
                }
                if (inputValue < minValue)
                {
                    inputValue = minValue;
                }

                nodeMapRemoteDevice.FindNode<FloatNode>("ExposureTime").SetValue(inputValue);

            }
            catch (Exception e)
            {
                Logger.LogError("Error on setting exposure", e);
                return -1;
            }
            return 0;
        }

        private int SetGamma(double inputValue)
        {
            try
            {
                // The LUT is switched off before Gamma is written. Only the upper bound is
                // clamped.
                nodeMapRemoteDevice.FindNode<BooleanNode>("LUTEnable").SetValue(false);

                double maxValue = nodeMapRemoteDevice.FindNode<FloatNode>("Gamma").Maximum();

                if (inputValue > maxValue)
                {
                    inputValue = maxValue;
                }

                nodeMapRemoteDevice.FindNode<FloatNode>("Gamma").SetValue(inputValue);
                return 0;
            }
            catch (Exception e)
            {
                Logger.LogError("Error while setting gamma", e);
                return -1;
            }
        }

        private int SetBrightnessAutoPercentile(double inputValue)
        {
            try
            {
                // Written without clamping. Out-of-range values are left for the camera to reject,
                // which ends in -1.
                nodeMapRemoteDevice.FindNode<FloatNode>("BrightnessAutoPercentile").SetValue(inputValue);
                return 0;
            }
            catch (Exception e)
            {
                Logger.LogError("Error while setting Brightness auto Percentile ", e);
                return -1;
            }
        }

        private int SetBrightnessAutoTarget(int inputValue)
        {
            try
            {
                nodeMapRemoteDevice.FindNode<IntegerNode>("BrightnessAutoTarget").SetValue(inputValue);
                return 0;
            }
            catch (Exception e)
            {
                Logger.LogError("Error while setting Brightness auto target ", e);
                return -1;
            }
        }

        private int SetBrightnessAutoTolerance(int inputValue)
        {
            try
            {
                nodeMapRemoteDevice.FindNode<IntegerNode>("BrightnessAutoTargetTolerance").SetValue(inputValue);
                return 0;
            }
            catch (Exception e)
            {
                Logger.LogError("Error while setting Brightness auto Tolerance ", e);
                return -1;
            }
        }
        /// <summary>
        /// Black level is also written unclamped.
        /// </summary>
        private int SetBlackLevel(double inputValue)
        {
            try
            {
                nodeMapRemoteDevice.FindNode<FloatNode>("BlackLevel").SetValue(inputValue);
                return 0;
            }
            catch (Exception e)
            {
                Logger.LogError("Error while setting auto black level ", e);
                return -1;
            }
        }

        #endregion

        #region get property methods

        private int GetUSBSpeed()
        {
            try
            {
                int usbBusSpeed = (int)CameraUSBVersion.USB2;
                // Only an exact match with SuperSpeed reports USB3. Any other link speed, and any
                // read error, reports USB2.
                if (this.nodeMapRemoteDevice.FindNode<IntegerNode>("DeviceLinkSpeed").Value() == SuperSpeed)
                {
                    usbBusSpeed = (int)CameraUSBVersion.USB3;
                }
                else
                {
                    usbBusSpeed = (int)CameraUSBVersion.USB2;
                }
                Logger.LogInfo("USB bus speed: " + usbBusSpeed.ToString());
                return usbBusSpeed;
            }
            catch (Exception e)
            {
                Logger.LogInfo("Error during USB speed check", e);
                return (int)CameraUSBVersion.USB2;
            }
        }

        private double GetFramerate()
        {
            try
            {
                // On a read error this returns -1 instead of a frame rate.
                double framerate = 0; ;
                framerate = nodeMapRemoteDevice.FindNode<FloatNode>("AcquisitionFrameRate").Value();
                Logger.LogInfo("Current framerate set: " + framerate.ToString());

                return framerate;
            }
            catch (Exception e)
            {
                Logger.LogError("Error on setting framerate", e);
                return -1;
            }
        }

        private double GetExposure()
        {
            try
            {
                // Converts microseconds back to milliseconds and rounds to two places, so
                // 12345.678 µs becomes 12.35. A read error returns 40.
                return Math.Round((nodeMapRemoteDevice.FindNode<FloatNode>("ExposureTime").Value() / 1000.0), 2);
            }
            catch (Exception e)
            {
                Logger.LogError("Error on setting framerate", e);
                return 40;
            }
        }

        /// <summary>
        /// Collects into a local list the ExposureAuto entries whose access status is neither
        /// NotAvailable nor NotImplemented. The method returns nothing.
        /// </summary>
        private void GetAutoExposureStatus()
        {
            try
            {
                //Get the current value
                nodeMapRemoteDevice.FindNode<EnumerationNode>("ExposureAuto").CurrentEntry().SymbolicValue();

                //Get all available entries
                var list = nodeMapRemoteDevice.FindNode<EnumerationNode>("ExposureAuto").Entries();

                List<string> settableEntries = new List<string>();
                for (int i = 0; i < list.Count(); i++)
                {
                    if (list[i].AccessStatus() != NodeAccessStatus.NotAvailable && list[i].AccessStatus() != NodeAccessStatus.NotImplemented)
                    {
                        settableEntries.Add(list[i].SymbolicValue());
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while reading Auto Exposure value from camera", ex);
            }
        }

        private double GetRedGain()
        {
            double redGain = 0;

            // Reading also changes the camera's GainSelector, which is why every gain setter
            // selects its entry again before writing. There is no try here, so errors reach Get,
            // which returns -1.
            nodeMapRemoteDevice.FindNode<EnumerationNode>("GainSelector").SetCurrentEntry("DigitalRed");
            redGain = nodeMapRemoteDevice.FindNode<FloatNode>("Gain").Value();
            Logger.LogInfo("Red gain: " + redGain.ToString());

            return Math.Round(redGain, 2);
        }

        private double GetBlueGain()
        {
            double blueGain = 0;

            // Same pattern as GetRedGain for the blue channel.
            nodeMapRemoteDevice.FindNode<EnumerationNode>("GainSelector").SetCurrentEntry("DigitalBlue");
            blueGain = nodeMapRemoteDevice.FindNode<FloatNode>("Gain").Value();
            Logger.LogInfo("Blue gain: " + blueGain.ToString());

            return Math.Round(blueGain, 2);
        }

        private double GetGreenGain()
        {
            double greenGain = 0;

            // Same pattern as GetRedGain for the green channel.
            nodeMapRemoteDevice.FindNode<EnumerationNode>("GainSelector").SetCurrentEntry("DigitalGreen");
            greenGain = nodeMapRemoteDevice.FindNode<FloatNode>("Gain").Value();
            Logger.LogInfo("Green gain: " + greenGain.ToString());

            return Math.Round(greenGain, 2);
        }
        private double GetDigitalGain()
        {
            double digitalGain = 0;

            // Leaves GainSelector on DigitalAll after reading.
            nodeMapRemoteDevice.FindNode<EnumerationNode>("GainSelector").SetCurrentEntry("DigitalAll");
            digitalGain = nodeMapRemoteDevice.FindNode<FloatNode>("Gain").Value();
            Logger.LogInfo("Digital All: " + digitalGain.ToString());

            return Math.Round(digitalGain, 2);
        }

        private double GetAnalogGain()
        {
            try
            {
                // A read error returns an analog gain of 0.
                nodeMapRemoteDevice.FindNode<EnumerationNode>("GainSelector").SetCurrentEntry("AnalogAll");
                return Math.Round(nodeMapRemoteDevice.FindNode<FloatNode>("Gain").Value(), 2);
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while reading analog gain value from camera", ex);
                return 0;
            }
        }

        private double GetGamma()
        {
            try
            {
                // A read error returns 1.
                return Math.Round(nodeMapRemoteDevice.FindNode<FloatNode>("Gamma").Value(), 2);
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while setting gamma", ex);
                return 1;
            }
        }

        private double GetBrightnessAutoPercentile()
        {
            try
            {
                // A read error returns 1.
                return nodeMapRemoteDevice.FindNode<FloatNode>("BrightnessAutoPercentile").Value();
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while getting BrightnessAuto Percentile from camera", ex);
                return 1;
            }
        }

        private double GetBrightnessAutoTarget()
        {
            try
            {
                // The integer node value is widened to double, and a read error returns 1.
                return nodeMapRemoteDevice.FindNode<IntegerNode>("BrightnessAutoTarget").Value();
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while getting BrightnessAuto Target from cameraa", ex);
                return 1;
            }
        }

        private int SetBinning(int value)
        {
            try
            {
                bool isRunning = false;
                //capture the binning of camera before set new value. 
                nodeMapRemoteDevice.FindNode<IntegerNode>("BinningHorizontal").Value();
                // Acquisition is stopped first because binning changes the payload size while
                // TLParamsLocked is set. The decision uses the running flag, not the stream state.
                if (this.running)
                {
                    this.StopAcquisition();
                    isRunning = true;
                }
                // Only 1 and 2 change the camera, and both axes always get the same factor. Any
                // other value leaves binning as it was but still causes a stop and restart.
                if (value == 1)
                {
                    nodeMapRemoteDevice.FindNode<IntegerNode>("BinningHorizontal").SetValue(1);
                    nodeMapRemoteDevice.FindNode<IntegerNode>("BinningVertical").SetValue(1);
                }
                else if (value == 2)
                {
                    nodeMapRemoteDevice.FindNode<IntegerNode>("BinningHorizontal").SetValue(2);
                    nodeMapRemoteDevice.FindNode<IntegerNode>("BinningVertical").SetValue(2);
                }

                // The restart reallocates buffers for the new binned payload size.
                if (isRunning)
                {
                    this.StartAcquisition();
                }
            }
            catch (Exception e)
            {
                Logger.LogInfo("Error while setting binning", e);
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Function to set ROI for camera.
        /// </summary>
        /// <param name="x">X axis offset.</param>
        /// <param name="y">Y axis offset.</param>
        /// <param name="width">Width of the image.</param>
        /// <param name="height">Height of the image</param>
        /// <returns>0 - On success else error code.</returns>
        private int SetRoi(long x, long y, long width, long height)
        {
            // Offsets and size are first moved to their minimums so that the maxima read
            // afterwards are as large as the sensor allows.
            try
            {
                long offsetX_min = nodeMapRemoteDevice.FindNode<IntegerNode>("OffsetX").Minimum();
                long offsetY_min = nodeMapRemoteDevice.FindNode<IntegerNode>("OffsetY").Minimum();

                long width_min = nodeMapRemoteDevice.FindNode<IntegerNode>("Width").Minimum();
                long height_min = nodeMapRemoteDevice.FindNode<IntegerNode>("Height").Minimum();

                nodeMapRemoteDevice.FindNode<IntegerNode>("OffsetX").SetValue(offsetX_min);
                nodeMapRemoteDevice.FindNode<IntegerNode>("OffsetY").SetValue(offsetY_min);
                nodeMapRemoteDevice.FindNode<IntegerNode>("Width").SetValue(width_min);
                nodeMapRemoteDevice.FindNode<IntegerNode>("Height").SetValue(height_min);

                long offsetX_max = nodeMapRemoteDevice.FindNode<IntegerNode>("OffsetX").Maximum();
                long offsetY_max = nodeMapRemoteDevice.FindNode<IntegerNode>("OffsetY").Maximum();

                long width_max = nodeMapRemoteDevice.FindNode<IntegerNode>("Width").Maximum();
                long height_max = nodeMapRemoteDevice.FindNode<IntegerNode>("Height").Maximum();

                // Rejects offsets outside the range the camera reports. After a rejection, the
                // camera is left at the minimum ROI set above.
                if ((x < offsetX_min) || (y < offsetY_min) || (x > offsetX_max) || (y > offsetY_max))
                {
                    return -1;
                }
                // Checks the size. With width_max 2000, x = 100 and width = 1950, the sum is 2050,
                // which exceeds 2000, so the method returns -1.
                if ((width < width_min) || (height < height_min) || ((x + width) > width_max) ||
                    ((y + height) > height_max))
                {
                    return -1;
                }
                //resetting may cause problem with UI control, so move the device to its max
                //setting to maximum width and height.
                nodeMapRemoteDevice.FindNode<IntegerNode>("Width").SetValue(width);
                nodeMapRemoteDevice.FindNode<IntegerNode>("Height").SetValue(height);

                // Offsets are written after the size. Once Width has its target value, OffsetX can
                // reach width_max minus width, and the check above guarantees x fits within that.
                nodeMapRemoteDevice.FindNode<IntegerNode>("OffsetX").SetValue(x);
                nodeMapRemoteDevice.FindNode<IntegerNode>("OffsetY").SetValue(y);

            }
            catch (Exception ex)
            {
                Logger.LogError("Error while setting ROI" + ex?.ToString());
                return -1;
            }
            return 0;
        }
        #endregion
    }
}
