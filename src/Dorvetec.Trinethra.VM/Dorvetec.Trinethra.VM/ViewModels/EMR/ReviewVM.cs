/*
 * Drives the review screen for one patient visit. It loads the visit's non-deleted images into
 * Images and shows the chosen still or video through the annotator view and the RenderedImage and
 * PlayerData bitmaps. From there the user can filter, page, delete, adjust
 * brightness/contrast/sharpness or enhance, annotate, export, and move to other screens. Selecting
 * an image runs SwitchImage, which closes open tools and offers to save unsaved edits of the
 * outgoing image (found by comparing Image with the oldImageToEdit snapshot) before displaying the
 * new one. Saving edits through SaveEditedImage adds a new image record linked by OriginalImageID,
 * then clears the edits on the source. Pixel buffers, the firstTimeProcess counter and the Emgu
 * playback fields are shared state that several methods read and reset, and SelectedImage has no
 * effect until ReviewLoaded has found an annotator.
 */
using Dorvetec.Trinethra.Base;
using Dorvetec.Trinethra.Com;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Repositories;
using Dorvetec.Trinethra.Repositories.Db;
using Dorvetec.Trinethra.Resources;
using Dorvetec.Trinethra.Resources.ImageToolBase;
using Dorvetec.Trinethra.Resources.UiElements;
using Dorvetec.Trinethra.Util;
using Dorvetec.Trinethra.Util.Util;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Point = System.Drawing.Point;

namespace Dorvetec.Trinethra.VM.ViewModels.EMR
{
    /// <summary>
    /// View model behind the review screen. It builds on ImageToolsBaseVM and works on the current
    /// Image, the patient record, and the review and image repositories.
    /// </summary>
    public class ReviewVM : ImageToolsBaseVM
    {
        /// <summary>
        /// Pack URI of the still picture loaded into the player for video entries on player types
        /// other than ClassicHD, Neo and DigiScan; see ShowImage.
        /// </summary>
        private const string VIDEO_MASK = "pack://application:,,,/Dorvetec.Trinethra.Resources;component/Resources/MaskImages/ClassicHD/TearGland.png";
        /// <summary>
        /// Values stored in ImageDetails.ImageEditType for saved edited copies: 1 for annotations,
        /// 2 for brightness/contrast/sharpness, 3 for enhancement. GetImageEditType picks one of
        /// them, and isImageCanvasHasEdits and AnnotateImage test against them.
        /// </summary>
        private const int EditTypeAnnotations = 1;
        private const int EditTypeBcs = 2;
        private const int EditTypeEnhancement = 3;
        /// <summary>
        /// License flags read once in InitImageTools. montageLicense also gates GoToMosaic and the
        /// montage report templates.
        /// </summary>
        private bool montageLicense = false;
        private bool imageToolsLicesnse = false;
        /// <summary>
        /// File path of the current video entry. DisplayVideoIcon sets it; StartVideoPlaying,
        /// SaveVideo and DryEyeVideoStart read it.
        /// </summary>
        string vfname = string.Empty;

        /// <summary>
        /// Clone of Image taken whenever an image is shown or saved. SaveImageChanges and
        /// InTransaction compare Image against it to tell whether there are unsaved edits.
        /// </summary>
        private ImageDetails oldImageToEdit;
        /// <summary>
        /// Holds the first processed buffer after a selection, while finalProcessImage holds the
        /// latest one. firstTimeProcess records which of the two was written last, and the "save"
        /// tool copies final into temp.
        /// </summary>
        private byte[] tempProcessImage;
        private byte[] originalImage;
        private Bitmap originalImageBMP;
        private byte[] finalProcessImage;
        /// <summary>
        /// Set by the "save" tool, EndEdit and CancelEdit.
        /// </summary>
        private bool saveResult;
        /// <summary>
        /// Keeps only the most recent native tool status; each call in ApplyBrightnessAndContrast
        /// overwrites it.
        /// </summary>
        private ResponsneCode statusType;
        /// <summary>
        /// Bytes of ImageBuffers.VideoMask, loaded in DoPreProcessing. ProcessBrightnessAndContrast
        /// shows them in the player for video entries.
        /// </summary>
        private byte[] videoMaskPath;
        /// <summary>
        /// Row position in Images, kept equal to SelectedItemIndex. NextImageLoad and
        /// PreviousImageLoad move it.
        /// </summary>
        private int imageIndex;
        /// <summary>
        /// Lets the multi-selection alert show once. It is cleared after the alert appears and set
        /// again when a single image is selected or when CloseAllOpenEditOperations runs.
        /// </summary>
        private bool multipleImageSelect;
        /// <summary>
        /// DICOM store settings read at the end of the constructor. SaveEditedImage checks
        /// DicomAutoUpload on them before spooling a new copy.
        /// </summary>
        private DicomStoreModel dicomStoreData;
        private DicomHelper dicomHelper;
        /// <summary>
        /// Font and pixel position for the FA time stamp drawn onto extracted frames: 80-point
        /// Arial at (1600, 65).
        /// </summary>
        private Font arialFontImg;
        private PointF firstLocation;
        /// <summary>
        /// Number of interior points of the tone curve built in processImageBCforClassic. With 4,
        /// the curve has 6 points in total.
        /// </summary>
        private int gmapLength = 4;
        /// <summary>
        /// Last resolution for which InitImageBufferSize set up the native tools. It starts empty,
        /// so the first Neo image always triggers a reinitialization.
        /// </summary>
        private string previousImgResolution = string.Empty;

        #region - DryEye FA LLI DryEyeVideoTracbarController -

        /// <summary>
        /// Emgu CV capture opened by DryEyeVideoStart and read frame by frame in PlayVideo.
        /// </summary>
        Emgu.CV.VideoCapture capture;
        /// <summary>
        /// Loop condition of PlayVideo. Clearing it from pause, stop, GoLive or InTransaction ends
        /// the loop at its next check.
        /// </summary>
        bool IsPlaying;
        /// <summary>
        /// Frame count read from the capture, and the index of the next frame PlayVideo shows.
        /// </summary>
        int TotalFrames, CurrentFrameNo;
        Emgu.CV.Mat CurrentFrame;
        /// <summary>
        /// Frames per second read from the capture. It is used as a divisor for durations and for
        /// the delay between frames.
        /// </summary>
        int FPS;
        /// <summary>
        /// Elapsed and total whole seconds, shown in CurrentTime as "current/max".
        /// </summary>
        int currentDuration = 0, maxDuration = 0;
        /// <summary>
        /// Frame at which DryEyeVideoStart resumes; 0 means start from the first frame.
        /// </summary>
        int PausedFrameNo = 0;

        private bool isVideo;
        private bool isVideoPlaying;

        /// <summary>
        /// Tells the view whether the selected entry is a video. SwitchImage sets it and the
        /// "gridView" tool clears it.
        /// </summary>
        public bool IsVideo
        {
            get { return isVideo; }
            set { isVideo = value; OnPropertyChanged("IsVideo"); }
        }

        /// <summary>
        /// Reflects the view's own player state, set through the "videoPlayerPlay",
        /// "videoPlayerPause" and "videoPlayerStop" tools.
        /// </summary>
        public bool IsVideoPlaying
        {
            get { return isVideoPlaying; }
            set { isVideoPlaying = value; OnPropertyChanged("IsVideoPlaying"); }
        }
        #endregion - DryEye FA LLI DryEyeVideoTracbarController -

        #region Properties

        /// <summary>
        /// View-side drawing and playback surface. It stays null until the view sets it, and
        /// ReviewLoaded turns hasUIloaded on only once it is present.
        /// </summary>
        public IAnnotation annotator { get; set; }

        private WriteableBitmap renderedImage;
        /// <summary>
        /// Bitmap for stills. InitImageBufferSize replaces it with a new size when a Neo image of
        /// another resolution is selected.
        /// </summary>
        public WriteableBitmap RenderedImage
        {
            get { return renderedImage; }
            set
            {
                renderedImage = value;
                this.OnPropertyChanged("RenderedImage");
            }
        }

        //IsActive is used to determine visit id is the latest or not(CanEdit) 
        private bool isActive;

        /// <summary>
        /// True when the visit on show is the first one the visit repository returns for the
        /// patient; computed in InitImageData.
        /// </summary>
        public bool IsActive
        {
            get { return isActive; }
            set
            {
                isActive = value;
                this.OnPropertyChanged("IsActive");
            }
        }

        /// <summary>
        /// The getter returns patient, while the setter lets the base store the value and then
        /// reloads Images for the patient's latest visit before raising the change.
        /// </summary>
        public override object Data
        {
            get { return patient; }
            set
            {
                base.Data = value;
                InitImageData();
                this.OnPropertyChanged("Data");
            }
        }

        private IList<ImageDetails> images;

        /// <summary>
        /// Bound list of the visit's images. Filtering, saving and deleting replace it with a fresh
        /// collection instead of editing it in place.
        /// </summary>
        public IList<ImageDetails> Images
        {
            get { return images; }
            set
            {
                images = value;
                this.OnPropertyChanged("Images");
            }
        }

        private bool showDryEyeToolbar;

        public bool ShowDryEyeToolbar
        {
            get { return showDryEyeToolbar; }
            set
            {
                showDryEyeToolbar = value;
                this.OnPropertyChanged("ShowDryEyeToolbar");
            }
        }

        private bool showTools;

        /// <summary>
        /// Annotation toolbar flag. SelectTool, CloseAllOpenEditOperations and each tool opener
        /// reset it so that only one panel is open at a time.
        /// </summary>
        public bool ShowToolbar
        {
            get { return showTools; }
            set
            {
                showTools = value;
                this.OnPropertyChanged("ShowToolbar");
            }
        }

        private bool showBcsTools;

        /// <summary>
        /// Brightness/contrast/sharpness panel flag, toggled by ProcessImage with the "bcs" tool.
        /// </summary>
        public bool ShowBcsTools
        {
            get { return showBcsTools; }
            set
            {
                showBcsTools = value;
                this.OnPropertyChanged("ShowBcsTools");
            }
        }

        private string selectedTool;

        /// <summary>
        /// Name of the last tool chosen. SelectTool, AnnotateImage, ProcessImage and
        /// DisplayEnhannceLevels always finish by writing it and passing the same name to the
        /// annotator.
        /// </summary>
        public string SelectedTool
        {
            get { return selectedTool; }
            set
            {
                selectedTool = value;
                this.OnPropertyChanged("SelectedTool");
            }
        }

        private bool canvasVisibility;

        /// <summary>
        /// Shows or hides the annotation canvas; the "show" and "hide" tools flip it together with
        /// ShowandHideVisible.
        /// </summary>
        public bool CanvasVisibility
        {
            get { return canvasVisibility; }
            set
            {
                canvasVisibility = value;
                this.OnPropertyChanged("CanvasVisibility");
            }
        }


        private WriteableBitmap playerData;

        /// <summary>
        /// Bitmap for the video player. The constructor sizes it at the high-resolution capture
        /// size for product code "ULT" and at the normal size otherwise. PlayVideo writes frames
        /// into its back buffer.
        /// </summary>
        public WriteableBitmap PlayerData
        {
            get
            {
                return playerData;
            }
            set
            {
                playerData = value;
                this.OnPropertyChanged("PlayerData");
            }
        }

        private string currentTime = string.Empty;
        /// <summary>
        /// FA time text stored with frames saved by SaveToRepo. It starts as "xx:xx" and is
        /// replaced only when a fluorescein frame is stamped, so other frames store the last value
        /// written.
        /// </summary>
        private string FATimeStampWriter = "xx:xx";

        /// <summary>
        /// Playback position text in the "current/max" seconds format produced by PlayVideo.
        /// </summary>
        public string CurrentTime
        {
            get { return currentTime; }
            set
            {
                currentTime = value;
                this.OnPropertyChanged("CurrentTime");
            }
        }




        /// <summary>
        /// Nullable backing field; the property reads it as 0 when null. It holds the video length
        /// in whole seconds.
        /// </summary>
        private int? dryEyeVideoTracbarMax = 0;
        public int DryEyeVideoTracbarMax
        {
            get { return this.dryEyeVideoTracbarMax.GetValueOrDefault(0); }
            set
            {
                this.dryEyeVideoTracbarMax = value;
                this.OnPropertyChanged("DryEyeVideoTracbarMax");
            }
        }

        /// <summary>
        /// Trackbar position in whole seconds, updated on each frame by PlayVideo.
        /// </summary>
        private int? dryEyeVideoTracbarValue = 0;

        public int DryEyeVideoTracbarValue
        {
            get { return this.dryEyeVideoTracbarValue.GetValueOrDefault(0); }
            set
            {
                this.dryEyeVideoTracbarValue = value;
                this.OnPropertyChanged("DryEyeVideoTracbarValue");
            }
        }


        private bool showDryEyeVidTracbar;

        /// <summary>
        /// Shown while DryEyeVideoStart playback is active and hidden by StopLliVideo.
        /// </summary>
        public bool ShowDryEyeVidTracbar
        {
            get { return showDryEyeVidTracbar; }
            set
            {
                showDryEyeVidTracbar = value;
                this.OnPropertyChanged("ShowDryEyeVidTracbar");
            }
        }


        private bool playPauseBtnVisiblity;

        /// <summary>
        /// Turned on for video entries by DisplayVideoIcon and off when edit operations close or
        /// the filter result is empty.
        /// </summary>
        public bool PlayPauseBtnVisiblity
        {
            get
            {
                return playPauseBtnVisiblity;
            }
            set
            {
                playPauseBtnVisiblity = value;
                this.OnPropertyChanged("PlayPauseBtnVisiblity");
            }
        }

        private int selectedItemIndex = 0;

        /// <summary>
        /// Selected row index of the list.
        /// </summary>
        public int SelectedItemIndex
        {
            get
            {
                return selectedItemIndex;
            }
            set
            {
                selectedItemIndex = value;
                // Keeps imageIndex in step so that Next and Previous start from the row now
                // selected.
                imageIndex = value;
                this.OnPropertyChanged("SelectedItemIndex");
            }
        }

        private Boolean imageSelectionMode = true;

        /// <summary>
        /// True in list view, where one image is displayed; false in grid view. SwitchImage only
        /// displays an image while this is true.
        /// </summary>
        public Boolean IsListView
        {
            get
            {
                return imageSelectionMode;
            }
            set
            {
                imageSelectionMode = value;
                this.OnPropertyChanged("IsListView");
            }
        }

        private ImageFilter filterSelection;

        /// <summary>
        /// Active image filter. Assigning a new value rebuilds Images through SelectedFilterItem.
        /// </summary>
        public ImageFilter FilterSelection
        {
            get { return filterSelection; }
            set
            {
                // Equal values return early, so choosing the current filter again does not query
                // the repository.
                if (filterSelection == value)
                {
                    return;
                }
                filterSelection = value;
                this.OnPropertyChanged("FilterSelection");
                this.SelectedFilterItem(filterSelection);
            }
        }
        /// <summary>
        /// Static, so all ReviewVM instances share it. ReviewLoaded sets it from whether an
        /// annotator exists, and SelectedImage, DisplayVideoIcon and DisplayImageAndEditsFromDb
        /// consult it.
        /// </summary>
        private static bool hasUIloaded;

        private ImageDetails selectedImage;

        /// <summary>
        /// Selected image of the list; setting it displays that image.
        /// </summary>
        public ImageDetails SelectedImage
        {
            get { return selectedImage; }
            set
            {
                // A value equal to the current one is ignored; this relies on ImageDetails
                // equality.
                if (this.selectedImage == value)
                {
                    return;
                }
                // A null value, or any value before the UI has loaded, leaves the field unchanged.
                // Otherwise firstTimeProcess restarts at 0 and SwitchImage runs before the field
                // is updated.
                if (hasUIloaded && value != null)
                {
                    firstTimeProcess = 0;
                    SwitchImage(value);
                    selectedImage = value;
                    OnPropertyChanged("SelectedImage");
                }
            }
        }

        private IList<ImageDetails> selectedImages = null;

        /// <summary>
        /// Rows ticked in the list. Setting it adjusts the per-image controls to the count.
        /// </summary>
        public IList<ImageDetails> SelectedImages
        {
            get { return selectedImages; }
            set
            {
                selectedImages = value;
                OnPropertyChanged("SelectedImages");
                // Example: ticking three rows hides the controls and shows the alert once; going
                // back to one row shows the controls and re-arms the alert. An empty list changes
                // nothing.
                if (selectedImages != null)
                {
                    if (selectedImages.Count > 1)
                    {
                        ControlslVisible = false;
                        FullandNormalButtonVisible = false;
                        if (multipleImageSelect)
                        {
                            DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("IFU_tn_list_multi_select"), string.Empty);
                            multipleImageSelect = false;
                        }
                    }
                    else if (selectedImages.Count == 1)
                    {
                        ControlslVisible = true;
                        FullandNormalButtonVisible = true;
                        multipleImageSelect = true;
                    }
                }
            }
        }

        private bool controlsVisible;

        /// <summary>
        /// Per-image controls, hidden while several rows are ticked or when a filter finds nothing.
        /// </summary>
        public bool ControlslVisible
        {
            get { return controlsVisible; }
            set
            {
                controlsVisible = value;
                this.OnPropertyChanged("ControlslVisible");
            }
        }

        private bool fullandNormalButtonVisible;

        /// <summary>
        /// Full-screen and normal buttons; they follow the same rules as ControlslVisible.
        /// </summary>
        public bool FullandNormalButtonVisible
        {
            get { return fullandNormalButtonVisible; }
            set
            {
                fullandNormalButtonVisible = value;
                this.OnPropertyChanged("FullandNormalButtonVisible");
            }
        }

        private bool fullViewVisible;

        /// <summary>
        /// False while the "fullscreen" layout is active, true after "normal" or when a video is
        /// shown.
        /// </summary>
        public bool FullViewVisible
        {
            get { return fullViewVisible; }
            set
            {
                fullViewVisible = value;
                this.OnPropertyChanged("FullViewVisible");
            }
        }

        private bool deleteVisibility;

        /// <summary>
        /// Delete button; hidden only when the filter result is empty and shown again on the next
        /// non-empty result or image switch.
        /// </summary>
        public bool DeleteVisibility
        {
            get { return deleteVisibility; }
            set
            {
                deleteVisibility = value;
                this.OnPropertyChanged("DeleteVisibility");
            }
        }

        private int zoomColumn;

        /// <summary>
        /// Grid column of the image area: 1 normally, 0 in full screen.
        /// </summary>
        public int ZoomColumn
        {
            get { return zoomColumn; }
            set
            {
                zoomColumn = value;
                this.OnPropertyChanged("ZoomColumn");
            }
        }

        private bool zoomVisibility;

        /// <summary>
        /// False only after the "oneforone" tool; every other tool turns it back on.
        /// </summary>
        public bool ZoomVisibility
        {
            get { return zoomVisibility; }
            set
            {
                zoomVisibility = value;
                this.OnPropertyChanged("ZoomVisibility");
            }
        }

        private int zoomColumnSpan;

        /// <summary>
        /// Column span of the image area: 1 normally, 3 in full screen.
        /// </summary>
        public int ZoomColumnSpan
        {
            get { return zoomColumnSpan; }
            set
            {
                zoomColumnSpan = value;
                this.OnPropertyChanged("ZoomColumnSpan");
            }
        }

        private string textCaptureMode;

        /// <summary>
        /// Caption built from the operating mode, capture mode and focus; SwitchImage empties it
        /// for videos.
        /// </summary>
        public string TextCaptureMode
        {
            get { return textCaptureMode; }
            set
            {
                textCaptureMode = value;
                this.OnPropertyChanged("TextCaptureMode");
            }
        }


        private bool isSelected;

        /// <summary>
        /// Raises the change notification only when the value actually changes.
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (value == isSelected)
                {
                    return;
                }

                isSelected = value;
                this.OnPropertyChanged("IsSelected");
            }
        }

        private string aiGrading = string.Empty;

        public string AIGrading
        {
            get { return aiGrading; }
            set
            {
                aiGrading = value;
                this.OnPropertyChanged("AIGrading");
            }
        }

        private bool imagingToolsVisibility;

        /// <summary>
        /// Image tools availability, worked out in InitImageTools from the registry flag, the tools
        /// license and the player type.
        /// </summary>
        public bool AreToolsAvailable
        {
            get { return imagingToolsVisibility; }
            set
            {
                imagingToolsVisibility = value;
                this.OnPropertyChanged("ImagingToolsVisibility");
            }
        }

        private bool dryEyeToolsVisibility;

        /// <summary>
        /// Dry-eye tools availability: Classic or ClassicHD players with the registry flag and the
        /// tools license.
        /// </summary>
        public bool IsDryEyeAvailable
        {
            get { return dryEyeToolsVisibility; }
            set
            {
                dryEyeToolsVisibility = value;
                this.OnPropertyChanged("DryEyeToolsVisibility");
            }
        }

        private bool mosaicToolVisibility;

        /// <summary>
        /// Montage tool availability: ClassicHD, Neo or ClassicPlus players with the montage
        /// license.
        /// </summary>
        public bool IsMosaicAvailable
        {
            get { return mosaicToolVisibility; }
            set
            {
                mosaicToolVisibility = value;
                this.OnPropertyChanged("IsMosaicAvailable");
            }
        }

        private bool isExtractVideoAvailable;

        /// <summary>
        /// Frame extraction availability: Neo and DigiScan players.
        /// </summary>
        public bool IsExtractVideoAvailable
        {
            get { return isExtractVideoAvailable; }
            set
            {
                isExtractVideoAvailable = value;
                this.OnPropertyChanged("IsExtractVideoAvailable");
            }
        }

        /// <summary>
        /// Patient taken from PageTurner.ActivePatients in InitImageData and used there only to
        /// look up the visits.
        /// </summary>
        private PatientDetails ActiveCurrentPatient { get; set; }
        private ImageDetails selectedVideo;

        /// <summary>
        /// Video entry currently shown. SwitchImage sets it and CloseAllOpenEditOperations clears
        /// it; SaveToRepo copies mode, device, resolution and mask position from it, so a frame can
        /// be saved only while it is set.
        /// </summary>
        public ImageDetails SelectedVideo
        {
            get { return selectedVideo; }
            set { selectedVideo = value; }
        }

        private bool showandHideMagnifier;

        /// <summary>
        /// Magnifier toggle.
        /// </summary>
        public bool ShowandHideMagnifier
        {
            get { return showandHideMagnifier; }
            set
            {
                showandHideMagnifier = value;
                // Turning the magnifier off sets its zoom factor to 0. Turning it on first turns
                // panning off through SelectTool("disablepan"), resets the view, then applies
                // factor 0.25. SelectTool skips its own magnifier reset for "disablepan", which
                // keeps this setter from being re-entered.
                if (ShowandHideMagnifier == false)
                {
                    annotator.MagnifierZoomFactor(0);
                }
                else
                {
                    SelectTool("disablepan");
                    if (annotator != null)
                    {
                        annotator.ResetImageView();
                    }
                    annotator.MagnifierZoomFactor(0.25);
                }
                this.OnPropertyChanged("ShowandHideMagnifier");
            }
        }

        private bool nhdCommonToolsAvailable;

        /// <summary>
        /// True on Neo players; turns on the tools shared by that player type.
        /// </summary>
        public bool NhdCommonToolsAvailable
        {
            get { return nhdCommonToolsAvailable; }
            set
            {
                nhdCommonToolsAvailable = value;
                this.OnPropertyChanged("NhdCommonToolsAvailable");
            }
        }

        private string textResolution = string.Empty;

        /// <summary>
        /// Resolution label set by SetResolutionText for Neo normal images and cleared when edit
        /// operations close.
        /// </summary>
        public string TextResolution
        {
            get { return textResolution; }
            set
            {
                textResolution = value;
                this.OnPropertyChanged("TextResolution");
            }
        }

        private bool generateReportVisibility;

        /// <summary>
        /// Report button; hidden only in the DHP case described in InitNetworkConfigurations.
        /// </summary>
        public bool GenerateReportVisibility
        {
            get { return generateReportVisibility; }
            set
            {
                generateReportVisibility = value;
                this.OnPropertyChanged("GenerateReportVisibility");
            }
        }

        private bool uploadVisibility;

        public bool UploadVisibility
        {
            get { return uploadVisibility; }
            set
            {
                uploadVisibility = value;
                this.OnPropertyChanged("UploadVisibility");
            }
        }

        private bool _uploadEnability;

        /// <summary>
        /// Upload button enabled state, taken from the license in InitImageTools.
        /// </summary>
        public bool UploadEnability
        {
            get { return _uploadEnability; }
            set
            {
                _uploadEnability = value;
                this.OnPropertyChanged("UploadEnability");
            }
        }

        private bool bcsEditsVisiblity;

        /// <summary>
        /// Label shown for a saved copy whose edit was brightness/contrast/sharpness; see
        /// DisplayImageEditsValues.
        /// </summary>
        public bool BcsEditsVisiblity
        {
            get { return bcsEditsVisiblity; }
            set
            {
                bcsEditsVisiblity = value;
                this.OnPropertyChanged("BcsEditsVisiblity");
            }
        }

        private bool enhanceEditsVisibility;

        /// <summary>
        /// Label shown for a saved copy whose edit was enhancement.
        /// </summary>
        public bool EnhanceEditsVisibility
        {
            get { return enhanceEditsVisibility; }
            set
            {
                enhanceEditsVisibility = value;
                this.OnPropertyChanged("EnhanceEditsVisibility");
            }
        }

        private bool annotationEditsVisibility;

        /// <summary>
        /// Label shown for a saved copy whose edit type is annotations.
        /// </summary>
        public bool AnnotationEditsVisibility
        {
            get { return annotationEditsVisibility; }
            set
            {
                annotationEditsVisibility = value;
                this.OnPropertyChanged("AnnotationEditsVisibility");
            }
        }


        private bool editTextVisibility;

        /// <summary>
        /// Turned on for every saved edited copy and off when edit operations close.
        /// </summary>
        public bool EditTextVisibility
        {
            get { return editTextVisibility; }
            set
            {
                editTextVisibility = value;
                this.OnPropertyChanged("EditTextVisibility");
            }
        }
        #endregion

        /// <summary>
        /// Binds the Win32 RtlMoveMemory routine. PlayVideo uses it to copy a decoded frame
        /// straight into the player bitmap's back buffer.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
        public static extern void CopyMemory(IntPtr dest, IntPtr source, uint Length);

        #region Commands

        public RelayCommand DownloadVideo { get; set; }

        public RelayCommand SaveExtractedFrameCommand { get; set; }

        public RelayCommand ExtractVideoCommand { get; set; }

        public RelayCommand DeleteImages { get; set; }

        public RelayCommand<int> DeleteImage { get; set; }

        public RelayCommand ImageSelected { get; set; }

        public RelayCommand<string> ChooseAnnotation { get; set; }

        public RelayCommand<string> ChooseProcessing { get; set; }

        public RelayCommand<string> ChooseDryEyeTool { get; set; }

        public RelayCommand MosaicTool { get; set; }
        public RelayCommand CompareImages { get; set; }

        public RelayCommand GlaucomaAnalyser { get; set; }

        public RelayCommand LesionDetection { get; set; }

        public RelayCommand OpacityDetection { get; set; }

        public RelayCommand StartLive { get; set; }

        public RelayCommand ReviewScreenLoaded { get; set; }

        public RelayCommand<string> ReportSelectionCommand { get; set; }

        public RelayCommand UploadImages { get; set; }

        public RelayCommand<string> BrightnessDragCompleted { get; set; }

        public RelayCommand<string> ContrastDragCompleted { get; set; }

        public RelayCommand<string> SharpnessDragCompleted { get; set; }

        public RelayCommand PreviousCommand { get; set; }

        public RelayCommand NextCommand { get; set; }

        #endregion

        /// <summary>
        /// Allocates buffers sized from ImageBuffers, resolves the visit repository, creates the
        /// commands and feature flags, then reads the DICOM settings. An exception stops the
        /// remaining steps and is only logged, so later members may be left unset.
        /// </summary>
        public ReviewVM()
        {
            try
            {
                statusType = ImageToolsUtil.initStatus;
                // Start-up bitmap at the normal capture size; InitImageBufferSize replaces it for
                // Neo images of other resolutions.
                RenderedImage = new WriteableBitmap(ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight, ImageBuffers.Xdpi, ImageBuffers.Ydpi,
                    ImageBuffers.MediaFormat, null);

                if (ApplicationData.ProductCode != "ULT")
                { PlayerData = new WriteableBitmap(ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight, ImageBuffers.Xdpi, ImageBuffers.Ydpi,
                                                  ImageBuffers.MediaFormat, null); }
                else if (ApplicationData.ProductCode == "ULT")
                { PlayerData = new WriteableBitmap(ImageBuffers.CaptureWidthHighRes, ImageBuffers.CaptureHeightHighRes, ImageBuffers.Xdpi, ImageBuffers.Ydpi,
                                                   ImageBuffers.MediaFormat, null); }
                // Working buffers for the normal capture size. tempProcessImage and originalImage
                // start as the shared ImageBuffers arrays rather than new ones.
                originalImageBMP = new Bitmap(ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight);
                tempProcessImage = ImageBuffers.OutputImage;
                originalImage = ImageBuffers.OriginalImage;
                // Three bytes per pixel, the same layout PlayVideo copies from Emgu frames.
                finalProcessImage = new byte[ImageBuffers.CaptureWidth * ImageBuffers.CaptureHeight * 3];
                arialFontImg = new Font("Arial", 80);
                firstLocation = new PointF(1600, 65);

                // Resolved here so that InitImageData, which runs when Data is set, can look up
                // visits.
                visitRepo = Resolver.Resolve<IVisitRepository>();

                StartLive = new RelayCommand(GoLive);
                CompareImages = new RelayCommand(GoToCompare);
                ReviewScreenLoaded = new RelayCommand(ReviewLoaded);
                UploadImages = new RelayCommand(LoadUploadImages);
                InitImageTools();
                InitImageEditOptions();
                InitImageSelectOptions();
                InitReport();
                InitNetworkConfigurations();
                DoPreProcessing();
                ChangeLateralityCommand = new RelayCommand(ChangeLaterality);
                dicomStoreData = settingRepo.GetDicomStoreSettings();
            }
            catch (Exception ex)
            {
                Logger.LogError("Error in ReviewVM loading", ex);
            }
        }
        /// <summary>
        /// Hides report generation only when DHP settings exist, DHP is enabled and the product
        /// code is "NHD". Upload stays visible in both branches.
        /// </summary>
        private void InitNetworkConfigurations()
        {
            try
            {
                DhpConfigurationModel nhdDhpConfig = settingRepo.GetDhpSettings();
                if (nhdDhpConfig != null && nhdDhpConfig.EnableDHP && ApplicationData.ProductCode == "NHD")
                {
                    GenerateReportVisibility = false;
                    UploadVisibility = true;
                }
                else
                {
                    GenerateReportVisibility = true;
                    UploadVisibility = true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error in Review, InitNetworkConfigurations", ex);
            }
        }

        public RelayCommand ChangeLateralityCommand { get; private set; }

        /// <summary>
        /// Flips the laterality; any value other than "L", including empty, becomes "L".
        /// </summary>
        private void ChangeLaterality()
        {

            if (this.Laterality == "L")
            {
                Laterality = "R";
            }
            else
            {
                Laterality = "L";
            }
        }
        private void InitImageSelectOptions()
        {
            try
            {
                DeleteImages = new RelayCommand(DeleteSlectedImages);
                ImageSelected = new RelayCommand(SelectionChanges);
                PreviousCommand = new RelayCommand(PreviousImageLoad);
                NextCommand = new RelayCommand(NextImageLoad);
                // Starts with an empty selection, so the setter's count checks do nothing on
                // creation.
                SelectedImages = new ObservableCollection<ImageDetails>();
            }
            catch (Exception ex)
            {
                Logger.LogError("Error in ReviewVM, InitImageSelectOptions", ex);
            }
        }

        private Dorvetec.Trinethra.Repositories.IVisitRepository visitRepo;

        /// <summary>
        /// Creates the tool commands, then derives each tool's availability from the licenses, the
        /// registry setting and the player type.
        /// </summary>
        private void InitImageTools()
        {
            try
            {
                DownloadVideo = new RelayCommand(SaveVideo);
                SaveExtractedFrameCommand = new RelayCommand(SaveExtractedFrame);
                GlaucomaAnalyser = new RelayCommand(GoToGlaucoma);
                LesionDetection = new RelayCommand(GoToLesion);
                OpacityDetection = new RelayCommand(GoToOpacity);
                ChooseDryEyeTool = new RelayCommand<string>(SelectDryEyeTools);
                MosaicTool = new RelayCommand(GoToMosaic);
                ExtractVideoCommand = new RelayCommand(ExtractVideoFrames);


                EnhanceCommand = new RelayCommand<string>(DisplayEnhannceLevels);


                // Feature codes are passed to Licenser as written; the results are combined with
                // the player type and the registry flag below.
                imageToolsLicesnse = Licenser.IsFeatureActive("IT");
                montageLicense = Licenser.IsFeatureActive("DM");
                UploadEnability = Licenser.IsFeatureActive("DC"); //NHD Imaging module applies to Upload enability in Review screen

                bool imageToolsReg = ImageUtil.GetImageToolsfromRegisteryVal();
                // Example: a Classic player with the registry flag and the tools license gets both
                // AreToolsAvailable and IsDryEyeAvailable; a Neo player never gets
                // AreToolsAvailable, whatever its license.
                AreToolsAvailable = (imageToolsReg & imageToolsLicesnse) && (ImageBuffers.PlayerType != Trinethra.Util.Products.Neo);
                IsDryEyeAvailable = ((ImageBuffers.PlayerType == Trinethra.Util.Products.Classic) || (ImageBuffers.PlayerType == Trinethra.Util.Products.ClassicHD)) & imageToolsReg && imageToolsLicesnse;
                IsMosaicAvailable = (ImageBuffers.PlayerType == Trinethra.Util.Products.ClassicHD || ImageBuffers.PlayerType == Trinethra.Util.Products.Neo || ImageBuffers.PlayerType == Trinethra.Util.Products.ClassicPlus) && montageLicense;
                NhdCommonToolsAvailable = ImageBuffers.PlayerType == Trinethra.Util.Products.Neo;
                IsExtractVideoAvailable = ImageBuffers.PlayerType == Trinethra.Util.Products.Neo || ImageBuffers.PlayerType == Trinethra.Util.Products.DigiScan;

                dicomHelper = new DicomHelper();
            }
            catch (Exception ex)
            {
                Logger.LogError("Error during ReviewVM, InitImageTools", ex);
            }
        }

        /// <summary>
        /// 0 means nothing processed since the last selection, 1 means the first result went to
        /// tempProcessImage, and 2 means a later result went to finalProcessImage. The "save" tool
        /// reads it to set saveResult.
        /// </summary>
        private int firstTimeProcess = 0;
        /// <summary>
        /// Start index passed to FromByteArray in ProcessBrightnessAndContrast; nothing in this
        /// class changes it from 0.
        /// </summary>
        private int offSet = 0;
        /// <summary>
        /// Hands vfname to the annotator view to load. This player is separate from the Emgu loop
        /// in PlayVideo.
        /// </summary>
        private void StartVideoPlaying()
        {
            try
            {
                string path = vfname;
                annotator.PerformAction("loadVideo", path);
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while loading video", ex);
            }
        }

        /// <summary>
        /// Copies the current video file to a user-chosen .mp4, overwriting any existing file, then
        /// writes an audit entry. The wait cursor is reset on success and in the catch block.
        /// </summary>
        private void SaveVideo()
        {
            try
            {
                SaveFileDialog dlg = new SaveFileDialog();
                dlg.InitialDirectory = "C:\\";
                dlg.Filter = "MP4 Video (*.mp4)|*.mp4";
                dlg.Title = "Save an Video File";
                if (dlg.ShowDialog() == true)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    File.Copy(vfname, dlg.FileName, true);
                    UpdateAuditLog(Image.ImageId.ToString(), dlg.FileName, "VideoDownload");
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("DATA_SAVED"), string.Empty);
                    Mouse.OverrideCursor = Cursors.Arrow;
                }
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                Logger.LogError("Error while saving video", ex);
            }
        }

        /// <summary>
        /// Saves the frame the view's player is showing as a new still of the visit.
        /// </summary>
        private void SaveExtractedFrame()
        {
            try
            {
                // The frame data is expected to hold the temp file path at index 0 and the video
                // time in milliseconds at index 1; ComputeFATime also requires at least three
                // entries. Each missing piece is logged and the method returns without saving.
                object[] frameData = annotator.GetVideoFrame();
                if (frameData == null || frameData.Length == 0)
                {
                    Logger.LogInfo("Video extracted frame details are not available");
                    return;
                }
                string frameImagePath = frameData[0]?.ToString();
                if (string.IsNullOrWhiteSpace(frameImagePath))
                {
                    Logger.LogInfo("Frame path not available");
                    return;
                }

                if (!File.Exists(frameImagePath))
                {
                    Logger.LogInfo("Frame file not found: " + frameImagePath);
                    return;
                }

                using (Bitmap bmp = ImageUtil.GetBitmapFromLocation(frameImagePath))
                {
                    // Only fluorescein captures get a time stamp burned in. The text falls back to
                    // "XX:XX" when ComputeFATime returns null, and FATimeStampWriter keeps it for
                    // SaveToRepo.
                    if (SelectedImage.ImageCaptureMode == CaptureModes.NitrousFluorescein)
                    {
                        string faTimeInNiceFormat = ComputeFATime(frameData) ?? "XX:XX";
                        using (Graphics graphics = Graphics.FromImage(bmp))
                        {
                            graphics.DrawString(faTimeInNiceFormat, arialFontImg, Brushes.White, firstLocation);
                        }
                        FATimeStampWriter = faTimeInNiceFormat;
                    }
                    // SaveToRepo has to finish with bmp inside this using block, because the
                    // bitmap is disposed right after.
                    SaveToRepo(bmp, this.Laterality);
                }
                // The temp frame is removed only after the bitmap reading it has been disposed.
                DeleteTempFrame(frameImagePath);
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while saving extracted frame from video player", ex);
            }
        }

        /// <summary>
        /// Runs on a worker thread. Forcing a collection and waiting for finalizers lets lingering
        /// handles on the file be released before the delete; a failure is only logged.
        /// </summary>
        private void DeleteTempFrame(string framePath)
        {
            Task.Run(() =>
            {
                try
                {
                    if (File.Exists(framePath))
                    {
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                        File.Delete(framePath);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError("Failed to delete temp frame: " + framePath, ex);
                }
            });
        }

        /// <summary>
        /// FA timer start in milliseconds. ComputeFATime resets it on each call and getTimeSpan
        /// sets it.
        /// </summary>
        double FaStartTimeInMs = 0;
        /// <summary>
        /// Adds the frame's video time to the FA start time stored in the image metadata and
        /// formats the sum as mm:ss. Example: a stored "00:09-00:27" gives a start of 9000 ms; a
        /// frame at 12500 ms then gives 21500 ms, shown as "00:21". It returns null on any missing
        /// or unparsable input.
        /// </summary>
        private string ComputeFATime(object[] frameData)
        {
            FaStartTimeInMs = 0;
            if (frameData == null || frameData.Length < 3)
            {
                Logger.LogInfo("In ComputeFATime, Frame data is null or incomplete");
                return null;
            }
            try
            {
                string videoTimeMsStr = frameData[1]?.ToString();
                if (!int.TryParse(videoTimeMsStr, out int videoTimeMs))
                {
                    Logger.LogInfo("Invalid videoTimeMs value");
                    return null;
                }

                // The metadata is read from the selected image's own file, not from the extracted
                // frame, and kept on the image.
                selectedImage.FFAVideoTimeSpan = ReadExifData(selectedImage, 37510);
                if (string.IsNullOrEmpty(selectedImage.FFAVideoTimeSpan))
                {
                    Logger.LogInfo("FA timer details are not available");
                    return null;
                }
                // A factor of 1.00 leaves the video time unchanged when it is added.
                double offsetMs = 1.00; 
                FaStartTimeInMs = getTimeSpan(selectedImage.FFAVideoTimeSpan);

                // getTimeSpan returns -1 when parsing fails, which ends here.
                if (FaStartTimeInMs < 0)
                {
                    Logger.LogInfo("In ComputeFATime(), FA timer start time is null or incomplete");
                    return null;
                }
                double finalVideoTimeMs = (FaStartTimeInMs) + ((videoTimeMs) * offsetMs);
                if (finalVideoTimeMs < 0) { return null; }
                TimeSpan totalVideoTime = TimeSpan.FromMilliseconds(finalVideoTimeMs);
                // Anything past 20 minutes is shown as "XX:XX" instead of a time. This also keeps
                // the mm:ss format below from dropping an hour part.
                if (totalVideoTime.TotalMinutes > 20) { return "XX:XX"; }
                string currFaTimeInNiceFormat = totalVideoTime.ToString(@"mm\:ss");
                return currFaTimeInNiceFormat;
            }
            catch (Exception ex)
            {
                Logger.LogError("Error during compure of FA time for video extracted frame", ex);
                return null;
            }
        }

        /// <summary>
        /// Stores a bitmap taken from the selected video as a new still of the patient's latest
        /// visit, then reloads the list.
        /// </summary>
        private void SaveToRepo(Bitmap bmp, string laterality)
        {
            try
            {
                // Capture mode follows the video's operating mode: Angio becomes fluorescein,
                // Normal becomes Normal, and any other mode keeps the video's own capture mode.
                CaptureModes imageCaptureMode = SelectedVideo.ImageCaptureMode;
                if (SelectedVideo.OperatingMode == ImageTypes.Angio)
                {
                    imageCaptureMode = CaptureModes.NitrousFluorescein;
                }
                else if (SelectedVideo.OperatingMode == ImageTypes.Normal)
                {
                    imageCaptureMode = CaptureModes.Normal;
                }
                // Thumbnail built from the same bitmap, at the size set in ImageBuffers.
                Image tn = ImageUtil.GetThumbnail(bmp, ImageBuffers.TnHeight, ImageBuffers.TnWidth);
                ImageDetails img = new ImageDetails
                {
                    PatientId = this.patient.PatientID,
                    VisitId = this.patient.LatestVisitId,
                    FilePath = patient.LatestVisitPath,
                    Laterality = laterality,
                    OperatingMode = SelectedVideo.OperatingMode,
                    ImageCaptureMode = imageCaptureMode,
                    Format = System.Drawing.Imaging.ImageFormat.Jpeg,
                    Image = bmp,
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
                    MaskYPos = SelectedVideo.MaskYPos
                };
                // Add returns the stored record with its ImageId. That id is used to attach the
                // time stamp and to mark the frame as the patient's latest image.
                ImageDetails retrivedData = this.imageRepo.Add(img);
                ImageDetailsExtended imageDetails = new ImageDetailsExtended
                {
                    TimeStamp = FATimeStampWriter,
                };
                this.imageRepo.AddImageDetails(retrivedData.ImageId, imageDetails);
                patient.LatestImageId = retrivedData.ImageId;
                // The list is replaced through the application dispatcher, so the bound collection
                // changes on the UI thread.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Images = new ObservableCollection<ImageDetails>(reviewRepo.GetAllImageDetails(patient.LatestVisitId).Where(i => !i.IsDeleted));
                }), System.Array.Empty<object>());
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while saving image to repo. Method: SaveToRepo", ex);
            }
        }

        /// <summary>
        /// Creates the edit commands and sets the normal layout, the same one the "normal" tool
        /// restores.
        /// </summary>
        private void InitImageEditOptions()
        {
            try
            {
                ToolSelectionCommand = new RelayCommand<string>(SelectTool);
                ChooseProcessing = new RelayCommand<string>(ProcessImage);
                ContrastDragCompleted = new RelayCommand<string>(ContrastDrag);
                BrightnessDragCompleted = new RelayCommand<string>(BrightnessDrag);
                SharpnessDragCompleted = new RelayCommand<string>(SharpnessDrag);
                ChooseAnnotation = new RelayCommand<string>(AnnotateImage);
                ZoomColumnSpan = 1;
                ZoomColumn = 1;
                FullViewVisible = true;
            }
            catch (Exception ex)
            {
                Logger.LogError("Error In ReviewVM, InitImageEditOptions", ex);
            }
        }

        private void InitReport()
        {
            try
            {
                this.ReportSelectionCommand = new RelayCommand<string>(ReportTemplateSelection);
                // The montage template shows on Classic and ClassicHD players, or on DigiScan with
                // the montage license. The Neo variant needs the montage license.
                MontageTemplateVisibility = ImageBuffers.PlayerType == Trinethra.Util.Products.Classic || ImageBuffers.PlayerType == Trinethra.Util.Products.ClassicHD || (ImageBuffers.PlayerType == Trinethra.Util.Products.DigiScan && montageLicense);
                NhdMontageTemplateVisibility = ImageBuffers.PlayerType == Trinethra.Util.Products.Neo && montageLicense;
            }
            catch (Exception ex)
            {
                Logger.LogError("Error in Review, InitReport", ex);
            }
        }
        /// <summary>
        /// Shows the controls and loads the video mask bytes once, for use in
        /// ProcessBrightnessAndContrast.
        /// </summary>
        private void DoPreProcessing()
        {
            try
            {
                ControlslVisible = true;
                videoMaskPath = ImageUtil.GetByteArrayFromPath(ImageBuffers.VideoMask);
            }
            catch (Exception ex)
            {
                Logger.LogError("Error in Review, DoPreProcessing", ex);
            }
        }

        /// <summary>
        /// Called when the view has loaded. It marks the UI as ready only if the annotator has been
        /// set, then selects an image.
        /// </summary>
        private void ReviewLoaded()
        {
            hasUIloaded = this.annotator == null ? false : true;
            try
            {
                if (Images?.Count > 0)
                {
                    // Prefers the image stored in patient.LatestImageId, which the navigation
                    // methods here set before leaving, so that returning to the screen lands on
                    // it. Otherwise the first image is selected.
                    ImageDetails lastImageInEdit = Images?.FirstOrDefault(i => i.ImageId == patient.LatestImageId);
                    if (lastImageInEdit == null)
                    {
                        SelectedImage = Images[0];
                    }
                    else
                    {
                        // The index is set before SelectedImage so that the list row and
                        // imageIndex match the image about to be displayed.
                        SelectedItemIndex = Images.IndexOf(lastImageInEdit);
                        SelectedImage = lastImageInEdit;
                    }
                }
                else
                {
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("NO_IMAGES_FOUND"), string.Empty);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while loading review", ex);
            }
        }

        /// <summary>
        /// Loads the non-deleted images of the patient's latest visit and works out IsActive.
        /// </summary>
        private void InitImageData()
        {
            try
            {
                ActiveCurrentPatient = (PatientDetails)PageTurner.ActivePatients;
                List<Visit> visits = this.visitRepo.GetVisits(ActiveCurrentPatient.PatientID);
                int latestVisitId = 0;
                if (visits.Count > 0)
                {
                    // The first visit the repository returns counts as the latest. With no visits
                    // the id stays 0, so IsActive is true only if LatestVisitId is also 0.
                    latestVisitId = visits.First().VisitID;
                }
                IsActive = latestVisitId == patient.LatestVisitId;
                IEnumerable<ImageDetails> list = reviewRepo.GetAllImageDetails(patient.LatestVisitId)
                                                          .Where(x => !x.IsDeleted);
                Images = new ObservableCollection<ImageDetails>(list);
            }
            catch (Exception ex)
            {
                Logger.LogError("Error in Review, InitImageData", ex);
            }
        }

        /// <summary>
        /// Redraws the current Image straight from disk without applying slider values. Stills go
        /// to RenderedImage after the buffers are sized for their resolution. Videos put a picture
        /// into PlayerData, and a null Image clears the still view.
        /// </summary>
        private void ShowImage()
        {
            if (Image != null)
            {
                if (!Image.IsVideo)
                {
                    InitImageBufferSize(Image.ImgResolution);
                    byte[] thumbnailBytes = ImageUtil.GetByteArrayFromPath(Image.FilePath);
                    RenderedImage.FromByteArray(thumbnailBytes, 0, thumbnailBytes.Length);
                }
                else
                {
                    // These player types load the entry's own file into the player. The others
                    // load the fixed mask picture and copy CaptureBufferSize bytes of it.
                    if (ImageBuffers.PlayerType == Trinethra.Util.Products.ClassicHD || ImageBuffers.PlayerType == Trinethra.Util.Products.Neo || ImageBuffers.PlayerType == Trinethra.Util.Products.DigiScan)
                    {
                        byte[] thumbnailBytes = ImageUtil.GetByteArrayFromPath(Image.FilePath);
                        PlayerData.FromByteArray(thumbnailBytes, 0, thumbnailBytes.Length);
                    }
                    else
                    {
                        byte[] thumbnailBytes = ImageUtil.GetByteArrayFromPath(VIDEO_MASK);
                        PlayerData.FromByteArray(thumbnailBytes, 0, ImageBuffers.CaptureBufferSize);
                    }
                }
            }
            else
            {
                RenderedImage.Clear();
            }
        }

        /// <summary>
        /// Central tool dispatcher. It closes every tool panel and adorner, turns the magnifier off
        /// unless the tool is "disablepan", runs the tool's action, and then records the tool and
        /// forwards it to the annotator. Unknown names do only the closing and recording.
        /// </summary>
        public void SelectTool(string tool)
        {
            ShowBcsTools = false;
            ShowToolbar = false;
            ShowDryEyeToolbar = false;
            this.ShowReportFormat = false;
            this.NhdShowReportTemplate = false;
            ShowEnhanceLevels = false;
            // Requires the annotator; the null check at the end of this method comes after this
            // call.
            annotator.ClearAdorner();

            if (tool != "disablepan")
            {
                ShowandHideMagnifier = false;
            }

            switch (tool)
            {
                // Saves a new edited copy when the canvas has edits. saveResult is true only once
                // firstTimeProcess has reached 2, and in that case finalProcessImage becomes the
                // new base. The snapshot is retaken either way, so switching images no longer
                // prompts.
                case "save":
                    SaveEditedImage();
                    if (firstTimeProcess < 2)
                    {
                        saveResult = false;
                    }
                    else
                    {
                        saveResult = true;
                        tempProcessImage = finalProcessImage;
                    }
                    oldImageToEdit = Image.Clone();
                    break;

                case "oneforone":
                    annotator.ShowOriginalImage();
                    break;
                case "fittoview":
                    annotator.ResetImageView();
                    break;
                // Column 0 with span 3 lets the image area cover the whole grid; the "normal" tool
                // restores column 1 with span 1.
                case "fullscreen":
                    annotator.ResetImageView();
                    ZoomColumn = 0;
                    ZoomColumnSpan = 3;
                    FullViewVisible = false;
                    break;
                case "normal":
                    annotator.ResetImageView();
                    annotator.ClearAdorner();
                    ZoomColumn = 1;
                    ZoomColumnSpan = 1;
                    FullViewVisible = true;
                    break;
                case "saveAs":
                    DownloadImage();
                    break;
                // ShowOrHidePan is false while panning is on and true while it is off.
                case "pan":
                    SelectedTool = "pan";
                    ShowOrHidePan = false;
                    break;
                case "disablepan":
                    SelectedTool = "disablepan";
                    ShowOrHidePan = true;
                    break;
                case "zoomin":
                    annotator.ZoomIn();
                    break;
                case "zoomout":
                    annotator.ZoomOut();
                    break;
                case "show":
                    ShowandHideVisible = false;
                    CanvasVisibility = true;
                    break;
                case "hide":
                    ShowandHideVisible = true;
                    CanvasVisibility = false;
                    break;
                case "magnifierEnable":
                    ShowandHideMagnifier = true;
                    break;
                case "magnifierDisable":
                    ShowandHideMagnifier = false;
                    break;
                // These three drive the Emgu playback loop; the "videoPlayer" cases further down
                // only mirror the view player's state.
                case "play":
                    DryEyeVideoStart();
                    break;
                case "pause":
                    DryEyeVideoPause();
                    break;
                case "stop":
                    StopLliVideo();
                    break;
                // Asks for confirmation only when isImageCanvasHasEdits reports edits; otherwise
                // the reset does nothing.
                case "reset":
                    if (isImageCanvasHasEdits())
                    {
                        if (DesktopAlertHelper.ShowRadConfirmWindow(Localizer.GetText("DIALOG_IMAGE_RESET"), "Yes", "No") == (int)CustomDialogResult.OkOrYes)
                        {
                            ResetReviewScreen();
                        }
                    }
                    break;
                // Leaving list view stops the view's player and the video flag.
                case "gridView":
                    IsVideo = false;
                    IsListView = false;
                    annotator.PerformAction("stopVideoPlaying", null);
                    GridViewImages();
                    break;
                case "listView":
                    IsListView = true;
                    // Entering list view displays the selected image again, because grid view
                    // skipped displaying it in SwitchImage.
                    if (SelectedImage != null)
                    {
                        SwitchImage(SelectedImage);
                    }
                    ListViewImages();
                    break;
                // Neo players open their own report template popup; other players open the
                // standard one.
                case "reportWindowPopup":
                    if (ImageBuffers.PlayerType == Trinethra.Util.Products.Neo)
                    {
                        NhdShowReportTemplate = true;
                    }
                    else
                    {
                        ShowReportFormat = true;
                    }
                    break;
                case "reportWindowHide":
                    ShowReportFormat = false;
                    NhdShowReportTemplate = false;
                    break;
                case "dryeyecontrolhide":
                    ShowDryEyeToolbar = false;
                    break;
                case "videoPlayerPlay":
                    IsVideoPlaying = true;
                    break;
                case "videoPlayerStop":
                case "videoPlayerPause":
                    IsVideoPlaying = false;
                    break;
            }
            // Zoom buttons hide only in the one-to-one view.
            ZoomVisibility = tool == "oneforone" ? false : true;
            // Written last, so SelectedTool always ends up equal to the tool name, even after the
            // pan cases set it.
            SelectedTool = tool;
            annotator?.SelectionTool(tool);
        }

        /// <summary>
        /// Lets the annotator write the displayed image to a user-chosen JPEG or PNG at the image's
        /// resolution, then records the export in the audit log.
        /// </summary>
        private void DownloadImage()
        {
            try
            {
                SaveFileDialog dlg = new SaveFileDialog();
                dlg.InitialDirectory = "C:\\";
                dlg.Filter = "Jpeg Image|*.jpg|PNG Image|*.png";
                dlg.Title = "Save an Image File";
                if (dlg.ShowDialog() == true)
                {
                    annotator.SaveAs(Image.ImgResolution, dlg.FileName);
                    UpdateAuditLog(Image.ImageId.ToString(), dlg.FileName, "ImageDownload");
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while download of image", ex);
            }
        }

        /// <summary>
        /// Writes one audit row for the export: table "Image", primary key the image id, column the
        /// export kind, new value the target path, and an empty old value.
        /// </summary>
        private void UpdateAuditLog(string id, string location, string clnName)
        {
            try
            {
                AuditTrailModel auditLog = new AuditTrailModel
                {
                    TableName = "Image",
                    PrimaryKey = id,
                    ColumnName = clnName,
                    NewValue = location,
                    OldValue = string.Empty,
                    Date = DateTime.Now
                };
                // A new SettingsRepository is created just for this write.
                SettingsRepository settingRepo = new SettingsRepository();
                settingRepo.AddAuditLogs(auditLog);
            }
            catch (Exception ex)
            {
                Logger.LogError("Error during updating audit log while download of image", ex);
            }
        }

        /// <summary>
        /// Compares the current Image with its snapshot and, if they differ, asks whether to keep
        /// the changes.
        /// </summary>
        private void SaveImageChanges()
        {
            if (Image != null)
            {
                if (annotator != null)
                {
                    // Stops the view's player, then pulls the annotations from the canvas so that
                    // drawings made since the last save count in the comparison.
                    annotator.PerformAction("stopVideoPlaying", null);
                    Image.ArrowAnnotation = annotator.GetArrowDetails();
                    Image.TextAnnotation = annotator.GetTextDetails();
                    Image.EllipseAnnotation = annotator.GetEllipseDetails();
                }

                if ((oldImageToEdit != null) && !this.Image.Equals(this.oldImageToEdit))
                {
                    // Yes saves the edits as a new copy and retakes the snapshot. No reverts
                    // brightness, contrast, sharpness, report flag and enhance level from the
                    // snapshot and refreshes the list view.
                    if (DesktopAlertHelper.ShowRadConfirmWindow(Localizer.GetText("UNSAVED_DATA"), "Yes", "No") == (int)CustomDialogResult.OkOrYes)
                    {
                        SaveEditedImage();
                        oldImageToEdit = Image.Clone();
                    }
                    else
                    {
                        Image.Brightness = oldImageToEdit.Brightness;
                        Image.Contrast = oldImageToEdit.Contrast;
                        Image.Sharpness = oldImageToEdit.Sharpness;
                        Image.AddInReport = oldImageToEdit.AddInReport;
                        Image.ImgEnhanceLevel = oldImageToEdit.ImgEnhanceLevel;
                        this.OnPropertyChanged("Image");
                        this.OnPropertyChanged("Images");
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            CollectionViewSource.GetDefaultView(Images).Refresh();
                        }), System.Array.Empty<object>());
                    }
                }
            }
        }

        /// <summary>
        /// Moves the display to another image.
        /// </summary>
        private void SwitchImage(ImageDetails img)
        {
            try
            {
                // Closes panels, playback and labels before the null check, so a null image still
                // resets the screen.
                CloseAllOpenEditOperations();
                if (img == null)
                {
                    return;
                }
                // Runs while Image is still the outgoing image, so the unsaved-edit prompt refers
                // to it. The Display methods below then replace Image.
                SaveImageChanges();
                IsSelected = true;
                // Writes the backing field and raises the change by hand.
                laterality = img.Laterality;
                OnPropertyChanged("Laterality");
                TextCaptureMode = ImageUtil.SetCaptureModeText(img.OperatingMode, img.ImageCaptureMode, img.Imagefocus);
                // In grid view only the laterality and caption change; nothing is drawn.
                if (IsListView)
                {
                    if (img.IsVideo)
                    {
                        IsVideo = true;
                        TextCaptureMode = string.Empty;
                        SelectedVideo = img;
                        DisplayVideoIcon(img);
                    }
                    else
                    {
                        IsVideo = false;
                        DisplaySingleImage(img);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error in ReviewScreen SwitchImage", ex);
            }
        }

        /// <summary>
        /// Brings the screen to a neutral state before another image is shown: panels closed,
        /// playback stopped, pan off, magnifier off, labels hidden.
        /// </summary>
        private void CloseAllOpenEditOperations()
        {
            annotator?.ResetImageView();
            ShowBcsTools = false;
            ShowDryEyeToolbar = false;
            ShowToolbar = false;
            ShowReportFormat = false;
            NhdShowReportTemplate = false;
            DeleteVisibility = true;
            PlayPauseBtnVisiblity = false;
            // Ends any Emgu playback loop and hides its trackbar.
            StopLliVideo();
            SelectTool("disablepan");
            // Cleared here; SwitchImage sets it again for video entries.
            SelectedVideo = null;
            // Re-arms the multi-selection alert.
            multipleImageSelect = true;
            ShowandHideMagnifier = false;
            ShowEnhanceLevels = false;
            TextResolution = string.Empty;

            BcsEditsVisiblity = false;
            EnhanceEditsVisibility = false;
            AnnotationEditsVisibility = false;
            EditTextVisibility = false;
        }
        /// <summary>
        /// Shows a video entry: normal layout, play button, Image and snapshot set to it, then the
        /// video is loaded in the view. Canvas children are removed only once the UI has loaded.
        /// </summary>
        private void DisplayVideoIcon(ImageDetails img)
        {
            try
            {
                if (hasUIloaded)
                {
                    annotator?.ClearAllCanvasChildren();
                }
                ZoomColumn = 1;
                ZoomColumnSpan = 1;
                FullViewVisible = true;
                PlayPauseBtnVisiblity = true;
                vfname = img.VideoPath;
                Image = img;
                oldImageToEdit = img.Clone();
                StartVideoPlaying();
            }
            catch (Exception)
            {
                Logger.LogError("Error in Review, DisplayVideo");
            }
        }
        /// <summary>
        /// Shows a still, sizing the buffers for its resolution first.
        /// </summary>
        private void DisplaySingleImage(ImageDetails img)
        {
            CanvasVisibility = true;
            ShowandHideVisible = false;
            InitImageBufferSize(img.ImgResolution);
            // An ImageEditType marks a saved edited copy, whose file already holds the edits, so
            // it is shown as stored along with labels. Originals are rebuilt from their stored
            // values instead.
            if (!img.ImageEditType.HasValue)
            {
                DisplayImageAndEditsFromDb(img);
            }
            else
            {
                DisplayEditedImage(img);
            }
        }
        /// <summary>
        /// Shows an original image with its stored slider values and annotations reapplied.
        /// </summary>
        private void DisplayImageAndEditsFromDb(ImageDetails img)
        {
            // True when all three values are 0, meaning the file can be shown as it is; otherwise
            // the values are recomputed on top of it.
            bool isInvertImageJob = img.Brightness == 0 && img.Contrast == 0 && img.Sharpness == 0;
            // Image is set before processing because the Standard player path reads
            // Image.FilePath.
            Image = img;
            ProcessBrightnessAndContrast(isInvertImageJob, img);
            if (hasUIloaded)
            {
                annotator?.ClearAllCanvasChildren();
                // Annotations are reloaded from the repository on each display, replacing the
                // lists held in memory.
                img.ArrowAnnotation = reviewRepo.GetArrows(img.ImageId);
                img.EllipseAnnotation = reviewRepo.GetEllipses(img.ImageId);
                img.TextAnnotation = reviewRepo.GetTexts(img.ImageId);
                DrawAnnotations(img);
            }
            Image = img;
            // The snapshot is taken after the annotations are loaded, so the stored ones do not
            // count as unsaved.
            oldImageToEdit = img.Clone();

            // Neo normal images also get the resolution label and their stored enhance level.
            if (ImageBuffers.PlayerType == Trinethra.Util.Products.Neo && Image.OperatingMode == ImageTypes.Normal)
            {
                SetResolutionText(Image);
                ProcessEnhance(Image);
            }
        }
        /// <summary>
        /// Shows a saved edited copy as stored, with labels for the kind of edit.
        /// </summary>
        private void DisplayEditedImage(ImageDetails img)
        {
            DisplayImageEditsValues(img);
            Image = img;
            oldImageToEdit = img.Clone();

            if (ImageBuffers.PlayerType == Trinethra.Util.Products.Neo && Image.OperatingMode == ImageTypes.Normal)
            {
                SetResolutionText(Image);
            }
            ShowImage();
        }
        /// <summary>
        /// Sets the edit labels from the stored values. Example: brightness 10, contrast 0,
        /// sharpness 0 and enhance 0 turn the brightness label on and the enhance label off. The
        /// annotation label depends only on ImageEditType being 1.
        /// </summary>
        private void DisplayImageEditsValues(ImageDetails img)
        {
            EditTextVisibility = true;
            if ((img.Brightness != 0 || img.Contrast != 0 || img.Sharpness != 0) && img.ImgEnhanceLevel == 0)
            {
                BcsEditsVisiblity = true;
            }
            else
            {
                BcsEditsVisiblity = false;
            }
            if ((img.Brightness == 0 || img.Contrast == 0 || img.Sharpness == 0) && img.ImgEnhanceLevel != 0)
            {
                EnhanceEditsVisibility = true;
            }
            else
            {
                EnhanceEditsVisibility = false;
            }
            if (img.ImageEditType == 1)
            {
                AnnotationEditsVisibility = true;
            }
            else
            {
                AnnotationEditsVisibility = false;
            }
        }
        /// <summary>
        /// Draws text boxes, then ellipses, then arrows; null or empty lists are skipped.
        /// </summary>
        private void DrawAnnotations(ImageDetails image)
        {
            if (image != null)
            {
                if (image.TextAnnotation != null && image.TextAnnotation.Count > 0)
                {
                    annotator.DrawTextBoxes(image.TextAnnotation);
                }

                if (image.EllipseAnnotation != null && image.EllipseAnnotation.Count > 0)
                {
                    annotator.DrawEllipses(image.EllipseAnnotation);
                }

                if (image.ArrowAnnotation != null && image.ArrowAnnotation.Count > 0)
                {
                    annotator.DrawArrows(image.ArrowAnnotation);
                }
            }
        }

        //FA FFA LLI DryEye Video control section
        private void DryEyeVideoStart()
        {
            try
            {
                // Starting while already playing does nothing. Otherwise a new capture is opened,
                // the frame count and fps are read, and the trackbar maximum is set in whole
                // seconds. Example: 250 frames at 25 fps gives 10.
                if (!IsPlaying)
                {
                    capture = new Emgu.CV.VideoCapture(vfname);
                    TotalFrames = Convert.ToInt32(capture.Get(Emgu.CV.CvEnum.CapProp.FrameCount));
                    FPS = Convert.ToInt32(capture.Get(Emgu.CV.CvEnum.CapProp.Fps));
                    IsPlaying = true;
                    CurrentFrame = new Emgu.CV.Mat();
                    // The integer division happens before rounding, so 260 frames at 25 fps give
                    // 10, not 10.4.
                    maxDuration = (int)Math.Round((double)(TotalFrames / FPS), 2, MidpointRounding.AwayFromZero);
                    DryEyeVideoTracbarMax = maxDuration;
                    ShowDryEyeVidTracbar = true;
                    // Resumes from the frame stored by DryEyeVideoPause; after a stop or the end
                    // of the video, playback starts from frame 0.
                    if (PausedFrameNo > 0)
                    {
                        CurrentFrameNo = PausedFrameNo;
                    }
                    else
                    {
                        CurrentFrameNo = 0;
                    }
                    if (capture != null)
                    {
                        IsPlaying = true;
                        PlayVideo(); 
                    }
                    else
                    {
                        IsPlaying = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.ToString());
            }
        }




        /// <summary>
        /// Parses the FA timer text from the metadata into milliseconds and also stores it in
        /// FaStartTimeInMs. Example: "00:09-00:27" is split on '-' and "00:09" is parsed as mm:ss,
        /// giving a TimeOfDay of 9000 ms. The return comes during the first pass of the loop, so
        /// only the first part is used. Parse errors return -1.
        /// </summary>
        private int getTimeSpan(string timespan)
        {
            try
            {
                String[] Times = timespan.Trim().Split('-');
                List<DateTime> dateTimes = new List<DateTime>();
                foreach (string time in Times)
                {
                    // Null characters are removed and trailing space trimmed before parsing, since
                    // metadata text can carry null padding.
                    dateTimes.Add(DateTime.ParseExact(time.Replace("\0", string.Empty).TrimEnd(), "mm:ss", null));
                    FaStartTimeInMs = dateTimes[0].TimeOfDay.TotalMilliseconds;
                    return Convert.ToInt32(FaStartTimeInMs);
                }

                FaStartTimeInMs = dateTimes[0].TimeOfDay.TotalMilliseconds;
                TimeSpan gtime = dateTimes[1] - dateTimes[0];
                return (int)gtime.TotalMilliseconds;
            }
            //00:09-00:27
            catch (Exception ex)
            {
                Logger.LogError("Error during getTimeSpan", ex);
                return -1;
            }
        }

        /// <summary>
        /// Returns the seconds between the two times of a "start-stop" text. Example: "00:09-00:27"
        /// gives 18. It needs both parts, and it has no catch of its own, so parse and index errors
        /// reach the caller.
        /// </summary>
        private int getFATimer_StartStop_Time(string timespan)
        {
            String[] Times = timespan.Trim().Split('-');
            List<DateTime> dateTimes = new List<DateTime>();
            foreach (string time in Times)
            {
                dateTimes.Add(DateTime.ParseExact(time.Replace("\0", string.Empty).TrimEnd(), "mm:ss", null));
            }

            TimeSpan gtime = dateTimes[1] - dateTimes[0];
            return (int)gtime.TotalSeconds;
        }
        /// <summary>
        /// Reads the metadata text of the image file with MetadataExtractor, taking the first Exif
        /// SubIFD directory.
        /// </summary>
        private string ReadExifData(ImageDetails imgDetails, int exifCode)
        {
            try
            {
                var subIfdDirectory = ImageMetadataReader.ReadMetadata(imgDetails.FilePath).OfType<ExifSubIfdDirectory>().FirstOrDefault();

                string comment = "";
                if (subIfdDirectory != null)
                {
                    // The raw tag bytes begin with an 8-byte header naming the text encoding; the
                    // rest is the text itself.
                    byte[] userCommentRaw = subIfdDirectory.GetByteArray(37510);
                    if (userCommentRaw != null)
                    {
                        // Example: a header of "ASCII" followed by three null bytes becomes
                        // "ASCII" after trimming. An unknown header returns a fixed sentence,
                        // which getTimeSpan then fails to parse, so ComputeFATime returns null.
                        string headerText = Encoding.ASCII.GetString(userCommentRaw, 0, 8).TrimEnd('\0');
                        if (headerText.StartsWith("ASCII"))
                        {
                            comment = Encoding.ASCII.GetString(userCommentRaw, 8, userCommentRaw.Length - 8).TrimEnd('\0');
                        }
                        else if (headerText.StartsWith("UNICODE"))
                        {
                            // "UNICODE" text is decoded as big-endian UTF-16.
                            comment = Encoding.BigEndianUnicode.GetString(userCommentRaw, 8, userCommentRaw.Length - 8).TrimEnd('\0');
                        }
                        else if (headerText.StartsWith("JIS"))
                        {
                            comment = Encoding.GetEncoding("Shift_JIS").GetString(userCommentRaw, 8, userCommentRaw.Length - 8).TrimEnd('\0');
                        }
                        else
                        {
                            comment = "Unknown encoding or no comment available.";
                        }
                    }
                    else
                    {
                        Logger.LogInfo("User Comment tag is empty or not found.");
                    }
                }
                else
                {
                    Logger.LogInfo("ExifSubIfdDirectory not found.");
                }
                // A missing directory or tag returns an empty string, which ComputeFATime treats
                // as no timer available.
                return comment.Trim();
            }
            catch (Exception ex)
            {
                Logger.LogError("unable to read fa video timestamp", ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Shows frames from CurrentFrameNo onward until IsPlaying is cleared or the last frame is
        /// reached. Awaiting Task.Delay between frames keeps the dispatcher free, and the loop
        /// continues on the calling context.
        /// </summary>
        private async void PlayVideo()
        {
            if (capture == null)
            {
                return;
            }
            try
            {
                currentDuration = 0;
                while (IsPlaying && (CurrentFrameNo < TotalFrames))
                {
                    // Seeks on every pass, so a resume or a changed CurrentFrameNo takes effect at
                    // once.
                    capture.Set(Emgu.CV.CvEnum.CapProp.PosFrames, CurrentFrameNo);
                    CurrentFrame = capture.QueryFrame();
                    playerData.Lock();
                    // Copies width × height × 3 bytes from the frame, which requires the frame to
                    // be at least the capture size with three bytes per pixel. Lock, dirty
                    // rectangle and Unlock make WPF pick up the new pixels.
                    CopyMemory(playerData.BackBuffer, CurrentFrame.DataPointer, (uint)(ImageBuffers.CaptureWidth * ImageBuffers.CaptureHeight * 3));
                    playerData.AddDirtyRect(new System.Windows.Int32Rect(0, 0, ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight));
                    playerData.Unlock();
                    CurrentFrameNo++;
                    // Whole seconds: at 25 fps, frame 60 gives 2.
                    currentDuration = CurrentFrameNo / FPS;
                    DryEyeVideoTracbarValue = currentDuration;
                    CurrentTime = string.Format("{0:D2}/{1:D2}", currentDuration, maxDuration);
                    // The delay is 500 / (FPS × 2) ms, for example 10 ms at 25 fps. Integer
                    // division makes it 0 above 250 fps.
                    await Task.Delay(500 / (FPS * 2));
                }

                // After reaching the end, the counters and trackbar reset for the next start. A
                // pause leaves them where they are, with the resume position held in
                // PausedFrameNo.
                if (currentDuration == maxDuration)
                {
                    CurrentTime = string.Format("{0:D2}/{1:D2}", 0, maxDuration);
                    IsPlaying = false;
                    CurrentFrameNo = 0;
                    PausedFrameNo = 0;
                    DryEyeVideoTracbarValue = 0;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error Playing video", ex);
            }

        }

        /// <summary>
        /// Stops the loop and remembers the frame to resume from.
        /// </summary>
        private void DryEyeVideoPause()
        {
            IsPlaying = false;
            PausedFrameNo = CurrentFrameNo;
        }
        /// <summary>
        /// Stops the loop and forgets the position, so the next start begins at frame 0; the
        /// trackbar is hidden.
        /// </summary>
        private void StopLliVideo()
        {
            IsPlaying = false;
            CurrentFrameNo = 0;
            PausedFrameNo = 0;
            ShowDryEyeVidTracbar = false;
        }
        //FA FFA LLI DryEye Video control section

        #region Navigation

        private void GoLive()
        {
            try
            {
                // Ends the Emgu playback loop before leaving the screen.
                if (this.IsPlaying)
                {
                    this.IsPlaying = false;
                }
                SaveImageChanges();
                // Drops the first entry of the page stack before switching to live preview.
                PageTurner.PageStack.RemoveAt(0);
                PageTurner.ChangePage(Trinethra.Base.Pages.LivePreview, Data);
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while Navigating to Live screen from Review screen", ex);
            }
        }

        private void GoToCompare()
        {
            try
            {
                SaveImageChanges();
                // Writes the current image's visit and id into the patient record, so that the
                // target screen, and ReviewLoaded on return, start from that image. The other
                // navigation methods do the same.
                patient.LatestVisitId = Image.VisitId;
                patient.LatestImageId = Image.ImageId;
                PageTurner.ChangePage(Trinethra.Base.Pages.CompareImages, Data);
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while Navigating to Compare screen from Review screen", ex);
            }
        }

        private void GoToGlaucoma()
        {
            // Without this license nothing happens, not even the unsaved-edit prompt.
            if (!Licenser.IsFeatureActive("IT")) { return; }

            try
            {
                SaveImageChanges();
                // Checks the whole visit in the repository, not the filtered list, for at least
                // one non-deleted fundus-type image before navigating.
                IEnumerable<ImageDetails> readyImages = new ObservableCollection<ImageDetails>
                 (reviewRepo.GetAllImageDetails(patient.LatestVisitId).Where(i => (i.OperatingMode == ImageTypes.Normal || i.OperatingMode == ImageTypes.DefaultBitPlane || i.OperatingMode == ImageTypes.DefaultBitPlaneStopped || i.OperatingMode == ImageTypes.DICMWindowStopped) && i.IsDeleted == false));
                if (readyImages.Count() == 0)
                {
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("NO_IMAGES_FOUND"),
                      string.Empty);
                }
                else
                {
                    patient.LatestVisitId = Image.VisitId;
                    patient.LatestImageId = Image.ImageId;
                    PageTurner.ChangePage(Trinethra.Base.Pages.AGA, Data);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while Navigating to GlaucomaAnalyser screen from Review screen", ex);
            }
        }

        private void GoToLesion()
        {
            try
            {
                if (!Licenser.IsFeatureActive("IT")) { return; }

                SaveImageChanges();
                IEnumerable<ImageDetails> readyImages = new ObservableCollection<ImageDetails>
                  (reviewRepo.GetAllImageDetails(patient.LatestVisitId).Where(i => (i.OperatingMode == ImageTypes.Normal || i.OperatingMode == ImageTypes.DefaultBitPlane || i.OperatingMode == ImageTypes.DefaultBitPlaneStopped || i.OperatingMode == ImageTypes.DICMWindowStopped) && i.IsDeleted == false));
                if (readyImages.Count() == 0)
                {
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("NO_IMAGES_FOUND"),
                      string.Empty);
                }
                else
                {
                    patient.LatestVisitId = Image.VisitId;
                    patient.LatestImageId = Image.ImageId;
                    PageTurner.ChangePage(Trinethra.Base.Pages.LMA, Data);
                }

            }
            catch (Exception ex)
            {
                Logger.LogError("Error while Navigating to LesionMarker Screen from Review screen", ex);
            }

        }

        private void GoToOpacity()
        {
            try
            {
                if (!Licenser.IsFeatureActive("IT")) { return; }

                SaveImageChanges();
                // The opacity screen needs at least one non-deleted image in Jpeg operating mode.
                IEnumerable<ImageDetails> readyImages = new ObservableCollection<ImageDetails>
                     (reviewRepo.GetAllImageDetails(patient.LatestVisitId).Where(i => i.OperatingMode == ImageTypes.Jpeg && i.IsDeleted == false));
                if (readyImages.Count() == 0)
                {
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("NO_IMAGES_FOUND"),
                      string.Empty);
                }
                else
                {
                    patient.LatestVisitId = Image.VisitId;
                    patient.LatestImageId = Image.ImageId;
                    PageTurner.ChangePage(Trinethra.Base.Pages.OpacityDetection, Data);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while Navigating to OpacityDetection screen from Review screen", ex);
            }
        }

        private void GoToMosaic()
        {
            try
            {
                // Without the montage license the command does nothing.
                if (!montageLicense) { return; }
                SaveImageChanges();
                patient.LatestVisitId = Image.VisitId;
                patient.LatestImageId = Image.ImageId;
                PageTurner.ChangePage(Trinethra.Base.Pages.Mosaic, Data);
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while Navigating to Mosaic screen from Review screen", ex);
            }
        }

        /// <summary>
        /// Every branch first handles unsaved edits and records the current image in the patient
        /// record. "dryeyetools" toggles the dry-eye toolbar and closes the other panels; the
        /// remaining names switch screens, and unknown names do nothing more.
        /// </summary>
        public void SelectDryEyeTools(string tool)
        {
            if (!Licenser.IsFeatureActive("IT")) { return; }

            SaveImageChanges();
            patient.LatestVisitId = Image.VisitId;
            patient.LatestImageId = Image.ImageId;

            switch (tool)
            {
                case "dryeyetools":
                    ShowDryEyeToolbar = !ShowDryEyeToolbar;
                    ShowBcsTools = false;
                    ShowToolbar = false;
                    ShowReportFormat = false;
                    NhdShowReportTemplate = false;
                    break;
                case "lli":
                    PageTurner.ChangePage(Trinethra.Base.Pages.LipidInterference, Data);
                    break;
                case "tearminicus":
                    PageTurner.ChangePage(Trinethra.Base.Pages.TearMeniscus, Data);
                    break;
                case "mieboscore":
                    PageTurner.ChangePage(Trinethra.Base.Pages.MieBo, Data);
                    break;
            }
        }

        private void ExtractVideoFrames()
        {
            try
            {
                // Stops the view's player before leaving; unsaved edits are not checked on this
                // path.
                annotator.PerformAction("stopVideoPlaying", null);
                patient.LatestVisitId = Image.VisitId;
                patient.LatestImageId = Image.ImageId;
                PageTurner.ChangePage(Trinethra.Base.Pages.ExtractVideoFrames, Data);
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while Navigating to ExtractVideoFrames screen from Review screen", ex);
            }
        }
        private void LoadUploadImages()
        {
            try
            {
                SaveImageChanges();
                patient.LatestVisitId = Image.VisitId;
                patient.LatestImageId = Image.ImageId;
                PageTurner.ChangePage(Trinethra.Base.Pages.UploadImages, Data);
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while navigating to UploadImages screen from Review screen", ex);
            }
        }
        #endregion Navigation

        /// <summary>
        /// Opens the annotation toolbar or picks a drawing tool.
        /// </summary>
        public void AnnotateImage(string tool)
        {
            SelectTool("disablepan");
            // Only copies saved as annotation edits are blocked. Brightness or enhancement copies
            // may still be annotated, which matches isImageCanvasHasEdits letting those copies be
            // saved when annotations exist.
            if (Image.ImageEditType != null)
            {
                if (Image.ImageEditType == EditTypeAnnotations)
                {
                    DisplayImageEditNotification();
                    return;
                }
            }

            switch (tool)
            {
                case "annotation":
                    ShowToolbar = !ShowToolbar;
                    ShowBcsTools = false;
                    ShowDryEyeToolbar = false;
                    ShowandHideVisible = false;
                    CanvasVisibility = true;
                    ShowReportFormat = false;
                    NhdShowReportTemplate = false;
                    ShowandHideMagnifier = false;
                    ShowEnhanceLevels = false;
                    break;
                case "ellipse":
                case "arrow":
                case "text":
                    ShowandHideVisible = false;
                    CanvasVisibility = true;
                    ShowandHideMagnifier = false;
                    break;
            }
            SelectedTool = tool;
            annotator?.SelectionTool(tool);
        }

        /// <summary>
        /// Opens the brightness/contrast/sharpness panel. Any saved edited copy is blocked with a
        /// notice.
        /// </summary>
        private void ProcessImage(string tool)
        {
            if (Image.ImageEditType != null)
            {
                DisplayImageEditNotification();
                return;
            }

            if (tool == "bcs")
            {
                // If the image is enhanced and the user declines the reset, ShowBcsTools is set
                // true so that the toggle below closes the panel. If the user accepts, or the
                // image was not enhanced, the panel simply toggles.
                if (image.ImgEnhanceLevel != 0 && !ResetForEnhance())
                {
                    ShowBcsTools = true;
                }
                ShowBcsTools = !ShowBcsTools;
                ShowDryEyeToolbar = false;
                ShowToolbar = false;
                ShowandHideVisible = false;
                CanvasVisibility = true;
                ShowReportFormat = false;
                NhdShowReportTemplate = false;
                ShowandHideMagnifier = false;
                ShowEnhanceLevels = false;
            }
            SelectedTool = tool;
            annotator?.SelectionTool(tool);
        }
        private void DisplayImageEditNotification()
        {
            DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("IMAGE_EDITED"), string.Empty);
        }
        /// <summary>
        /// Stores what the canvas shows as a new edited image of the latest visit, then clears the
        /// edits on the source.
        /// </summary>
        private void SaveEditedImage()
        {
            try
            {
                // Nothing is saved unless isImageCanvasHasEdits reports edits.
                if (!isImageCanvasHasEdits())
                {
                    return;
                }
                // The annotator renders the edited pixels at the image's resolution.
                Bitmap editedImage = annotator.GetEditedImage(Image.ImgResolution);
                Image tn = ImageUtil.GetThumbnail(editedImage, ImageBuffers.TnHeight, ImageBuffers.TnWidth);
                // All values are read from the source while its edits are still in place;
                // GetImageEditType also runs here, before ClearEdits wipes them.
                ImageDetails img = new ImageDetails

                {
                    VisitId = this.patient.LatestVisitId,
                    FilePath = patient.LatestVisitPath,
                    Laterality = image.Laterality,
                    OperatingMode = image.OperatingMode,
                    ImageCaptureMode = image.ImageCaptureMode,
                    Imagefocus = image.Imagefocus,
                    Format = System.Drawing.Imaging.ImageFormat.Jpeg,
                    Image = editedImage,
                    Tn = tn,
                    IsEdited = true,
                    IsVideo = false,
                    VideoPath = null,
                    DeviceID = image.DeviceID,
                    Thumbnail = null,
                    Brightness = image.Brightness,
                    Contrast = image.Contrast,
                    Sharpness = image.Sharpness,
                    MaskXPos = image.MaskXPos,
                    MaskYPos = image.MaskYPos,
                    ImgResolution = image.ImgResolution,
                    ImgEnhanceLevel = image.ImgEnhanceLevel,
                    IsIR = image.IsIR,
                    ImageEditType = GetImageEditType(),
                    OriginalImageID = image.ImageId,
                };
                ImageDetails retrivedData = imageRepo.Add(img);
                // Resets the source image's edit values and stores that state, so the source goes
                // back to unedited once the copy exists.
                ClearEdits();
                // Writes metadata into the new file using the stored record's path, laterality and
                // format.
                ImageUtil.AddExifDataForImage(retrivedData.Image, retrivedData.FilePath, retrivedData.Laterality, retrivedData.Format);
                // With DICOM auto upload on, the new copy is converted and spooled on a worker
                // thread.
                if (retrivedData.ImageId > 0 && dicomStoreData != null && dicomStoreData.DicomAutoUpload)
                {
                    Task.Run(() =>
                    {
                        dicomHelper.CreateDcmAndAddImagesToSpooler(patient, retrivedData, UploadStatusType.Pending, UploadStatusType.NeedToUpload);
                    });
                }
                // The list reloads with the All filter on the UI thread, so the new copy appears
                // in it.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    SelectedFilterItem(ImageFilter.All);
                }), System.Array.Empty<object>());
                if (retrivedData != null)
                {
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("DATA_SAVED"), string.Empty);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error saving edited image to db", ex);
            }
        }

        /// <summary>
        /// Fills the four flags read by isImageCanvasHasEdits from the canvas and the slider
        /// values.
        /// </summary>
        private void GetImageEdits()
        {
            if (annotator != null)
            {
                Image.ArrowAnnotation = annotator.GetArrowDetails();
                Image.TextAnnotation = annotator.GetTextDetails();
                Image.EllipseAnnotation = annotator.GetEllipseDetails();
            }

            annotations = Image.TextAnnotation.Count == 0 &&
                          Image.ArrowAnnotation.Count == 0 &&
                          Image.EllipseAnnotation.Count == 0 ? false : true;

            bcs = Image.Brightness == 0 && Image.Contrast == 0 && Image.Sharpness == 0 ? false : true;
            enhance = Image.ImgEnhanceLevel == 0 ? false : true;

            // Edit types 4 to 9 count as analysed.
            analysed = Image.ImageEditType.HasValue && Image.ImageEditType.Value >= 4 && Image.ImageEditType.Value <= 9;
        }

        /// <summary>
        /// Flags written by GetImageEdits and read by isImageCanvasHasEdits.
        /// </summary>
        bool analysed = false;
        bool annotations = false;
        bool bcs = false;
        bool enhance = false;
        /// <summary>
        /// Decides whether there is anything new worth saving. Analysed copies, images with no
        /// edits and annotation copies give false. Brightness or enhancement copies give true only
        /// when annotations are present, and originals with any edit give true. Example: an
        /// original with brightness 5 gives true; a type-2 copy with one new arrow gives true.
        /// </summary>
        private bool isImageCanvasHasEdits()
        {
            GetImageEdits();
            if (analysed == true)
            {
                return false;
            }
            if (bcs == false && enhance == false && annotations == false)
            {
                return false;
            }
            if (image.ImageEditType != null && image.ImageEditType == EditTypeAnnotations)
            {
                return false;
            }
            if (image.ImageEditType != null && (image.ImageEditType == EditTypeBcs || image.ImageEditType == EditTypeEnhancement)) // leave annotations 
            {
                if (annotations == true)
                {
                    return true;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Classifies the edits. Any annotation gives type 1. Slider values without enhancement
        /// give 2. Enhancement alone gives 3. Example: brightness 5 together with enhance level 2
        /// and no annotations gives null.
        /// </summary>
        private int? GetImageEditType()
        {
            if (annotator != null)
            {
                Image.ArrowAnnotation = annotator.GetArrowDetails();
                Image.TextAnnotation = annotator.GetTextDetails();
                Image.EllipseAnnotation = annotator.GetEllipseDetails();
            }

            if (Image.TextAnnotation.Count > 0 || Image.ArrowAnnotation.Count > 0 || Image.EllipseAnnotation.Count > 0)
            {
                return EditTypeAnnotations;
            }
            else if ((Image.Brightness != 0 || Image.Contrast != 0 || Image.Sharpness != 0) && (image.ImgEnhanceLevel == 0 && image.TextAnnotation.Count == 0 && image.ArrowAnnotation.Count == 0 && image.EllipseAnnotation.Count == 0))
            {
                return EditTypeBcs;
            }
            else if (Image.Brightness == 0 && Image.Contrast == 0 && Image.Sharpness == 0 && Image.ImgEnhanceLevel != 0 && Image.TextAnnotation.Count == 0 && Image.ArrowAnnotation.Count == 0 && Image.EllipseAnnotation.Count == 0)
            {
                return EditTypeEnhancement;
            }
            return null;
        }
        /// <summary>
        /// For originals, clears and stores the edits, drops the report flag, redraws from disk and
        /// restores the row index. For saved copies, only the canvas and annotator view are reset,
        /// and the stored values remain.
        /// </summary>
        private void ResetReviewScreen()
        {
            if (!image.ImageEditType.HasValue)
            {
                // The index is saved first and reapplied after the list refresh.
                int index = imageIndex;
                ClearEdits();
                image.AddInReport = false;
                this.OnPropertyChanged("Image");
                ShowImage();
                CollectionViewSource.GetDefaultView(Images).Refresh();
                SelectedItemIndex = index;
            }
            else
            {
                annotator.ClearAllAnnotations();
                annotator.Reset();
            }
        }

        /// <summary>
        /// Clears the annotator and every edit value of the current image, sets its annotation
        /// lists to null, retakes the snapshot and stores the unedited state. It requires the
        /// annotator.
        /// </summary>
        private void ClearEdits()
        {
            annotator.ClearAllAnnotations();
            annotator.Reset();
            image.Brightness = 0;
            image.Contrast = 0;
            image.Sharpness = 0;
            image.ImgEnhanceLevel = 0;
            ImageEnhanceLevel = 0;
            image.EllipseAnnotation = null;
            image.ArrowAnnotation = null;
            image.TextAnnotation = null;
            image.IsEdited = false;
            oldImageToEdit = this.Image.Clone();
            reviewRepo.UpdateImageEditState(Image, false, "review");
        }

        /// <summary>
        /// Writes the canvas annotations and the edit state of the current image to the repository,
        /// then redraws the canvas from the stored copies.
        /// </summary>
        private void SaveVisitInformation()
        {
            try
            {
                // Each list is cleared and replaced by the canvas version; the repository is
                // updated only for non-empty lists.
                Image.TextAnnotation?.Clear();
                Image.TextAnnotation = annotator.GetTextDetails();
                if (Image.TextAnnotation.Any())
                {
                    reviewRepo.UpdateTexts(Image);
                }

                Image.EllipseAnnotation?.Clear();
                Image.EllipseAnnotation = annotator.GetEllipseDetails();
                if (Image.EllipseAnnotation.Any())
                {
                    reviewRepo.UpdateEllipses(Image);
                }

                Image.ArrowAnnotation?.Clear();
                Image.ArrowAnnotation = annotator.GetArrowDetails();
                if (Image.ArrowAnnotation.Any())
                {
                    reviewRepo.UpdateArrows(Image);
                }

                Image.Laterality = Laterality;
                // IsEdited becomes false only when nothing is left: no annotations, zero slider
                // and enhance values, no cup or disc points, no pupil region size and no lesions.
                if (Image.TextAnnotation.Count <= 0 && Image.ArrowAnnotation.Count <= 0 && Image.EllipseAnnotation.Count <= 0 &&
                    Image.Brightness == 0 && Image.Contrast <= 0 && Image.Sharpness <= 0 && Image.ImgEnhanceLevel <= 0 &&
                    !(Image.CdrInfo?.CupPoints?.Count > 0) && !(Image.CdrInfo?.DiscPoints?.Count > 0) &&
                    !(Image.PupilROI?.Height > 0) && !(Image.PupilROI?.Width > 0) &&
                    !(Image.LesionInfo?.Count > 0))
                {
                    Image.IsEdited = false;
                }
                else
                {
                    Image.IsEdited = true;
                }

                reviewRepo.Update(Image);
                // After the update, the canvas is cleared and redrawn from the repository, so the
                // shapes on screen match the stored ones.
                annotator.ClearAllCanvasChildren();

                Image.ArrowAnnotation = reviewRepo.GetArrows(Image.ImageId);
                if (Image.ArrowAnnotation.Any())
                {
                    annotator.DrawArrows(Image.ArrowAnnotation);
                }

                Image.EllipseAnnotation = reviewRepo.GetEllipses(Image.ImageId);
                if (Image.EllipseAnnotation.Any())
                {
                    annotator.DrawEllipses(Image.EllipseAnnotation);
                }

                Image.TextAnnotation = reviewRepo.GetTexts(Image.ImageId);
                if (Image.TextAnnotation.Any())
                {
                    annotator.DrawTextBoxes(Image.TextAnnotation);
                }

                this.OnPropertyChanged("Image");
                DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("DATA_SAVED"), string.Empty);
                oldImageToEdit = Image.Clone();
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    CollectionViewSource.GetDefaultView(Images).Refresh();
                }), System.Array.Empty<object>());
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while saving visit information", ex);
            }
        }

        private void SelectionChanges()
        {
            // GetSelectedImages already assigns SelectedImages, so the setter's logic runs twice
            // here.
            SelectedImages = GetSelectedImages(Images);
        }

        /// <summary>
        /// Collects the ticked, non-deleted rows with the newest ImageId first. The result is
        /// assigned through the SelectedImages setter, which updates visibility and the alert, and
        /// the same list is returned.
        /// </summary>
        private IList<ImageDetails> GetSelectedImages(IList<ImageDetails> imagesCaptured)
        {
            SelectedImages = new ObservableCollection<ImageDetails>(imagesCaptured.Where(i => i.IsSelected && !i.IsDeleted)
                                        .OrderByDescending(i => i.ImageId));

            return this.SelectedImages;
        }

        /// <summary>
        /// Deletes the ticked images after a confirmation that states their count.
        /// </summary>
        private async void DeleteSlectedImages()
        {
            try
            {
                ShowBcsTools = false;
                ShowDryEyeToolbar = false;
                ShowToolbar = false;
                ShowReportFormat = false;
                NhdShowReportTemplate = false;
                ShowEnhanceLevels = false;

                SelectedImages = GetSelectedImages(Images);
                if (SelectedImages.Count == 0)
                {
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("NO_IMAGES_FOUND"),
                        string.Empty);
                }
                else
                {
                    if (DesktopAlertHelper.ShowRadConfirmWindow(Localizer.GetText("DIALOG_DELETIONCONFIRMATION") + " " +
                        SelectedImages.Count.ToString() + " " + Localizer.GetText("IMAGE_S"), "Yes", "No") == (int)CustomDialogResult.OkOrYes)
                    {
                        Mouse.OverrideCursor = Cursors.Wait;
                        // All records are removed before any file is touched.
                        foreach (var image in SelectedImages)
                        {
                            this.reviewRepo.Remove(image);
                        }
                        foreach (var item in SelectedImages)
                        {
                            Logger.LogInfo($"delete of image started");
                            // Image files are deleted one after another. A video's file is awaited
                            // for at most 6 seconds through WhenAny; after a timeout the delete
                            // task keeps running in the background and the loop moves on.
                            await DeleteFilesFromDiskAsync(item.FilePath);
                            if (item.IsVideo == true)
                            {
                                Logger.LogInfo($"delete of video started");
                                var deleteTask = DeleteFilesFromDiskAsync(item.VideoPath, item.IsVideo);

                                if (await Task.WhenAny(deleteTask, Task.Delay(6000)) != deleteTask)
                                {
                                    Logger.LogError("Delete video operation timed out after 6 seconds");
                                }
                            }
                        }
                        // Reapplies the current filter, which reloads the list and selects its
                        // first row.
                        SelectedFilterItem(this.FilterSelection);
                        Mouse.OverrideCursor = Cursors.Arrow;
                        DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("IMAGE_DELETE"), string.Empty);
                    } 
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error While Deleting Images", ex);
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Deletes a file, retrying while it is locked. A missing file returns at once. For a
        /// video, the view's player unloads it and 1 second passes; for other files, a forced
        /// collection runs on a worker thread to release handles. An IOException is retried up to 3
        /// times, 500 ms apart, while access denied stops at once. Example: locked on attempts 1
        /// and 2, then free on attempt 3, gives a delete after about 1 second of waiting.
        /// </summary>
        private async Task DeleteFilesFromDiskAsync(string filePath, bool isVideo = false)
        {
            try
            {
                if (!File.Exists(filePath))
                    return;

                int maxRetries = 3;
                int retryDelayMs = 500;

                if (isVideo)
                {
                    Logger.LogInfo("Stopping video before delete");

                    await Task.Run(() =>
                    {
                        annotator.PerformAction("unloadVideo", null);
                    });

                    await Task.Delay(1000);
                }
                else
                {

                    await Task.Run(() =>
                    {
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                    });
                }

                for (int attempt = 1; attempt <= maxRetries; attempt++)
                {
                    try
                    {
                        FileInfo fileInfo = new FileInfo(filePath);

                        Logger.LogInfo($"Delete attempt {attempt} of {maxRetries}");
                        fileInfo.Delete();
                        Logger.LogInfo("Deleted success");
                        return;
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        Logger.LogError($"Access denied, cannot delete: {filePath}", ex);
                        return; // no retry
                    }
                    catch (IOException ex)
                    {
                        Logger.LogError($"Attempt {attempt} failed, file may still be locked: {filePath}", ex);

                        if (attempt < maxRetries)
                        {
                            Logger.LogInfo($"Waiting {retryDelayMs}ms before retry...");
                            await Task.Delay(retryDelayMs);
                        }
                        else
                        {
                            Logger.LogError($"All {maxRetries} attempts failed. File could not be deleted: {filePath}", ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError($"Error while deleting file: {filePath}", ex);
            }
        }
        /// <summary>
        /// Called when report marks may have changed. The view is refreshed, and under the Reported
        /// filter the list is rebuilt, because the report flag decides which rows belong in it.
        /// </summary>
        public override void MarkForReportUpdation()
        {
            CollectionViewSource.GetDefaultView(Images).Refresh();
            if (this.FilterSelection == ImageFilter.Reported)
            {
                this.SelectedFilterItem(this.FilterSelection);
            }
        }

        /// <summary>
        /// Rebuilds Images from the repository for the latest visit, always excluding deleted
        /// records, then selects the first row or clears the display when nothing matches.
        /// </summary>
        private void SelectedFilterItem(ImageFilter filter)
        {
            try
            {
                switch (filter)
                {
                    case ImageFilter.All:
                        {
                            Images = new ObservableCollection<ImageDetails>(reviewRepo.GetAllImageDetails(patient.LatestVisitId)
                                                                                     .Where(i => i.IsDeleted == false));
                        }
                        break;
                    case ImageFilter.Left:
                        {
                            Images = new ObservableCollection<ImageDetails>(reviewRepo.GetAllImageDetails(patient.LatestVisitId)
                                                                                      .Where(i => i.Laterality == "L" && i.IsDeleted == false));
                        }
                        break;
                    case ImageFilter.Right:
                        {
                            Images = new ObservableCollection<ImageDetails>(reviewRepo.GetAllImageDetails(patient.LatestVisitId)
                                                                                      .Where(i => i.Laterality == "R" && i.IsDeleted == false));
                        }
                        break;
                    case ImageFilter.Jpeg:
                        {
                            Images = new ObservableCollection<ImageDetails>(reviewRepo.GetAllImageDetails(patient.LatestVisitId)
                                                                                         .Where(i => ((i.OperatingMode == ImageTypes.Jpeg)
                                                                                                     || (i.OperatingMode == ImageTypes.DikomPath)
                                                                                                     || (i.OperatingMode == ImageTypes.TrinethraStudy))
                                                                                         && i.IsDeleted == false));
                        }
                        break;
                    case ImageFilter.Normal:
                        {
                            Images = new ObservableCollection<ImageDetails>(reviewRepo.GetAllImageDetails(patient.LatestVisitId)
                                                                                      .Where(i => ((i.OperatingMode == ImageTypes.Normal) || (i.OperatingMode == ImageTypes.DefaultBitPlane)
                                                                                                  || (i.OperatingMode == ImageTypes.DefaultBitPlaneStopped) || (i.OperatingMode == ImageTypes.DICMWindowStopped))
                                                                                      && i.IsDeleted == false));
                        }
                        break;
                    case ImageFilter.Anterior:
                        {
                            Images = new ObservableCollection<ImageDetails>(reviewRepo.GetAllImageDetails(patient.LatestVisitId)
                                                                                      .Where(i => i.OperatingMode == ImageTypes.Anterior && i.IsDeleted == false));
                        }
                        break;
                    case ImageFilter.Angio:
                        {
                            Images = new ObservableCollection<ImageDetails>(reviewRepo.GetAllImageDetails(patient.LatestVisitId)
                                                                                      .Where(i => i.OperatingMode == ImageTypes.Angio && i.IsDeleted == false));
                        }
                        break;
                    case ImageFilter.FundusVideo:
                        {
                            Images = new ObservableCollection<ImageDetails>(reviewRepo.GetAllImageDetails(patient.LatestVisitId)
                                                                                      .Where(i => i.OperatingMode == ImageTypes.Video && i.IsDeleted == false));
                        }
                        break;
                    case ImageFilter.Reported:
                        {
                            Images = new ObservableCollection<ImageDetails>(reviewRepo.GetAllImageDetails(patient.LatestVisitId)
                                                                                      .Where(i => i.IsDeleted == false && i.AddInReport == true));
                        }
                        break;
                    case ImageFilter.DefaultImages:
                        {
                            Images = new ObservableCollection<ImageDetails>(reviewRepo.GetAllImageDetails(patient.LatestVisitId)
                                                                                        .Where(i => i.OperatingMode == ImageTypes.Normal && i.IsDeleted == false));
                        }
                        break;
                }
                // A non-empty result selects its first row; the SelectedImage setter displays it
                // if the UI has loaded and the row differs from the current one.
                if (Images != null && Images.Count > 0)
                {
                    SelectedItemIndex = 0;
                    SelectedImage = this.Images.First();
                    DeleteVisibility = true;
                    ControlslVisible = true;
                    FullandNormalButtonVisible = true;
                }
                else
                {
                    // An empty result clears both bitmaps and hides the controls. Assigning null
                    // to SelectedImage is ignored by its setter, so the previous object stays in
                    // the field.
                    Image.BitMapImage = null;
                    this.RenderedImage.Clear();
                    this.PlayerData.Clear();
                    Image.IsVideo = false;
                    SelectedImage = null;
                    this.OnPropertyChanged("Image");
                    CanvasVisibility = false;
                    ControlslVisible = false;
                    FullandNormalButtonVisible = false;
                    PlayPauseBtnVisiblity = false;
                    DeleteVisibility = false;
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("NO_IMAGES_FOUND"),
                        string.Empty);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error While Filtering Review Screen Images", ex);
            }
        }

        /// <summary>
        /// Moves one row down without passing the end. Example with 5 images: index 2 goes to 3; at
        /// the last index, 4, the decrement and increment cancel out and the index stays at 4.
        /// </summary>
        private void NextImageLoad()
        {
            try
            {
                if (imageIndex >= Images.Count - 1)
                {
                    imageIndex--;
                }
                if (imageIndex < 0)
                {
                    imageIndex = 0;
                }
                imageIndex = imageIndex + 1;
                SelectedItemIndex = imageIndex;
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while loading next image", ex);
            }
        }

        /// <summary>
        /// Moves one row up; at row 0 the method returns without raising a change.
        /// </summary>
        private void PreviousImageLoad()
        {
            try
            {
                if (imageIndex <= 0)
                {
                    imageIndex = 0;
                    return;
                }
                else
                {
                    imageIndex = imageIndex - 1;
                    SelectedItemIndex = imageIndex;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while loading previous image", ex);
            }
        }

        /// <summary>
        /// The three drag handlers each pass false, so the image's current brightness, contrast and
        /// sharpness are all applied again together.
        /// </summary>
        private void ContrastDrag(string obj)
        {
            ProcessBrightnessAndContrast(false, Image);
        }

        private void SharpnessDrag(string obj)
        {
            ProcessBrightnessAndContrast(false, Image);
        }

        private void BrightnessDrag(string obj)
        {
            ProcessBrightnessAndContrast(false, Image);
        }

        /// <summary>
        /// With brightnessState true, the file is shown as stored (for videos, the mask picture
        /// goes into the player). With false, the slider values are applied: through a tone curve
        /// on Standard players, through the native tools otherwise.
        /// </summary>
        private void ProcessBrightnessAndContrast(bool brightnessState, ImageDetails img)
        {
            try
            {
                if (brightnessState)
                {
                    // When all values are 0, the raw file bytes become the processing base and
                    // firstTimeProcess moves to 1.
                    if (img.Brightness == 0 && img.Contrast == 0 && img.Sharpness == 0)
                    {
                        img.BitMapImage = ImageUtil.GetByteArrayFromPath(img.FilePath);
                        tempProcessImage = img.BitMapImage;
                        firstTimeProcess = 1;
                    }
                    if (img.IsVideo)
                    {
                        PlayerData.FromByteArray(this.videoMaskPath);
                    }
                    else
                    {
                        byte[] thumbnailBytes = ImageUtil.GetByteArrayFromPath(img.FilePath);
                        RenderedImage.FromByteArray(thumbnailBytes, offSet, thumbnailBytes.Length);

                    }
                    this.OnPropertyChanged("Image");
                }
                else
                {
                    if (ImageBuffers.PlayerType == Trinethra.Util.Products.Standard)
                    {
                        processImageBCforClassic();
                    }
                    else
                    {
                        ApplyBrightnessAndContrast(img);
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.LogError("Error ProcessBrightnessandcontrasttool", ex);
            }
        }
        /// <summary>
        /// Applies brightness and contrast on Standard players through a lookup table built from a
        /// straight tone curve. Sharpness is not part of this path.
        /// </summary>
        private void processImageBCforClassic()
        {
            // Uses the single ticked row when no image is selected; otherwise it uses Image.
            if (SelectedImage == null && SelectedImages.Count == 1)
            {
                originalImageBMP = ImageUtil.GetBitmapFromLocation(SelectedImages[0].FilePath);
            }
            else
            {
                originalImageBMP = ImageUtil.GetBitmapFromLocation(Image.FilePath);
            }
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            // With gmapLength 4, the curve is (0,0), (51,51), (102,102), (153,153), (204,204),
            // (255,255): a straight line that the brightness and contrast values then shape.
            Point[] gmap = new Point[gmapLength + 2];
            gmap[0] = new Point(0, 0);
            for (int ind = 1; ind < (gmapLength + 1); ind++)
            {
                gmap[ind] = new Point((ind * 51), (ind * 51));
            }
            gmap[gmap.Length - 1] = new Point(255, 255);
            originalImage = ImageUtil.CalculateAndApplyLUT(gmap, Image.Brightness, Image.Contrast, originalImageBMP);
            // The first result after a selection becomes the base in tempProcessImage; later
            // results go to finalProcessImage and mark the counter as 2.
            if (firstTimeProcess == 0)
            {
                this.tempProcessImage = originalImage;
                firstTimeProcess = 1;
            }
            else if (firstTimeProcess >= 1)
            {
                finalProcessImage = originalImage;
                firstTimeProcess = 2;
            }
            Image.BitMapImage = originalImage;
            RenderedImage.FromByteArray(originalImage);
            this.OnPropertyChanged("RenderedImage");
            this.OnPropertyChanged("Image");
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
        }

        /// <summary>
        /// Applies brightness, contrast and sharpness through the native tools to a fresh read of
        /// the image file.
        /// </summary>
        private void ApplyBrightnessAndContrast(ImageDetails img)
        {
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            originalImage = ImageUtil.GetByteArrayFromPath(img.FilePath);
            // For 730 nm IR captures no mask is used and the tools are told the pixels are NIR
            // signals; other captures get a mask built for their resolution and modes.
            bool nirSignals = (img.ImageCaptureMode == CaptureModes.HyperSpectralIR_730nm);
            byte[] maskImage = img.ImageCaptureMode == CaptureModes.HyperSpectralIR_730nm ? null :
                                 ImageUtil.InitMaskForBcs((img.ImgResolution), img.ImageCaptureMode, img.OperatingMode);

            // The steps run in place on one buffer in a fixed order: brightness, then contrast
            // with no mask, then sharpness. Each step works on the result of the one before.
            statusType = ImageToolsUtil.ImagingTools_ApplyBrightness(originalImage, originalImage, img.Brightness, maskImage, nirSignals);
            statusType = ImageToolsUtil.ImagingTools_ApplyContrast(originalImage, originalImage, img.Contrast, null, nirSignals);
            statusType = ImageToolsUtil.ImagingTools_ApplySharpness(originalImage, originalImage, img.Sharpness, maskImage, nirSignals);
            if (firstTimeProcess == 0)
            {
                this.tempProcessImage = originalImage;
                firstTimeProcess = 1;
            }
            else if (firstTimeProcess >= 1)
            {
                finalProcessImage = originalImage;
                firstTimeProcess = 2;
            }
            img.BitMapImage = originalImage;
            RenderedImage.FromByteArray(originalImage);
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
        }

        /// <summary>
        /// On Neo players, restarts the native tools and reallocates the working buffers when the
        /// resolution changes. Other players return at once.
        /// </summary>
        private void InitImageBufferSize(string imgResolution)
        {
            if (ImageBuffers.PlayerType != Trinethra.Util.Products.Neo)
            {
                return;
            }
            try
            {
                // "20" selects the high-resolution size and "1" the one-megapixel size. "5", the
                // literal text "null" and any other value select the normal capture size.
                switch (imgResolution)
                {
                    case "20":
                        {
                            if (previousImgResolution != imgResolution)
                            {
                                // The resolution is recorded before the restart. If Exit or Init
                                // does not return Success, the buffers stay as they were, and the
                                // same resolution is not tried again until a different one has
                                // been seen.
                                previousImgResolution = imgResolution;
                                ResponsneCode deleteStat = ImageToolsUtil.ImagingTools_Exit();
                                ResponsneCode initStatus = ImageToolsUtil.ImagingTools_Init(ImageBuffers.CaptureWidthHighRes, ImageBuffers.CaptureHeightHighRes);
                                if ((deleteStat == ResponsneCode.Success) && (initStatus == ResponsneCode.Success))
                                {
                                    RenderedImage = new WriteableBitmap(ImageBuffers.CaptureWidthHighRes, ImageBuffers.CaptureHeightHighRes, ImageBuffers.Xdpi, ImageBuffers.Ydpi,
                                ImageBuffers.MediaFormat, null);
                                    originalImageBMP = new Bitmap(ImageBuffers.CaptureWidthHighRes, ImageBuffers.CaptureHeightHighRes);
                                    tempProcessImage = ImageBuffers.OutputImageHR;
                                    originalImage = ImageBuffers.OriginalImageHR;
                                    finalProcessImage = new byte[ImageBuffers.CaptureWidthHighRes * ImageBuffers.CaptureHeightHighRes * 3];
                                }
                            }
                        }
                        break;

                    case "1":
                        {
                            if (previousImgResolution != imgResolution)
                            {
                                previousImgResolution = imgResolution;
                                ResponsneCode deleteStat = ImageToolsUtil.ImagingTools_Exit();
                                ResponsneCode initStatus = ImageToolsUtil.ImagingTools_Init(ImageBuffers.BufferOneMpWidthNhd, ImageBuffers.BufferOneMpHeightNhd);
                                if ((deleteStat == ResponsneCode.Success) && (initStatus == ResponsneCode.Success))
                                {
                                    RenderedImage = new WriteableBitmap(ImageBuffers.BufferOneMpWidthNhd, ImageBuffers.BufferOneMpHeightNhd, ImageBuffers.Xdpi, ImageBuffers.Ydpi,
                                ImageBuffers.MediaFormat, null);
                                    originalImageBMP = new Bitmap(ImageBuffers.BufferOneMpWidthNhd, ImageBuffers.BufferOneMpHeightNhd);
                                    tempProcessImage = ImageBuffers.OutputImage_OneMp;
                                    originalImage = ImageBuffers.OriginalImage_OneMp;
                                    finalProcessImage = new byte[ImageBuffers.BufferOneMpWidthNhd * ImageBuffers.BufferOneMpHeightNhd * 3];
                                }
                            }
                        }
                        break;

                    case "5":
                    case "null":
                    default:
                        {
                            if (previousImgResolution != imgResolution)
                            {
                                previousImgResolution = imgResolution;
                                ResponsneCode deleteStat = ImageToolsUtil.ImagingTools_Exit();
                                ResponsneCode initStatus = ImageToolsUtil.ImagingTools_Init(ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight);
                                if ((deleteStat == ResponsneCode.Success) && (initStatus == ResponsneCode.Success))
                                {
                                    RenderedImage = new WriteableBitmap(ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight, ImageBuffers.Xdpi, ImageBuffers.Ydpi,
                                ImageBuffers.MediaFormat, null);
                                    originalImageBMP = new Bitmap(ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight);
                                    tempProcessImage = ImageBuffers.OutputImage;
                                    originalImage = ImageBuffers.OriginalImage;
                                    finalProcessImage = new byte[ImageBuffers.CaptureWidth * ImageBuffers.CaptureHeight * 3];
                                }
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.LogInfo("Error in InitImageBufferSize review screen ", ex);
            }
        }

        /// <summary>
        /// Checks that enough images are marked for the chosen report template and, if so, opens
        /// pagination.
        /// </summary>
        private void ReportTemplateSelection(string template)
        {
            patient.LatestVisitId = Image.VisitId;
            patient.LatestImageId = Image.ImageId;
            this.SaveImageChanges();
            // Montage templates count marked images in a separate way, selected by the flag passed
            // here.
            int imgCount = reviewRepo.GetMarkedImages(patient.LatestVisitId, template == "MONTAGE" || template == "MONTAGE_NHD");
            bool paginate = true;
            switch (template)
            {
                case "STANDARD_ONE":
                    if (imgCount < 1)
                    {
                        DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("ONE_IMAGES_SELECTED"), string.Empty);
                        paginate = false;
                    }

                    break;

                case "STANDARD_TWO":
                case "STANDARD_TWO_NHD":
                    if (imgCount < 2)
                    {
                        DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("TWO_IMAGES_SELECTED"), string.Empty);
                        paginate = false;
                    }

                    break;

                case "STANDARD_FOUR":
                    if (imgCount < 4)
                    {
                        DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("FOUR_IMAGES_SELECTED"), string.Empty);
                        paginate = false;
                    }

                    break;
                case "MONTAGE":
                case "MONTAGE_NHD":
                    if (imgCount < 1)
                    {
                        DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("ONE_IMAGES_SELECTED"), string.Empty);
                        paginate = false;
                    }

                    break;

                case "LANDSCAPE_TWO":
                    if (imgCount < 2)
                    {
                        DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("TWO_IMAGES_SELECTED"), string.Empty);
                        paginate = false;
                    }

                    break;

                case "LANDSCAPE_FOUR":
                    if (imgCount < 4)
                    {
                        DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("FOUR_IMAGES_SELECTED"), string.Empty);
                        paginate = false;
                    }

                    break;

                // This template forces the count to 1, so it always proceeds.
                case "NURA_STANDARD_FOUR":
                    imgCount = 1;
                    break;
            }

            // Text templates proceed even with no marked images, and templates not listed above
            // proceed with at least one. Example: STANDARD_FOUR with 3 marked images shows the
            // alert and stays on the screen.
            if (imgCount > 0 || template == "TEXT" || template == "TEXT_NHD")
            {
                if (paginate)
                {
                    this.patient.SelectedReportTemplate = template;
                    PageTurner.ChangePage(Trinethra.Base.Pages.Paginate, Data);
                }
            }
        }

        #region - NEO HD Image Enhance
        /// <summary>
        /// Enhance level panel, toggled by DisplayEnhannceLevels and closed by the other tool
        /// openers.
        /// </summary>
        public bool ShowEnhanceLevels
        {
            get { return showEnhanceLevels; }
            set
            {
                showEnhanceLevels = value;
                OnPropertyChanged("ShowEnhanceLevels");
            }
        }
        private int imageEnhanceLevel;

        /// <summary>
        /// Enhance level slider value.
        /// </summary>
        public int ImageEnhanceLevel
        {
            get
            {
                return this.imageEnhanceLevel;
            }
            set
            {
                this.imageEnhanceLevel = value;

                // For Neo normal images the level is applied at once and written into Image; in
                // every other case the value is only stored. Setting 0 redraws the image at level
                // 0, as ResetForEnhance does.
                if (Image != null)
                {
                    if (ImageBuffers.PlayerType == Trinethra.Util.Products.Neo && Image.OperatingMode == ImageTypes.Normal)
                    {
                        ApplyImageEnhance(this.imageEnhanceLevel);
                        Image.ImgEnhanceLevel = imageEnhanceLevel;
                    }
                }

                this.OnPropertyChanged("ImageEnhanceLevel");
            }
        }
        public bool showEnhanceLevels = false;
        public RelayCommand<string> EnhanceCommand { get; set; }

        /// <summary>
        /// Opens the enhance level panel for Neo colour fundus images. Saved edited copies are
        /// blocked with a notice.
        /// </summary>
        private void DisplayEnhannceLevels(string tool)
        {
            if (Image.ImageEditType != null)
            {
                DisplayImageEditNotification();
                return;
            }
            if (tool == "showEnhance")
            {
                // Only Normal operating mode can be enhanced; other modes get a prompt to choose a
                // colour fundus image.
                if (Image.OperatingMode != ImageTypes.Normal)
                {
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("PLEASE_SELECT_COLOUR_FUNDUS_IMAGE"), string.Empty);
                    return;
                }
                else if (Image.Brightness != 0 || Image.Contrast != 0 || Image.Sharpness != 0)
                {
                    // Images with slider edits must be reset first. Declining sets the flag so
                    // that the toggle below closes the panel; accepting lets the panel open.
                    if (!ResetForEnhance())
                    {
                        ShowEnhanceLevels = true;
                    }
                }
                ShowEnhanceLevels = !ShowEnhanceLevels;
                ShowToolbar = false;
                ShowBcsTools = false;
                ShowDryEyeToolbar = false;
                ShowandHideVisible = false;
                CanvasVisibility = true;
                ShowReportFormat = false;
                NhdShowReportTemplate = false;
                ShowandHideMagnifier = false;
            }
            SelectedTool = tool;
            annotator?.SelectionTool(tool);
        }
        /// <summary>
        /// Shows the resolution label except for photo-document captures and Angio images.
        /// </summary>
        private void SetResolutionText(ImageDetails InputImage)
        {
            if (InputImage.ImageCaptureMode != CaptureModes.PhotoDocOrScreenTest && InputImage.OperatingMode != ImageTypes.Angio)
            {
                TextResolution = ImageUtil.SetResolutionText(InputImage.ImgResolution);
            }
            else
            {
                TextResolution = string.Empty;
            }
        }

        /// <summary>
        /// Applies the stored enhance level when any of the three slider values is 0. Example:
        /// brightness 0 and contrast 5 still apply it.
        /// </summary>
        private void ProcessEnhance(ImageDetails InputImage)
        {
            if ((InputImage.Brightness == 0 || InputImage.Contrast == 0 || InputImage.Sharpness == 0))
            {
                ImageEnhanceLevel = InputImage.ImgEnhanceLevel;
            }
        }
        /// <summary>
        /// Enhances from the file on disk, so the result does not include any brightness, contrast
        /// or sharpness applied on screen.
        /// </summary>
        private void ApplyImageEnhance(int enhanceLevel)
        {
            try
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                byte[] thumbnailBytes = Trinethra.Util.Util.Enhance.Enhance_NEO_HD(Image.FilePath, enhanceLevel);
                RenderedImage.FromByteArray(thumbnailBytes, 0, thumbnailBytes.Length);
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
            catch (Exception ex)
            {
                Logger.LogInfo("Error in ApplyImageEnhance ", ex);
            }
        }
        /// <summary>
        /// After a confirmation, clears the slider and enhance values, stores the state, redraws
        /// from disk and restores the row; returns true only if the user agreed. IsEdited becomes
        /// true when all three annotation lists exist and any is non-empty, false when any list is
        /// null, and stays unchanged when all exist but are empty.
        /// </summary>
        private bool ResetForEnhance()
        {
            bool result = false;
            if (DesktopAlertHelper.ShowRadConfirmWindow(Localizer.GetText("DIALOG_IMAGE_RESET"), "Yes", "No") == (int)CustomDialogResult.OkOrYes)
            {
                int index = imageIndex;
                image.Brightness = 0;
                image.Contrast = 0;
                image.Sharpness = 0;
                image.ImgEnhanceLevel = 0;
                ImageEnhanceLevel = 0;

                if (image.EllipseAnnotation != null && image.ArrowAnnotation != null && image.TextAnnotation != null)
                {
                    if (image.EllipseAnnotation.Count != 0 || image.ArrowAnnotation.Count != 0 || image.TextAnnotation.Count != 0)
                    {
                        image.IsEdited = true;
                    }
                }
                else
                {
                    image.IsEdited = false;
                }
                this.OnPropertyChanged("Image");
                oldImageToEdit = this.Image.Clone();
                reviewRepo.UpdateImageEditState(Image, false, "review");
                ShowImage();
                CollectionViewSource.GetDefaultView(Images).Refresh();
                SelectedItemIndex = index;
                result = true;
            }
            return result;
        }
        #endregion - NEO HD Image Enhance

        #region IEditing Members
        /// <summary>
        /// Reports unsaved edits when leaving the screen. Reading it also stops Emgu playback and
        /// copies the canvas annotations into Image, which requires the annotator whenever both
        /// Image and the snapshot are set.
        /// </summary>
        public override bool InTransaction
        {
            /*
                When user switches some other screen than review, this method
                is called to see if there are any unsaved edits on a image in repo and
                then again it is called to check are there in memory edits
             */
            get
            {
                try
                {
                    if (this.IsPlaying)
                    {
                        this.IsPlaying = false;
                    }
                    if (Image != null && oldImageToEdit != null)
                    {
                        Image.TextAnnotation = annotator.GetTextDetails();
                        Image.ArrowAnnotation = annotator.GetArrowDetails();
                        Image.EllipseAnnotation = annotator.GetEllipseDetails();
                        return !this.Image.Equals(oldImageToEdit);
                    }
                    return false;
                }
                catch (Exception ex)
                {
                    Logger.LogError("error exiting the Review Screen data", ex);
                    return false;
                }

            }
            // Assignments are ignored.
            set { }
        }

        /// <summary>
        /// Stops the view's player.
        /// </summary>
        public override void BeginEdit()
        {
            if (annotator != null)
            {
                annotator.PerformAction("stopVideoPlaying", null);
            }
        }

        /// <summary>
        /// Saves the canvas as a new edited copy when it has edits, then treats the current state
        /// as saved.
        /// </summary>
        public override void EndEdit()
        {
            //make image in repo same as in memory
            SaveEditedImage();
            this.oldImageToEdit = Image.Clone();
            this.saveResult = true;
        }

        /// <summary>
        /// Takes the current Image object itself as the snapshot, without cloning it.
        /// </summary>
        public override void CancelEdit()
        {
            // make image in memory same as in repo
            this.oldImageToEdit = this.Image;
            this.OnPropertyChanged("Image");
            this.saveResult = false;
        }

        #endregion IEditing Members

        private void ListViewImages()
        {

        }
        private void GridViewImages()
        {

        }

        /// <summary>
        /// Re-reads the bound view of Images without replacing the collection.
        /// </summary>
        private void RefreshImageList()
        {
            CollectionViewSource.GetDefaultView(Images).Refresh();
        }
    }
}
