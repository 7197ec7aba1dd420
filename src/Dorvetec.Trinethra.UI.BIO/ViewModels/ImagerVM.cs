/*
 * Runs a live fundus imaging screen: it opens the shared camera player, draws each live frame into
 * a WriteableBitmap, saves captured stills and recorded AVI videos to the visit folder and the
 * image repository, and switches between the standard and FA presets. The player pushes frames
 * into StreamLive and camera settings into PlayerCallback. A capture comes back through StreamLive
 * and goes to SaveImage. While recording, StreamLive copies frames into a bounded
 * BlockingCollection that a background task drains into an Emgu VideoWriter. Recording starts and
 * stops through the StartVideoTimer setter, and a VideoStopReason set before stopping decides
 * whether EndVideoSave starts the next clip. Data must receive the patient before capturing,
 * because paths, thumbnails and timer checks read it.
 */
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Dorvetec.Trinethra.AdditionalFeatures;
using Dorvetec.Trinethra.Base;
using Dorvetec.Trinethra.Com;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.ImagingApi;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Repositories;
using Dorvetec.Trinethra.Resources;
using Dorvetec.Trinethra.Resources.ImageToolBase;
using Dorvetec.Trinethra.Resources.UiElements;
using Dorvetec.Trinethra.Util;
using Dorvetec.Trinethra.VM.ViewModels;
using Dorvetec.Trinethra.VM.ViewModels.Imaging;
using Dorvetec.Trinethra.UI.BIO.UserControls;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Media;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Dorvetec.Trinethra.UI.BIO.ViewModels
{
    /// <summary>
    /// Screen view model. Dispose only clears the thumbnail lists and detaches the timer events.
    /// Stopping the camera is left to NavigateToReview, which calls cam.Stop before Dispose.
    /// </summary>
    public class ImagerVM : BaseViewModel, IDisposable
    {
        /// <summary>
        /// Chooses the system sound for playSound. Every call site plays a sound only when
        /// settings.AiGradingEnabled is true.
        /// </summary>
        private enum SoundType
        {
            Capture,
            VideoStart,
            VideoStop,
        }

        /// <summary>
        /// Written just before StartVideoTimer is set to false, and read by EndVideoSave once the
        /// clip is closed. Only AutoRestart starts a new recording. On the normal path every reason
        /// is reset to None after it is read.
        /// </summary>
        public enum VideoStopReason
        {
            None,
            Manual,
            AutoRestart,
            ScreenNavigation,
            ModeChange,
            MaxDurationReached
        }
        /// <summary>
        /// True from construction until the user picks a laterality through PopupLaterality. While
        /// it is true, a preset switch neither shows the wait overlay nor hides the overlay. It
        /// asks for laterality instead, and the static guidance popup is not shown.
        /// </summary>
        private bool isOnEntryToLiveScreen;
        /// <summary>
        /// Clip length in duration-timer ticks, one tick per TICK_INTERVAL_MS, so 300 means a
        /// 300-second clip. It is also the capacity of videoBuffer, so at most 300 frames can wait
        /// for the writer before Add blocks the frame callback.
        /// </summary>
        private int VIDEO_LENGTH = 300;
        private int fiveShotFrmCnt = 0;
        /// <summary>
        /// Gamma shown until the camera reports its own values through PlayerCallback.
        /// </summary>
        private static double defaultGammaValue = 1.6;
        /// <summary>
        /// Holds "R" or "L". SaveToRepo stores it on each record, and the record's laterality picks
        /// the thumbnail list: "R" goes to CapturedImages, anything else to CapturedImages_OS.
        /// </summary>
        private string laterality = "R";

        /// <summary>
        /// Seconds recorded across auto-restarted clips. It is zeroed on a preset change, on
        /// EndEdit, on navigation to review and when the maximum is reached. Individual clips only
        /// reset timerTick.
        /// </summary>
        private int _totalVideoRecordingTime = 0;
        private int MAX_TOTAL_VIDEO_DURATION = 3600; // 1 hour
        /// <summary>
        /// Visit folder that files are saved into. LoadImages sets it from patient.LatestVisitPath,
        /// or from ImageUtil.CreateVisitPath when that is null, and creates the directory if it is
        /// missing.
        /// </summary>
        private string imagePath = "";
        private string videoMaskPath = "";
        /// <summary>
        /// Replaced in the constructor by ImageBuffers.MaxCapturedImagesPerVisit.
        /// </summary>
        private int MaxCaptureImageCnt = 150;//default
        /// <summary>
        /// StreamLive sets videoPath to null on every still capture. The backup keeps the AVI path
        /// so that EndVideoSave can restore it before the video record is written.
        /// </summary>
        private string videoPath = "";
        private string videoPath_BackUp = "";
        /// <summary>
        /// Scratch image at capture size. The writer task copies each queued frame into it before
        /// writing. Because of this, after a recording it still holds the last written frame, which
        /// EndVideoSave reads under a lock to build the video thumbnail.
        /// </summary>
        private Image<Bgr, byte> imageCVTemp = new Image<Bgr, byte>(ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight);

        //Video recording
        const int TICK_INTERVAL_MS = 1000;  // Interval in milliseconds for ticks
        private IImageRepository repo;
        private ISettingsRepository settingRepo;
        private AdvancedSettingsModel advSettings;
        /// <summary>
        /// Shared player from ApplicationManager. The constructor points its UpdateStatusToUI and
        /// DisplayFrame callbacks at this instance, so frames and settings arrive here from then
        /// on.
        /// </summary>
        private ImagePlayer cam;
        private PatientDetails patient;
        /// <summary>
        /// Set by the view. It may be null, so every focus call checks it first.
        /// </summary>
        public IImageScreen IImageScreenView;

        /// <summary>
        /// Used after a still is saved to build and spool a DICOM file, and only when
        /// dicomStoreData enables auto upload.
        /// </summary>
        DicomHelper dicomHelper;
        DicomStoreModel dicomStoreData;
        private bool showOverlay;
        private int brightnessControl = 3;
        private double _gammaControl = defaultGammaValue;
        private int _exposure = 40;
        private int _analogGain = 2;
        private int _digitalGain = 2;
        private double _digitalRed = 2;
        private double _digitalGreen = 2;
        private double _digitalBlue = 2;
        private double _brightnessAutoPercentile = 35;
        private double _brightnessAutoTarget = 15;
        private double _brightnessAutoTolerance = 8;
        private double _blackLevel = 1;
        private string videoRecordStartTime = string.Empty;
        private string videoRecordStopTime = string.Empty;
        /// <summary>
        /// Task returned by StopVideoAsync for the latest stop. A preset change and navigation to
        /// review await it, so the AVI is finished before the camera is paused or stopped.
        /// StopVideoAsync catches every exception, so awaiting it does not throw.
        /// </summary>
        private Task _currentStopTask = Task.CompletedTask;
        private bool doResume;
        private string overlayText;
        /// <summary>
        /// Bytes per live frame for the bitmap copy and for the FA deep copy. It is the live buffer
        /// size in standard mode and high-res width × height × 3 in FA, and it must match
        /// RenderedImage and deepCopy_LiveBuffer.
        /// </summary>
        private int imageBufferSize;
        private bool isBurstCapture = false;
        private bool showLaterality;
        /// <summary>
        /// Frames seen since the last reset by CaptureMode or RecordVideo. StreamLive skips drawing
        /// frames 0 and 1 and polls analog gain on frames 0, 5, 10 and so on.
        /// </summary>
        private int frameCount = 0;
        private int imageCountInMontage = 0;
        /// <summary>
        /// Seconds into the current clip. It goes up by one per timer tick, and StartVideoRecord
        /// and StopVideoRecording set it back to zero.
        /// </summary>
        private int timerTick;
        /// <summary>
        /// Copied into the repository record by SaveToRepo. StreamLive clears it for a still
        /// capture and EndVideoSave sets it for a video.
        /// </summary>
        private bool isVideo;
        /// <summary>
        /// Created per recording in StartVideoRecord. It is disposed and set to null in
        /// EndVideoSave only after the drain task has finished writing.
        /// </summary>
        private VideoWriter videoWriter;
        private int videoFrameCount = 0;
        private bool isIRImage = false;
        private object currentFrameRate;
        /// <summary>
        /// A new source is created for each recording and disposed in EndVideoSave. Its token both
        /// starts and can end the drain loop in SaveVideoFramesToDisk.
        /// </summary>
        private CancellationTokenSource Videocts = null;
        private CancellationToken VideoCtoken;
        private Image<Bgr, byte> videoMaskAndImg;
        /// <summary>
        /// Added pixel by pixel to the last video frame in EndVideoSave to make the thumbnail
        /// stored for a video.
        /// </summary>
        private Image<Bgr, byte> videoMaskAddImg;
        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a pool thread, so VideoDurationTimerTick sends
        /// its RecordTime update through the dispatcher.
        /// </summary>
        private readonly System.Timers.Timer videoDurationTimer;
        private WriteableBitmap renderedImage;
        private byte[] videoMask;
        private bool isvideoEnable = true;
        private bool canCapture = true;
        private ImagerSettings settings;
        private ImageFormat format;
        /// <summary>
        /// Bounded queue between StreamLive (producer) and the drain task (consumer).
        /// SaveVideoFramesToDisk replaces it for each recording. CompleteAdding at stop lets the
        /// consumer finish the frames still queued and then exit.
        /// </summary>
        BlockingCollection<byte[]> videoBuffer;
        /// <summary>
        /// Process-wide FA timer. Its label events keep FFARecordTime and FFARecordTimeImgLabel
        /// current, and its per-visit status drives preset and capture decisions.
        /// </summary>
        ActiveTimer activeTimer;
        string FFARecordTime_;
        string FFARecordTimeImgLabel;
        /// <summary>
        /// Font and position used to stamp the timer label onto FA stills in SaveImage.
        /// </summary>
        Font arialFont;
        PointF firstLocation;
        Bitmap videoFrame;
        bool isDeviceReConnection = false;
        byte[] resizedFrame;
        byte[] deepCopy_LiveBuffer;
        /// <summary>
        /// Gate read by the drain task. Frames dequeued while it is false are taken out of the
        /// queue but not written.
        /// </summary>
        bool FramestoVideoWriter;
        int RGBSettings_db_value;
        /// <summary>
        /// Last label drawn on an FA still or video thumbnail. SaveToRepo stores it as the
        /// TimeStamp of the extended details.
        /// </summary>
        string FATimeStampWriter;
        private VideoStopReason _videoStopReason;



        /// <summary>
        /// Guidance popup shown modally by SetStaticGuidance and closed through GuidanceCommand.
        /// </summary>
        StaticGuidancePopup dialog;

        /// <summary>
        /// Order matters here. Commands and repositories come first. The player callbacks and frame
        /// buffers are set up before OpenCamera, which is async void and returns before the camera
        /// finishes opening. If any step throws, it is logged and the remaining steps are skipped.
        /// </summary>
        public ImagerVM()
        {
            try
            {
                isOnEntryToLiveScreen = true;

                InitRelayCommand();
                repo = Resolver.Resolve<IImageRepository>();
                settingRepo = Resolver.Resolve<ISettingsRepository>();
                cam = ApplicationManager.cam;
                settings = repo.GetImageSettings();
                // From here on, settings reported by the camera flow into SetCameraParameters and
                // live frames into StreamLive.
                cam.UpdateStatusToUI = PlayerCallback;
                cam.DisplayFrame = StreamLive;
                cam.PreviewTime = settings.PreviewTime;
                // Live-size bitmap for the standard preset. SetPreSetModes replaces it with a
                // high-res one for FA.
                RenderedImage = new WriteableBitmap(ImageBuffers.LiveWidth, ImageBuffers.LiveHeight,
                    ImageBuffers.Xdpi, ImageBuffers.Ydpi, ImageBuffers.MediaFormat, null);
                imageBufferSize = ImageBuffers.LiveBufferSize;
                CapturedImages = new ObservableCollection<Thumbnail>();
                CapturedImages_OS = new ObservableCollection<Thumbnail>();
                _customSettingsList = new ObservableCollection<string> { "Setting 1", "Setting 2", "Setting 3", "Setting 4" };
                CustomSettings = _customSettingsList[0];
                MaxCaptureImageCnt = ImageBuffers.MaxCapturedImagesPerVisit;
                SelectedPreset = CustomPreSet.CUSTOM_1.ToString();
                //Video capture logic
                firstLocation = new PointF(1600f, 65f);
                arialFont = new Font("Arial", 80);
                VIDEO_LENGTH = 300;
                // Placeholder queue. SaveVideoFramesToDisk creates a fresh one at the start of
                // each recording.
                videoBuffer = new BlockingCollection<byte[]>(VIDEO_LENGTH);
                _totalVideoRecordingTime = 0;
                MAX_TOTAL_VIDEO_DURATION = 3600; // 1 hour
                // With AutoReset on, it ticks every TICK_INTERVAL_MS until StopVideoRecording
                // stops it.
                videoDurationTimer = new System.Timers.Timer(TICK_INTERVAL_MS);
                videoDurationTimer.Elapsed += VideoDurationTimerTick;
                videoDurationTimer.AutoReset = true;
                videoMask = new byte[ImageBuffers.LiveBufferSize];
                videoMaskPath = @"pack://application:,,,/Dorvetec.Trinethra.Resources;component/Resources/MaskImages/ClassicHD/TearGland.png";
                // Mask bytes are read from a PNG in the resources assembly, addressed by a pack
                // URI.
                videoMask = ImageUtil.BitmapToByteArray(ImageUtil.GetBitmapFromLocation(videoMaskPath));
                // Video controls are hidden when ApplicationData.IsOem is set.
                IsVideoEnable = !ApplicationData.IsOem;
                activeTimer = ActiveTimer.GetInstance;
                activeTimer.PropertyChangedTimerLabel += ActiveTimer_PropertyChangedTimerLabel;
                activeTimer.PropertyChangedTimerImageLabel += ActiveTimer_PropertyChangedTimerImageLabel;
                // Both arrays are sized for a capture-size frame. SetPreSetModes reallocates
                // deepCopy_LiveBuffer to match imageBufferSize when the preset changes.
                resizedFrame = new byte[ImageBuffers.CaptureBufferSize]; //Video frame- resized bytes
                deepCopy_LiveBuffer = new byte[ImageBuffers.CaptureBufferSize]; //live frame- high resolution
                InitFeatures();
                InitMask();
                InitUI();
                OpenCamera();
                FramestoVideoWriter = false;
                dicomStoreData = settingRepo.GetDicomStoreSettings();
                dicomHelper = new DicomHelper();
                // Runs last, so the alert appears after the camera has started opening.
                CheckForLowDiskSpace();
            }
            catch (Exception e)
            {
                Logger.LogError("Error in ImagerVM screen Constructor", e);
            }
        }

        Task _videoSavingTask;
        int delayCnt = 0;
        int videoframeCnt = 0;
        int videoFramesCntTryOutFromBC = 0;
        int videoFramesCntAddedToVideoWriter = 0;
        bool notAllowForFaMode = false;
        /// <summary>
        /// Starts the consumer for one recording. It needs Videocts to exist, which
        /// StartVideoRecord ensures by creating it first. GetConsumingEnumerable blocks until a
        /// frame arrives and ends once the queue is completed and empty. Because of this, awaiting
        /// _videoSavingTask after CompleteAdding waits for every queued frame to be handled.
        /// </summary>
        private void SaveVideoFramesToDisk()
        {
            // A fresh queue is needed because the previous recording called CompleteAdding on its
            // queue, which then accepts no more items.
            videoBuffer = new BlockingCollection<byte[]>(VIDEO_LENGTH);
            VideoCtoken = Videocts.Token;
            _videoSavingTask = Task.Run(() =>
            {
                try
                {
                    foreach (var item in videoBuffer.GetConsumingEnumerable(VideoCtoken))
                    {
                        // During recording the flag is already true, since StartVideoRecord sets
                        // it right after this method returns and before StartVideoTimer lets
                        // StreamLive queue frames.
                        if (FramestoVideoWriter)
                            SaveFrameToVideoWriter(item);
                    }
                }
                catch (OperationCanceledException)
                {
                    Logger.LogError("Error during taking video frame out from Blocking collection");
                }
                catch (Exception e)
                {
                    Logger.LogError("Error during taking video frame out from Blocking collection", e);
                }
            }, VideoCtoken);
        }

        private void CheckForLowDiskSpace()
        {
            // The threshold is 16 in whatever unit ImageUtil.GetFreeDiskSpace returns. Below it, a
            // desktop alert is shown once at construction.
            if (ImageUtil.GetFreeDiskSpace() < 16)
            {
                DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"),
                                      Localizer.GetText("LOW_DISC"),
                                      string.Empty);
            }
        }
        private void InitFeatures()
        {
            // If the license check throws, FA is turned off instead of failing the constructor.
            try
            {
                FaEnability = Licenser.IsFeatureActive("FA");
            }
            catch (Exception e)
            {
                Logger.LogInfo("Error during enabling live features based on license", e);
                FaEnability = false;
            }
        }

        private void InitMask()
        {
            // If loading the PNG throws, videoMaskAddImg stays null, and the thumbnail step in
            // EndVideoSave then falls into its catch.
            try
            {
                var maskPath = $"pack://application:,,,/Dorvetec.Trinethra.Resources;component/Resources/MaskImages/Pellavel/VideoMaskAdd.png";
                var b = ImageUtil.GetByteArrayFromPath(maskPath);
                videoMaskAddImg = new Image<Bgr, byte>(ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight);
                videoMaskAddImg.Bytes = b;
            }
            catch (Exception e)
            {
                Logger.LogError("Error while initializing mask in live screen", e);
            }
        }
        /// <summary>
        /// Only the Internal and FA operating modes have a guidance popup. ShowDialog is modal, so
        /// the dispatcher callback that runs it waits until StaticGuidanceConfirm closes the popup.
        /// </summary>
        private void SetStaticGuidance()
        {
            switch (OperatingMode)
            {
                case ImageTypes.Internal:
                    dialog = new StaticGuidancePopup(this, "VPDStaticUserGuidance");
                    dialog.Title = Localizer.GetText("STANDARD_FUNDUS");
                    dialog.ShowDialog();
                    break;
                case ImageTypes.FA:
                    dialog = new StaticGuidancePopup(this, "VPDStaticUserGuidance");
                    dialog.Title = Localizer.GetText("FA");
                    dialog.ShowDialog();
                    break;
            }
        }

        private void StaticGuidanceConfirm()
        {
            if (dialog != null)
                dialog.Close();
        }
        /// <summary>
        /// Focuses the tabbing to image screen  Non-Visible User control
        /// </summary>
        private void FocusUI()
        {
            // Goes through the dispatcher because it is also called from StopVideoAsync
            // continuations that may run off the UI thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (IImageScreenView != null)
                    IImageScreenView.FocusUserControl();
            });
        }

        /// <summary>
        /// Needs patient to be set, because it reads patient.LatestVisitId. It is called from the
        /// Data setter after the images are loaded.
        /// </summary>
        private void GetTimerStatus()
        {
            // Shows the elapsed-timer marker only when this visit's FA timer has Completed. Any
            // other status hides it.
            if (activeTimer != null && activeTimer.CheckForActiveTimerStatusForVisit(patient.LatestVisitId) == (int)TimerStatus.Completed)
            {
                TimerElapsedVisibility = true;
            }
            else
            {
                TimerElapsedVisibility = false;
            }
        }

        private void InitRelayCommand()
        {
            ChangeLateralityCommand = new RelayCommand<string>(ChangeLaterality);
            KeyBindings = new RelayCommand<string>(KeyPressEvents);
            GoReview = new RelayCommand(NavigateToReview);
            CaptureImage = new RelayCommand(CaptureFrame);
            ToolSelectionCommand = new RelayCommand<string>(SelectTool);
            StartTimerClickEvent = new RelayCommand(StartTimer);
            StopTimerClickEvent = new RelayCommand(StopTimer);
            StartVideoRecording = new RelayCommand(StartVideoRecord);
            GuidanceCommand = new RelayCommand(StaticGuidanceConfirm);
        }

        /// <summary>
        /// Receives key-binding names. "startvideo" toggles recording. Both stop paths set the
        /// Manual reason before clearing StartVideoTimer, because the setter starts the stop at
        /// once and EndVideoSave reads the reason later.
        /// </summary>
        private void KeyPressEvents(string e)
        {
            switch (e)
            {
                case "capture":
                    CaptureFrame();
                    break;
                case "startvideo":
                    if (!StartVideoTimer)
                    {
                        StartVideoRecord();
                    }
                    else if (StartVideoTimer)
                    {
                        _videoStopReason = VideoStopReason.Manual;
                        StartVideoTimer = false;
                    }
                    break;
                case "stopvideo":
                    if (StartVideoTimer)
                    {
                        _videoStopReason = VideoStopReason.Manual;
                        StartVideoTimer = false;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Ignored while the overlay is up, for example during camera start-up, a preset switch or
        /// saving, so laterality cannot change in the middle of an operation.
        /// </summary>
        private void ChangeLaterality(string obj)
        {
            if (ShowOverlay == false)
                Laterality = obj.ToString();
        }

        private void InitUI()
        {
            try
            {
                // Starting layout. It matches the "fullscreen" case in SelectTool except for the
                // ellipse column and span.
                FullScreenColumn = 0;
                FullScreenColumnSpan = 3;
                FullScreenREllipseColumnSpan = 1;
                FullScreenREllipseColumn = 3;
                ZoomandNormalVisible = true;
                FullandNormalVisible = true;
                EnableBrightness = false;
                ShowFATools = false;
                // Applies the stored colour mode, which also pushes it to the camera through
                // IsGrayScale.
                SetColourSettings();
            }
            catch (Exception e)
            {
                Logger.LogError("Error during InitUI in live screen", e);
            }
        }

        /// <summary>
        /// Runs cam.Open on a pool thread so the UI stays responsive. A return of 0 or 2 is treated
        /// as opened. Any other code becomes the overlay message and laterality selection is
        /// hidden. It sets the showContinueBtn and showReviewBtn fields directly, so no change
        /// notification is raised for them.
        /// </summary>
        private async void OpenCamera()
        {
            ShowOverlay = true;
            showContinueBtn = false;
            showReviewBtn = false;
            Status = Localizer.GetText("CAMERA_INIT_STATUS");
            int ret = await Task.Run(() =>
                 {
                     return cam.Open();
                 });

            if (ret == 0 || ret == 2)
            {
                // Picking a preset here starts the first SetPreSetModes. Its continuation asks for
                // laterality, because isOnEntryToLiveScreen is still true.
                ProceedImaging();

                // The repository returns the ID stored for this device, and that ID is written
                // back onto the player's device details.
                if (cam.DeviceDetails != null)
                    cam.DeviceDetails.DeviceID = repo.AddOrUpdateDeviceDetails(cam.DeviceDetails);
            }
            else
            {
                string msg = ErrorCodes.GetErrorMessage(ret);
                Status = msg;
                ShowOverlay = true;
                ShowLaterality = false;
            }
        }

        private void ProceedImaging()
        {
            try
            {
                // Uses FA only when this visit's FA timer is Ticking. At construction patient is
                // still null, so the last applied preset is restored instead.
                if (activeTimer != null && patient != null && activeTimer.CheckForActiveTimerStatusForVisit(patient.LatestVisitId) == (int)TimerStatus.Ticking)
                {
                    PreSet = CustomPreSet.FA;
                }
                else
                {
                    PreSet = ApplicationData.AppliedCustomPreSet;
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error on ProceedImaging", e);
            }
        }
        private void LoadImages()
        {
            // Requires patient. The IsOem path loads the images of the visit folder. Otherwise
            // images are loaded by visit ID with deleted ones filtered out.
            try
            {
                if (ApplicationData.IsOem)
                    Images = new ObservableCollection<ImageDetails>(repo.GetAll(patient.LatestVisitPath));
                else
                    Images = new ObservableCollection<ImageDetails>(repo.GetAll(patient.LatestVisitId).Where(x => !x.IsDeleted));
                ShowNoTnData = Images.Count == 0 ? true : false;
                LoadThumbnails();
                if (settings.ImageFormat == null) format = System.Drawing.Imaging.ImageFormat.Jpeg;
                // "PNG" selects PNG. Any other value, including null, selects JPEG.
                format = settings.ImageFormat == "PNG" ? ImageFormat.Png : ImageFormat.Jpeg;
                imagePath = patient.LatestVisitPath;
                if (imagePath == null) imagePath = ImageUtil.CreateVisitPath();
                if (!Directory.Exists(imagePath)) Directory.CreateDirectory(imagePath);
            }
            catch (Exception e)
            {
                Logger.LogError("Error while initializing Imaging screen", e);
            }
        }

        /// <summary>
        /// Shares one list with PageTurner, creating it on first use. The patient is inserted at
        /// index 0, so the most recent patient comes first.
        /// </summary>
        void AddPatientToActiveList()
        {
            if (PageTurner.ActivePatients == null)
            {
                ActivePatients = new ObservableCollection<PatientDetails>();
                PageTurner.ActivePatients = ActivePatients;
            }
            else
                ActivePatients = (IList<PatientDetails>)PageTurner.ActivePatients;
            ActivePatients.Insert(0, patient);
            OnPropertyChanged("Activepatients");
        }

        /// <summary>
        /// Splits the loaded images into the OD ("R") and OS ("L") lists. A record with any other
        /// laterality value is shown in neither list. Video records have no FilePath, so their
        /// thumbnail comes from VideoPath.
        /// </summary>
        private void LoadThumbnails()
        {
            var OS_Images = new ObservableCollection<ImageDetails>(Images.Where(v => v.Laterality == "L"));
            var OD_Images = new ObservableCollection<ImageDetails>(Images.Where(v => v.Laterality == "R"));
            for (int i = 0; i < OD_Images.Count; i++)
            {
                CapturedImages.Insert(i, new Thumbnail
                {
                    Id = OD_Images[i].ImageId,
                    Image = OD_Images[i].FilePath == null ?
                    ImageUtil.GetThumbnail(OD_Images[i].VideoPath) :
                    ImageUtil.GetThumbnail(OD_Images[i].FilePath)
                });
            }
            for (int i = 0; i < OS_Images.Count; i++)
            {
                CapturedImages_OS.Insert(i, new Thumbnail
                {
                    Id = OS_Images[i].ImageId,
                    Image = OS_Images[i].FilePath == null ?
                    ImageUtil.GetThumbnail(OS_Images[i].VideoPath) :
                    ImageUtil.GetThumbnail(OS_Images[i].FilePath)
                });
            }
        }

        private void PlayerCallback(object[] values)
        {
            SetCameraParameters(values);
        }

        /// <summary>
        /// Marks the reconnection so that the SetPreSetModes continuation calls cam.Play once and
        /// then clears the flag.
        /// </summary>
        public override void OnReconnection()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                isDeviceReConnection = true;
                ProceedImaging();
            });
        }

        /// <summary>
        /// Closes the clip and then moves focus back to the screen. Every exception is logged, so
        /// the task it returns does not fault. NavigateToReview and SetPreSetAsync depend on that
        /// when they await _currentStopTask.
        /// </summary>
        private async Task StopVideoAsync(bool flag)
        {
            try
            {
                await VideoRecording();
                FocusUI();
            }
            catch (Exception e)
            {
                Logger.LogError("Error while saving video", e);
            }
        }

        bool enableLaterality;
        /// <summary>
        /// Starts the clock for a recording that StartVideoRecord has already set up. FA goes
        /// through RecordVideo, which may also start the FA timer. STANDARD starts the duration
        /// timer directly. Any other preset starts no timer, so such a clip has no tick limit.
        /// </summary>
        private void StartVideo()
        {
            try
            {

                videoframeCnt = videoFramesCntTryOutFromBC = videoFramesCntAddedToVideoWriter = 0;

                if (PreSet == CustomPreSet.FA)
                {
                    RecordVideo();
                }
                else if (PreSet == CustomPreSet.STANDARD)
                {
                    videoDurationTimer.Start();
                }
                if (settings.AiGradingEnabled) { playSound(SoundType.VideoStart); }

            }
            catch (Exception e)
            {
                Logger.LogError("Error while Starting of video recording", e);
            }
        }

        /// <summary>
        /// Stops the timer before flushing, so no tick can fire and request another stop while
        /// frames are still being written.
        /// </summary>
        private async Task VideoRecording()
        {
            try
            {
                StopVideoRecording();
                await SaveVideoRecording();
            }
            catch (Exception e)
            {
                Logger.LogError("Error while saving recorded video ", e);
            }
        }

        /// <summary>
        /// Sets up one clip. It switches to record flash, builds a unique AVI path in the visit
        /// folder, and opens an MJPG writer at capture size and camera frame rate. It creates the
        /// token source and starts the drain task, and only then lets frames flow. It is also the
        /// entry point for an auto-restart from EndVideoSave.
        /// </summary>
        private void StartVideoRecord()
        {
            try
            {
                if (FlashMode != FLASH_MODE.FLASH_RECORD)
                    FlashMode = FLASH_MODE.FLASH_RECORD;

                videoPath_BackUp = videoPath = $"{imagePath}{Path.DirectorySeparatorChar}{Guid.NewGuid().ToString()}.avi";
                videoFrameCount = 0;
                cam.Get("FrameRate", out currentFrameRate);
                // Convert.ToInt32 of a null object gives 0, so a missing or non-positive camera
                // frame rate falls back to 15 fps.
                if (Convert.ToInt32(currentFrameRate) <= 0) currentFrameRate = 15;
                var videoframeRate = Convert.ToInt32(currentFrameRate);
                int code = VideoWriter.Fourcc('M', 'J', 'P', 'G');
                videoWriter = new VideoWriter(videoPath, code, videoframeRate, new System.Drawing.Size(ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight), true);
                Videocts = new CancellationTokenSource();
                VideoCtoken = Videocts.Token;
                if (PreSet == CustomPreSet.FA)
                {
                    VideoRecordStopTime = string.Empty;
                    // Without a timer label, the FA start label is "XX:XX" when this visit's timer
                    // has Completed and "00:00" otherwise.
                    if (String.IsNullOrEmpty(FFARecordTime))
                    {
                        int x = activeTimer.CheckForActiveTimerStatusForVisit(patient.LatestVisitId);
                        VideoRecordStartTime = x == (int)TimerStatus.Completed ? "XX:XX" : "00:00";
                    }
                    else
                    {
                        VideoRecordStartTime = FFARecordTime;
                    }

                }
                SaveVideoFramesToDisk();
                // Setting StartVideoTimer true runs StartVideo through the property setter. That
                // starts the duration timer and lets StreamLive begin queuing frames.
                StartVideoTimer = FramestoVideoWriter = true;
                timerTick = 0;
            }
            catch (Exception e)
            {
                Logger.LogError("Error while starting video recording", e);
            }
        }

        /// <summary>
        /// Logs how many frames were queued, dequeued and written, which helps match a short AVI to
        /// dropped frames. For FA it also fixes the stop label, using "XX:XX" when no timer label
        /// exists.
        /// </summary>
        private void StopVideoRecording()
        {
            try
            {
                videoDurationTimer.Stop();
                Logger.LogInfo("Video frames added to BC: " + videoframeCnt);
                Logger.LogInfo("Video frames, try out from BC: " + videoFramesCntTryOutFromBC);
                Logger.LogInfo("Video frames, added to video writer: " + videoFramesCntAddedToVideoWriter);
                // timerTick is reset just after this line, so the RecordTime set in EndVideoSave
                // shows 00 ticks.
                Logger.LogInfo("Video duration: " + string.Format("{0:D2}/{1:D2}", timerTick, VIDEO_LENGTH));
                Logger.LogInfo("frames yet to save from BC: " + videoBuffer.Count());
                timerTick = 0;
                if (PreSet == CustomPreSet.FA)
                {
                    VideoRecordStopTime = string.IsNullOrEmpty(FFARecordTime) ? "XX:XX" : FFARecordTime;
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error while stopping video recording", e);
            }
        }

        /// <summary>
        /// Both branches complete the queue, wait for the drain task and then call EndVideoSave.
        /// The non-empty branch first shows a wait overlay, because writing the backlog can take
        /// time. StartVideoTimer is already false here, so StreamLive adds no more frames.
        /// </summary>
        private async Task SaveVideoRecording()
        {
            try
            {
                if (videoBuffer.Count() > 0)
                {
                    ShowOverlay = true;
                    ShowLaterality = ShowContinueBtn = false;
                    Status = Localizer.GetText("PLEASE_WAIT");
                    delayCnt = 0;
                    await SaveRemainingVideoFrames();
                }
                else
                {
                    videoBuffer.CompleteAdding();
                    await _videoSavingTask;
                    EndVideoSave();
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error while saving recorded video", e);
            }
        }
        /// <summary>
        /// Even if waiting fails, EndVideoSave still runs, so the writer is disposed and the
        /// overlay is cleared.
        /// </summary>
        private async Task SaveRemainingVideoFrames()
        {
            try
            {
                videoBuffer.CompleteAdding();
                await _videoSavingTask;
                Logger.LogInfo("Additional delay to save video: " + delayCnt.ToString());
                EndVideoSave();
            }
            catch (Exception e)
            {
                Logger.LogError("Error while saving remianing video frames", e);
                EndVideoSave();
            }
        }

        /// <summary>
        /// Finishes a clip in a fixed order. It stops writing and builds the full image and
        /// thumbnail from the last frame. It restores the AVI path, disposes the writer so the file
        /// is finalised, and then saves the record. Last, it alerts the user and starts the next
        /// clip if the stop reason was AutoRestart.
        /// </summary>
        private void EndVideoSave()
        {
            try
            {
                FramestoVideoWriter = false;
                ShowOverlay = false;
                Logger.LogInfo("FramestoVideoWriter: " + FramestoVideoWriter);
                Bitmap btp;
                Bitmap btp_tn;
                if (imageCVTemp != null)
                {
                    lock (imageCVTemp)
                    {
                        btp = ImageUtil.GetBitmapFromByteArray(imageCVTemp.Bytes, ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight);
                        // The thumbnail source is the last frame with videoMaskAddImg added pixel
                        // by pixel. The full-size image stored for the video is the plain last
                        // frame.
                        btp_tn = ImageUtil.GetBitmapFromByteArray(imageCVTemp.Add(videoMaskAddImg).Bytes, ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight);
                    }
                }
                else
                {
                    // Fallback when there is no frame image: a packaged mask PNG is used for both
                    // bitmaps.
                    btp = btp_tn = ImageUtil.GetBitmapFromLocation($@"pack://application:,,,/Dorvetec.Trinethra.Resources;component/Resources/MaskImages/Pellavel/VideoMaskAnd.png");
                }
                // Restores the path that a still capture during recording may have set to null, so
                // the video record points at the AVI.
                videoPath = videoPath_BackUp;
                videoWriter?.Dispose();
                videoWriter = null;
                Videocts.Dispose();
                isVideo = true;
                SaveVideoImage(btp, btp_tn);
                if (settings.AiGradingEnabled) { playSound(SoundType.VideoStop); }

                Application.Current.Dispatcher.Invoke(() =>
                {
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"),
                                               Localizer.GetText("Imager_Video_Saved"),
                                               string.Empty);
                    // StopVideoRecording has already reset timerTick, so with VIDEO_LENGTH 300
                    // this shows "00/300".
                    RecordTime = string.Format("{0:D2}/{1:D2}", timerTick, VIDEO_LENGTH);
                });

                //Video AutoStart
                if (_videoStopReason == VideoStopReason.AutoRestart)
                {
                    Logger.LogInfo("Auto restart of video recording to start: ");
                    _videoStopReason = VideoStopReason.None;
                    StartVideoRecord();
                }
                else
                {
                    Logger.LogInfo("No auto restart of video recording ");
                    _videoStopReason = VideoStopReason.None;
                }
            }
            catch (IOException e)
            {
                Logger.LogError("Error while saving recorded video", e);
                FramestoVideoWriter = ShowOverlay = false;
            }
            catch (Exception e)
            {
                Logger.LogError("Error while saving recorded video", e);
                FramestoVideoWriter = ShowOverlay = false;
            }
        }

        /// <summary>
        /// The duration timer runs only in record flash mode. StartVideoRecord sets that mode
        /// before StartVideo reaches here. The FA timer is started only when this visit's timer is
        /// neither Ticking nor Completed.
        /// </summary>
        private void RecordVideo()
        {
            frameCount = 0;
            int activeTimerVisitID = activeTimer.CheckForActiveTimerStatusForVisit(patient.LatestVisitId);
            if (FlashMode == FLASH_MODE.FLASH_RECORD)
            {
                if (activeTimerVisitID != (int)TimerStatus.Ticking && activeTimerVisitID != (int)TimerStatus.Completed)
                {
                    StartTimer();
                }
                videoDurationTimer.Start();
            }
        }

        /// <summary>
        /// Example with VIDEO_LENGTH 300 and MAX 3600: ticks 1 to 300 raise timerTick to 300 and
        /// the total to 300. The next tick finds timerTick ≥ 300 and the total below 3600, so it
        /// chooses AutoRestart and sets StartVideoTimer false. After twelve clips the total reaches
        /// 3600, so the reason becomes MaxDurationReached and recording ends.
        /// </summary>
        private void VideoDurationTimerTick(object sender, EventArgs e)
        {
            if (timerTick >= VIDEO_LENGTH)
            {
                Logger.LogInfo("Video recording limit Reached " + _totalVideoRecordingTime);
                if (_totalVideoRecordingTime >= MAX_TOTAL_VIDEO_DURATION)
                {
                    _videoStopReason = VideoStopReason.MaxDurationReached;
                    _totalVideoRecordingTime = 0;
                    Logger.LogInfo("Max video recording (1 hour) Duration Reached " + _totalVideoRecordingTime);
                }
                else
                {
                    _videoStopReason = VideoStopReason.AutoRestart;
                    Logger.LogInfo(string.Format("Video recording max {0} min reached and perform auto restart: {1} ", VIDEO_LENGTH, _totalVideoRecordingTime));
                }
                // Clearing StartVideoTimer starts StopVideoAsync. It runs on this timer thread,
                // and the reason must already be set because EndVideoSave reads it.
                StartVideoTimer = false;
            }
            else
            {
                timerTick++;
                _totalVideoRecordingTime++;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    RecordTime = string.Format("{0:D2}/{1:D2}", timerTick, VIDEO_LENGTH);
                });
            }
        }

        /// <summary>
        /// The attribute lets the .NET Framework deliver corrupted-state exceptions from the native
        /// writer to the catch blocks below, so one bad frame does not end the drain loop.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private void SaveFrameToVideoWriter(byte[] incomingVideoFrame)
        {
            try
            {
                videoFramesCntTryOutFromBC++;
                // The queued frame must be a capture-size BGR byte array, because it is copied
                // straight into the capture-size scratch image.
                imageCVTemp.Bytes = incomingVideoFrame;
                videoWriter.Write(imageCVTemp.Mat);
                videoFramesCntAddedToVideoWriter++;
            }
            catch (IOException e)
            {
                Logger.LogError("Error during saving of video frames to disk", e);
            }
            catch (Exception e)
            {
                Logger.LogError("Error during saving of video frames to disk", e);
            }
        }

        /// <summary>
        /// Frame callback from the player. A normal frame is drawn into RenderedImage and may
        /// update the auto-gain readout. A capture frame is saved as a still. In both cases, while
        /// recording, a private copy of the live frame is queued for the writer.
        /// </summary>
        private void StreamLive(byte[] liveBuffer, byte[] capturedBuffer, bool isCapture, double sharpnessValue)
        {
            try
            {
                if (!isCapture)
                {
                    // Frames 0 and 1 after a reset are not drawn.
                    if (frameCount > 1)
                        renderedImage.FromByteArray(liveBuffer, 0, imageBufferSize);

                    // Polls the camera's analog gain on every fifth frame (0, 5, 10 and so on)
                    // while auto gain is on, so the UI readout follows what the camera chose.
                    if (Autogain && frameCount % 5 == 0)
                    {
                        object analoggain = 0;
                        cam.Get("analogGain", out analoggain);
                        AutoGainValue = Convert.ToInt32(analoggain).ToString();
                    }
                }
                else if (isCapture)
                {
                    // Clears the video fields so SaveToRepo records a still, not a video.
                    isVideo = false; videoPath = null;
                    SaveImage(liveBuffer, capturedBuffer);
                }
                if (StartVideoTimer)
                {
                    // In FA the live frame is high-res. It is copied under a lock on the buffer
                    // and then resized to capture size, so every queued frame matches the writer's
                    // frame size.
                    if (PreSet == CustomPreSet.FA) //resizing high res frame to CaptureWidth & height
                    {
                        lock (liveBuffer)
                        {
                            Array.Copy(liveBuffer, deepCopy_LiveBuffer, imageBufferSize);
                        }
                        resizedFrame = cam.ResizeImage(deepCopy_LiveBuffer, ImageBuffers.CaptureWidthHighRes, ImageBuffers.CaptureHeightHighRes, ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight);
                        // Add blocks when VIDEO_LENGTH frames are already waiting, which holds up
                        // this callback until the writer catches up.
                        videoBuffer.Add(resizedFrame);

                    }
                    else
                    {
                        // The queue keeps the frame after this callback returns, so it is given
                        // its own clone of the live buffer.
                        videoBuffer.Add((byte[])liveBuffer.Clone());
                    }
                    videoframeCnt++;
                    
                }
                frameCount++;
            }
            catch (Exception e)
            {
                Logger.LogError("Error in streaming live", e);
            }
        }

        /// <summary>
        /// Hyper capture starts this visit's FA timer when it is neither Ticking nor Completed. The
        /// capture result comes back later through StreamLive with isCapture set.
        /// </summary>
        private void CaptureFrame()
        {
            if (CaptureMode == CaptureModes.Hyper)
            {
                int activeTimerVisitID = activeTimer.CheckForActiveTimerStatusForVisit(patient.LatestVisitId);
                if (activeTimerVisitID != (int)TimerStatus.Ticking && activeTimerVisitID != (int)TimerStatus.Completed)
                {
                    StartTimer();
                }
            }
            if (settings.AiGradingEnabled)
            { playSound(SoundType.Capture); }
            cam.Capture();
        }

        /// <summary>
        /// Saves a still. In Hyper mode it first stamps the FA time label on the image. It then
        /// makes a thumbnail, writes the record and extended details, and inserts the thumbnail at
        /// the top of the matching eye list. When enabled, a DICOM upload is queued in the
        /// background.
        /// </summary>
        private void SaveImage(byte[] irBuffer, byte[] captureBuffer)
        {
            try
            {
                ImageDetails img;
                int imageId = 0;
                var btp = ImageUtil.GetBitmapFromByteArray(captureBuffer, ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight);
                if (CaptureMode == CaptureModes.Hyper)
                {
                    using (Graphics g = Graphics.FromImage(btp))
                    {
                        // Without an image label the stamp is "XX:XX" for a Completed timer and
                        // "00:00" otherwise. With a label, only the text before the first dot is
                        // kept. For example, "02:15.4" becomes "02:15", and ".4" becomes "XX:XX".
                        string label = activeTimer.CheckForActiveTimerStatusForVisit(patient.LatestVisitId) == (int)TimerStatus.Completed ? "XX:XX" : "00:00";
                        if (!string.IsNullOrEmpty(FFARecordTimeImgLabel))
                        {
                            char[] splitter = { '.' };
                            string[] results = FFARecordTimeImgLabel.Split(splitter);
                            label = string.IsNullOrEmpty(results[0]) ? "XX:XX" : results[0];
                        }
                        g.DrawString(label, arialFont, System.Drawing.Brushes.White, firstLocation);
                        FATimeStampWriter = label;
                    }
                }
                var tn = ImageUtil.GetThumbnail(btp, ImageBuffers.TnHeight, ImageBuffers.TnWidth);
                img = SaveToRepo(btp, tn);
                imageId = img.ImageId;
                Logger.LogInfo(
                    $"Exp: {Exposure}, AG: {AnalogGain}, DG: {DigitalGain}, Gamma: {GammaControl}, DR: {DigitalRed}, DG: {DigitalGreen}, DB: {DigitalBlue}"
                    );
                // The thumbnail collections are bound to the view, so they are changed on the UI
                // thread through the dispatcher.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (img.Laterality == "R")
                    {
                        CapturedImages.Insert(0, new Thumbnail { Id = imageId, Image = ImageUtil.GetBitmapImage(tn) });
                        OnPropertyChanged("CapturedImages");
                    }
                    else
                    {
                        CapturedImages_OS.Insert(0, new Thumbnail { Id = imageId, Image = ImageUtil.GetBitmapImage(tn) });
                        OnPropertyChanged("CapturedImages_OS");
                    }
                    ShowNoTnData = ShowNoTnData && ShowNoTnData ? false : ShowNoTnData;
                });
                // Uploads only when the repository returned a positive image ID and auto upload is
                // enabled. It runs on a pool thread so saving the next capture is not delayed.
                if (img.ImageId > 0 && dicomStoreData != null && dicomStoreData.DicomAutoUpload)
                {
                    Task.Run(() =>
                    {
                        dicomHelper.CreateDcmAndAddImagesToSpooler(patient, img, UploadStatusType.Captured, UploadStatusType.Generated);
                    });
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error in saving captured image", e);
            }
        }

        /// <summary>
        /// Stores a video as a record with an image and a thumbnail. For FA, the start-stop span is
        /// drawn at (1200, 65) on the thumbnail source only, so the full image stays unmarked. The
        /// same span is stored on the record and written into the image metadata.
        /// </summary>
        private void SaveVideoImage(Bitmap btp, Bitmap btp_tn)
        {
            try
            {
                ImageDetails img;
                int imageId = 0;
                if (PreSet == CustomPreSet.FA)
                {
                    var result = "XX:XX";
                    using (Graphics g = Graphics.FromImage(btp_tn))
                    {
                        result = $"{VideoRecordStartTime}-{VideoRecordStopTime}";
                        g.DrawString(result, arialFont, System.Drawing.Brushes.White, new PointF(1200f, 65f));
                    }
                    FATimeStampWriter = result;
                }
                var tn = ImageUtil.GetThumbnail(btp_tn, ImageBuffers.TnHeight, ImageBuffers.TnWidth);
                img = SaveToRepo(btp, tn);
                imageId = img.ImageId;
                img.FFAVideoTimeSpan = $"{VideoRecordStartTime}-{VideoRecordStopTime}";
                AddExifDataForVideo(img);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (img.Laterality == "R")
                    {
                        CapturedImages.Insert(0, new Thumbnail { Id = imageId, Image = ImageUtil.GetBitmapImage(tn) });
                        OnPropertyChanged("CapturedImages");
                    }
                    else
                    {
                        CapturedImages_OS.Insert(0, new Thumbnail { Id = imageId, Image = ImageUtil.GetBitmapImage(tn) });
                        OnPropertyChanged("CapturedImages_OS");
                    }
                    ShowNoTnData = ShowNoTnData && ShowNoTnData ? false : ShowNoTnData;
                });
            }
            catch (IOException e)
            {
                Logger.LogError("Error in saving video image", e);
            }
            catch (Exception e)
            {
                Logger.LogError("Error in saving video image", e);
            }
        }

        /// <summary>
        /// Builds the record from the current state of the view model, so isVideo, videoPath,
        /// laterality and format must be correct before the call. The extended details are then
        /// stored under the ID returned by repo.Add.
        /// </summary>
        private ImageDetails SaveToRepo(Bitmap bmp, Image tn)
        {
            var img = new ImageDetails
            {
                PatientId = patient.PatientID,
                VisitId = patient.LatestVisitId,
                FilePath = imagePath,
                Laterality = Laterality,
                ImageCaptureMode = captureMode,
                Format = format,
                Image = bmp,
                Tn = tn,
                OperatingMode = OperatingMode,
                IsVideo = isVideo,
                VideoPath = videoPath,
                DeviceID = 0,
                IsIR = isIRImage
            };
            img = repo.Add(img);

            var imgExtd = new ImageDetailsExtended
            {
                Exposure = Exposure,
                AnalogGain = AnalogGain,
                DigitalGain = DigitalGain,
                DigitalRedGain = DigitalRed,
                DigitalGreenGain = DigitalGreen,
                DigitalBlueGain = DigitalBlue,
                Gamma = GammaControl,
                TimeStamp = FATimeStampWriter
            };
            repo.AddImageDetails(img.ImageId, imgExtd);

            return img;
        }

        /// <summary>
        /// Writes camera and descriptive metadata into the image and saves it. It does nothing when
        /// the player has no property item. The camera item's ID depends on the image format, and
        /// an empty laterality is recorded as "L". JPEG is saved with the quality from ImageUtil.
        /// </summary>
        private void AddExifData(ImageDetails img)
        {
            if (cam.prop != null)
            {
                if (format == ImageFormat.Png)
                    cam.prop.Id = 0x0320;//800
                else
                    cam.prop.Id = 0x927C;//37500
                img.Image.SetPropertyItem(cam.prop);

                System.Drawing.Imaging.PropertyItem pi = ImageUtil.AddMetadata(Assembly.GetExecutingAssembly().GetName().Version.ToString(), 0x0131);
                img.Image.SetPropertyItem(pi);
                System.Drawing.Imaging.PropertyItem pi1 = ImageUtil.AddMetadata(System.DateTime.Now.ToString(), 0x0132);
                img.Image.SetPropertyItem(pi1);
                System.Drawing.Imaging.PropertyItem pi2 = ImageUtil.AddMetadata("Example Imaging Ltd.", 0x10F);
                img.Image.SetPropertyItem(pi2);
                System.Drawing.Imaging.PropertyItem pi3 = ImageUtil.AddMetadata(ProductCodes.GetNameForcode(ApplicationData.ProductCode), 0x010F);
                img.Image.SetPropertyItem(pi3);
                if (String.IsNullOrEmpty(img.Laterality)) img.Laterality = "L";
                System.Drawing.Imaging.PropertyItem pi4 = ImageUtil.AddMetadata(img.Laterality, 0x010E);
                img.Image.SetPropertyItem(pi4);
                if (!String.IsNullOrEmpty(img.LocationDetails))
                {
                    System.Drawing.Imaging.PropertyItem pi5 = ImageUtil.AddMetadata(img.LocationDetails, 0x9286);
                    img.Image.SetPropertyItem(pi5);
                }

                if (img.Format == ImageFormat.Jpeg)
                    img.Image.Save(img.FilePath, ImageUtil.GetEncoder(img.Format), ImageUtil.GetJpgQuality());
                else
                    img.Image.Save(img.FilePath, img.Format);
            }
        }

        /// <summary>
        /// Writes the clip's time span into the image metadata, then saves the image as JPEG to the
        /// FilePath on the record returned by repo.Add.
        /// </summary>
        private void AddExifDataForVideo(ImageDetails img)
        {			
			System.Drawing.Imaging.PropertyItem pi5 = ImageUtil.AddMetadata(img.FFAVideoTimeSpan, 0x9286);
			img.Image.SetPropertyItem(pi5);
			
			img.Image.Save(img.FilePath, ImageUtil.GetEncoder(ImageFormat.Jpeg), ImageUtil.GetJpgQuality());
        }

        /// <summary>
        /// Runs one preset switch. Outside the entry phase it shows a wait overlay. An active
        /// recording is stopped with reason ModeChange and awaited, so the AVI closes before live
        /// is paused. Then the switch runs. ThreadException is cleared first, so an error recorded
        /// by the switch can be reported afterwards.
        /// </summary>
        private async Task SetPreSetAsync(CustomPreSet value)
        {
            try
            {
                if (!isOnEntryToLiveScreen)
                {
                    ShowOverlay = true;
                    ShowContinueBtn = false;
                    ShowReviewBtn = false;
                    ShowLaterality = false;
                    Status = Localizer.GetText("PLEASE_WAIT");
                }

                if (StartVideoTimer == true)
                {
                    // Zeroing the total along with the ModeChange reason means no auto-restart
                    // carries over the old clip count.
                    _totalVideoRecordingTime = 0;	
                    _videoStopReason = VideoStopReason.ModeChange;
                    StartVideoTimer = false;

                    if (_currentStopTask != null)
                        await _currentStopTask;
                }
                ApplicationData.ThreadException = null;
                cam.Set("pauseLive", true);
                SetPreSetModes(_preSet);
                if(ApplicationData.ThreadException != null)
                {
                    Logger.LogError("Error during mode change: ", ApplicationData.ThreadException);
                }
                _totalVideoRecordingTime = 0;
                OnPropertyChanged("PreSet");
            }
            catch (Exception e)
            {
                Logger.LogError("Error during mode (Preset) change", e);
                OnPropertyChanged("PreSet");
            }
        }

        /// <summary>
        /// Internal maps to Normal capture, Montage to Montage and FA to Hyper. Other modes keep
        /// the current capture mode.
        /// </summary>
        private void SetDefaultCaptureMode(ImageTypes value)
        {
            switch (value)
            {
                case ImageTypes.Internal:
                    CaptureMode = CaptureModes.Normal;
                    break;
                case ImageTypes.Montage:
                    CaptureMode = CaptureModes.Montage;
                    break;
                case ImageTypes.FA:
                    CaptureMode = CaptureModes.Hyper;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Runs on a pool thread, but the bitmap and buffers are recreated on the dispatcher
        /// because the view uses them. STANDARD uses the live size. FA uses the high-res size with
        /// three bytes per pixel and first checks the timers. The continuation runs whatever the
        /// outcome: it resumes live and handles reconnection, focus and the guidance popup.
        /// </summary>
        private async void SetPreSetModes(CustomPreSet value)
        {
            await Task.Run(() =>
            {
                try
                {
                    isBurstCapture = false;
                    switch (value)
                    {

                        // The camera's name for this preset is STANDARD_FUNDUS. The view model
                        // keeps STANDARD.
                        case CustomPreSet.STANDARD:
                            FlashMode = FLASH_MODE.FLASH_NORMAL;
                            cam.Set("preset", CustomPreSet.STANDARD_FUNDUS);
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                RenderedImage = new WriteableBitmap(ImageBuffers.LiveWidth, ImageBuffers.LiveHeight,
                                ImageBuffers.Xdpi, ImageBuffers.Ydpi, ImageBuffers.MediaFormat, null);
                                imageBufferSize = ImageBuffers.LiveBufferSize;
                                deepCopy_LiveBuffer = new byte[imageBufferSize];
                            });
                            ShowFASettings = true;
                            ShowFATools = false;
                            RedBlueSettingsEnability = true;
                            break;

                        case CustomPreSet.FA:
                            int activeTimerVisitID = 0;
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                // A Ticking timer for this visit is started again, which keeps the
                                // FA timer running for the visit. A Completed one shows the
                                // elapsed marker. Otherwise the start button is offered.
                                TimerElapsedVisibility = notAllowForFaMode = false;
                                int activeTimerStatus = activeTimer.CheckForActiveTimerStatusForVisit(patient.LatestVisitId);
                                if (activeTimerStatus == (int)TimerStatus.Ticking)
                                {
                                    StartTimer();
                                }
                                else if (activeTimerStatus == (int)TimerStatus.Completed)
                                {
                                    TimerElapsedVisibility = true;
                                }
                                else
                                {
                                    StartTimerVisible = true;

                                    activeTimerVisitID = activeTimer.CheckForActiveTimersForAllPatients();
                                    // Another visit already has a running timer. The user is
                                    // alerted and the preset is switched back to STANDARD. That
                                    // assignment goes through the PreSet setter and starts a
                                    // separate switch, and notAllowForFaMode stops this FA branch
                                    // from being applied.
                                    if (activeTimerVisitID != -1 && activeTimerVisitID != patient.LatestVisitId)
                                    {
                                        DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("ALERT"), Localizer.GetText("ACTIVE_TIMER_ALERT"), null);
                                        PreSet = CustomPreSet.STANDARD;
                                        notAllowForFaMode = true;
                                    }
                                }
                            });

                            if (!notAllowForFaMode)
                            {
                                FlashMode = FLASH_MODE.FLASH_NORMAL;
                                cam.Set("preset", _preSet);
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    RenderedImage = new WriteableBitmap(ImageBuffers.CaptureWidthHighRes, ImageBuffers.CaptureHeightHighRes,
                                    ImageBuffers.Xdpi, ImageBuffers.Ydpi, ImageBuffers.MediaFormat, null);
                                    // Three bytes per pixel at high-res size, matching the FA
                                    // bitmap created just above.
                                    imageBufferSize = ImageBuffers.CaptureWidthHighRes * ImageBuffers.CaptureHeightHighRes * 3;
                                    deepCopy_LiveBuffer = new byte[imageBufferSize];
                                });
                                ShowFASettings = true;
                                ShowFATools = false;
                                SetColourSettings();
                            }
                            break;
                        default:
                            break;
                    }
                }
                catch (Exception e)
                {
                    ApplicationData.ThreadException = e;
                    cam.Set("pauseLive", false);
                    Logger.LogError("Error while switching mode: in task ", e);
                }
            }).ContinueWith(t =>
            {
                if (!isOnEntryToLiveScreen)
                {
                    if (isDeviceReConnection)
                    {
                        cam.Play();
                        isDeviceReConnection = false;
                    }
                    ShowOverlay = false;
                }
                else
                {
                    // During the entry phase the overlay stays up and asks for laterality.
                    // PopupLaterality then plays the camera and ends that phase.
                    Status = Localizer.GetText("CHOOSE_LATERALITY_TO_PROCEED");
                    ShowLaterality = true;
                }
                cam.Set("pauseLive", false);
                Logger.LogInfo("Completed switching preset mode : " + PreSet);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (IImageScreenView != null)
                        IImageScreenView.FocusUserControl();
                });

                // Posted at Background priority so the modal guidance opens after pending UI work.
                // It is skipped during the entry phase.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (isOnEntryToLiveScreen)
                        return;
                    SetStaticGuidance();
                }), System.Windows.Threading.DispatcherPriority.Background);
            });
        }

        /// <summary>
        /// Handles toolbar commands by name. Because the SelectedTool setter toggles, choosing the
        /// current non-empty tool again clears the selection. Every case finishes by returning
        /// keyboard focus to the screen.
        /// </summary>
        private void SelectTool(string tool)
        {
            SelectedTool = tool;
            switch (tool)
            {
                case "zoomIn":
                    ZoomandNormalVisible = false;
                    IsZoom = true;
                    break;

                case "zoomOut":
                    IsZoom = false;
                    ZoomandNormalVisible = true;
                    break;

                case "fullscreen":
                    FullandNormalVisible = false;
                    FullScreenColumn = 0;
                    FullScreenColumnSpan = 3;
                    FullScreenREllipseColumnSpan = 2;
                    FullScreenREllipseColumn = 2;
                    break;

                case "normal":
                    FullandNormalVisible = true;
                    FullScreenColumn = 2;
                    FullScreenColumnSpan = 2;
                    FullScreenREllipseColumnSpan = 1;
                    FullScreenREllipseColumn = 3;
                    break;

                case "preSetWindowShow":
                    ShowPreSetPopUp = true;
                    break;

                case "preSetWindowHide":
                    ShowPreSetPopUp = false;
                    break;

                case "STANDARD":
                case "CUSTOM_1":
                case "CUSTOM_2":
                case "CUSTOM_3":
                case "PRESET_3":
                case "CUSTOM_4":
                case "PRESET_4":
                case "PRESET_5":
                case "OPTICS_DISC":
                case "CORNEAL_SECTION":
                case "FA":
                    try
                    {
                        Mouse.OverrideCursor = Cursors.Wait;
                        SelectedPreset = tool;
                        // Preset names are sent to the camera as given, except STANDARD, which the
                        // camera knows as STANDARD_FUNDUS.
                        cam.Set("preset", tool == CustomPreSet.STANDARD.ToString() ? CustomPreSet.STANDARD_FUNDUS.ToString() : tool);
                        ShowPreSetPopUp = false;
                        if (tool == CustomPreSet.FA.ToString())
                        {
                            // Writes the operatingMode field and the camera image type directly.
                            // The OperatingMode setter is skipped, so the capture mode is not
                            // reset and no change is notified.
                            operatingMode = cam.ImageType = ImageTypes.FFA;
                        }
                        Mouse.OverrideCursor = Cursors.Arrow;
                    }
                    catch (Exception e)
                    {
                        Logger.LogError("Error while setting preset to camera", e);
                        Mouse.OverrideCursor = Cursors.Arrow;
                    }
                    break;

                case "saveUserSet":
                    try
                    {
                        Status = Localizer.GetText("PLEASE_WAIT");
                        // Sets the showContinueBtn and showReviewBtn fields without notification.
                        // The overlay is cleared later in the SaveUser2Camera continuation.
                        showContinueBtn = ShowLaterality = false;
                        ShowOverlay = showReviewBtn = true;
                        SaveUser2Camera();
                    }
                    catch (Exception e)
                    {
                        showOverlay = false;
                        Logger.LogError("Error while saving user set to camera", e);
                    }
                    break;

                case "FaSettings":
                    ShowFATools = !ShowFATools;
                    break;

                case "reset":
                    cam.Set("resetCameraSettings", null);
                    break;

                default:
                    break;
            }
            if (IImageScreenView != null)
                IImageScreenView.FocusUserControl();
        }

        /// <summary>
        /// Camera settings come in a fixed order. Index 0 is exposure, 1 analog gain, 3 to 5 the
        /// red, green and blue gains, 6 gamma, 7 the auto-brightness percentile and 8 the target.
        /// Each property setter also sends the value back through cam.Set.
        /// </summary>
        private void SetCameraParameters(object[] cameraSettings)
        {
            try
            {
                Exposure = Convert.ToInt32(cameraSettings[0]);
                AnalogGain = Convert.ToInt32(cameraSettings[1]);
                // Auto gain is on for every preset except STANDARD.
                Autogain = PreSet != CustomPreSet.STANDARD;
                DigitalRed = Convert.ToDouble(cameraSettings[3]);
                DigitalGreen = Convert.ToDouble(cameraSettings[4]);
                DigitalBlue = Convert.ToDouble(cameraSettings[5]);
                GammaControl = Convert.ToDouble(cameraSettings[6]);
                BrightnessAutoPercentile = Convert.ToDouble(cameraSettings[7]);
                BrightnessAutoTarget = Convert.ToDouble(cameraSettings[8]);
            }
            catch (Exception e)
            {
                Logger.LogError("Error during updating camera parameters to UI", e);
            }
        }

        /// <summary>
        /// Saves the camera's current settings as its user set on a pool thread. The continuation
        /// hides the overlay once the task finishes, whatever its result.
        /// </summary>
        private async void SaveUser2Camera()
        {
            try
            {
                await Task.Run(() =>
                {
                    cam.Set("saveUserSet", null);
                }).ContinueWith(t =>
                {
                    ShowOverlay = false;
                    Logger.LogInfo("Successfully saved user set to camera ");
                });
            }
            catch (Exception e)
            {
                ShowOverlay = false;
                Logger.LogError("Error while saving uset set to camera memory ", e);
            }
        }

        void UpdatePageStack()
        {
            // For non-IsOem active patients, RemoveRange(0, index) drops every page before
            // Patient. For example, [A, B, Patient, Imager] becomes [Patient, Imager].
            if (!ApplicationData.IsOem && patient != null && patient.Active)
            {
                if (PageTurner.PageStack.Count > 1 && PageTurner.PageStack.IndexOf(Pages.Patient) > 0)
                    PageTurner.PageStack.RemoveRange(0, PageTurner.PageStack.IndexOf(Pages.Patient));
            }
        }

        /// <summary>
        /// After this the thumbnail properties are null, so anything that inserts into them
        /// afterwards ends up in its catch block.
        /// </summary>
        public void Dispose()
        {
            try
            {
                CapturedImages.Clear();
                CapturedImages_OS.Clear();
                CapturedImages = null;
                CapturedImages_OS = null;
                if (activeTimer != null)
                {
                    activeTimer.PropertyChangedTimerLabel -= ActiveTimer_PropertyChangedTimerLabel;
                    activeTimer.PropertyChangedTimerImageLabel -= ActiveTimer_PropertyChangedTimerImageLabel;
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error while disposing resources while navigating away from live screen", e);
            }
        }

        /// <summary>
        /// Opens&Play Imager Layer
        /// </summary>
        /// <param name="res"></param>
        public override void UpdateStatus(int res)
        {
            try
            {
                object stream = 0;
                // Disconnected shows the device-removed message and offers review. Not started
                // shows the player's error. Connected hides the overlay, sets the capture mode for
                // the current operating mode and plays, but only if the player is not already
                // playing.
                switch (res)
                {
                    case (int)PLAYER_STATE.PLAYER_IMAGESTREAM_DISCONNECTED:
                        DisplayDeviceDisconnected();
                        break;
                    case (int)PLAYER_STATE.PLAYER_IMAGESTREAM_NOT_STARTED:
                        ShowOverlay = true;
                        string msg = ErrorCodes.GetErrorMessage((int)PLAYER_STATE.PLAYER_IMAGESTREAM_NOT_STARTED);
                        Status = msg;
                        break;
                    case (int)PLAYER_STATE.PLAYER_IMAGESTREAM_CONNECTED:
                        cam.Get("isPlaying", out stream);
                        // The cast expects the player to return a bool for "isPlaying".
                        if (!(bool)stream)
                        {
                            ShowOverlay = false;
                            SetDefaultCaptureMode(OperatingMode);
                            cam.Play();
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error on update status to imaging screen", e);
            }
        }

        private void DisplayDeviceDisconnected()
        {
            string msg = ErrorCodes.GetErrorMessage((int)PLAYER_STATE.PLAYER_DEVICE_REMOVED);
            Status = msg;
            ShowOverlay = true;
            ShowLaterality = false;
            ShowContinueBtn = false;
            ShowReviewBtn = true;
        }

        /// <summary>
        /// Stops an active recording on leaving the screen. The ScreenNavigation reason means
        /// EndVideoSave does not restart it. This method does not wait for the stop.
        /// </summary>
        public override void EndEdit()
        {
            _totalVideoRecordingTime = 0;
            if (StartVideoTimer == true)
            {
                _videoStopReason = VideoStopReason.ScreenNavigation;
                StartVideoTimer = false;
            }
        }

        private void ActiveTimer_PropertyChangedTimerImageLabel(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The image label goes to SaveImage, which keeps the text before the first dot as the
            // stamp on Hyper stills.
            FFARecordTimeImgLabel = activeTimer.TimerImageLabelVal;
        }
        private void ActiveTimer_PropertyChangedTimerLabel(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Goes through the property so the bound label updates. StartVideoRecord and
            // StopVideoRecording read it for the FA clip times.
            FFARecordTime = activeTimer.TimerLabelVal;
        }

        /// <summary>
        /// Asks for confirmation only while this visit's timer is Ticking. In any other state the
        /// command does nothing.
        /// </summary>
        private void StopTimer()
        {
            int activeTimerStatus = activeTimer.CheckForActiveTimerStatusForVisit(patient.LatestVisitId);
            if (activeTimerStatus == (int)TimerStatus.Ticking)
            {
                int deleteResult = DesktopAlertHelper.ShowRadConfirmWindow(Localizer.GetText("TIMER_STOP_CONFIRMATION"), "Yes", "No");
                if (deleteResult == (int)CustomDialogResult.OkOrYes)
                {
                    activeTimer.StopTimer(patient.PatientID, patient.LatestVisitId);
                }
            }
        }

        private void StartTimer()
        {
            // A return of 1 means the timer started, and only then is the start button hidden.
            if (activeTimer.StartTimer(patient.PatientID, patient.LatestVisitId, patient.FullName, patient.MRN) == 1)
            {
                StartTimerVisible = false;
            }
        }

        /// <summary>
        /// Opens review only when at least one thumbnail exists; otherwise it shows an alert. An
        /// active recording is stopped with reason ScreenNavigation and awaited, so the AVI is
        /// finished before cam.Stop and Dispose. IsOem picks the stand-alone review page.
        /// </summary>
        private async void NavigateToReview()
        {
            try
            {
                if (((CapturedImages != null && CapturedImages.Count != 0) || (CapturedImages_OS != null && CapturedImages_OS.Count != 0)))
                {
                    Logger.LogInfo("Navigating to review screen");
                    _totalVideoRecordingTime = 0;
                    if (StartVideoTimer)
                    {
                        _videoStopReason = VideoStopReason.ScreenNavigation;
                        StartVideoTimer = false;
                        await _currentStopTask;
                    }

                    cam.Stop();
                    Dispose();
                    if (ApplicationData.IsOem)
                        PageTurner.ChangePage(Pages.ReviewStandAlone, Data);
                    else
                    PageTurner.ChangePage(Pages.ImageReview, Data);
                }
                else
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("ALERT"),
                                                        Localizer.GetText("NO_IMAGES_HAVE_BEEN_CAPTURED"),
                                                        "");
            }
            catch (Exception e)
            {
                Logger.LogError("Error on Navigating to Review screen: ", e);
            }
        }

        #region SoundEvents
        /// <summary>
        /// Called only when settings.AiGradingEnabled is true. Any other sound type falls back to
        /// Asterisk.
        /// </summary>
        void playSound(SoundType sound)
        {
            switch (sound)
            {
                case SoundType.Capture: //Asterisk
                    SystemSounds.Asterisk.Play();
                    break;
                case SoundType.VideoStart: //SystemDefault
                    SystemSounds.Beep.Play();
                    break;
                case SoundType.VideoStop: //SystemDefault
                    SystemSounds.Exclamation.Play();
                    break;
                default: //Asterisk
                    SystemSounds.Asterisk.Play();
                    break;
            }
        }
        #endregion SoundEvents
        /// <summary>
        /// Writes to the settings store only when the value differs from the value held in memory,
        /// so setting the same colour mode again causes no database write.
        /// </summary>
        private void UpdateRGBSettingsToDB(RgbSettings rgbSettings)
        {
            try
            {
                if (settings.GeneralImagerSetting.RGBSettings != Convert.ToInt32(rgbSettings))
                {
                    settings.GeneralImagerSetting.RGBSettings =Convert.ToInt32(rgbSettings);
                    settingRepo.UpdateSettings(settings, "imaging");
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error while updating RGB settings to DB: ", e);
            }
        }

        /// <summary>
        /// A missing or RGB_NONE setting is normalised to RGB_NORMAL in memory only. The
        /// IsGrayScale setter then finds the value unchanged and writes nothing. For example, a
        /// stored value of 0 becomes NORMAL, IsGrayScale is set to false, the camera gets NORMAL,
        /// and the database keeps 0.
        /// </summary>
        private void SetColourSettings()
        {
            try
            {
                if (settings.GeneralImagerSetting == null)
                {
                    //RGBSettings Not exists then store default RGB as Normal
                    settings.GeneralImagerSetting = new GeneralImagerSettings();
                    settings.GeneralImagerSetting.RGBSettings = Convert.ToInt32( RgbSettings.RGB_NORMAL);
                }
                if (settings.GeneralImagerSetting.RGBSettings == (int)RgbSettings.RGB_NONE)//RGBSettings --> 0
                {
                    settings.GeneralImagerSetting.RGBSettings = Convert.ToInt32( RgbSettings.RGB_NORMAL);
                }
                RGBSettings_db_value = settings.GeneralImagerSetting.RGBSettings;
                Logger.LogInfo("DB RGB settings value: " + RGBSettings_db_value);
                if (RGBSettings_db_value == (int)RgbSettings.RGB_GRAY)
                {
                    IsGrayScale = true;
                }
                else if (RGBSettings_db_value == (int)RgbSettings.RGB_NORMAL)
                {
                    IsGrayScale = false;
                }
                else
                {
                    IsGrayScale = false;
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error while reading RGB settings value from DB: ", e);
            }
        }

        #region Public Properties

        public string FFARecordTime
        {
            get
            {
                return FFARecordTime_;
            }
            set
            {
                FFARecordTime_ = value;
                OnPropertyChanged("FFARecordTime");
            }
        }

        ImageClassification anatomy;
        /// <summary>
        /// IR_BIO selects the IR_BIO operating mode. Every other classification selects Internal,
        /// and the capture mode is reset through OperatingMode.
        /// </summary>
        public ImageClassification Anatomy
        {
            get { return anatomy; }
            set
            {
                anatomy = value;
                if (anatomy == ImageClassification.IR_BIO)
                    OperatingMode = ImageTypes.IR_BIO;
                else
                    OperatingMode = ImageTypes.Internal;
                OnPropertyChanged("Anatomy");
            }
        }


        ImageTypes operatingMode;
        /// <summary>
        /// Each change is pushed to the camera and resets the capture mode through
        /// SetDefaultCaptureMode.
        /// </summary>
        public ImageTypes OperatingMode
        {
            get
            {
                return operatingMode;
            }
            set
            {
                operatingMode = value;
                cam.ImageType = operatingMode;
                SetDefaultCaptureMode(value);
                OnPropertyChanged("OperatingMode");
            }
        }

        CaptureModes captureMode;
        /// <summary>
        /// Resetting frameCount here means the next two live frames are not drawn after a capture
        /// mode change.
        /// </summary>
        public CaptureModes CaptureMode
        {
            get
            {
                return captureMode;
            }
            set
            {
                frameCount = 0;
                captureMode = value;
                cam.CaptureMode = value;
                OnPropertyChanged("CaptureMode");
            }
        }

        CustomPreSet _preSet;
        /// <summary>
        /// There is no equality check, so assigning the current preset runs the full switch again.
        /// SetPreSetAsync is started without being awaited. Its PreSet notification is raised only
        /// after live has been paused and the switch has been started.
        /// </summary>
        public CustomPreSet PreSet
        {
            get
            {
                return _preSet;
            }
            set
            {
                _preSet = value;
                ApplicationData.AppliedCustomPreSet = _preSet;
                SetPreSetAsync(_preSet);
            }
        }

        FLASH_MODE _flashMode;
        /// <summary>
        /// Both modes map the preset to an operating mode: STANDARD to Internal and FA to FA. Other
        /// presets leave the operating mode alone. Only record mode sets isBurstCapture.
        /// </summary>
        public FLASH_MODE FlashMode
        {
            get
            {
                return _flashMode;
            }
            set
            {
                _flashMode = value;
                OnPropertyChanged("FlashMode");
                switch (_flashMode)
                {
                    case FLASH_MODE.FLASH_NORMAL:
                        isBurstCapture = false;
                        if (PreSet == CustomPreSet.STANDARD)
                            OperatingMode = ImageTypes.Internal;
                        else if (PreSet == CustomPreSet.FA)
                            OperatingMode = ImageTypes.FA;
                        break;
                    case FLASH_MODE.FLASH_RECORD:
                        if (PreSet == CustomPreSet.STANDARD)
                            OperatingMode = ImageTypes.Internal;
                        else if (PreSet == CustomPreSet.FA)
                            OperatingMode = ImageTypes.FA;
                        isBurstCapture = true;
                        break;
                    default:
                        break;
                }
            }
        }

        bool _isGrayScale;
        /// <summary>
        /// Gray disables the red and blue controls. The matching colour mode is sent to the camera
        /// and stored through UpdateRGBSettingsToDB.
        /// </summary>
        public bool IsGrayScale
        {
            get
            {
                return _isGrayScale;
            }
            set
            {
                _isGrayScale = value;
                if (_isGrayScale)
                {
                    RGBSettingsVM_property = RgbSettings.RGB_GRAY;
                }
                else
                {
                    RGBSettingsVM_property = RgbSettings.RGB_NORMAL;
                }
                RedBlueSettingsEnability = !_isGrayScale;
                UpdateRGBSettingsToDB(RGBSettingsVM_property);
                OnPropertyChanged("IsGrayScale");
            }
        }

        RgbSettings _rgbSettings;
        /// <summary>
        /// Every assignment is sent to the camera, even when the value is unchanged.
        /// </summary>
        public RgbSettings RGBSettingsVM_property
        {
            get
            {
                return _rgbSettings;
            }
            set
            {
                _rgbSettings = value;
                cam.Set("colourSettings", _rgbSettings);
                OnPropertyChanged("RGBSettingsVM_property");
            }
        }

        /// <summary>
        /// Normal sets the camera's capture mode and, after the entry phase, its image type to
        /// Internal. Hyper only sets the image type to FA.
        /// </summary>
        private void SetPlayerImageType(CaptureModes value)
        {
            switch (value)
            {
                case CaptureModes.Normal:
                    {
                        cam.CaptureMode = value;
                        if (!isOnEntryToLiveScreen)
                            cam.ImageType = ImageTypes.Internal;
                    }
                    break;
                case CaptureModes.Hyper:
                    {
                        cam.ImageType = ImageTypes.FA;
                    }
                    break;
                default:
                    break;
            }
        }

        public bool EnableLaterality
        {
            get
            {
                return enableLaterality;
            }
            set
            {
                enableLaterality = value;
                OnPropertyChanged("EnableLaterality");
            }
        }

        string _autoGainValue;
        /// <summary>
        /// Text readout updated from StreamLive every fifth frame while auto gain is on.
        /// </summary>
        public string AutoGainValue
        {
            get
            {
                return _autoGainValue;
            }
            set
            {
                _autoGainValue = value;
                OnPropertyChanged("AutoGainValue");
            }
        }

        /// <summary>
        /// The camera gets each value. Focus returns to the screen only when auto laterality is
        /// off.
        /// </summary>
        public string Laterality
        {
            get
            {
                return laterality;
            }
            set
            {
                laterality = value;
                cam.Laterality = laterality;
                OnPropertyChanged("Laterality");
                if (!settings.AutoLaterality && IImageScreenView != null)
                    IImageScreenView.FocusUserControl();
            }
        }

        /// <summary>
        /// "OD" maps to "R" and any other value to "L". It ends the entry phase: the camera plays,
        /// the overlay hides, and later preset switches show the wait overlay and guidance.
        /// </summary>
        public string PopupLaterality
        {
            get
            {
                return laterality;
            }
            set
            {
                try
                {
                    Laterality = value == "OD" ? "R" : "L";
                    OnPropertyChanged("Laterality");
                    OnPropertyChanged("PopupLaterality");
                    cam.Play();
                    ShowOverlay = false;
                    isOnEntryToLiveScreen = false;
                }
                catch (Exception e)
                {
                    Logger.LogError("Error during selecting laterality during on-entry to imaging screen", e);
                }
            }
        }

        ObservableCollection<string> _customSettingsList;
        public ObservableCollection<string> CustomSettingsList
        {
            get
            {
                return _customSettingsList;
            }
            set
            {
                _customSettingsList = value;
            }
        }

        string _customSettings;
        public string CustomSettings
        {
            get
            {
                return _customSettings;
            }
            set
            {
                _customSettings = value;
                OnPropertyChanged("CustomSettings");
            }
        }

        string _selectedTool;
        /// <summary>
        /// Choosing the current non-empty tool again sets it back to an empty string, so the
        /// toolbar button toggles.
        /// </summary>
        public string SelectedTool
        {
            get
            {
                return _selectedTool;
            }
            set
            {
                if (_selectedTool == value)
                {
                    SelectedTool = "";
                    return;
                }
                _selectedTool = value;
                OnPropertyChanged("SelectedTool");
            }
        }

        /// <summary>
        /// The zoom state is stored in the camera, not in this view model.
        /// </summary>
        public bool IsZoom
        {
            get
            {
                return cam.IsZoom;
            }
            set
            {
                cam.IsZoom = value;
                OnPropertyChanged("IsZoom");
            }
        }

        private bool zoomandNormalVisible;
        public bool ZoomandNormalVisible
        {
            get
            {
                return zoomandNormalVisible;
            }
            set
            {
                zoomandNormalVisible = value;
                OnPropertyChanged("ZoomandNormalVisible");
            }
        }

        private bool fullandNormalVisible;
        public bool FullandNormalVisible
        {
            get
            {
                return fullandNormalVisible;
            }
            set
            {
                fullandNormalVisible = value;
                OnPropertyChanged("FullandNormalVisible");
            }
        }

        private int fullScreenColumn;
        public int FullScreenColumn
        {
            get
            {
                return fullScreenColumn;
            }
            set
            {
                fullScreenColumn = value;
                OnPropertyChanged("FullScreenColumn");
            }
        }

        private int fullScreenRElllipseColumn;
        public int FullScreenREllipseColumn
        {
            get
            {
                return fullScreenRElllipseColumn;
            }
            set
            {
                fullScreenRElllipseColumn = value;
                OnPropertyChanged("FullScreenREllipseColumn");
            }
        }

        private int fullScreenColumnSpan;
        public int FullScreenColumnSpan
        {
            get
            {
                return fullScreenColumnSpan;
            }
            set
            {
                fullScreenColumnSpan = value;
                OnPropertyChanged("FullScreenColumnSpan");
            }
        }

        private int fullScreenREllipseColumnSpan;
        public int FullScreenREllipseColumnSpan
        {
            get
            {
                return fullScreenREllipseColumnSpan;
            }
            set
            {
                fullScreenREllipseColumnSpan = value;
                OnPropertyChanged("FullScreenREllipseColumnSpan");
            }
        }

        bool isEnableBrightnessSlider;
        public bool EnableBrightness
        {
            get
            {
                return isEnableBrightnessSlider;
            }
            set
            {
                isEnableBrightnessSlider = value;
                OnPropertyChanged("EnableBrightness");
            }
        }

        /// <summary>
        /// This setter and the camera setters below it send each value to the camera under a string
        /// key. Values reported through PlayerCallback are therefore sent back to the camera too.
        /// </summary>
        public int BrightnessControl
        {
            get
            {
                return brightnessControl;
            }
            set
            {
                brightnessControl = value;
                cam.Set("setbrightness", value);
                OnPropertyChanged("BrightnessControl");
            }
        }

        string _gammaValueText;
        public string GammaValueText
        {
            get
            {
                return _gammaValueText;
            }
            set
            {
                _gammaValueText = value;
                OnPropertyChanged("GammaValueText");
            }
        }
        public double GammaControl
        {
            get
            {
                return _gammaControl;
            }
            set
            {
                // The stored value is rounded to one decimal, so 1.64 is shown as 1.6.
                _gammaControl = Math.Round(value, 1);
                cam.Set("gammaControl", value);
                OnPropertyChanged("GammaControl");
            }
        }

        public int Exposure
        {
            get
            {
                return _exposure;
            }
            set
            {
                _exposure = value;
                cam.Set("exposure", value);
                OnPropertyChanged("Exposure");
            }
        }

        public int AnalogGain
        {
            get
            {
                return _analogGain;
            }
            set
            {
                _analogGain = value;
                cam.Set("analogGain", value);
                OnPropertyChanged("AnalogGain");
            }
        }

        public int DigitalGain
        {
            get
            {
                return _digitalGain;
            }
            set
            {
                _digitalGain = value;
                cam.Set("digitalGain", value);
                OnPropertyChanged("DigitalGain");
            }
        }

        public double DigitalRed
        {
            get
            {
                return _digitalRed;
            }
            set
            {
                // The stored value is rounded to two decimals, so 1.237 becomes 1.24. The green
                // and blue gains follow the same rule.
                _digitalRed = Math.Round(value, 2);
                cam.Set("digitalRed", value);
                OnPropertyChanged("DigitalRed");
            }
        }

        public double DigitalGreen
        {
            get
            {
                return _digitalGreen;
            }
            set
            {
                _digitalGreen = Math.Round(value, 2);
                cam.Set("digitalGreen", value);
                OnPropertyChanged("DigitalGreen");
            }
        }

        public double DigitalBlue
        {
            get
            {
                return _digitalBlue;
            }
            set
            {
                _digitalBlue = Math.Round(value, 2);
                cam.Set("digitalBlue", value);
                OnPropertyChanged("DigitalBlue");
            }
        }

        public double BrightnessAutoPercentile
        {
            get
            {
                return _brightnessAutoPercentile;
            }
            set
            {
                _brightnessAutoPercentile = value;
                cam.Set("percentile", value);
                OnPropertyChanged("BrightnessAutoPercentile");
            }
        }

        public double BrightnessAutoTarget
        {
            get
            {
                return _brightnessAutoTarget;
            }
            set
            {
                _brightnessAutoTarget = value;
                cam.Set("target", value);
                OnPropertyChanged("BrightnessAutoTarget");
            }
        }

        public double BrightnessAutoTolerance
        {
            get
            {
                return _brightnessAutoTolerance;
            }
            set
            {
                _brightnessAutoTolerance = value;
                cam.Set("tolerance", value);
                OnPropertyChanged("BrightnessAutoTolerance");
            }
        }

        public double BlackLevel
        {
            get
            {
                return _blackLevel;
            }
            set
            {
                _blackLevel = value;
                cam.Set("blacklevel", value);
                OnPropertyChanged("BlackLevel");
            }
        }

        private bool _showFASettings;

        public bool ShowFASettings
        {
            get { return _showFASettings; }
            set
            {
                _showFASettings = value;
                OnPropertyChanged("ShowFASettings");
            }
        }

        private bool _showFATools;

        public bool ShowFATools
        {
            get { return _showFATools; }
            set
            {
                _showFATools = value;
                OnPropertyChanged("ShowFATools");
            }
        }

        /// <summary>
        /// No change notification is raised. SaveVideoImage reads this start label and the stop
        /// label below to build the FA span text.
        /// </summary>
        public string VideoRecordStartTime
        {
            get
            {
                return videoRecordStartTime;
            }
            set
            {
                videoRecordStartTime = value;
            }
        }

        public string VideoRecordStopTime
        {
            get
            {
                return videoRecordStopTime;
            }
            set
            {
                videoRecordStopTime = value;
            }
        }

        string recordTime;
        /// <summary>
        /// Shown as ticks over VIDEO_LENGTH, for example "05/300" after five seconds.
        /// </summary>
        public string RecordTime
        {
            get
            {
                return recordTime;
            }
            set
            {
                recordTime = value;
                OnPropertyChanged("RecordTime");
            }
        }

        bool _startVideoTimer;
        /// <summary>
        /// Single switch for recording. Setting the same value again does nothing. True runs
        /// StartVideo. False starts StopVideoAsync and keeps its task in _currentStopTask so that
        /// callers can wait for it. Callers set _videoStopReason first, because the stop reads it.
        /// </summary>
        public bool StartVideoTimer
        {
            get { return _startVideoTimer; }
            set
            {
                if (_startVideoTimer == value)
                {
                    return;
                }
                _startVideoTimer = value;
                OnPropertyChanged("StartVideoTimer");

                if (_startVideoTimer)
                {
                    StartVideo();
                    FocusUI();
                }
                else
                {
                    _currentStopTask = StopVideoAsync(_startVideoTimer);
                }
            }
        }

        public bool IsVideoEnable
        {
            get
            {
                return isvideoEnable;
            }
            set
            {
                isvideoEnable = value;
                OnPropertyChanged("IsVideoEnable");
            }
        }

        bool showNoTnData;
        public bool ShowNoTnData
        {
            get
            {
                return showNoTnData;
            }
            set
            {
                showNoTnData = value;
                OnPropertyChanged("ShowNoTnData");
            }
        }

        IList<ImageDetails> images;
        public IList<ImageDetails> Images
        {
            get { return images; }
            set
            {
                images = value;
                OnPropertyChanged("Images");
            }
        }

        /// <summary>
        /// Write-only. Selecting a thumbnail records its ID as the patient's latest image and opens
        /// review, which still needs at least one thumbnail.
        /// </summary>
        public Thumbnail SelectedImage
        {
            set
            {
                if (value != null)
                {
                    patient.LatestImageId = value.Id;
                    OnPropertyChanged("SelectedImage");
                    NavigateToReview();
                }
            }
        }

        /// <summary>
        /// Thumbnails of right-eye ("R") images; CapturedImages_OS holds all others. New items go
        /// to index 0, so the newest is first.
        /// </summary>
        public IList<Thumbnail> CapturedImages { get; set; }
        public IList<Thumbnail> CapturedImages_OS { get; set; }

        /// <summary>
        /// Text shown on the overlay while the camera starts, a preset switches or a save runs.
        /// </summary>
        public string Status
        {
            get { return overlayText; }
            set
            {
                overlayText = value;
                OnPropertyChanged("Status");
            }
        }

        public bool ShowOverlay
        {
            get { return showOverlay; }
            set
            {
                showOverlay = value;
                OnPropertyChanged("ShowOverlay");
            }
        }

        public bool ShowLaterality
        {
            get { return showLaterality; }
            set
            {
                showLaterality = value;
                OnPropertyChanged("ShowLaterality");
            }
        }

        bool showContinueBtn;
        public bool ShowContinueBtn
        {
            get
            {
                return showContinueBtn;
            }
            set
            {
                showContinueBtn = value;
                OnPropertyChanged("ShowContinueBtn");
            }
        }

        bool showReviewBtn;
        public bool ShowReviewBtn
        {
            get
            {
                return showReviewBtn;
            }
            set
            {
                showReviewBtn = value;
                OnPropertyChanged("ShowReviewBtn");
            }
        }

        bool showPreSetPopUp;
        public bool ShowPreSetPopUp
        {
            get
            {
                return showPreSetPopUp;
            }
            set
            {
                showPreSetPopUp = value;
                OnPropertyChanged("ShowPreSetPopUp");
            }
        }

        string _selectedPreset;
        public string SelectedPreset
        {
            get
            {
                return _selectedPreset;
            }
            set
            {
                _selectedPreset = value;
                OnPropertyChanged("SelectedPreset");
            }
        }

        public WriteableBitmap RenderedImage
        {
            get
            {
                return renderedImage;
            }
            set
            {
                renderedImage = value;
                OnPropertyChanged("RenderedImage");
            }
        }

        ImageSource mask;
        public ImageSource Mask
        {
            get { return mask; }
            set
            {
                mask = value;
                OnPropertyChanged("Mask");
            }
        }

        public bool EnableCapture
        {
            get
            {
                return canCapture;
            }
            set
            {
                canCapture = value;
                OnPropertyChanged("EnableCapture");
            }
        }

        /// <summary>
        /// The value must be a PatientDetails, or the cast throws. It loads the visit's images and
        /// folder, trims the page stack and reads the FA timer state. Captures, recordings and
        /// timer commands all need it set first.
        /// </summary>
        public override object Data
        {
            get { return patient; }
            set
            {
                patient = (PatientDetails)value;
                LoadImages();
                UpdatePageStack();

                GetTimerStatus();

                OnPropertyChanged("Data");
            }
        }

        public IList<PatientDetails> ActivePatients { get; set; }

        bool _redBlueSettingsEnability;
        public bool RedBlueSettingsEnability
        {
            get
            {
                return _redBlueSettingsEnability;
            }
            set
            {
                _redBlueSettingsEnability = value;
                OnPropertyChanged("RedBlueSettingsEnability");
            }
        }

        bool _analogGainEnable;
        public bool AnalogGainEnable
        {
            get
            {
                return _analogGainEnable;
            }
            set
            {
                _analogGainEnable = value;
                OnPropertyChanged("AnalogGainEnable");
            }
        }

        bool _autogain;
        /// <summary>
        /// Sent to the camera. When auto gain is turned off, AnalogGain is assigned to itself,
        /// which pushes the stored manual gain back to the camera. The gain slider is enabled only
        /// while auto gain is off.
        /// </summary>
        public bool Autogain
        {
            get
            {
                return _autogain;
            }
            set
            {
                _autogain = value;
                cam.Set("autoGain", _autogain);
                if (!_autogain)
                    AnalogGain = AnalogGain;
                AnalogGainEnable = !_autogain;
                OnPropertyChanged("Autogain");
            }
        }

        bool _faEnability;
        /// <summary>
        /// Taken from the FA license check in InitFeatures. It is false when that check throws.
        /// </summary>
        public bool FaEnability
        {
            get
            {
                return _faEnability;
            }
            set
            {
                _faEnability = value;
                OnPropertyChanged("FaEnability");
            }
        }

        bool startTimerVisible;
        /// <summary>
        /// Set to false once StartTimer succeeds, and to true in SetPreSetModes when FA has no
        /// timer for this visit.
        /// </summary>
        public bool StartTimerVisible
        {
            get { return startTimerVisible; }
            set
            {
                startTimerVisible = value;
                OnPropertyChanged("StartTimerVisible");
            }
        }

        bool timerElapsedVisibility;
        public bool TimerElapsedVisibility
        {
            get
            {
                return timerElapsedVisibility;
            }
            set
            {
                timerElapsedVisibility = value;
                OnPropertyChanged("TimerElapsedVisibility");
            }
        }

        #endregion Public Properties

        #region Relay Commands

        /// <summary>
        /// The view binds to these commands. InitRelayCommand creates them all in the constructor,
        /// before anything else runs.
        /// </summary>
        public RelayCommand<string> ChangeLateralityCommand { get; private set; }
        public RelayCommand<string> KeyBindings { get; private set; }
        public RelayCommand StartTimerClickEvent { get; private set; }
        public RelayCommand StopTimerClickEvent { get; private set; }
        public RelayCommand GoReview { get; private set; }
        public RelayCommand CaptureImage { get; private set; }
        public RelayCommand<string> ToolSelectionCommand { get; private set; }
        public RelayCommand StartVideoRecording { get; private set; }
        public RelayCommand GuidanceCommand { get; private set; }

        #endregion Relay Commands
    }
}
