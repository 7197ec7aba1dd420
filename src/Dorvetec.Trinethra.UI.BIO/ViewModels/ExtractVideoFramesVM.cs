/*
 * Shows the frames of a patient's stored video so that one frame can be picked and saved as a new
 * still image. Setting Data lists the latest visit's videos and assigns SelectedVideo, which runs
 * SwitchVideo. SwitchVideo reads the frame numbers already saved and starts ExtractVideoFrames
 * without awaiting it. Each video is decoded once into two sibling folders of JPEG frames and
 * thumbnails, optionally stamped with a time taken from the FFA timestamp range, then read back in
 * creation-time order as VideoFrames. Save records the frame number in the video's location
 * details before adding the image record, which ShiftNmask shifts and masks on non-NFlash players.
 */
using Dorvetec.Trinethra.Base;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Repositories;
using Dorvetec.Trinethra.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Emgu.CV;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Resources.ImageToolBase;
using Dorvetec.Trinethra.Resources;
using Dorvetec.Trinethra.Resources.UiElements;
using Dorvetec.Trinethra.VM;
using System.IO;
using System.Threading.Tasks;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Windows;
using Emgu.CV.Structure;
using System.Text;

namespace Dorvetec.Trinethra.UI.BIO.ViewModels
{
    /// <summary>
    /// ViewModel responsible for binding and updating data to the UI related to the
    /// ExtractVideoFrames UI operations.
    /// </summary>
    public class ExtractVideoFramesVM : ImageToolsBaseVM
    {

        /// <summary>
        /// Zero-based position of the selected frame in ExtractedFrames, kept in step with
        /// SelectedItemIndex so that Next and Previous start from whatever the list has selected.
        /// </summary>
        private int imageIndex = 0;
        /// <summary>
        /// Static fields shared by every instance: getTimeSpan writes the range length in whole
        /// seconds and its start and stop times, and ExtractFramesAndTnFromAvi reads them to stamp
        /// each frame.
        /// </summary>
        private static int currentSelectionTimeDuration = 0;
        private static DateTime currentSelectionVideoStartTime;
        private static DateTime currentSelectionVideoStopTime;
        private static string invalidTimestamp = "xx:xx.xxx";
        /// <summary>
        /// Set in initExtractVideoFrames before SelectedVideo is assigned, so GetFrames copies the
        /// right value into each frame's FrameNumberVisible.
        /// </summary>
        private static bool frameNumberVisibility;
        private bool previousButtonVisiblity = true;
        private bool nextButtonVisiblity = true;
        private string laterality = "L";
        /// <summary>
        /// Capture-sized work buffers allocated once in the constructor and reused by every
        /// ShiftNmask call, so each call overwrites the previous content.
        /// </summary>
        private Image<Bgr, Byte> shiftedImg = null;
        private Image<Bgr, Byte> inputImg = null;
        private Image<Bgr, Byte> CaptureMaskImg = null;
        private Image<Bgr, Byte> FATimestampMask = null; 
        /// <summary>
        /// Id of the video that is currently selected; IsFrameSavedAlready reads and writes that
        /// video's location details under this id.
        /// </summary>
        private static int ImageId = 0;
        /// <summary>
        /// Frame numbers already saved for the current video, split from a comma-separated string;
        /// GetFrames uses it to set IsFrameSaveVisible, and null means none are known.
        /// </summary>
        string[] frameNumberArray;
        private int ImgW = 0;
        private int ImgH = 0;
        /// <summary>
        /// Source rectangle (L, T, W, H) and destination offset (L_SHIFT, T_SHIFT) that ShiftNmask
        /// computes from the mask shift on each call.
        /// </summary>
        private int ROI_L = 0;
        private int ROI_T = 0;        
        private int ROI_W = 0;
        private int ROI_H = 0;
        private int ROI_L_SHIFT = 0;
        private int ROI_T_SHIFT = 0;
        private ImageDetails selectedVideo;
        private System.Collections.Generic.IList<ImageDetails> ffavideos;
        private string selectedTool;
        private int selectedItemIndex;
        private IList<VideoFrames> extractedFrames;
        private VideoFrames selectedFrame;
        private bool showWaitingOverlay;
        private static char comma = ',';
        private bool ffaDropdownVisibility;
        private IList<SavedImageFrames> savedFrames;
        private List<VideoFrames> frames;
        /// <summary>
        /// The point where the frame timestamp is drawn; ShiftNmask's timestamp rectangle starts at
        /// the same point.
        /// </summary>
        private static PointF firstLocation = new PointF(2000f, 50f);
        private static Font arialFontImg = new Font("Arial", 50f);
        /// <summary>
        /// Accumulates one entry for every frame saved while this instance lives; SavedFrames is
        /// rebuilt from it, newest first.
        /// </summary>
        private IList<SavedImageFrames> savedFramesList = new List<SavedImageFrames>();
        /// <summary>
        /// Next Id to give a saved frame, so that a higher Id means a later save.
        /// </summary>
        private int id = 1;
        

        /// <summary>
        /// Initializes the screen with passed Data.
        /// </summary>
        public override object Data
        {
            get { return patient; }
            set
            {
                // initExtractVideoFrames reads patient, so it has to run after base.Data has been
                // assigned.
                base.Data = value;
                initExtractVideoFrames();
                OnPropertyChanged("Data");
            }
        }

        /// <summary>
        /// Gets or sets the selected Video.
        /// </summary>
        public ImageDetails SelectedVideo
        {
            get { return selectedVideo; }
            set
            {
                // The reference check stops a reselection of the same video from running frame
                // extraction again.
                if (selectedVideo == value)
                    return;

                selectedVideo = value;
                SwitchVideo(selectedVideo);
                OnPropertyChanged("SelectedVideo");

            }
        }

        /// <summary>
        /// Gets or sets the list of ffavideos.
        /// </summary>
        public IList<ImageDetails> FfaVideos
        {
            get { return ffavideos; }
            set
            {
                if (ffavideos == value)
                    return;

                ffavideos = value;
                OnPropertyChanged("FfaVideos");

            }
        }

        /// <summary>
        /// Gets or sets the previous button visibilty.
        /// </summary>
        public bool PreviousButtonVisibility
        {
            get { return previousButtonVisiblity; }
            set 
            { 
                previousButtonVisiblity = value;
                OnPropertyChanged("PreviousButtonVisibility");
            }
        }

        /// <summary>
        /// Gets or sets the next button visibilty.
        /// </summary>
        public bool NextButtonVisibility
        {
            get { return nextButtonVisiblity; }
            set 
            {
                nextButtonVisiblity = value;
                OnPropertyChanged("NextButtonVisibility");
            }
        }

        /// <summary>
        /// Gets or sets the selected tool.
        /// </summary>
        public string SelectedTool
        {
            get { return selectedTool; }
            set
            {
                selectedTool = value;
                OnPropertyChanged("SelectedTool");
            }
        }

        /// <summary>
        /// Gets or sets the selected item index.
        /// </summary>
        public int SelectedItemIndex
        {
            get { return selectedItemIndex; }
            set
            {
                selectedItemIndex = value;
                // Keeps the navigation index in step with the list selection when the view changes
                // it.
                imageIndex = value;
                OnPropertyChanged("SelectedItemIndex");
            }
        }

        /// <summary>
        /// Gets or sets the extracted frames.
        /// </summary>
        public IList<VideoFrames> ExtractedFrames
        {
            get { return extractedFrames; }
            set
            {
                extractedFrames = value;
                OnPropertyChanged("ExtractedFrames");
            }
        }

        /// <summary>
        /// Gets or sets the selected frame.
        /// </summary>
        public VideoFrames SelectedFrame
        {
            get { return selectedFrame; }
            set
            {
                if (selectedFrame == value)
                    return;

                selectedFrame = value;
                OnPropertyChanged("SelectedFrame");
            }
        }

        /// <summary>
        /// Gets or sets the showwaitingoverlay.
        /// </summary>
        public bool ShowWaitingOverlay
        {
            get { return showWaitingOverlay; }
            set
            {
                showWaitingOverlay = value;
                OnPropertyChanged("ShowWaitingOverlay");
            }
        }

        /// <summary>
        /// Gets or sets the ffa dropdown visibility.
        /// </summary>
        public bool FfaDropdownVisibility
        {
            get { return ffaDropdownVisibility; }
            set
            {
                ffaDropdownVisibility = value;
                OnPropertyChanged("FfaDropdownVisibility");
            }
        }

        /// <summary>
        /// Gets or sets the saved frames.
        /// </summary>
        public IList<SavedImageFrames> SavedFrames
        {
            get { return savedFrames; }
            set
            {
                if (savedFrames == value)
                    return;

                savedFrames = value;
                OnPropertyChanged("SavedFrames");
            }
        }

        /// <summary>
        /// Gets or sets the image laterality.
        /// </summary>
        public string Laterality
        {
            get { return laterality; }
            set
            {
                laterality = value;
                OnPropertyChanged("Laterality");
            }
        }

        /// <summary>
        /// Gets or sets the command to load the previous frame.
        /// </summary>
        public RelayCommand PreviousCommand { get; set; }

        /// <summary>
        /// Gets or sets the command to load the next frame.
        /// </summary>
        public RelayCommand NextCommand { get; set; }

        /// <summary>
        /// Gets or sets the command to save the extracted frame.
        /// </summary>
        public RelayCommand SaveExtractedFrameCommand { get; set; }

        /// <summary>
        /// Gets the command to change the laterality.
        /// </summary>
        public RelayCommand ChangeLateralityCommand { get; private set; }

        /// <summary>
        /// Initializes a new instance of the ExtractVideoFramesVM class.
        /// </summary>
        public ExtractVideoFramesVM()
        {
            // Save is reachable both through SaveExtractedFrameCommand and through the "save" tool
            // selection.
            ToolSelectionCommand = new RelayCommand<string>(SelectTool);
            PreviousCommand = new RelayCommand(PreviousImageLoad);
            NextCommand = new RelayCommand(NextImageLoad);
            SaveExtractedFrameCommand = new RelayCommand(Save);
            ChangeLateralityCommand = new RelayCommand(ChangeLaterality);

            // Buffers are sized to the capture resolution, and ImgW and ImgH keep that size for
            // the ROI arithmetic in ShiftNmask.
            inputImg = new Image<Bgr, byte>(ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight);
            shiftedImg = new Image<Bgr, byte>(ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight);
            CaptureMaskImg = new Image<Bgr, byte>(ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight);
            // The capture mask bytes are loaded once here; ShiftNmask ANDs every shifted frame
            // with this image.
            CaptureMaskImg.Bytes = ImageBuffers.captureMask;
            FATimestampMask = new Image<Bgr, byte>(ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight);

            ImgW = ImageBuffers.CaptureWidth;
            ImgH = ImageBuffers.CaptureHeight;
        }

        /// <summary>
        /// Initilizes the data for extract video frames.
        /// </summary>
        private void initExtractVideoFrames()
        {
            // Only videos of the patient's latest visit that are not deleted are considered.
            ObservableCollection<ImageDetails> videos = new ObservableCollection<ImageDetails>(reviewRepo.GetAllImageDetails(patient.LatestVisitId).Where(i => i.IsVideo && !i.IsDeleted));

            // The screen opens on the patient's latest image, but only if that image is one of
            // these videos; otherwise nothing is selected and no frames load.
            ImageDetails currentImage = videos.FirstOrDefault(i => i.ImageId == patient.LatestImageId);

            if (currentImage != null)
            {
                // Cornea, IRCorona and RedCorona videos hide the FFA dropdown and show frame
                // numbers; the flag is set before SelectedVideo so extraction sees it.
                if (currentImage.OperatingMode == ImageTypes.Cornea || currentImage.OperatingMode == ImageTypes.IRCorona || currentImage.OperatingMode == ImageTypes.RedCorona)
                {
                    FfaDropdownVisibility = false;
                    frameNumberVisibility = true;
                    SelectedVideo = currentImage;
                }
            }

            // For an FFA video the dropdown lists every FFA video of the visit, and frame numbers
            // are hidden.
            if (currentImage != null && currentImage.OperatingMode == ImageTypes.FFA)
            {
                FfaDropdownVisibility = true;
                frameNumberVisibility = false;
                // Each FFA video's timestamp range is read before SelectedVideo is set, because
                // SwitchVideo passes FFAVideoTimeSpan on to extraction.
                FfaVideos = videos.Where(i => i.OperatingMode == ImageTypes.FFA).ToList();
                foreach (ImageDetails video in FfaVideos)
                {
                    // Reads the image property item with this id from the file at FilePath; any
                    // failure yields an empty string, which later means no stamp is drawn.
                    video.FFAVideoTimeSpan = ReadExifData(video, 37510);
                }
                SelectedVideo = currentImage;
            }
        }

        /// <summary>
        /// Reads the timestamp from the fa images.
        /// </summary>
        private string ReadExifData(ImageDetails imgDetails, int exifCode)
        {
            try
            {
                Bitmap img = new Bitmap(imgDetails.FilePath);
                // An uninitialized PropertyItem is created only to carry the id; GetPropertyItem
                // then returns the item read from the file, which replaces it.
                PropertyItem product = (PropertyItem)FormatterServices.GetUninitializedObject(typeof(PropertyItem));
                product.Id = exifCode;
                product = img.GetPropertyItem(product.Id);
                img.Dispose();
                // The property bytes are decoded as UTF-16 and trimmed; getTimeSpan later strips
                // any remaining NUL characters.
                return Encoding.Unicode.GetString(product.Value).Trim();
            }
            catch (Exception ex)
            {
                Logger.LogError("unable to read fa video timestamp", ex);
                // An empty result makes ExtractFramesAndTnFromAvi skip the time calculation.
                return string.Empty;
            }
        }

        /// <summary>
        /// Loads the when a new image is selected from the dropdown.
        /// </summary>
        /// <param name="SelectedVideo"></param>
        private void SwitchVideo(ImageDetails SelectedVideo)
        {
            try
            {
                if (SelectedVideo != null)
                {
                    ImageId = SelectedVideo.ImageId;

                    // Saved frame numbers are normally taken from the video record, but for FFA
                    // they are fetched fresh from the repository.
                    string frameNumbers = SelectedVideo.LocationDetails;

                    if (SelectedVideo.OperatingMode == ImageTypes.FFA)
                    {
                        frameNumbers = reviewRepo.GetLocationDetails(ImageId);
                    }

                    if (!string.IsNullOrEmpty(frameNumbers))
                    {
                        // A trailing comma in the stored string yields an empty last element,
                        // which matches no frame number.
                        frameNumberArray = frameNumbers.Split(comma);
                    }
                    else
                        frameNumberArray = null;

                    Laterality = SelectedVideo.Laterality;

                    string videoFileName = Path.GetFileNameWithoutExtension(SelectedVideo.VideoPath);
                    string filePath = Path.GetDirectoryName(SelectedVideo.VideoPath);
                    string tnfilePath;
                    // For a video at dir\clip.avi the frames go into dir\VideoFrames_clip and the
                    // thumbnails into dir\VideoFramesTN_clip.
                    string framesPath = filePath + Path.DirectorySeparatorChar + "VideoFrames_" + videoFileName;
                    tnfilePath = filePath + Path.DirectorySeparatorChar + "VideoFramesTN_" + videoFileName;
                    // The overlay stays up until ExtractVideoFrames finishes, because the call
                    // below is not awaited and this setter returns at once.
                    ShowWaitingOverlay = true;
                    // Cornea and RedCorona get no timespan, so no timestamp is drawn on their
                    // frames; every other mode passes the stored FFA timespan.
                    if (SelectedVideo.OperatingMode == ImageTypes.Cornea
                        || SelectedVideo.OperatingMode == ImageTypes.RedCorona) 
                    {
                        _ = ExtractVideoFrames(framesPath, tnfilePath, SelectedVideo.VideoPath, string.Empty);
                    }
                    else
                    {
                        _ = ExtractVideoFrames(framesPath, tnfilePath, SelectedVideo.VideoPath, SelectedVideo.FFAVideoTimeSpan);
                    }
                    
                }
                else
                {
                    Logger.LogError("unable to load video, selected video is null");
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("unable to load video", ex);
            }
        }

        /// <summary>
        /// Extracts the frames from the selected video.
        /// </summary>
        /// <param name="framesPath"></param>
        /// <param name="tnFramesPath"></param>
        /// <param name="videoAviPath"></param>
        /// <param name="timespan"></param>
        /// <returns></returns>
        private async Task ExtractVideoFrames(string framesPath, string tnFramesPath, string videoAviPath, string timespan)
        {
            try
            {
                // Reading and extracting runs on a worker thread; the result is stored in the
                // shared frames field and checked once the await finishes.
                await Task.Run(async () =>
                {
                    frames = new List<VideoFrames>();
                    List<VideoFrames> getFrames = await GetFrames(framesPath, tnFramesPath, videoAviPath, timespan);
                    frames = getFrames;
                });

                // A null or empty result, caused by a read failure or by mismatched frame and
                // thumbnail counts, clears the view instead.
                if (frames != null && frames.Any())
                {
                    // Bound properties are updated through the application dispatcher, so the view
                    // reads them on the UI thread.
                    Application.Current.Dispatcher.Invoke(() => 
                    {
                        ExtractedFrames = frames;

                        // Screening videos open on a frame near the end, while other capture modes
                        // open on the first frame.
                        if (SelectedVideo.ImageCaptureMode == CaptureModes.Screening)
                        {
                            // With 18 or more frames the 18th one (index 17) is chosen; for
                            // example, 30 frames select index 17.
                            if (ExtractedFrames.Count() >= 18)
                            {
                                SelectedFrame = ExtractedFrames.ElementAt(17);
                                OnPropertyChanged("SelectedFrame");
                            }
                            else
                            {
                                // With fewer frames the third from last is chosen: 10 frames give
                                // index 7, and 2 frames give -1, which is clamped to 0.
                                int select = ExtractedFrames.Count() - 3;
                                if (select < 0)//for video with less number of frames, last frame is filtered
                                {
                                    select = 0;
                                }
                                SelectedFrame = ExtractedFrames.ElementAt(select);
                                OnPropertyChanged("SelectedFrame");                                
                            }
                        }
                        else
                        {
                            // This assigns the backing field directly and then raises the
                            // notification by hand.
                            selectedFrame = ExtractedFrames.First();
                            OnPropertyChanged("SelectedFrame");
                        }
                        ShowWaitingOverlay = false;
                    });
                }
                else
                {
                    // With no frames the list and the selection are cleared.
                    ExtractedFrames = null;
                    SelectedFrame = null;
                    ShowWaitingOverlay = false;
                }
            }
            catch (Exception ex)
            {
                // The overlay is hidden on failure as well, so the screen does not stay blocked.
                ShowWaitingOverlay = false;
                Logger.LogError("Error while reading extracted frames", ex);
            }
        }

        /// <summary>
        /// Gets the frames for the selected video.
        /// </summary>
        /// <param name="framesPath"></param>
        /// <param name="tnFramesPath"></param>
        /// <param name="videoAviPath"></param>
        /// <param name="timespan"></param>
        /// <returns></returns>
        private async Task<List<VideoFrames>> GetFrames(string framesPath, string tnFramesPath, string videoAviPath, string timespan)
        {
            try
            {
                // Extraction only happens when the frames folder is missing; an existing folder is
                // reused as it is, so each video is decoded once.
                if (!Directory.Exists(framesPath))
                {
                    Directory.CreateDirectory(framesPath);
                    Directory.CreateDirectory(tnFramesPath);
                    await Task.Run(() => ExtractFramesAndTnFromAvi(framesPath, tnFramesPath, videoAviPath, timespan));
                }

                List<VideoFrames> frames = new List<VideoFrames>();

                // Frames and thumbnails are each ordered by file creation time, which follows the
                // order in which extraction wrote them.
                List<string> sortedFiles = await Task.Run(() => GetSortedFramesFromLocation(framesPath));
                List<string> sortedTnFiles = await Task.Run(() => GetSortedFramesFromLocation(tnFramesPath));

                // Either folder failing to read makes the whole result null.
                if (sortedFiles == null || sortedTnFiles == null)
                {
                    return null;
                }
                // Frames and thumbnails are paired by position, so the two counts have to match or
                // no frames are returned.
                if (sortedTnFiles.Count != sortedFiles.Count)
                {
                    return null;
                }

                // Zip pairs the i-th frame with the i-th thumbnail.
                var sortedFileWithTn = sortedFiles
                    .Zip(sortedTnFiles, (f, tnf) => new { ImgPath = f, TnPath = tnf });

                // Frame numbers are one-based, so file VideoFrame_0 becomes frame 1;
                // IsFrameSavedAlready relies on this by adding 1 to the file index.
                int FrameNumber = 1;

                foreach (var item in sortedFileWithTn)
                {
                    VideoFrames frm = new VideoFrames();
                    frm.ImagePath = item.ImgPath.ToString();
                    frm.ThumbnailPath = item.TnPath.ToString();
                    frm.FrameNumber = FrameNumber;
                    frm.FrameNumberVisible = frameNumberVisibility;
                    if (frameNumberArray != null)
                    { 
                        // A frame is marked as saved when its number appears in the
                        // comma-separated list of saved frame numbers.
                        frm.IsFrameSaveVisible = Array.Exists(frameNumberArray, element => element == frm.FrameNumber.ToString());
                    }
                    frames.Add(frm);
                    FrameNumber++;
                }

                return frames;

            }
            catch (Exception ex)
            {
                Logger.LogError("Error on getting frames from extracted folder" + ex);
                return null;
            }
        }

        /// <summary>
        /// Extracts the frames from the selected video file for the acquired frames.
        /// </summary>
        /// <param name="framesPath"></param>
        /// <param name="tnFramesPath"></param>
        /// <param name="videoAviPath"></param>
        /// <param name="timespan"></param>
        private void ExtractFramesAndTnFromAvi(string framesPath, string tnFramesPath, string videoAviPath, string timespan)
        {
            // Frames are decoded one after another until the capture returns no frame.
            VideoCapture capture = new VideoCapture(videoAviPath);
            bool FramesExist = true;
            int count = 0;
            double timeSpanLength = 0;
            DateTime timeStamp = DateTime.Now;
            if (!string.IsNullOrEmpty(timespan))
            {
                // A valid range sets the per-frame step: a range of 30 seconds over 60 frames
                // gives 0.5 seconds per frame, rounded to three decimals.
                if (getTimeSpan(timespan))
                {
                    // The duration is an int and the frame count is a double, so the division is
                    // done in floating point.
                    timeSpanLength = Math.Round((currentSelectionTimeDuration / capture.Get(Emgu.CV.CvEnum.CapProp.FrameCount)), 3, MidpointRounding.AwayFromZero);
                }
                else
                {
                    // The alert is shown on the UI thread because this method runs on a worker
                    // thread.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        DesktopAlertHelper.ShowRadInfoWindow(Localizer.GetText("ALERT"), Localizer.GetText("INVALID_TIME_STAMP"));
                    });
                    // Clearing the timespan sends every frame to the placeholder branch below, so
                    // an FFA video gets the invalid-timestamp text.
                    timespan = string.Empty;
                }
            }
            // The loop ends only when no frame is returned; an exception is logged and the loop
            // goes on to the next frame.
            while (FramesExist)
            {
                try
                {
                    // A null frame, or one with zero width, marks the end of the video.
                    Image<Bgr, byte> imgFrame = capture.QueryFrame()?.ToImage<Bgr, byte>();
                    if (imgFrame != null && imgFrame.Width > 0)
                    {
                        if (!string.IsNullOrEmpty(timespan))
                        {
                            // The frame time is the start time plus step times index; with a start
                            // of 01:10 and a step of 0.5 s, frame 3 shows 01:11.500.
                            timeStamp = currentSelectionVideoStartTime.AddSeconds(timeSpanLength * count);
                        }

                        // Add time stamp
                        Bitmap bmp = imgFrame.ToBitmap();

                        if (!string.IsNullOrEmpty(timespan))
                        {
                            using (Graphics gImages = Graphics.FromImage(bmp))
                            {
                                // Adding time stamp to image
                                string TimeStamp = string.IsNullOrEmpty(timeStamp.ToString("mm:ss.fff")) ? invalidTimestamp : timeStamp.ToString("mm:ss.fff");
                                // The stamp is drawn in white at firstLocation with the shared
                                // 50-point Arial font.
                                gImages.DrawString(TimeStamp, arialFontImg, Brushes.White, firstLocation);
                            }
                        }
                        else  //FFA
                        {
                            // With no timespan, only FFA videos get the placeholder text; Cornea
                            // and RedCorona frames are saved unstamped.
                            if (SelectedVideo.OperatingMode == ImageTypes.FFA)
                            {
                                using (Graphics gImages = Graphics.FromImage(bmp))
                                {
                                    // Adding time stamp to image
                                    string TimeStamp = string.Format(invalidTimestamp);
                                    gImages.DrawString(TimeStamp, arialFontImg, Brushes.White, firstLocation);
                                }
                            }
                        }                        
                        // Files are named by the zero-based index, as VideoFrame_0.Jpeg,
                        // VideoFrame_1.Jpeg and so on, and IsFrameSavedAlready parses the part
                        // after the underscore.
                        bmp.Save(string.Format("{0}{1}VideoFrame_{2}.Jpeg", framesPath, Path.DirectorySeparatorChar, count.ToString()));
                        // Thumbnails use the same index with a _Tn suffix and go into the
                        // thumbnail folder, so that both folders stay in step.
                        ImageUtil.GetThumbnail(bmp, 120, 181).Save((tnFramesPath + Path.DirectorySeparatorChar + "VideoFrame_" + count.ToString() + "_Tn.Jpeg"), System.Drawing.Imaging.ImageFormat.Jpeg);
                        // count only advances after both files are written, so a failed frame does
                        // not shift the numbering of later files.
                        count++;
                        bmp.Dispose();
                    }
                    else
                    {
                        FramesExist = false;
                    }
                }
                catch(AccessViolationException ave)
                {
                    // Native access faults are logged and the loop continues with the next frame.
                    Logger.LogError("AccessViolationException "+ ave.Message);
                }
                catch (SEHException ex)
                {
                    Logger.LogError("AccessViolationException " + ex.Message);
                }
                catch (Exception ex)
                {
                    Logger.LogError("Error while extracting video frames and thumbnails " + ex);
                }
            }
        }

        /// <summary>
        /// Checks if the timespan is valid.
        /// </summary>
        /// <param name="timespan"></param>
        /// <returns>bool</returns>
        private static bool getTimeSpan(string timespan)
        {
            try
            {
                // Expects two mm:ss values joined by '-', for example "01:10-01:40".
                string[] getTimeSpan = timespan.Trim().Split('-');
                List<DateTime> timeSpanDateTimeFormat = new List<DateTime>();
                foreach (string item in getTimeSpan)
                {
                    // An item containing the literal "XX:XX" counts as an unset timestamp and
                    // makes the range invalid.
                    if (item.Contains("XX:XX"))
                    {
                        return false;
                    }
                    // NUL characters left over from decoding are removed before parsing; an item
                    // that does not match mm:ss throws, and the catch returns false.
                    timeSpanDateTimeFormat.Add(DateTime.ParseExact(item.Replace("\0", string.Empty).TrimEnd(), "mm:ss",
                              System.Globalization.CultureInfo.InvariantCulture));
                };

                // Only the first two parsed values are used; a string without '-' fails here with
                // an index error and returns false.
                TimeSpan difference = timeSpanDateTimeFormat[1] - timeSpanDateTimeFormat[0];

                // The duration is truncated to whole seconds, and the start time is the base for
                // every frame stamp.
                currentSelectionTimeDuration = (int)difference.TotalSeconds;
                currentSelectionVideoStartTime = timeSpanDateTimeFormat[0];
                currentSelectionVideoStopTime = timeSpanDateTimeFormat[1];
                return true;
            }
            catch(Exception ex)
            {
                Logger.LogError("Error while computing timespan", ex);
                return false;
            }
            
        }

        /// <summary>
        /// Sorts the extracted frames in order.
        /// </summary>
        /// <param name="folderName"></param>
        /// <returns></returns>
        private static List<string> GetSortedFramesFromLocation(string folderName)
        {
            try
            {
                List<string> sortedFiles = new List<string>();

                DirectoryInfo dir = new DirectoryInfo(folderName);

                // Frames are sorted by CreationTime, which assumes that extraction created the
                // files in frame order.
                foreach (var file in dir.GetFileSystemInfos().OrderBy(f => f.CreationTime))
                {
                    sortedFiles.Add(file.FullName);

                }

                return sortedFiles;
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while reading extracted frames from directory", ex);
                return null;
            }
        }

        /// <summary>
        /// Method called to handle tool selection.
        /// </summary>
        /// <param name="tool"></param>
        private void SelectTool(string tool)
        {
            // Only "save" and "cancel" trigger actions; any other tool name is just recorded in
            // SelectedTool.
            switch (tool)
            {
                case "save":
                    Save();                    
                    break;

                case "cancel":
                    CloseExtractVideoFrames();                    
                    break;
            }
            SelectedTool = tool;
        }

        /// <summary>
        /// Method called to close the extract video frames screen and navigate to Review Screen
        /// </summary>
        private void CloseExtractVideoFrames()
        {
            try
            {
                // The selected video becomes the patient's latest visit and image, so that the
                // Review screen opens on it.
                patient.LatestVisitId = SelectedVideo.VisitId;
                patient.LatestImageId = SelectedVideo.ImageId;
                // Two entries are removed from the front of the page stack before navigating to
                // Review.
                PageTurner.PageStack.RemoveAt(0);
                PageTurner.PageStack.RemoveAt(0);
                PageTurner.ChangePage(Pages.Review, Data);                
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while closing ExtractVideoFrames screen and navigating to Review screen", ex);
            }
        }

        /// <summary>
        /// Method called to save the selected frame
        /// </summary>
        private void Save()
        {
            try
            {
                // A null SelectedFrame or SelectedVideo throws here, and the catch below shows the
                // no-images alert.
                if ((SelectedFrame.ImagePath != null) || (SelectedVideo.VideoPath != null))
                {
                    // This check also records the frame number as saved in the video's location
                    // details when it is not already there.
                    if (IsFrameSavedAlready(SelectedFrame.ImagePath))
                    {
                        DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("FRAME_ALREADY_SAVED"), string.Empty);
                        return;
                    }
                    // The new image takes the laterality currently chosen on screen, which may
                    // have been toggled away from the video's own laterality.
                    SaveToRepo(SelectedFrame.ImagePath, Laterality);
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("DATA_SAVED"), string.Empty);
                }
                else
                {
                    Logger.LogError("unable to save image. Method: Save");
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("NO_IMAGES_SELECTED"), string.Empty);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while saving image. Method: Save", ex);
                // Exceptions rethrown by SaveToRepo end here and show the no-images alert.
                DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("NO_IMAGES_SELECTED"), string.Empty);
            }
        }

        /// <summary>
        /// Method called to save the selected frame to repo.
        /// </summary>
        /// <param name="srcFile"></param>
        /// <param name="laterality"></param>
        private void SaveToRepo(string srcFile, string laterality)
        {
            try
            {
                ImageDetails savedImage;
                Bitmap bitmapImage;
                CaptureModes captureModes;

                // NFlash players save the frame file as it is; other players shift and mask the
                // raw bytes first.
                if (ImageBuffers.PlayerType == Products.NFlash)
                {
                    bitmapImage = ImageUtil.GetBitmapFromLocation(srcFile);
                    captureModes = SelectedVideo.ImageCaptureMode;

                    // For NFlash, FFA videos are saved with the FFA capture mode and Cornea with
                    // Screening; other modes keep the video's capture mode.
                    if (SelectedVideo.OperatingMode == ImageTypes.FFA) 
                    {
                        captureModes = CaptureModes.FFA;
                    }
                    else if (SelectedVideo.OperatingMode == ImageTypes.Cornea)
                    {
                        captureModes = CaptureModes.Screening;
                    }
                }
                else
                {
                    // The video's mask offsets give the shift, which lines the frame up with the
                    // capture mask.
                    bitmapImage = ShiftNmask(ImageUtil.GetByteArrayFromPath(srcFile), SelectedVideo.MaskXPos, SelectedVideo.MaskYPos);
                    captureModes = SelectedVideo.ImageCaptureMode;
                }

                // The thumbnail size comes from ImageBuffers, unlike the fixed size used for the
                // frame thumbnails during extraction.
                Image tn = ImageUtil.GetThumbnail(bitmapImage, ImageBuffers.TnHeight, ImageBuffers.TnWidth);

                ImageDetails imgDetails = new ImageDetails
                {
                    PatientId = patient.PatientID,
                    VisitId = patient.LatestVisitId,
                    FilePath = patient.LatestVisitPath,
                    Laterality = laterality,
                    OperatingMode = SelectedVideo.OperatingMode,
                    ImageCaptureMode = captureModes,
                    Format = System.Drawing.Imaging.ImageFormat.Jpeg,
                    Image = bitmapImage,
                    Tn = tn,
                    IsEdited = false,
                    IsVideo = false,
                    VideoPath = null,
                    DeviceID = SelectedVideo.DeviceID,
                    Thumbnail = null,
                    Brightness = 0,
                    Contrast = 0,
                    Sharpness = 0,
                    ImgResolution = SelectedVideo.ImgResolution,
                    MaskXPos = SelectedVideo.MaskXPos,
                    MaskYPos = SelectedVideo.MaskYPos,
                };

                // The repository returns the saved record, whose ImageId becomes the patient's
                // latest image.
                savedImage = imageRepo.Add(imgDetails);
                patient.LatestImageId = savedImage.ImageId;
                // Image metadata is only written for non-NFlash players.
                if (ImageBuffers.PlayerType != Products.NFlash)
                {
                    ImageUtil.AddExifDataForImage(savedImage.Image, savedImage.FilePath, savedImage.Laterality, savedImage.Format);
                }
                // The saved image's thumbnail is added to the strip of frames saved in this
                // session.
                DisplaySavedFrames(savedImage);
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while saving image to repo. Method: SaveToRepo", ex);
                // Rethrown so that Save shows an alert instead of a success message.
                throw;
            }
        }
        /// <summary>
        /// Resets the distortion and applies gradient white mask from selected location
        /// </summary>
        /// <param name="inputByteArr"></param>
        /// <param name="sftX"></param>
        /// <param name="sftY"></param>
        /// <returns>Bitmap</returns>
        public Bitmap ShiftNmask(byte[] inputByteArr, int sftX, int sftY)
        {
            // This rectangle starts at the point where extraction draws the frame timestamp.
            System.Drawing.Rectangle rect = new System.Drawing.Rectangle(2000, 50, 500, 150);
            FATimestampMask.Bytes = inputByteArr;
            FATimestampMask.ROI = rect;

            Bitmap FATSMP;
            // For FFA, pixels in the timestamp area brighter than 50 in every channel are kept and
            // the rest are set to zero, so only the bright stamp text survives.
            if (SelectedVideo.OperatingMode == ImageTypes.FFA)
            {
                // With ROI set, the thresholded result covers only the 500x150 rectangle.
                FATSMP = FATimestampMask.ThresholdToZero(new Bgr(50 ,50 ,50)).ToBitmap();
            }
            else
            {
                // For other modes the rectangle is zeroed, so the black patch drawn later blanks
                // that area.
                FATimestampMask.SetZero();
                FATSMP = FATimestampMask.ThresholdToZero(new Bgr(0,0,0)).ToBitmap();
            }

            // A negative shift takes the source from an inset; with sftX = 30 and sftY = -20, the
            // source starts at (0, 20) and measures W-30 by H-20.
            ROI_L = Math.Abs(Math.Min(0, (sftX)));
            ROI_T = Math.Abs(Math.Min(0, (sftY)));
            ROI_W = ImgW - Math.Abs(sftX);
            ROI_H = ImgH - Math.Abs(sftY);

            // A positive shift moves the destination; in the same example the copy lands at (30,
            // 0), moving the image 30 px right and 20 px up.
            ROI_L_SHIFT = Math.Abs(Math.Max(0, (sftX)));
            ROI_T_SHIFT = Math.Abs(Math.Max(0, (sftY)));
            

            inputImg.Bytes = inputByteArr;
            // Clearing first leaves the strips uncovered by the shift black instead of holding
            // pixels from the previous call.
            shiftedImg.SetZero();

            inputImg.ROI = new Rectangle(ROI_L, ROI_T, ROI_W, ROI_H);
            shiftedImg.ROI = new Rectangle(ROI_L_SHIFT, ROI_T_SHIFT, ROI_W, ROI_H);

            // Copies only the source ROI into the destination ROI, so the two rectangles have to
            // be the same size, and they are (ROI_W by ROI_H).
            CvInvoke.cvCopy(inputImg.Ptr, shiftedImg.Ptr, IntPtr.Zero);

            // The ROIs are reset so that the AND and the bitmap conversion work on the full frame.
            inputImg.ROI = Rectangle.Empty;
            shiftedImg.ROI = Rectangle.Empty;

            // ANDing with the capture mask zeroes every pixel outside the mask.
            Bitmap shiftImage = shiftedImg.And(CaptureMaskImg).ToBitmap();
            Graphics gImages = Graphics.FromImage(shiftImage);
            gImages.SmoothingMode = SmoothingMode.Default;
            // The timestamp patch is drawn back at its original place, unshifted and unmasked.
            gImages.DrawImage(FATSMP, rect);
            gImages.Dispose();

            return shiftImage;
            
        }

        /// <summary>
        /// Method called to display saved image.
        /// </summary>
        /// <param name="savedImage"></param>
        private void DisplaySavedFrames(ImageDetails savedImage)
        {
            try
            {
                // A saved record without a FilePath is only logged, and the strip stays unchanged.
                if (savedImage != null && savedImage.FilePath != null)
                {
                    // SavedFrames is first set to an empty list, and then to the sorted copy of
                    // the accumulated list.
                    SavedFrames = new List<SavedImageFrames>();
                    string thumbnailPath = ImageUtil.GetThumbnailPath(savedImage.FilePath);

                    //will be ordered in descending order of Id
                    savedFramesList.Add(new SavedImageFrames { Id = id, SavedFrameTnPath = thumbnailPath });
                    // Ids increase with each save, so sorting them in descending order puts the
                    // latest save first.
                    id++;
                    var OrderByDesc = savedFramesList.OrderByDescending(i => i.Id);
                    SavedFrames = OrderByDesc.ToList();
                }
                else
                {
                    Logger.LogError("save image to repo returning null");
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while displaying saved tn in video extraction screen. Method: DisPlaySavedFrames", ex);
            }
        }

        /// <summary>
        /// Loads the next image.
        /// </summary>
        private void NextImageLoad()
        {
            try
            {
                // At or past the last frame the index is stepped back one so that the increment
                // below keeps it on the last frame: with 5 frames, index 4 goes to 3 and then back
                // to 4.
                if ((imageIndex >= (ExtractedFrames.Count - 1)))
                {
                    imageIndex--;
                }
                // A negative index is clamped to 0 before the step, so it moves to 1.
                if (imageIndex < 0)
                {
                    imageIndex = 0;
                }
                imageIndex++;
                SelectedItemIndex = imageIndex;
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while loading next image", ex);
            }
        }

        /// <summary>
        /// Loads the previous image.
        /// </summary>
        private void PreviousImageLoad()
        {
            try
            {
                // At the first frame nothing changes and SelectedItemIndex is not set again.
                if (imageIndex <= 0)
                {
                    imageIndex = 0;
                    return;
                }

                imageIndex--;
                SelectedItemIndex = imageIndex;
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while loading previous image", ex);
            }
        }

        /// <summary>
        /// Method for changing laterality.
        /// </summary>
        private void ChangeLaterality()
        {
            // Any value other than "L", including null, becomes "L".
            if (Laterality == "L")
            {
                Laterality = "R";
            }
            else
            {
                Laterality = "L";
            }
        }

        /// <summary>
        /// Define or query if the instance is being modifed within a transaction
        /// </summary>
        public override bool InTransaction
        {
            get
            {
                try
                {
                    // Reading this property points the patient at the selected video as a side
                    // effect; an exception is logged and the result is still false.
                    patient.LatestVisitId = SelectedVideo.VisitId;
                    patient.LatestImageId = SelectedVideo.ImageId;

                    // It always reports that no transaction is in progress.
                    return false; 
                }
                catch (Exception ex)
                {
                    Logger.LogError("error exiting the ExtractVideoFrames screen", ex);
                    return false;
                }
            }
            // Assigned values are ignored.
            set
            { }
        }

        /// <summary>
        /// Tells corresponding composite component that the source can be changed.
        /// </summary>
        public override void BeginEdit()
        { }

        /// <summary>
        /// Tells corresponding composite component that all changes can be accepted.
        /// </summary>
        public override void EndEdit()
        { }

        /// <summary>
        /// Tells corresponding composite component that all changes can be cancelled/undone.
        /// </summary>
        public override void CancelEdit()
        { }

        /// <summary>
        /// Method to check if frame already saved
        /// </summary>
        /// <param name="imagePath"></param>
        public bool IsFrameSavedAlready(string imagePath)
        {
            string frameNumber = "";
            string fileName = Path.GetFileNameWithoutExtension(imagePath);
            char delimiter = '_';
            string[] substrings = fileName.Split(delimiter);
            // The file name VideoFrame_12 splits into "VideoFrame" and "12", so the selected frame
            // is 13, matching the one-based numbering in GetFrames.
            var frameSelected = Convert.ToInt32(substrings[1]) + 1;
            // The saved frame numbers are read from the repository, not from the cached array, so
            // saves made elsewhere are also seen.
            string FFAVideosFrameNumbers = reviewRepo.GetLocationDetails(ImageId);
            if (!string.IsNullOrEmpty(FFAVideosFrameNumbers))
            {                
                // This refreshes the cached array, which GetFrames uses for the saved markers.
                frameNumberArray = FFAVideosFrameNumbers.Split(comma);
                
                // An exact string match is needed; "13" does not match "113".
                if (Array.Exists(frameNumberArray, element => element == frameSelected.ToString()))
                {
                    return true;
                }
                else
                {
                    // The new number is appended with a trailing comma: "3," becomes "3,13,".
                    frameNumber = FFAVideosFrameNumbers + frameSelected.ToString() + comma.ToString();
                    frameNumberArray = null;
                }
            }
            else //No frames saved earlier
            {
                // The first saved frame starts the list, for example "13,".
                frameNumber = frameSelected.ToString()+ comma.ToString();
            }
            // The updated list is written before the caller adds the image record, so the frame
            // counts as saved from this point.
            reviewRepo.SetLocationDetails(ImageId, frameNumber);
            // The frame's saved marker is switched on at once, without waiting for the frames to
            // reload.
            SelectedFrame.IsFrameSaveVisible = true;
            return false;
        }
    }
}
