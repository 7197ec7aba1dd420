/*
 * Drives a colour camera through an IdsPeak sensor for live preview and single-frame capture, and
 * keeps the per-preset camera settings in a JSON file next to the executable. Open connects the
 * sensor, retrying as needed, and loads or creates the settings file. Play starts acquisition and
 * a loop that takes live frames from a blocking queue and shows them on the thread captured in the
 * constructor. OnframeArrived, raised by the sensor, either queues a live frame or captures one,
 * depending on the shared playerMode (0 live, 1 capture pending, 2 captured or paused, 3 stopped).
 * The expected order is construct, Open, Play, then Capture or Set as needed, then Stop and Close.
 */
using System;
using System.Runtime.Serialization;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Configuration;
using System.Text;
using Newtonsoft.Json;
using System.IO;
using Dorvetec.Trinethra.ImagingApi;
using Dorvetec.Trinethra.IdsPeak;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Util;
using Dorvetec.Trinethra.Data;

namespace Dorvetec.Trinethra.BIO
{
    public class Player : ImagePlayer
    {

        #region Variables
        /// <summary>
        /// Name of the active preset ("STANDARD_FUNDUS" or "FA"); it selects which block of
        /// camSettings Set, SetCameraSettings and ResetCameraSettings read or write.
        /// </summary>
        string currentCustomPreSet;
        int frameCount;
        int eventFrameCount;
        int montageBufferLength;
        /// <summary>
        /// Raw and processed live frames; pLiveImageBuffer is what the display loop and
        /// ProcessnDisplay hand to DisplayFrame.
        /// </summary>
        private byte[] liveImageBuffer, pLiveImageBuffer;
        /// <summary>
        /// pCaptureImageBuffer holds the captured frame at capture size; captureImageBuffer is the
        /// input that ProcessnDisplay enhances when asked to.
        /// </summary>
        private byte[] captureImageBuffer, pCaptureImageBuffer;
        private bool isTriggerPressed;
        /// <summary>
        /// Nine slots pushed to the UI through UpdateStatusToUI, in this order: exposure, analog
        /// gain, digital gain, red, green, blue, gamma, percentile, target; created in Open.
        /// </summary>
        private object[] playeResults;
        private bool previousTriggerValue;
        private nint liveFramePtr, captureFramePtr;
        private int imageArraySize, proplenght;
        private MCvScalar scalar;
        private Bitmap captureBmp;
        BitmapData captureBmpData;
        System.Drawing.Rectangle captureBmpRectangle;
        private object lateralityValue;
        private bool isCameraConnected;
        private bool isDeviceReady;
        bool isPowerMsgNotified;
        int saveUnProcessedImage;
        Bitmap brightBmp;
        int brightnessControlFactor = 3;
        /// <summary>
        /// Per-preset settings loaded from or written to CameraSettingsJsonFilePath; each preset
        /// has a current block and a Default block.
        /// </summary>
        Dictionary<string, object> propBag = new Dictionary<string, object>();
        byte[] dataHDRBright;
        double calculatedNonMydriaticHDRAutoGain;
        double calculatedCorneaGain;
        /// <summary>
        /// Relative path, so saved raw images land under the process's current working directory.
        /// </summary>
        string UnProcessedImagePath = @"Images\Unprocessed";
        private bool isPlaying;
        /// <summary>
        /// The first mask is ANDed with an image and the second is then added, in ApplyMask.
        /// </summary>
        Image<Bgr, Byte> CaptureMaskImg;
        Image<Bgr, Byte> CaptureMaskImg_Add;
        /// <summary>
        /// Read from the SaveCameraSettings app setting in Open; when true, the presets are copied
        /// into the JSON once and the setting is switched off.
        /// </summary>
        bool SavePresetSettingsToCamera;
        CameraSettings camSettings;
        Parameters camParams;
        string CameraSettingsJsonFilePath;
        string CameraSettingsJsonFilename = "CameraSettings.json";
        /// <summary>
        /// When GREEN_CHANNEL, live Angiography frames and Single_HD captures are run through
        /// ImagePlayer.ProcessImage as Angiography.
        /// </summary>
        RgbSettings colourSettings;
        DefaultCameraParams defaultCameraParams = new DefaultCameraParams();
        private CaptureModes _captureMode;
        private ImageTypes _imageType;
        private int brightnessreference;
        private double averageIntensity;
        /// <summary>
        /// Live frame size used by OnframeArrived; InitBuffersOnModeChange switches it to the
        /// high-resolution size for the FA preset and back for STANDARD_FUNDUS.
        /// </summary>
        int liveWidth = ImageBuffers.LiveWidth;
        int liveHeight = ImageBuffers.LiveHeight;
        private byte[] captureMask_TM;
        Image<Bgr, Byte> inputBgrImg;
        private int stitchingIndex;

        #endregion Varibales

        #region Overriden Methods

        /// <summary>
        /// contains reference to capture mode
        /// </summary>
        public override CaptureModes CaptureMode
        {
            get
            {
                return this._captureMode;
            }
            set
            {
                this._captureMode = value;
            }
        }

        /// <summary>
        /// contains reference to image type
        /// </summary>
        public override ImageTypes ImageType
        {
            get { return this._imageType; }
            set
            {
                // The field is stored first because ApplyLiveSettings switches on ImageType to
                // pick the preset.
                this._imageType = value;
                ApplyLiveSettings();
            }
        }

        /// <summary>
        /// Brightness reference of the captured image
        /// </summary>
        public int BrightnessReference
        {
            get { return brightnessreference; }
            set { brightnessreference = value; }
        }

        /// <summary>
        /// Average intensity of the captured image
        /// </summary>
        public double AverageIntensity
        {
            get { return averageIntensity; }
            set { averageIntensity = value; }
        }
        #endregion

        /// <summary>
        /// Constructor that assigns scheduler to processTask
        /// </summary>
        public Player()
        {
            // Buffers and masks are set up before anything else so that the first frame has
            // somewhere to go.
            InitBuffers();
            // Later display work is marshalled onto this scheduler.
            // FromCurrentSynchronizationContext throws when the constructing thread has no
            // synchronization context, so the Player must be created on a thread that has one,
            // such as the UI thread.
            processTask = TaskScheduler.FromCurrentSynchronizationContext();
        }

        /// <summary>
        /// Defines all the streaming buffers
        /// </summary>
        protected override void InitBuffers()
        {
            try
            {
                // Allocates the live and capture buffers at the sizes given by ImageBuffers, loads
                // both capture masks, and initializes live and post-processing in ImagePlayer. Any
                // failure is only logged, so the constructor completes even if a step fails.
                imageArraySize = ImageBuffers.CaptureBufferSize;
                liveImageBuffer = new byte[ImageBuffers.LiveBufferSize];
                pLiveImageBuffer = new byte[ImageBuffers.LiveBufferSize];
                captureImageBuffer = new byte[ImageBuffers.CaptureBufferSize];
                pCaptureImageBuffer = new byte[ImageBuffers.CaptureBufferSize];
                captureBmp = new Bitmap(ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight);
                captureBmpRectangle = new System.Drawing.Rectangle(0, 0, ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight);
                CaptureMaskImg = new Image<Bgr, byte>(ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight);
                CaptureMaskImg.Bytes = ImageBuffers.captureMask;
                CaptureMaskImg_Add = new Image<Bgr, byte>(ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight);
                string filepath = "pack://application:,,,/Dorvetec.Trinethra.Resources;component/Resources/MaskImages/ClassicHD/CaptureMask_Add.png";
                // The additive mask is read from an embedded pack URI resource and flattened into
                // the Emgu image's bytes; its size must match CaptureWidth by CaptureHeight.
                CaptureMaskImg_Add.Bytes = ImageUtil.BitmapToByteArray(ImageUtil.GetBitmapFromLocation(filepath), 0, 0);
                // A return of 0 from Init or InitEnhancement is treated as failure and only
                // logged; the player keeps going without that processing step.
                if (ImagePlayer.Init(ImageBuffers.PlayerType, ImageBuffers.CaptureWidthHighRes, ImageBuffers.CaptureHeightHighRes, ImageBuffers.captureMask, null) == 0)
                {
                    Logger.LogError("Failed to inialize Live mode processing");
                }
                if (ImagePlayer.InitEnhancement(ImageBuffers.PlayerType, ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight, ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight, ImageBuffers.captureMask, ImageBuffers.vignetMask, null) == 0)
                {
                    Logger.LogError("Failed to inialize Post processing");
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while initializing buffers in player", ex);
            }
        }


        /// <summary>
        /// Used to click a frame when in live mode.
        /// </summary>
        /// <returns></returns>
        public override void Capture()
        {
            // Only a request made in live mode (0) is taken; otherwise the call does nothing.
            // Setting mode 1 makes the next frame seen by OnframeArrived the captured one.
            if (playerMode == 0)
            {
                isCaptureFrame = true;
                playerMode = 1;
            }
        }

        /// <summary>
        /// Builds a null-terminated ASCII tag describing the shot. For example, Angiography,
        /// Single, 30, 40, 2, 1, 2, 3 gives "I:Angiography-Single,FR:30,E:40,AG:2,RGB:1;2;3"
        /// followed by a 0 byte; the enums append their names through ToString.
        /// </summary>
        private byte[] CreateImageProperty(int frameRate, int exposure, int analogGain, int red, int green, int blue)
        {
            string propertyString = string.Empty;
            StringBuilder sb = new StringBuilder();
            sb.Append("I:");
            sb.Append(ImageType);
            sb.Append("-");
            sb.Append(CaptureMode);
            sb.Append(",FR:");
            sb.Append(frameRate);
            sb.Append(",E:");
            sb.Append(exposure);
            sb.Append(",AG:");
            sb.Append(analogGain);
            sb.Append(",RGB:");
            sb.Append(red + ";" + green + ";" + blue);
            propertyString = sb.ToString();
            // proplenght counts the trailing terminator, so it equals the length of the returned
            // array.
            proplenght = propertyString.Length + 1;
            byte[] propertyByte = new byte[proplenght];
            return Encoding.ASCII.GetBytes(propertyString + "\0");
        }

        /// <summary>
        /// Closes the player
        /// </summary>
        /// <returns></returns>
        public override int Close()
        {
            try
            {
                // The handler is detached before the references are dropped, so the sensor no
                // longer calls back into this player. Because both fields are then nulled, a later
                // Open builds a new sensor.
                if (peripheral != null)
                {
                    peripheral.Close();
                }
                if (sensor != null)
                {
                    sensor.OnFrameArrived -= OnframeArrived;
                }
                peripheral = null;
                sensor = null;
                return 0;
            }
            catch (Exception ex)
            {
                Logger.LogError("Error in camera close", ex);
                return -1;
            }
        }

        /// <summary>
        /// Opens the camera
        /// </summary>
        /// <returns></returns>
        public override int Open()
        {
            try
            {
                // A sensor is created and subscribed only once per Open/Close cycle, so repeated
                // Open calls never attach OnframeArrived twice.
                if (sensor == null)
                {
                    sensor = new SensorIdsPeak();
                    sensor.OnFrameArrived += OnframeArrived;
                    peripheral = (IPeripheral)sensor;
                }
                
                // A CameraResult already set to 101 ends the attempt before Connect is called, and
                // the same code is returned to the caller.
                if (ApplicationData.CameraResult == 101)
                {
                    Logger.LogInfo("Before connecting camera, noticed USB 2");
                    ApplicationData.IsPlayerOpen = false;
                    ApplicationData.CameraResult = 101;
                    peripheral.Close();
                    return 101;
                }
                // Return codes of Open: 101 for the USB 2 condition or a bit depth other than 3,
                // 100 after five failed connects, 2 passed through from Connect, -1 on an
                // exception, and 0 otherwise.
                var cameraResult = sensor.Connect();
                if (cameraResult == -1) //break if camera not connectedfor retrying
                {
                    ApplicationData.IsPlayerOpen = false;
                    ApplicationData.CameraResult = 100;
                    peripheral.Close();
                    Logger.LogInfo("Camera connection failed, trying once again, connection result: " + cameraResult.ToString());
                    Thread.Sleep(500);


                    // Each retry waits 500 ms first; when a retry succeeds, cameraResult is still
                    // -1, which the initialization check below accepts.
                    if (sensor.Connect() == -1)
                    {
                        Logger.LogInfo("Camera connection failed on second time ");
                        ApplicationData.IsPlayerOpen = false;
                        ApplicationData.CameraResult = 100;
                        Thread.Sleep(500);
                        if (sensor.Connect() == -1)
                        {
                            Logger.LogInfo("Camera connection failed on third time ");
                            ApplicationData.IsPlayerOpen = false;
                            ApplicationData.CameraResult = 100;
                            Thread.Sleep(500); //retry 03
                            if (sensor.Connect() == -1)
                            {
                                Logger.LogInfo("Camera connection failed on fourth time ");
                                ApplicationData.IsPlayerOpen = false;
                                ApplicationData.CameraResult = 100;
                                Thread.Sleep(500); //retry 4
                                if (sensor.Connect() == -1)
                                {
                                    Logger.LogInfo("Camera connection failed on fifth time ");
                                    ApplicationData.IsPlayerOpen = false;
                                    ApplicationData.CameraResult = 100;
                                    Thread.Sleep(500); //retry 5
                                    // Reached only after the first attempt and four retries have
                                    // all returned -1.
                                    return 100;
                                }
                            }
                        }
                    }
                }
                else if (cameraResult == 2)
                {
                    // A Connect result of 2 returns at once, before the bit-depth check and
                    // without any settings initialization.
                    return 2;
                }
                object result;
                // Open expects the sensor to report a BitsPerPixel of 3; any other value closes
                // the peripheral and reports 101, the same code as the USB 2 case.
                sensor.Get(SensorPRM.BitsPerPixel, null, out result);
                if (((int)result) != 3)
                {
                    ApplicationData.IsPlayerOpen = false;
                    ApplicationData.CameraResult = 101;
                    peripheral.Close();
                    return 101;
                }
                // The flags are set for any Connect result that reaches this point, but the
                // settings, token and result array below are created only for 0, or for -1 after a
                // successful retry.
                isCameraConnected = true;
                ApplicationData.IsPlayerOpen = true;
                if (cameraResult == 0 || cameraResult == -1)
                {
                    InitializeCameraSettingsDetails();
                    isPlaying = false;
                    isDeviceReady = true;
                    // Nine slots, one per value that SetCameraSettings sends to the UI.
                    playeResults = new object[9];
                    // Stop cancels and disposes this source, so Play depends on a prior Open that
                    // reached this block.
                    tokenSource = new CancellationTokenSource();
                    token = tokenSource.Token;
                    // Convert.ToBoolean on a missing setting (null) gives false, so no presets are
                    // saved unless the key exists and is "true".
                    SavePresetSettingsToCamera = System.Convert.ToBoolean(ConfigurationManager.AppSettings.Get("SaveCameraSettings"));
                    if (SavePresetSettingsToCamera)
                    {
                        // The flag is written back as false before the presets are saved, so this
                        // copy runs only on the first Open after the setting is enabled.
                        var configFile = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                        configFile.AppSettings.Settings["SaveCameraSettings"].Value = "false";
                        configFile.Save(ConfigurationSaveMode.Modified);

                        ConfigurationManager.RefreshSection("appSettings");
                        SaveUserSetToCamera();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error in Opening camera", ex);
                return -1;
            }
            return 0;
        }

        private void InitializeCameraSettingsDetails()
        {
            // The settings file sits beside the executable. GetJson returns null for a missing or
            // unreadable file, and defaults are then written.
            CameraSettingsJsonFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, CameraSettingsJsonFilename);
            camSettings = GetJson();
            if (camSettings == null)
                CreateJsonFile();
        }

        /// <summary>
        /// Plays live stream
        /// </summary>
        public override void Play()
        {

            try
            {
                // Each Play resets the capture flags and makes a new queue, so frames queued in an
                // earlier session are dropped.
                isCaptureFrame = false;
                playerMode = 0;
                liveBuffer = new BlockingCollection<byte[]>();
                sensor.StartAcquisition();
                isPlaying = true;
                isTriggerPressed = false;
                // The 500 ms delay gives acquisition time to start before ProcessLive begins
                // taking frames; the token is the one created in Open.
                Task firstTask = Task.Factory.StartNew(async () =>
                {
                    await Task.Delay(500);
                    ProcessLive();
                }, token);
            }
            catch (Exception ex)
            {
                Logger.LogError("Error in Play", ex);
            }
        }

        /// <summary>
        /// Attempt to resume
        /// </summary>
        public override async void Resume()
        {
            // Keeps the captured image on screen for PreviewTime seconds (PreviewTime 3 waits 3000
            // ms), then returns to live mode (0), so OnframeArrived queues frames again.
            await Task.Delay(PreviewTime * 1000);
            isCaptureFrame = false;
            playerMode = 0;
            isTriggerPressed = false;
        }

        /// <summary>
        /// Stop stream and Capture
        /// </summary>
        public override void Stop()
        {
            // Setting mode 3 stops OnframeArrived from queuing or capturing. Cancelling the token
            // ends the ProcessLive loop and any display task that has not started yet.
            if (sensor != null)
            {
                sensor.Disconnect();
            }
            playerMode = 3;
            isPlaying = false;
            tokenSource.Cancel();
            tokenSource.Dispose(); //dispose here
        }

        /// <summary>
        /// Sets capture settings through player
        /// </summary>
        protected override void ApplyCaptureSettings()
        {
            switch (ImageType)
            {
                case ImageTypes.ExternalFundus:
                    break;
                case ImageTypes.InternalFundus:
                    break;
                case ImageTypes.Fundus_NoMydriatic:
                    break;
                case ImageTypes.Anterior:
                    break;
                case ImageTypes.Iris:
                    break;
                case ImageTypes.Keratoscopy:
                    break;
                case ImageTypes.Angiography:
                    break;
                case ImageTypes.Autofluoroscence:
                    break;
                case ImageTypes.Fundus:
                    break;
                case ImageTypes.FAF2:
                    break;
                case ImageTypes.ICGA:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Sets live settings through player
        /// </summary>
        protected override void ApplyLiveSettings()
        {
            // Maps image types to presets: ExternalFundus to STANDARD_FUNDUS and Angiography to
            // FA. Any other type keeps whatever preset was active before.
            switch (ImageType)
            {
                case ImageTypes.ExternalFundus:
                    currentCustomPreSet = CustomPreSet.STANDARD_FUNDUS.ToString();
                    break;
                case ImageTypes.InternalFundus:
                    break;
                case ImageTypes.Fundus_NoMydriatic:
                    break;
                case ImageTypes.Anterior:
                    break;
                case ImageTypes.Iris:
                    break;
                case ImageTypes.Keratoscopy:
                    break;
                case ImageTypes.Angiography:
                    currentCustomPreSet = CustomPreSet.FA.ToString();
                    break;
                case ImageTypes.Autofluoroscence:
                    break;

            }
        }

        /// <summary>
        /// Plays the preview if live mode is set
        /// </summary>
        protected override void ProcessLive()
        {
            // Runs until the token is cancelled. The 50 ms TryTake timeout lets the loop check for
            // cancellation even when no frames arrive, and frames taken outside live mode are
            // dropped.
            double sharpness = 0.0;
            while (!token.IsCancellationRequested)
            {
                byte[] captureBufferTemp;
                if (liveBuffer.TryTake(out captureBufferTemp, 50) && playerMode == 0)
                {
                    try
                    {
                        if (ImageType == ImageTypes.Angiography && colourSettings == RgbSettings.GREEN_CHANNEL)
                        {
                            // With the green-channel setting, Angiography frames are processed
                            // into pLiveImageBuffer. In every other case the queued array itself
                            // becomes the display buffer, with no copy.
                            ImagePlayer.ProcessImage(captureBufferTemp, pLiveImageBuffer, ImageTypes.Angiography, null);
                        }
                        else
                        {
                            pLiveImageBuffer = captureBufferTemp;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError("Error during live processing " + ImageType.ToString(), ex);
                    }
                    // Display runs on the scheduler captured in the constructor, and Wait blocks
                    // until it finishes, so frames are shown one at a time and in queue order. The
                    // isCaptureFrame check keeps a live frame from replacing a capture on screen.
                    Task.Factory.StartNew(() =>
                    {
                        if (!token.IsCancellationRequested && !isCaptureFrame)
                        {
                            DisplayFrame(pLiveImageBuffer, null, isCaptureFrame, sharpness);
                        }
                    }, token, TaskCreationOptions.None, processTask).Wait();
                }

            }
        }

        /// <summary>
        /// Resize tissue buffer
        /// </summary>
        /// <param name="inputImg"></param>
        /// <param name="inputImgWidth"></param>
        /// <param name="inputImgHeight"></param>
        /// <param name="outputImgWidth"></param>
        /// <param name="outputImgHeight"></param>
        /// <returns>byte[]</returns>
        public override byte[] ResizeImage(byte[] inputImg, int inputImgWidth = 0, int inputImgHeight = 0, int outputImgWidth = 0, int outputImgHeight = 0)
        {
            // Defaults of 0 for the output size fall back to CaptureWidth by CaptureHeight. The
            // input is always read as a high-resolution BGR image, so it must hold that many
            // bytes.
            try
            {

            if (outputImgWidth == 0)
                outputImgWidth = ImageBuffers.CaptureWidth;
            if (outputImgHeight == 0)
                outputImgHeight = ImageBuffers.CaptureHeight;


            inputBgrImg = new Image<Bgr, Byte>(ImageBuffers.CaptureWidthHighRes, ImageBuffers.CaptureHeightHighRes);
            inputBgrImg.Bytes = inputImg;

             // Linear interpolation; for example, the default call scales a high-resolution frame
             // down to capture size.
             return inputBgrImg.Resize(outputImgWidth, outputImgHeight, Inter.Linear).Bytes;
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while resizing the image", ex);
                // On failure a zero-filled buffer of capture size is returned, so callers still
                // get an array of the expected length.
                byte[] ResizedImgBuffer = new byte[ImageBuffers.CaptureBufferSize];

                return ResizedImgBuffer;

            }
        }
        #region Private Methods

        /// <summary>
        /// Clicks a frame
        /// </summary>
        private void ImageCapture()
        {
            isCaptureFrame = true;
            // PropertyItem has no public constructor, so an uninitialized instance is created here
            // and then filled in; in GDI+ property items, type 2 marks the value as ASCII text.
            prop = (PropertyItem)FormatterServices.GetUninitializedObject(typeof(PropertyItem));
            prop.Type = 2;   // default value
            ApplyCaptureSettings();
            playerMode = 1;  // Set player mode to capture once all settings has been applied.
        }

        /// <summary>
        /// Event that is triggered when new frame is available from the Sensor/Camera
        /// </summary>
        /// <param name="sender">Sender object of the Camera/Sensor class</param>
        /// <param name="e">EventArgs</param>
        private void OnframeArrived(object sender, System.EventArgs e)
        {
            // Sender is expected to be a Bitmap. Capture takes priority, and mode 2 is set first
            // inside the lock, so later frames are neither captured again nor queued as live.
            if (isCaptureFrame && playerMode == 1) //Capture images
            {
                try
                {
                    lock (lockObject)
                    {
                        switch (CaptureMode)     //Capture Mode Single
                        {
                            case CaptureModes.Single: 
                                playerMode = 2;
                                Bitmap tempBmp = (Bitmap)sender;
                                // Single capture converts the frame at live dimensions, so the
                                // captured image has the live resolution.
                                pCaptureImageBuffer = ImageUtil.BitmapToByteArray(tempBmp, ImageBuffers.LiveWidth, ImageBuffers.LiveHeight);
                                ProcessnDisplay(doProcess: false);
                                break;
                            case CaptureModes.Single_HD: //Capture Mode Single_HD
                                playerMode = 2;
                                liveImageBuffer = ImageUtil.BitmapToByteArray((Bitmap)sender, ImageBuffers.CaptureWidthHighRes, ImageBuffers.CaptureHeightHighRes);
                                if (colourSettings == RgbSettings.GREEN_CHANNEL)
                                {
                                    // In Single_HD the green-channel processing runs in place on
                                    // the full-resolution frame before it is scaled down to
                                    // capture size.
                                    ImagePlayer.ProcessImage(liveImageBuffer, liveImageBuffer, ImageTypes.Angiography, null);
                                }
                                pCaptureImageBuffer = ResizeImage(liveImageBuffer, ImageBuffers.CaptureWidthHighRes, ImageBuffers.CaptureHeightHighRes, ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight);
                                // Capture modes other than Single and Single_HD match no case, so
                                // playerMode stays 1 and no live frames are queued while that mode
                                // is set.
                                ProcessnDisplay(doProcess: false);
                                break;
                        }
                    }

                }
                catch (Exception ex)
                {
                    Logger.LogError("Error while OnFrameArrived: Capture ", ex);
                }
            }
            else if (playerMode == 0)
            {
                try
                {
                    // Frames with zero width are skipped. TryAdd with -1 waits without a time
                    // limit, but the queue made in Play has no bound, so the add returns at once.
                    if (((Bitmap)sender).Width > 0)
                    {
                        liveImageBuffer = ImageUtil.BitmapToByteArray((Bitmap)sender, liveWidth, liveHeight);
                        liveBuffer.TryAdd(liveImageBuffer, -1);
                    }
                }
                catch (Exception ex)     //Live view
                {
                    Logger.LogError("Live Buffer Enqueuing: ", ex);
                }
            }
        }

        /// <summary>
        /// Converts Color buffer to GrayScale
        /// </summary>
        /// <param name="captureImageBuffer">Color buffer</param>
        /// <returns>GrayScale Buffer</returns>
        private byte[] ConvertToGrayScale(byte[] captureImageBuffer)
        {
            // Reads the buffer as a high-resolution BGR image and copies the green channel (index
            // 1) over blue and red, giving a three-channel grey image made from green.
            Image<Bgr, Byte> captureBgrImg = new Image<Bgr, Byte>(ImageBuffers.CaptureWidthHighRes, ImageBuffers.CaptureHeightHighRes);
            captureBgrImg.Bytes = captureImageBuffer;
            captureBgrImg[0] = captureBgrImg[1];
            captureBgrImg[2] = captureBgrImg[1];
            return captureBgrImg.Bytes;
        }

        /// <summary>
        /// Saves a raw image in Unprocessed field. Used for capture mode reference
        /// </summary>
        /// <param name="frame">Camera Raw byte array</param>
        private void saveRawImage(byte[] frame)
        {
            // Saves only when brightBmp is already non-null and the mode is not Photometry.
            if (null != brightBmp)
            {
                if(CaptureMode != CaptureModes.Photometry)
                {
                    // The name uses a 12-hour "hhmmss" time, so 14:05:09 gives
                    // "Images\Unprocessed\020509.Jpeg". A second save in the same second, or
                    // exactly twelve hours later, overwrites the earlier file.
                    string imageName = UnProcessedImagePath + Path.DirectorySeparatorChar.ToString() + DateTime.Now.ToString("hhmmss") + ".Jpeg";
                    brightBmp = ImageUtil.GetBitmapFromByteArray(frame, ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight);
                    brightBmp.Save(imageName, ImageFormat.Jpeg);
                }
            }
        }

        /// <summary>
        /// Process captured image and calls DisplayFrame delegate that injects data to UI.
        /// </summary>
        /// <param name="doProcess"></param>
        private void ProcessnDisplay(bool doProcess)
        {
            // With doProcess true, enhancement runs off the UI thread from captureImageBuffer into
            // pCaptureImageBuffer. ApplyEnhancement returning 0 counts as a failure and is only
            // logged.
            Task.Run(() =>
            {
                if (doProcess)
                {
                    #region Capture Mode Snap

                    if (ApplyEnhancement(captureImageBuffer, pCaptureImageBuffer, ImageType, null) == 0)
                    {
                        Logger.LogError("Apply post processing is not successfull");
                    }
                    if (saveUnProcessedImage == 1)
                    {
                        saveRawImage(captureImageBuffer);
                    }

                    #endregion
                }
            }).ContinueWith(t1 =>
            {
                
                // ContinueWith runs whether or not the first task faulted, on the UI scheduler. It
                // shows the current live and capture buffers, then Resume schedules the return to
                // live mode.
                DisplayFrame(pLiveImageBuffer, pCaptureImageBuffer, isCaptureFrame, 0.0);
                Resume();

            }, processTask);
        }

        /// <summary>
        /// Applies the Mask based on the reference settings
        /// </summary>
        /// <param name="inPutImg"></param>
        /// <returns>bitmap</returns>
        private Bitmap ApplyMask(Bitmap inPutImg)
        {
            try
            {
                // AND with the capture mask zeroes pixels outside it, then the additive mask is
                // added with byte saturation; on any error the input bitmap is returned unchanged.
                return (new Image<Bgr, Byte>(inPutImg.ToMat()).And(CaptureMaskImg).Add(CaptureMaskImg_Add)).ToBitmap();
            }
            catch (Exception ex)
            {
                Logger.LogInfo("Error while applying mask", ex);
                return inPutImg;
            }
        }


        /// <summary>
        /// Calls the device based function for the key provided by UI and returns boolean
        /// </summary>
        /// <param name="key">key as string</param>
        /// <param name="value">value as object</param>
        /// <returns>boolean</returns>
        public override int Set(string key, object value)
        {
            try
            {
                // Returns 0 for every handled key and also for unknown keys, -1 if anything throws
                // (including a wrong value type in a cast), and for "saveUserSet" the result of
                // SaveUserSetToCamera.
                switch (key)
                {
                    case "setbrightness":
                        SetBrightness(Convert.ToInt32(value));
                        break;
                    case "preset": //given
                        // The order matters: the preset name is stored first, the live buffers are
                        // resized for it, then the sensor switches mode, and finally the saved
                        // values for that preset are pushed to the UI.
                        currentCustomPreSet = value.ToString();
                        InitBuffersOnModeChange();
                        sensor.Set(SensorPRM.SetCameraMode, value);
                        SetCameraSettings();
                        break;
                    case "saveNloadUserSet": //given
                        // Acquisition is stopped while settings load and the mode is reapplied,
                        // then restarted.
                        sensor.StopAcquisition();
                        sensor.Set(SensorPRM.LoadSettings, null);
                        sensor.Set(SensorPRM.SetCameraMode, currentCustomPreSet);
                        sensor.StartAcquisition();
                        break;
                    case "saveUserSet": //given
                        return SaveUserSetToCamera();
                    case "exposure": //given
                        sensor.Set(SensorPRM.Exposure, value);
                        // Each tuned value goes to the sensor and is also stored under the current
                        // preset in the JSON file; "autoGain", "tolerance" and "blacklevel" below
                        // only reach the sensor.
                        UpdateCameraSettings("exposure", value);
                        break;
                    case "gammaControl": //given
                        sensor.Set(SensorPRM.Gamma, value);
                        UpdateCameraSettings("gammaControl", value);
                        break;
                    case "analogGain": //given
                        sensor.Set(SensorPRM.Gain, value);
                        UpdateCameraSettings("analogGain", value);
                        break;
                    case "digitalGain": //given
                        sensor.Set(SensorPRM.DigitalGain, value);
                        UpdateCameraSettings("digitalGain",value);
                        break;
                    case "digitalRed": //given
                        sensor.Set(SensorPRM.DigitalRed, value);
                        UpdateCameraSettings("digitalRed", value);
                        break;
                    case "digitalGreen": //given
                        sensor.Set(SensorPRM.DigitalGreen, value);
                        UpdateCameraSettings("digitalGreen", value);
                        break;
                    case "digitalBlue": //given
                        sensor.Set(SensorPRM.DigitalBlue, value);
                        UpdateCameraSettings("digitalBlue", value);
                        break;
                    case "resetCameraSettings": //given
                        ResetCameraSettings();
                        break;
                    case "pauseLive": //given
                        // Pausing sets mode 2, so OnframeArrived neither queues nor captures until
                        // mode 0 is restored.
                        playerMode = (bool)value ? 2 : 0; // 2 for click and 0 for live
                        break;
                    case "colourSettings": //given
                        colourSettings = (RgbSettings)value;
                        break;
                    case "autoGain": //given
                        sensor.Set(SensorPRM.AutoTargetGainCalibration, value);
                        break;
                    case "percentile": //given
                        sensor.Set(SensorPRM.AutoGain_Percentile, value);
                        UpdateCameraSettings("percentile", value);
                        break;
                    case "target": //given
                        sensor.Set(SensorPRM.AutoGain_Target, value);
                        UpdateCameraSettings("target", value);
                        break;
                    case "tolerance": //given
                        sensor.Set(SensorPRM.AutoGain_Tolerance, value);
                        break;
                    case "blacklevel": //given
                        sensor.Set(SensorPRM.BlackLevel, value);
                        break;
                    default:
                        break;
                }
                return 0;
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while setting params in player ", ex);
                return -1;
            }
        }

        /// <summary>
        /// Saves trinethra settings to the camera and bio.
        /// </summary>
        private int SaveUserSetToCamera()
        {
            try
            {
                // Loads each preset in turn and reads the sensor's resulting values into both the
                // current and default blocks; each read must follow its own LoadSettings.
                int result = 0;
                var setSTDFundusStatus = sensor.Set(SensorPRM.LoadSettings, CustomPreSet.STANDARD_FUNDUS);
                UpdateDefaultCameraParams(CustomPreSet.STANDARD_FUNDUS.ToString());
                var setFAStatus = sensor.Set(SensorPRM.LoadSettings, CustomPreSet.FA);
                UpdateDefaultCameraParams(CustomPreSet.FA.ToString());
                // A standard fundus failure (-1) is reported ahead of an FA failure (-2); for
                // example, statuses 0 and 1 give -2. An exception also returns -1.
                if (setSTDFundusStatus != 0)
                {
                    result = -1;
                }
                else if (setFAStatus != 0)
                {
                    result = -2;
                }
                else
                    result = 0;
                Logger.LogInfo("Saved CSET files to camera"+result.ToString());
                return result;
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while saving CSET files to camera",ex);
                return -1;
            }
        }

        /// <summary>
        /// Updates current custom preset camera parameters
        /// </summary>
        /// <param name="param"></param>
        /// <param name="value"></param>
        private void UpdateCameraSettings(string param, object value)
        {
            // Changes only the block of the active preset. An unknown preset or parameter changes
            // nothing, but the file is still rewritten.
            switch (currentCustomPreSet)
            {
                case "STANDARD_FUNDUS":
                    switch (param)
                    {
                        case "exposure":
                            camSettings.StdFundus.Exposure = Convert.ToDouble(value);
                            break;
                        case "analogGain":
                            // Convert.ToInt32 rounds to the nearest even integer at halves, so 2.6
                            // is stored as 3 and 2.5 as 2.
                            camSettings.StdFundus.AnalogGain = Convert.ToInt32(value);
                            break;
                        case "digitalGain":
                            camSettings.StdFundus.DigitalGain= Convert.ToInt32(value);
                            break;
                        case "digitalRed":
                            camSettings.StdFundus.RedGain = Convert.ToDouble(value);
                            break;
                        case "digitalGreen":
                            camSettings.StdFundus.GreenGain = Convert.ToDouble(value);
                            break;
                        case "digitalBlue":
                            camSettings.StdFundus.BlueGain = Convert.ToDouble(value);
                            break;
                        case "gammaControl":
                            camSettings.StdFundus.Gamma = Convert.ToDouble(value);
                            break;
                        case "percentile":
                            camSettings.StdFundus.Percentile = Convert.ToDouble(value);
                            break;
                        case "target":
                            camSettings.StdFundus.Target = Convert.ToDouble(value);
                            break;
                    }
                    break;
                case "FA":
                    switch (param)
                    {
                        case "exposure":
                            camSettings.FA.Exposure = Convert.ToDouble(value);
                            break;
                        case "analogGain":
                            camSettings.FA.AnalogGain = Convert.ToInt32(value);
                            break;
                        case "digitalGain":
                            camSettings.FA.DigitalGain = Convert.ToInt32(value);
                            break;
                        case "digitalRed":
                            camSettings.FA.RedGain = Convert.ToDouble(value);
                            break;
                        case "digitalGreen":
                            camSettings.FA.GreenGain = Convert.ToDouble(value);
                            break;
                        case "digitalBlue":
                            camSettings.FA.BlueGain = Convert.ToDouble(value);
                            break;
                        case "gammaControl":
                            camSettings.FA.Gamma = Convert.ToDouble(value);
                            break;
                        case "percentile":
                            camSettings.FA.Percentile = Convert.ToDouble(value);
                            break;
                        case "target":
                            camSettings.FA.Target = Convert.ToDouble(value);
                            break;
                    }
                    break;
            }
            WriteToJsonFile();
        }

        /// <summary>
        /// Sets saved appropriate camera settings to camera and update the UI
        /// </summary>
        private void SetCameraSettings()
        {
            // For any other preset name, camParams keeps its last value; before any preset has
            // been chosen it is null, and the exception is caught by Set.
            switch (currentCustomPreSet)
            {
                case "STANDARD_FUNDUS":
                    camParams = camSettings.StdFundus;
                    break;
                case "FA":
                    camParams = camSettings.FA;
                    break;
            }
            playeResults[0] = Convert.ToDouble(camParams.Exposure);
            playeResults[1] = Convert.ToDouble(camParams.AnalogGain);
            playeResults[2] = Convert.ToDouble(camParams.DigitalGain);
            playeResults[3] = Convert.ToDouble(camParams.RedGain);
            playeResults[4] = Convert.ToDouble(camParams.GreenGain);
            playeResults[5] = Convert.ToDouble(camParams.BlueGain);
            playeResults[6] = Convert.ToDouble(camParams.Gamma);
            playeResults[7] = Convert.ToDouble(camParams.Percentile);
            playeResults[8] = Convert.ToDouble(camParams.Target);
            UpdateStatusToUI(playeResults);
            Logger.LogInfo("Applied camera settings to camera and UI during mode change");
        }

        /// <summary>
        /// Creates the JSON file with default camera settings
        /// </summary>
        private void CreateJsonFile()
        {
            try
            {
                // Fills the current and Default blocks with identical values, so a later reset
                // shows these same defaults; status is written as "False".
                camSettings = new CameraSettings();
                
                camSettings.DefaultStdFundus.Exposure = camSettings.StdFundus.Exposure = defaultCameraParams.STDFUNDUS_EXPOSURE;
                camSettings.DefaultStdFundus.AnalogGain = camSettings.StdFundus.AnalogGain = defaultCameraParams.STDFUNDUS_ANALOG_GAIN;
                camSettings.DefaultStdFundus.DigitalGain = camSettings.StdFundus.DigitalGain = defaultCameraParams.STDFUNDUS_DIGITAL_GAIN;
                camSettings.DefaultStdFundus.RedGain = camSettings.StdFundus.RedGain = defaultCameraParams.FA_DIGITAL_RED;
                camSettings.DefaultStdFundus.GreenGain = camSettings.StdFundus.GreenGain = defaultCameraParams.STDFUNDUS_DIGITAL_GREEN;
                camSettings.DefaultStdFundus.BlueGain = camSettings.StdFundus.BlueGain = defaultCameraParams.STDFUNDUS_DIGITAL_BLUE;
                camSettings.DefaultStdFundus.Gamma = camSettings.StdFundus.Gamma = defaultCameraParams.STDFUNDUS_GAMMA;
                camSettings.DefaultStdFundus.Percentile = camSettings.StdFundus.Percentile = defaultCameraParams.STDFUNDUS_PERCENTILE;
                camSettings.DefaultStdFundus.Target = camSettings.StdFundus.Target = defaultCameraParams.STDFUNDUS_TARGET;
                camSettings.DefaultStdFundus.status = "False";

                camSettings.DefaultFA.Exposure = camSettings.FA.Exposure = defaultCameraParams.FA_EXPOSURE;
                camSettings.DefaultFA.AnalogGain = camSettings.FA.AnalogGain = defaultCameraParams.FA_ANALOG_GAIN;
                camSettings.DefaultFA.DigitalGain = camSettings.FA.DigitalGain = defaultCameraParams.FA_DIGITAL_GAIN;
                camSettings.DefaultFA.RedGain = camSettings.FA.RedGain = defaultCameraParams.FA_DIGITAL_RED;
                camSettings.DefaultFA.GreenGain = camSettings.FA.GreenGain = defaultCameraParams.FA_DIGITAL_GREEN;
                camSettings.DefaultFA.BlueGain = camSettings.FA.BlueGain = defaultCameraParams.FA_DIGITAL_BLUE;
                camSettings.DefaultFA.Gamma = camSettings.FA.Gamma = defaultCameraParams.FA_GAMMA;
                camSettings.DefaultFA.Percentile = camSettings.FA.Percentile = defaultCameraParams.FA_PERCENTILE;
                camSettings.DefaultFA.Target = camSettings.FA.Target = defaultCameraParams.FA_TARGET;
                camSettings.DefaultFA.status = "False";

                WriteToJsonFile();
                Logger.LogInfo("Created camera settings Json file");
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while creating camera settings Json file", ex);
            }
        }

        /// <summary>
        /// Writes the camera settings to json file
        /// </summary>
        private void WriteToJsonFile()
        {
            // Serializes the whole settings object and replaces the file. Exceptions are not
            // caught here, so callers handle them.
            string Serialize = JsonConvert.SerializeObject(camSettings, Formatting.Indented);
            File.WriteAllText(CameraSettingsJsonFilePath, Serialize);
        }

        /// <summary>
        /// Save default camera parameters to Json file
        /// </summary>
        private void UpdateDefaultCameraParams(string mode)
        {
            try
            {
                object exposure;
                // All nine values are read from the sensor before any are stored, then each is
                // written to both the current and default block of the named mode.
                sensor.Get(SensorPRM.Exposure, null, out exposure);
                object analoggain;
                sensor.Get(SensorPRM.Gain, null, out analoggain);
                object digitalgain;
                sensor.Get(SensorPRM.DigitalGain, null, out digitalgain);
                object redgain;
                sensor.Get(SensorPRM.DigitalRed, null, out redgain);
                object greengain;
                sensor.Get(SensorPRM.DigitalGreen, null, out greengain);
                object bluegain;
                sensor.Get(SensorPRM.DigitalBlue, null, out bluegain);
                object gammacontrol;
                sensor.Get(SensorPRM.Gamma, null, out gammacontrol);
                object percentile;
                sensor.Get(SensorPRM.AutoGain_Percentile, null, out percentile);
                object target;
                sensor.Get(SensorPRM.AutoGain_Target, null, out target);
                // Ensures the settings object exists, loading or creating the file, before it is
                // written to.
                if (camSettings == null)
                {
                    InitializeCameraSettingsDetails();
                }
                switch (mode)
                {
                    case "STANDARD_FUNDUS":
                        camSettings.StdFundus.Exposure = camSettings.DefaultStdFundus.Exposure = Convert.ToDouble(exposure);
                        camSettings.StdFundus.AnalogGain = camSettings.DefaultStdFundus.AnalogGain = Convert.ToDouble(analoggain);
                        camSettings.StdFundus.DigitalGain = camSettings.DefaultStdFundus.DigitalGain = Convert.ToDouble(digitalgain);
                        camSettings.StdFundus.RedGain = camSettings.DefaultStdFundus.RedGain = Convert.ToDouble(redgain);
                        camSettings.StdFundus.GreenGain = camSettings.DefaultStdFundus.GreenGain = Convert.ToDouble(greengain);
                        camSettings.StdFundus.BlueGain = camSettings.DefaultStdFundus.BlueGain = Convert.ToDouble(bluegain);
                        camSettings.StdFundus.Gamma = camSettings.DefaultStdFundus.Gamma = Convert.ToDouble(gammacontrol);
                        camSettings.StdFundus.Percentile = camSettings.DefaultStdFundus.Percentile = Convert.ToDouble(percentile);
                        camSettings.StdFundus.Target = camSettings.DefaultStdFundus.Target = Convert.ToDouble(target);
                        break;
                    case "FA":
                        camSettings.FA.Exposure = camSettings.DefaultFA.Exposure = Convert.ToDouble(exposure);
                        camSettings.FA.AnalogGain = camSettings.DefaultFA.AnalogGain = Convert.ToDouble(analoggain);
                        camSettings.FA.DigitalGain = camSettings.DefaultFA.DigitalGain = Convert.ToDouble(digitalgain);
                        camSettings.FA.RedGain = camSettings.DefaultFA.RedGain = Convert.ToDouble(redgain);
                        camSettings.FA.GreenGain = camSettings.DefaultFA.GreenGain = Convert.ToDouble(greengain);
                        camSettings.FA.BlueGain = camSettings.DefaultFA.BlueGain = Convert.ToDouble(bluegain);
                        camSettings.FA.Gamma = camSettings.DefaultFA.Gamma = Convert.ToDouble(gammacontrol);
                        camSettings.FA.Percentile = camSettings.DefaultFA.Percentile = Convert.ToDouble(percentile);
                        camSettings.FA.Target = camSettings.DefaultFA.Target = Convert.ToDouble(target);
                        break;
                }
                WriteToJsonFile();
                Logger.LogInfo("Saved default camera settings to Json file");
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while updating default camera settings ", ex);
            }
        }

        /// <summary>
        /// Gets the Camera Settings object from Json file
        /// </summary>
        /// <returns></returns>
        private CameraSettings GetJson()
        {
            try
            {
                // Returns null when the file is missing or cannot be parsed, which makes
                // InitializeCameraSettingsDetails write defaults; on success the field is also
                // set.
                if (File.Exists(CameraSettingsJsonFilePath))
                {
                    string json = File.ReadAllText(CameraSettingsJsonFilePath);
                    camSettings = JsonConvert.DeserializeObject<CameraSettings>(json);
                    return camSettings;
                }
                else
                    return null;
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while Deserializing camera settings from the JSON file ", ex);
                return null;
            }
        }

        /// <summary>
        /// Reset to default camera settings it before
        /// </summary>
        private void ResetCameraSettings()
        {
            try
            {
                // Fills only slots 0 through 6 from the default block; percentile and target
                // (slots 7 and 8) keep their last values. Only the UI is updated here; neither the
                // sensor nor the stored current values change.
                switch (currentCustomPreSet)
                {
                    case "STANDARD_FUNDUS":
                        camParams = camSettings.DefaultStdFundus;
                        break;
                    case "FA":
                        camParams = camSettings.DefaultFA;
                        break;
                }
                playeResults[0] = Convert.ToDouble(camParams.Exposure);
                playeResults[1] = Convert.ToDouble(camParams.AnalogGain);
                playeResults[2] = Convert.ToDouble(camParams.DigitalGain);
                playeResults[3] = Convert.ToDouble(camParams.RedGain);
                playeResults[4] = Convert.ToDouble(camParams.GreenGain);
                playeResults[5] = Convert.ToDouble(camParams.BlueGain);
                playeResults[6] = Convert.ToDouble(camParams.Gamma);
                UpdateStatusToUI(playeResults);
                Logger.LogInfo("Settings default params to camera and UI on Reset");
            }
            catch (Exception ex)
            {
                Logger.LogError("Error during reset of camera parameters", ex);
            }
        }

        //Tissue processing parameter set
        public override int StitchingIndex
        {
            get { return stitchingIndex; }
            set { stitchingIndex = value; }
        }
        /// <summary>
        /// For FA, live frames use the full high-resolution size at 3 bytes per BGR pixel, so a W
        /// by H sensor gives buffers of W*H*3 bytes; STANDARD_FUNDUS returns to the live size.
        /// Other preset names leave the buffers as they are.
        /// </summary>
        private void InitBuffersOnModeChange()
        {
            if (currentCustomPreSet == CustomPreSet.FA.ToString())
            {
                liveWidth = ImageBuffers.CaptureWidthHighRes;
                liveHeight = ImageBuffers.CaptureHeightHighRes;
                liveImageBuffer = new byte[ImageBuffers.CaptureWidthHighRes * ImageBuffers.CaptureHeightHighRes * 3];
                pLiveImageBuffer = new byte[ImageBuffers.CaptureWidthHighRes * ImageBuffers.CaptureHeightHighRes * 3];
            }
            else if (currentCustomPreSet == CustomPreSet.STANDARD_FUNDUS.ToString())
            {
                liveWidth = ImageBuffers.LiveWidth;
                liveHeight = ImageBuffers.LiveHeight;
                liveImageBuffer = new byte[ImageBuffers.LiveBufferSize];
                pLiveImageBuffer = new byte[ImageBuffers.LiveBufferSize];
            }
        }
    
        /// <summary>
        /// Used to control the brightness of the fundus preview image whenever user changes the White balance red and green values in Configurations.
        /// </summary>
        /// <param name="factor">Value between 0(dark) and 5(bright). Default value is 3.</param>
        private void SetBrightness(int factor)
        {
            // The factor is stored for every image type; the switch below makes no further change
            // for any case.
            brightnessControlFactor = factor;

            switch (ImageType)
            {
                case ImageTypes.ExternalFundus:
                    break;
                case ImageTypes.InternalFundus:
                    break;
                case ImageTypes.Fundus_NoMydriatic:
                    break;
                case ImageTypes.Anterior:
                    break;
                case ImageTypes.Iris:
                    break;
                case ImageTypes.Keratoscopy:
                    break;
                case ImageTypes.Angiography:
                    break;
                case ImageTypes.Autofluoroscence:
                    break;
                case ImageTypes.Fundus:
                    break;
                case ImageTypes.FAF2:
                    break;
                case ImageTypes.ICGA:
                    break;
                default:
                    break;
            }
        }

       override public int Get(string key, out object value)
        {
            // Always returns 0; an unknown key yields a value of 0, which callers cannot tell
            // apart from a real reading of 0.
            switch (key)
            {
                case "isPlaying":
                    value = isPlaying;
                    return 0;
                case "FrameRate":
                    object frameRate = 0;
                    sensor.Get(SensorPRM.FrameRate, null, out frameRate);
                    value = frameRate;
                    return 0;
                case "analogGain":
                    object analogGain = 0;
                    sensor.Get(SensorPRM.Gain, null, out analogGain);
                    value = analogGain;
                    return 0;
                default:
                    value = 0;
                    return 0;
            }
        }




        /// <summary>
        /// Overriden method to satisfy ImagePlayer contract
        /// </summary>
        /// <param name="key">PlayerPRM Key</param>
        /// <param name="value">value to be set</param>
        /// <returns>-ve integer when error, 0 otherwise</returns>
        public override int Set(PlayerPRM key, object value)
        {
            // Accepts any key and value and does nothing, always returning 0.
            return 0;
        }

        #endregion privatemethods
        private static int dataPacketLength = 16;

        /// <summary>
        /// Factory values that CreateJsonFile uses when no settings file exists; one instance is
        /// created per Player.
        /// </summary>
        public class DefaultCameraParams
        {
            public double STDFUNDUS_EXPOSURE = 40.0;
            public double STDFUNDUS_ANALOG_GAIN = 2.0;
            public double STDFUNDUS_DIGITAL_GAIN = 1.0;
            public double STDFUNDUS_DIGITAL_RED = 2.0;
            public double STDFUNDUS_DIGITAL_GREEN = 2.0;
            public double STDFUNDUS_DIGITAL_BLUE = 2.0;
            public double STDFUNDUS_GAMMA = 1.6;
            public double STDFUNDUS_PERCENTILE = 35.0;
            public double STDFUNDUS_TARGET = 15.0;

            public double FA_EXPOSURE = 40.0;
            public double FA_ANALOG_GAIN = 2.0;
            public double FA_DIGITAL_GAIN = 1.0;
            public double FA_DIGITAL_RED = 2.0;
            public double FA_DIGITAL_GREEN = 2.0;
            public double FA_DIGITAL_BLUE = 2.0;
            public double FA_GAMMA = 1.6;
            public double FA_PERCENTILE = 25.0;
            public double FA_TARGET = 30.0;
        }

    }
}
