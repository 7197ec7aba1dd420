/*
 * Lets the user pick a group of eye images from the patient's latest visit, stitch them into one
 * montage, save it and preview it. When patient data is assigned, initMosaic picks a starting
 * image-type filter from the latest image. Each filter change reloads Images from the review
 * repository, records the laterality, type, mode and resolution that the montage will carry, and
 * clears any marked selection. The "create" tool converts non-Jpeg inputs to temporary Jpeg files
 * and stitches them on a worker thread. It saves and lists the result, then a continuation on the
 * UI scheduler removes the temporary files and reports the outcome.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Interactivity;
using System.Xml.Serialization;
using Emgu.CV;
using Emgu.CV.Structure;
using Dorvetec.Trinethra.AdditionalFeatures;
using Dorvetec.Trinethra.Base;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Resources;
using Dorvetec.Trinethra.Resources.ImageToolBase;
using Dorvetec.Trinethra.Resources.UiElements;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Repositories;
using Dorvetec.Trinethra.UI.ImageTools.ImageToolsPopup;
using Dorvetec.Trinethra.Util;

namespace Dorvetec.Trinethra.UI.ImageTools.ViewModels
{
    public class MosaicVM : ImageToolsBaseVM
    {
        /// <summary>
        /// Parallel to the stitch input array by index; an entry holds a temporary Jpeg written by
        /// ConvertToJpeg, or stays null when the source was already Jpeg or conversion failed.
        /// </summary>
        string[] tempJpegImagePaths;

        /// <summary>
        /// Used only to store finished montages; image lookups for filtering go through reviewRepo.
        /// </summary>
        protected IImageRepository repo;

        /// <summary>
        /// Receives zoom, reset and tool-selection calls from SelectTool; the zoom and fit-to-view
        /// tools call it without a null check, so it must be assigned before those tools are used.
        /// </summary>
        public IMosaicPopupAnnotator MosaicAnnotator;

        /// <summary>
        /// At most one of each popup is open, because showPopup and showPopupTools close the
        /// previous instance before creating a new one.
        /// </summary>
        PopupWindow dialog;
        PopupWindowTools dialogTools;
        /// <summary>
        /// Scheduler for the UI thread, captured in the constructor; the stitch continuation runs
        /// on it so overlay, alerts and list resets happen on the UI thread.
        /// </summary>
        TaskScheduler processTask;
        /// <summary>
        /// Compared against ImageDetails.Laterality when filtering and choosing the starting
        /// filter, and stored on saved montages.
        /// </summary>
        private const string Left = "L";
        private const string Right = "R";
        /// <summary>
        /// Compared against ImageDetails.ImgResolution; a null resolution is treated as 5 MP by the
        /// 5 MP filters but never matches the 20 MP filters.
        /// </summary>
        private const string FiveMP = "5";
        private const string TwentyMP = "20";
        /// <summary>
        /// These four fields are set together by SetImageValues on every filter change and describe
        /// the montage that SaveToRepo and CreateImageProperty will write.
        /// </summary>
        private ImageTypes imagetypes;
        private CaptureModes capturemodes;
        private string laterlty;
        private string resolution;
        public IList<ImageTypeFilter> ImageTypeFilterValues { get; set; }

        /// <summary>
        /// Snapshot of the checked images taken by MarkForStitch or EnlargeImage; StitchImage reads
        /// this list, not the live IsSelected flags, so later checks count only after marking
        /// again.
        /// </summary>
        List<ImageDetails> SelectedImages;

        public RelayCommand Mark4Stitch { get; set; }

        string selectedTool;

        /// <summary>
        /// Accumulates every montage saved while this view model lives; DisplayStitchedImages
        /// republishes it newest-id first.
        /// </summary>
        List<ImageDetails> savedImages = new List<ImageDetails>();

        /// <summary>
        /// The getter returns patient; the setter runs the base assignment first, then initMosaic,
        /// which reads the latest visit and image of patient to choose the starting filter.
        /// </summary>
        public override object Data
        {
            get { return (patient); }
            set
            {
                base.Data = value;
                initMosaic();
                OnPropertyChanged("Data");
            }
        }

        public string SelectedTool
        {
            get { return selectedTool; }
            set
            {
                selectedTool = value;
                OnPropertyChanged("SelectedTool");
            }
        }

        IList<ImageDetails> images;
        public IList<ImageDetails> Images
        {
            get { return images; }
            set
            {
                // A null assignment keeps the current list but still raises the change
                // notification.
                if (value != null)
                {
                    images = value;
                }
                OnPropertyChanged("Images");
            }
        }

        string selectedFrame;

        public string SelectedFrame
        {
            get { return selectedFrame; }
            set
            {
                selectedFrame = value;
                OnPropertyChanged("SelectedFrame");
            }
        }

        protected bool showOverlay;
        public bool ShowOverlay
        {
            get { return showOverlay; }
            set
            {
                showOverlay = value;
                OnPropertyChanged("ShowOverlay");
            }
        }

        string overlayText;

        public string Status
        {
            get { return overlayText; }
            set
            {
                overlayText = value;
                OnPropertyChanged("Status");
            }
        }

        ImageTypeFilter imageTypeSelection;
        public ImageTypeFilter ImageTypeSelection
        {
            get { return imageTypeSelection; }
            set
            {
                // Re-selecting the same filter returns here without reloading Images, so callers
                // needing a refresh must call the filter method themselves.
                if (imageTypeSelection == value)
                    return;

                imageTypeSelection = value;
                // OEM builds look images up by visit path rather than visit id, so each mode has
                // its own filter method.
                if (ApplicationData.IsOem)
                    FilterImageType_OEM(imageTypeSelection);
                else
                    FilterImageType(imageTypeSelection);

                OnPropertyChanged("ImageTypeSelection");
            }
        }

        IList<ImageDetails> stitchedImages;
       public  IList<ImageDetails> StitchedImages
        {
            get 
            { 
                return stitchedImages; 
            }
            set
            {
                // Skips the notification when the same list instance is assigned again.
                if(stitchedImages == value)
                    return;

                stitchedImages = value; 
                    OnPropertyChanged("StitchedImages");
            }
        }
        RelayCommand<ImageDetails> _selectedItem;
        public RelayCommand<ImageDetails> SelectedItem
        {
            get
            {
                // Created on first read and reused, so bindings all share one command that opens
                // the clicked montage.
                if (_selectedItem == null)
                {
                    _selectedItem = new RelayCommand<ImageDetails>(DisplayStitchedImage);
                }
                return _selectedItem;
            }
        }

        string stitchedFrame;

        public string StitchedFrame
        {
            get { return stitchedFrame; }
            set
            {
                stitchedFrame = value;
                OnPropertyChanged("StitchedFrame");
            }
        }

        /// <summary>
        /// Must be constructed on the UI thread, because FromCurrentSynchronizationContext captures
        /// the current context for the stitch continuation and throws if there is none.
        /// </summary>
        public MosaicVM()
        {
            repo = Resolver.Resolve<IImageRepository>();
            ShowOverlay = false;
            Status = Localizer.GetText("STITCH_PROGRESS");
            processTask = TaskScheduler.FromCurrentSynchronizationContext();
            InitImageTypeFilter();
            InitImageEditOptions();
        }

        /// <summary>
        /// Snapshots the current checked images before opening the preview popup for the clicked
        /// image.
        /// </summary>
        public void EnlargeImage(ImageDetails item)
        {
            SelectedImages = Images.Where(x => x.IsSelected).ToList();
            SelectedFrame = item.FilePath;
            showPopup("videoframe", "IMAGE_PREVIEW");
        }

        /// <summary>
        /// STD_PLUS offers six filters, STARTER and TROPICL offer Left and Right, and any other
        /// player type leaves the list empty.
        /// </summary>
        private void InitImageTypeFilter()
        {
            ImageTypeFilterValues = new List<ImageTypeFilter>();
            if (ImageBuffers.PlayerType == Products.STD_PLUS)
            {
                ImageTypeFilterValues.Add(ImageTypeFilter.Left5);
                ImageTypeFilterValues.Add(ImageTypeFilter.Right5);
                ImageTypeFilterValues.Add(ImageTypeFilter.Left20);
                ImageTypeFilterValues.Add(ImageTypeFilter.Right20);
                ImageTypeFilterValues.Add(ImageTypeFilter.LSwept);
                ImageTypeFilterValues.Add(ImageTypeFilter.RSwept);
            }
            if (ImageBuffers.PlayerType == Products.STARTER || ImageBuffers.PlayerType == Products.TROPICL)
            {
                ImageTypeFilterValues.Add(ImageTypeFilter.Left);
                ImageTypeFilterValues.Add(ImageTypeFilter.Right);
            }
        }
        /// <summary>
        /// Binds the tool buttons to SelectTool and the mark button to MarkForStitch.
        /// </summary>
        private void InitImageEditOptions()
        {
            ToolSelectionCommand = new RelayCommand<string>(SelectTool);
            Mark4Stitch = new RelayCommand(MarkForStitch);
        }

        /// <summary>
        /// Finds the patient's latest image in the latest visit and derives the starting filter
        /// from it; if it is not found, SelectFilterImageType receives null and falls back to a
        /// Right filter.
        /// </summary>
        private void initMosaic()
        {
            if (ApplicationData.IsOem)
            {
                ImageDetails imgSelected = reviewRepo.GetAllImageDetails(patient.LatestVisitPath)
                            .FirstOrDefault(i => i.ImageId == patient.LatestImageId);

                SelectFilterImageType(imgSelected);
            }
            else
            {
                // The non-OEM lookup skips deleted entries, so a deleted latest image yields null
                // here.
                ImageDetails imgSelected = reviewRepo.GetAllImageDetails(patient.LatestVisitId)
                            .Where(x => x.IsDeleted == false)
                            .FirstOrDefault(i => i.ImageId == patient.LatestImageId);
                
                SelectFilterImageType(imgSelected);
            }
        }
        /// <summary>
        /// Maps one image to the filter that would include it; setting ImageTypeSelection triggers
        /// the reload. Errors are logged and the previous selection remains.
        /// </summary>
        private void SelectFilterImageType(ImageDetails img)
        {
            try
            {
                if (img != null)
                {
                    if (ImageBuffers.PlayerType == Products.STD_PLUS)
                    {
                        // The four non-swept branches are tested in order, so an IA image with
                        // null resolution always lands in a 5 MP filter; a left IA image at "20"
                        // fails the first test and reaches Left20.
                        if ((img.ImageCaptureMode == CaptureModes.IA 
                            && img.ImageCaptureMode != CaptureModes.IRA 
                            && img.OperatingMode != ImageTypes.IR 
                            && img.Laterality == Left 
                            && (img.ImgResolution == FiveMP || img.ImgResolution == null)))
                        {
                            ImageTypeSelection = ImageTypeFilter.Left5;
                        }
                        else if ((img.ImageCaptureMode == CaptureModes.IA 
                            && img.ImageCaptureMode != CaptureModes.IRA 
                            && img.OperatingMode != ImageTypes.IR 
                            && img.Laterality == Right 
                            && (img.ImgResolution == FiveMP || img.ImgResolution == null)))
                        {
                            ImageTypeSelection = ImageTypeFilter.Right5;
                        }
                        else if ((img.ImageCaptureMode == CaptureModes.IA 
                            && img.ImageCaptureMode != CaptureModes.IRA 
                            && img.OperatingMode != ImageTypes.IR 
                            && img.Laterality == Left 
                            && (img.ImgResolution == TwentyMP || img.ImgResolution == null)))
                        {
                            ImageTypeSelection = ImageTypeFilter.Left20;
                        }
                        else if ((img.ImageCaptureMode == CaptureModes.IA 
                            && img.ImageCaptureMode != CaptureModes.IRA 
                            && img.OperatingMode != ImageTypes.IR 
                            && img.Laterality == Right 
                            && (img.ImgResolution == TwentyMP || img.ImgResolution == null)))
                        {
                            ImageTypeSelection = ImageTypeFilter.Right20;
                        }
                        else if ((img.ImageCaptureMode == CaptureModes.IRA 
                            || img.OperatingMode == ImageTypes.IR) 
                            && (img.Laterality == Left))
                        {
                            // Images captured in IRA mode or with IR operating mode go to the
                            // swept filters by laterality; anything else on STD_PLUS falls through
                            // to Left5.
                            ImageTypeSelection = ImageTypeFilter.LSwept;
                        }
                        else if ((img.ImageCaptureMode == CaptureModes.IRA 
                            || img.OperatingMode == ImageTypes.IR) 
                            && (img.Laterality == Right))
                        {
                            ImageTypeSelection = ImageTypeFilter.RSwept;
                        }
                        else
                            ImageTypeSelection = ImageTypeFilter.Left5;
                    }
                    else if (ImageBuffers.PlayerType == Products.STARTER || ImageBuffers.PlayerType == Products.TROPICL)
                    {
                        // On STARTER and TROPICL only IA or NIR left images select Left; every
                        // other case, including unknown laterality, selects Right.
                        if (img.ImageCaptureMode == CaptureModes.IA || img.ImageCaptureMode == CaptureModes.NIR)
                        {
                            if (img.Laterality == Left)
                            {
                                ImageTypeSelection = ImageTypeFilter.Left;
                                // Assigning Left returns early in the setter when Left was already
                                // selected, so this explicit call makes sure the list is reloaded;
                                // when the selection did change, the list is loaded twice.
                                if (ApplicationData.IsOem)
                                    FilterImageType_OEM(imageTypeSelection);
                                else
                                    FilterImageType(imageTypeSelection);
                            }
                            else if (img.Laterality == Right)
                            {
                                ImageTypeSelection = ImageTypeFilter.Right;
                            }
                            else
                                ImageTypeSelection = ImageTypeFilter.Right;
                        }
                        else
                        {
                            ImageTypeSelection = ImageTypeFilter.Right;
                        }
                    }
                }
                else
                {
                    // With no latest image, STD_PLUS starts on Right5 and other player types on
                    // Right.
                    if (ImageBuffers.PlayerType == Products.STD_PLUS)
                    {
                        ImageTypeSelection = ImageTypeFilter.Right5;
                    }
                    else
                    {
                        ImageTypeSelection = ImageTypeFilter.Right;
                    }
                }
            }
            catch(Exception ex)
            {
                Dorvetec.Trinethra.Loging.Logger.LogError("Error while selecting filter for imagetype: ", ex);
            }
        }

        /// <summary>
        /// Rebuilds Images from the latest visit for the chosen filter, records the montage
        /// metadata that goes with it, then clears marks so selections from the previous filter
        /// cannot be stitched.
        /// </summary>
        private void FilterImageType(ImageTypeFilter imageTypeSelection)
        {
            switch (imageTypeSelection)
            {
                case ImageTypeFilter.Left:
                    // Left and Right also exclude images flagged IsIR; every filter drops deleted
                    // images, videos and Wave captures.
                    Images = new ObservableCollection<ImageDetails>(reviewRepo.GetAllImageDetails(patient.LatestVisitId).Where(i =>
                        i.Laterality == Left
                        && (i.ImageCaptureMode == CaptureModes.IA || i.ImageCaptureMode == CaptureModes.NIR)
                        && i.ImageCaptureMode != CaptureModes.Wave && i.IsDeleted == false && i.IsVideo == false &&
                        i.IsIR == false));
                    SetImageValues(Left, ImageTypes.Normal, CaptureModes.Wave,null);
                    break;
                case ImageTypeFilter.Right:
                    Images = new ObservableCollection<ImageDetails>(reviewRepo.GetAllImageDetails(patient.LatestVisitId).Where(i =>
                        i.Laterality == Right
                        && (i.ImageCaptureMode == CaptureModes.IA || i.ImageCaptureMode == CaptureModes.NIR)
                        && i.ImageCaptureMode != CaptureModes.Wave && i.IsDeleted == false && i.IsVideo == false &&
                        i.IsIR == false));
                    SetImageValues(Right, ImageTypes.Normal, CaptureModes.Wave,null);
                    break;
                case ImageTypeFilter.Left5:
                    // Accepts an image whose resolution is "5" or not set, e.g. a left NIR image
                    // with null resolution is listed here.
                    Images = new ObservableCollection<ImageDetails>(reviewRepo.GetAllImageDetails(patient.LatestVisitId)
                        .Where(i => i.Laterality == Left
                            && (i.ImageCaptureMode == CaptureModes.IA || i.ImageCaptureMode == CaptureModes.NIR)
                            && i.ImageCaptureMode != CaptureModes.Wave && i.ImageCaptureMode != CaptureModes.IRA &&  
                            i.OperatingMode != ImageTypes.IR && (i.ImgResolution == FiveMP || i.ImgResolution == null) && i.IsDeleted == false && i.IsVideo == false));
                    SetImageValues(Left, ImageTypes.Normal, CaptureModes.Wave, FiveMP);
                    break;
                case ImageTypeFilter.Right5:
                    Images = new ObservableCollection<ImageDetails>(reviewRepo.GetAllImageDetails(patient.LatestVisitId).Where(i => i.Laterality == Right
                        && (i.ImageCaptureMode == CaptureModes.IA || i.ImageCaptureMode == CaptureModes.NIR) 
                        && i.ImageCaptureMode != CaptureModes.Wave && i.ImageCaptureMode != CaptureModes.IRA
                        && i.OperatingMode != ImageTypes.IR && (i.ImgResolution == FiveMP || i.ImgResolution == null) && i.IsDeleted == false && i.IsVideo == false));
                    SetImageValues(Right, ImageTypes.Normal, CaptureModes.Wave, FiveMP);
                    break;
                case ImageTypeFilter.Left20:
                    // Requires resolution exactly "20"; images with no resolution never appear in
                    // the 20 MP lists.
                    Images = new ObservableCollection<ImageDetails>(reviewRepo.GetAllImageDetails(patient.LatestVisitId).Where(i => i.Laterality == Left
                        && (i.ImageCaptureMode == CaptureModes.IA || i.ImageCaptureMode == CaptureModes.NIR) 
                        && i.ImageCaptureMode != CaptureModes.Wave && i.ImageCaptureMode != CaptureModes.IRA 
                        && i.OperatingMode != ImageTypes.IR && i.ImgResolution == TwentyMP && i.IsDeleted == false && i.IsVideo == false));
                    SetImageValues(Left, ImageTypes.Normal, CaptureModes.Wave, TwentyMP);
                    break;
                case ImageTypeFilter.Right20:
                    Images = new ObservableCollection<ImageDetails>(reviewRepo.GetAllImageDetails(patient.LatestVisitId).Where(i => i.Laterality == Right
                        && (i.ImageCaptureMode == CaptureModes.IA || i.ImageCaptureMode == CaptureModes.NIR) 
                        && i.ImageCaptureMode != CaptureModes.Wave && i.ImageCaptureMode != CaptureModes.IRA 
                        && i.OperatingMode != ImageTypes.IR && i.ImgResolution == TwentyMP && i.IsDeleted == false && i.IsVideo == false));
                    SetImageValues(Right, ImageTypes.Normal, CaptureModes.Wave, TwentyMP);
                    break;
                case ImageTypeFilter.LSwept:
                    // Swept filters take IRA captures or IR operating mode and ignore resolution;
                    // the montage is recorded with ImageTypes.IR.
                    Images = new ObservableCollection<ImageDetails>(reviewRepo.GetAllImageDetails(patient.LatestVisitId).Where(i => i.Laterality == Left 
                        && (i.ImageCaptureMode == CaptureModes.IRA || i.OperatingMode == ImageTypes.IR)
                        && i.ImageCaptureMode != CaptureModes.Wave && i.IsVideo == false && i.IsDeleted == false));
                    SetImageValues(Left, ImageTypes.IR, CaptureModes.Wave, null);
                    break;
                case ImageTypeFilter.RSwept:
                    Images = new ObservableCollection<ImageDetails>(reviewRepo.GetAllImageDetails(patient.LatestVisitId).Where(i => i.Laterality == Right
                        && (i.ImageCaptureMode == CaptureModes.IRA || i.OperatingMode == ImageTypes.IR) 
                        && i.ImageCaptureMode != CaptureModes.Wave && i.IsVideo == false && i.IsDeleted == false));
                    SetImageValues(Right, ImageTypes.IR, CaptureModes.Wave, null);
                    break;
            }
            // Unmarks every image in the new list and empties SelectedImages.
            ClearMark4Stitch();
        }

        /// <summary>
        /// Same filter table as FilterImageType but keyed on the visit path; its Left and Right
        /// cases do not check IsIR.
        /// </summary>
        private void FilterImageType_OEM(ImageTypeFilter imageTypeSelection)
        {
            switch (imageTypeSelection)
            {
                case ImageTypeFilter.Left:
                    Images = new ObservableCollection<ImageDetails>(reviewRepo.GetAllImageDetails(patient.LatestVisitPath).Where(i =>
                        i.Laterality == Left
                        && (i.ImageCaptureMode == CaptureModes.IA || i.ImageCaptureMode == CaptureModes.NIR)
                        && i.ImageCaptureMode != CaptureModes.Wave && i.IsDeleted == false && i.IsVideo == false));
                    SetImageValues(Left, ImageTypes.Normal, CaptureModes.Wave,null);
                    break;
                case ImageTypeFilter.Right:
                    Images = new ObservableCollection<ImageDetails>(reviewRepo.GetAllImageDetails(patient.LatestVisitPath).Where(i =>
                        i.Laterality == Right
                        && (i.ImageCaptureMode == CaptureModes.IA || i.ImageCaptureMode == CaptureModes.NIR)
                        && i.ImageCaptureMode != CaptureModes.Wave && i.IsDeleted == false && i.IsVideo == false));
                    SetImageValues(Right, ImageTypes.Normal, CaptureModes.Wave,null);
                    break;
                case ImageTypeFilter.Left5:
                    Images = new ObservableCollection<ImageDetails>(reviewRepo.GetAllImageDetails(patient.LatestVisitPath)
                        .Where(i => i.Laterality == Left
                            && (i.ImageCaptureMode == CaptureModes.IA || i.ImageCaptureMode == CaptureModes.NIR)
                            && i.ImageCaptureMode != CaptureModes.Wave && i.ImageCaptureMode != CaptureModes.IRA &&  
                            i.OperatingMode != ImageTypes.IR && (i.ImgResolution == FiveMP || i.ImgResolution == null) && i.IsDeleted == false && i.IsVideo == false));
                    SetImageValues(Left, ImageTypes.Normal, CaptureModes.Wave, FiveMP);
                    break;
                case ImageTypeFilter.Right5:
                    Images = new ObservableCollection<ImageDetails>(reviewRepo.GetAllImageDetails(patient.LatestVisitPath).Where(i => i.Laterality == Right
                        && (i.ImageCaptureMode == CaptureModes.IA || i.ImageCaptureMode == CaptureModes.NIR)  
                        && i.ImageCaptureMode != CaptureModes.Wave && i.ImageCaptureMode != CaptureModes.IRA 
                        && i.OperatingMode != ImageTypes.IR && (i.ImgResolution == FiveMP || i.ImgResolution == null) && i.IsDeleted == false && i.IsVideo == false));
                    SetImageValues(Right, ImageTypes.Normal, CaptureModes.Wave, FiveMP);
                    break;
                case ImageTypeFilter.Left20:
                    Images = new ObservableCollection<ImageDetails>(reviewRepo.GetAllImageDetails(patient.LatestVisitPath).Where(i => i.Laterality == Left
                        && (i.ImageCaptureMode == CaptureModes.IA || i.ImageCaptureMode == CaptureModes.NIR)
                        && i.ImageCaptureMode != CaptureModes.Wave && i.ImageCaptureMode != CaptureModes.IRA 
                        && i.OperatingMode != ImageTypes.IR && i.ImgResolution == TwentyMP && i.IsDeleted == false && i.IsVideo == false));
                    SetImageValues(Left, ImageTypes.Normal, CaptureModes.Wave, TwentyMP);
                    break;
                case ImageTypeFilter.Right20:
                    Images = new ObservableCollection<ImageDetails>(reviewRepo.GetAllImageDetails(patient.LatestVisitPath).Where(i => i.Laterality == Right
                        && (i.ImageCaptureMode == CaptureModes.IA || i.ImageCaptureMode == CaptureModes.NIR) 
                        && i.ImageCaptureMode != CaptureModes.Wave && i.ImageCaptureMode != CaptureModes.IRA 
                        && i.OperatingMode != ImageTypes.IR && i.ImgResolution == TwentyMP && i.IsDeleted == false && i.IsVideo == false));
                    SetImageValues(Right, ImageTypes.Normal, CaptureModes.Wave, TwentyMP);
                    break;
                case ImageTypeFilter.LSwept:
                    Images = new ObservableCollection<ImageDetails>(reviewRepo.GetAllImageDetails(patient.LatestVisitPath).Where(i => i.Laterality == Left 
                        && (i.ImageCaptureMode == CaptureModes.IRA || i.OperatingMode == ImageTypes.IR)
                        && i.ImageCaptureMode != CaptureModes.Wave && i.IsVideo == false && i.IsDeleted == false));
                    SetImageValues(Left, ImageTypes.IR, CaptureModes.Wave, null);
                    break;
                case ImageTypeFilter.RSwept:
                    Images = new ObservableCollection<ImageDetails>(reviewRepo.GetAllImageDetails(patient.LatestVisitPath).Where(i => i.Laterality == Right
                        && (i.ImageCaptureMode == CaptureModes.IRA || i.OperatingMode == ImageTypes.IR)  
                        && i.ImageCaptureMode != CaptureModes.Wave && i.IsVideo == false && i.IsDeleted == false));
                    SetImageValues(Right, ImageTypes.IR, CaptureModes.Wave, null);
                    break;
            }
            ClearMark4Stitch();
        }

        /// <summary>
        /// Every caller passes CaptureModes.Wave, and every filter excludes Wave, so saved montages
        /// never reappear in the source image lists.
        /// </summary>
        private void SetImageValues(string lat, ImageTypes types, CaptureModes modes,string res)
        {
            laterlty = lat;
            imagetypes = types;
            capturemodes = modes;
            resolution = res;
        }

        /// <summary>
        /// Captures which images are checked at this moment; the "create" tool stitches this
        /// snapshot.
        /// </summary>
        private void MarkForStitch()
        {
            SelectedImages = Images.Where(x => x.IsSelected).ToList();
        }

        /// <summary>
        /// Closes any open preview before opening a new one with the given view name and localized
        /// title.
        /// </summary>
        private void showPopup(string vm,string txt)
        {
            dialog?.Close();

            dialog = new PopupWindow(this, vm);
            dialog.Title = Localizer.GetText(txt);
            dialog.Show();
        }

        /// <summary>
        /// Dispatches toolbar commands; whatever the case, the tool name is stored in SelectedTool
        /// and forwarded to the annotator when one is set.
        /// </summary>
        private void SelectTool(string tool)
        {
            switch (tool)
            {
                case "create":
                    CloseChildWindow();
                    StitchImage();
                    break;
                case "clear":
                    CloseChildWindow();
                    ClearMark4Stitch();
                    break;
                case "cancel":
                    CloseMosaicVM();
                    break;
                case "pan":
                    // The pan case hides the pan toggle and disablepan shows it, so ShowOrHidePan
                    // is the inverse of pan being active.
                    SelectedTool = "pan";
                    ShowOrHidePan = false;
                    break;
                case "disablepan":
                    SelectedTool = "disablepan";
                    ShowOrHidePan = true;
                    break;
                case "zoomin":
                    MosaicAnnotator.ZoomIn();
                    break;
                case "zoomout":
                    MosaicAnnotator.ZoomOut();
                    break;
                case "fittoview":
                    MosaicAnnotator.ResetImageView();
                    break;

            }
            // Overwrites the value set inside the pan cases with the same string and records the
            // other tools too.
            SelectedTool = tool;
            MosaicAnnotator?.SelectionTool(tool);
        }

        /// <summary>
        /// Closes popups, removes two entries from the front of the page stack and returns to the
        /// matching review page with the same data; any failure is logged and the screen stays.
        /// </summary>
        private void CloseMosaicVM()
        {
            try
            {
                CloseChildWindow();
                PageTurner.PageStack.RemoveAt(0);
                PageTurner.PageStack.RemoveAt(0);
                if (ApplicationData.IsOem)
                {
                    PageTurner.ChangePage(Pages.ImageReview_OEM_Play, Data);
                }
                else
                {
                    PageTurner.ChangePage(Pages.ImageReview, Data);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while closing MosaicVM", ex);
            }
        }

        /// <summary>
        /// Both popups are closed so none outlives the operation that replaced or left this screen.
        /// </summary>
        private void CloseChildWindow()
        {
            dialog?.Close();
            dialogTools?.Close();
        }

        /// <summary>
        /// Does nothing when Images is empty or null; otherwise unchecks every item, raises the
        /// change notice and refreshes the default view so bound items redraw, then empties
        /// SelectedImages.
        /// </summary>
        private void ClearMark4Stitch()
        {
            if (Images != null && Images.Count > 0)
            {
                foreach (var item in Images)
                {
                    item.IsSelected = false;
                }
                OnPropertyChanged("Images");
                CollectionViewSource.GetDefaultView(Images).Refresh();
                if (SelectedImages != null && SelectedImages.Count > 0)
                {
                    SelectedImages.Clear();
                }
            }
        }

        /// <summary>
        /// Builds the input path array, converting non-Jpeg files first, then runs the stitch on a
        /// worker thread and reports through alerts; temporary Jpegs are deleted on every exit path
        /// that reaches stitching.
        /// </summary>
        private void StitchImage()
        {
            try
            {
                if (Images != null && Images.Count > 0)
                {
                    var imagePath = new string[] { };
                    tempJpegImagePaths = new string[] { };
                    // More than one marked image stitches only those; none marked stitches the
                    // whole filtered list; exactly one marked shows an alert and stops.
                    if (SelectedImages != null && SelectedImages.Count > 1)
                    {
                        imagePath = new string[SelectedImages.Count];
                        tempJpegImagePaths = new string[SelectedImages.Count];
                        for (int i = 0; i < SelectedImages.Count; i++)
                        {
                            // ConvertToJpeg names its output with a ".Jpeg" extension, so files it
                            // produced, or files already so named, are used as they are; "a.jpg"
                            // or "a.png" is converted.
                            if (!string.Equals(System.IO.Path.GetExtension(SelectedImages[i].FilePath), ".Jpeg", StringComparison.OrdinalIgnoreCase))
                            {
                                string tempJpegImagePath = ConvertToJpeg(SelectedImages[i].FilePath);
                                // When conversion fails, the slot in both arrays stays null.
                                if (!string.IsNullOrEmpty(tempJpegImagePath))
                                {
                                    tempJpegImagePaths[i] = tempJpegImagePath;
                                    imagePath[i] = tempJpegImagePath;
                                }
                            }
                            else
                            {
                                imagePath[i] = SelectedImages[i].FilePath;
                            }
                        }
                    }
                    else if (SelectedImages == null || SelectedImages.Count == 0)
                    {
                        imagePath = new string[Images.Count];
                        tempJpegImagePaths = new string[Images.Count];
                        for (int i = 0; i < Images.Count; i++)
                        {
                            if (!string.Equals(System.IO.Path.GetExtension(Images[i].FilePath), ".Jpeg", StringComparison.OrdinalIgnoreCase))
                            {
                                string tempJpegImagePath = ConvertToJpeg(Images[i].FilePath);
                                if (!string.IsNullOrEmpty(tempJpegImagePath))
                                {
                                    tempJpegImagePaths[i] = tempJpegImagePath;
                                    imagePath[i] = tempJpegImagePath;
                                }
                            }
                            else
                            {
                                imagePath[i] = Images[i].FilePath;
                            }
                        }
                    }
                    else if (SelectedImages != null && SelectedImages.Count == 1)
                    {
                        // Returns before the overlay is shown, so no cleanup is needed here.
                        DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MONTAGE"), Localizer.GetText("IMAGES_TO_STITCH"), "");
                        return;
                    }

                    // status is captured by the delegate and read by the continuation to tell
                    // success from failure.
                    ShowOverlay = true;
                    string status = "";
                    // Runs on a thread-pool thread; on success it resizes and saves the montage
                    // from that thread, so SaveImage and its list update also run there.
                    Action funcToRun = delegate
                    {
                        status = MontageCreator.CreateMontage_list(imagePath);
                        if (status == "success")
                        {
                            Bitmap saveImage = new Bitmap(MontageCreator.GetImage());
                            int w = ImageBuffers.CaptureWidth;
                            int h = ImageBuffers.CaptureHeight;
                            // w and h start at the capture size and are passed by ref so the
                            // helper can replace them for the filter's resolution before the
                            // montage is resized to them.
                            ImageUtil.InitImageSizeForResolution(resolution,ref w, ref h);
                            Bitmap bmp = ImageUtil.ResizeMontageImage(saveImage, saveImage.Width, saveImage.Height, w, h);
                            // The unscaled copy is no longer needed once the resized bitmap
                            // exists.
                            saveImage.Dispose();
                            SaveImage(bmp);
                        }
                        else if (status != "success")
                        {
                            // A non-success status does not fault the task, so cleanup and the
                            // failure alert for this case are marshalled to the UI thread here
                            // rather than in the continuation.
                            Application.Current.Dispatcher.Invoke((Action)(() =>
                            {
                                DeleteTempJpegImages();
                                ShowOverlay = false;
                                DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MONTAGE"), Localizer.GetText("STITCH_FAIL"), "");
                                ClearMark4Stitch();
                                Logger.LogError("Failed to stitch, error message - " + status, null);
                            }));
                        }
                    };

                    // The continuation runs on the UI scheduler; for a non-success status neither
                    // branch runs, since cleanup already happened inside the task.
                    Task.Run(funcToRun).ContinueWith(t1 =>
                    {
                        if (t1.IsFaulted)
                        {
                            DeleteTempJpegImages();
                            ShowOverlay = false;
                            DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MONTAGE"), Localizer.GetText("STITCH_FAIL"), "");
                            ClearMark4Stitch();
                            Logger.LogError("Exception during stitching image", t1.Exception);
                        }
                        else if (status == "success")
                        {
                            DeleteTempJpegImages();
                            ShowOverlay = false;
                            DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MONTAGE"), Localizer.GetText("STITCH_SUCCESS"), "");
                            ClearMark4Stitch();
                        }
                    }, processTask);
                }
                else
                {
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MONTAGE"), Localizer.GetText("STITCH_NO_IMAGES"), "");
                }
            }
            catch (FileNotFoundException ex)
            {
                // These handlers cover only failures before the task starts, such as building the
                // path array; errors inside the task reach the continuation instead.
                DeleteTempJpegImages();
                ShowOverlay = false;
                Dorvetec.Trinethra.Loging.Logger.LogError("Exception during stitching image", ex.InnerException);
            }
            catch (Exception ex)
            {
                DeleteTempJpegImages();
                ShowOverlay = false;
                Dorvetec.Trinethra.Loging.Logger.LogError("Exception during stitching image", ex.InnerException);
            }
        }

        /// <summary>
        /// Runs the deletion on the UI thread via the dispatcher; null entries for inputs that were
        /// already Jpeg are skipped because File.Exists returns false for null.
        /// </summary>
        private void DeleteTempJpegImages()
        {
            if (tempJpegImagePaths == null || tempJpegImagePaths.Length == 0)
                return;

            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                try
                {
                    for (int i = 0; i < tempJpegImagePaths.Length; i++)
                    {
                        if (File.Exists(tempJpegImagePaths[i]))
                            File.Delete(tempJpegImagePaths[i]);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError("Error while deleting the temporary Jpeg images in Montage", ex);
                }
            }));
        }

        /// <summary>
        /// Writes a Jpeg beside the source, e.g. "C:\v\img.bmp" becomes "C:\v\img.Jpeg", since
        /// ImageFormat.Jpeg.ToString() yields "Jpeg"; returns null after logging if loading or
        /// saving fails.
        /// </summary>
        private string ConvertToJpeg(string path)
        {
            try
            {
                using (Bitmap bmp = new Bitmap(path))
                {
                    AddExifDataForImage(bmp);
                    string filePath = Path.GetDirectoryName(path) + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(path) + "." + ImageFormat.Jpeg.ToString();
                    bmp.Save(filePath, ImageFormat.Jpeg);
                    return filePath;
                }
            }
            catch(Exception ex)
            {
                Logger.LogError("Error while converting to Jpeg format in Montage", ex);
                return null;
            }
        }

        /// <summary>
        /// Sets EXIF tag 271 (Make) to a fixed manufacturer string and tag 0x927C (MakerNote) to
        /// the property string from CreateImageProperty; returns the same bitmap it modified.
        /// </summary>
        private Bitmap AddExifDataForImage(Bitmap img)
        {
            PropertyItem manufacturer = ImageUtil.AddMetadata("Dorvetec Health", 271);

            img.SetPropertyItem(manufacturer);

            // PropertyItem has no public constructor, so an uninitialized instance is created and
            // filled in; Type 2 is the EXIF ASCII type.
            PropertyItem magnification = (PropertyItem)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(PropertyItem));
            magnification.Type = 2;
            magnification.Id = 0x927C;
            // Frame rate, exposure, gain and RGB are all written as zero for montages; only the
            // type and mode come from the current filter.
            magnification.Value = CreateImageProperty(0, 0, 0, 0, 0, 0);      //FR,E,G,RGB
            img.SetPropertyItem(magnification);

            return img;
        }

        /// <summary>
        /// Builds the thumbnail from the montage before the EXIF data is added, stores both, then
        /// makes the new montage the patient's latest image and lists it; failures are only logged,
        /// so the continuation still reports success.
        /// </summary>
        private void SaveImage(Bitmap montageImage)
        {
            try
            {
                System.Drawing.Image thumbNail = ImageUtil.GetThumbnail(montageImage,
                        ImageBuffers.TnHeight, ImageBuffers.TnWidth);

                AddExifDataForImage(montageImage);
                ImageDetails img = SaveToRepo(montageImage, thumbNail);

                // Uses the id assigned by repo.Add, so SaveToRepo must run first.
                patient.LatestImageId = img.ImageId;
                DisplayStitchedImages(img);

            }
            catch (Exception ex)
            {
                Logger.LogError("Error while saving montage image to db and disk", ex);
            }
        }

        /// <summary>
        /// Produces a NUL-terminated ASCII string; with type Normal and mode Wave the result is
        /// "I:Normal-Wave,FR:0,E:0,G:0,RGB:0;0;0" followed by a zero byte.
        /// </summary>
        private byte[] CreateImageProperty(int FR, int Exposure, int Analog_gain, int R, int G, int B)
        {
            string ImageProperty = string.Empty;

            ImageProperty = "I:" + imagetypes +
                "-" + capturemodes +
                ",FR:" + FR +
                ",E:" + Exposure +
                ",G:" + Analog_gain +
                ",RGB:" + R.ToString() + ";" + G.ToString() + ";" + B.ToString();

            // The trailing NUL is required because EXIF ASCII values are zero-terminated.
            return Encoding.ASCII.GetBytes(ImageProperty + "\0");


        }

        /// <summary>
        /// Describes the montage with the patient, the latest visit and the metadata recorded by
        /// the last filter change; FilePath is set to the visit folder, and the object returned by
        /// repo.Add is the one kept.
        /// </summary>
        private ImageDetails SaveToRepo(Bitmap bmp, System.Drawing.Image tn)
        {
            ImageDetails obj = new ImageDetails
            {
                PatientId = patient.PatientID,
                VisitId = patient.LatestVisitId,
                FilePath = patient.LatestVisitPath,
                Format = ImageFormat.Jpeg,
                Image = bmp,
                Tn = tn,
                Imagefocus = ImageAllignmentModes.Standard,
                IsVideo = false,
                VideoPath = null,
                Laterality = laterlty,
                OperatingMode = imagetypes,
                ImageCaptureMode = capturemodes,
                ImgResolution = resolution
            };
            obj = repo.Add(obj);
            return obj;
        }

        /// <summary>
        /// Adds the new montage to savedImages and republishes the whole list sorted by ImageId
        /// descending, so the highest id is first; a null image leaves the list unchanged.
        /// </summary>
        private void DisplayStitchedImages(ImageDetails img)
        {
            try
            {
                if (img != null)
                {
                    // Assigning a new empty list and then the sorted list gives two different
                    // references, so both pass the setter's same-reference check and raise
                    // notifications.
                    StitchedImages = new List<ImageDetails>();
                    savedImages.Add(img);
                    var sortedImages = savedImages.OrderByDescending(i => i.ImageId);
                    StitchedImages = sortedImages.ToList();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while displaying saved montage images in thumbnail", ex);
            }
        }

        /// <summary>
        /// Turns pan off through SelectTool, makes the clicked montage the patient's latest image
        /// and opens it in the tools popup.
        /// </summary>
        private void DisplayStitchedImage(ImageDetails obj)
        {
            try
            {
                SelectTool("disablepan");
                patient.LatestImageId = obj.ImageId;
                StitchedFrame = obj.FilePath;
                showPopupTools("stitchedFrame", "IMAGE_PREVIEW");
            }
            catch (Exception ex)
            {
                Logger.LogError("error while displaying stitched image on mouse click event", ex);
            }
        }

        /// <summary>
        /// Same replace-then-show pattern as showPopup, but for the tools popup holding the
        /// stitched preview.
        /// </summary>
        private void showPopupTools(string vm, string txt)
        {
            dialogTools?.Close();

            dialogTools = new PopupWindowTools(this, vm);
            dialogTools.Title = Localizer.GetText(txt);
            dialogTools.Show();
        }

        /// <summary>
        /// Reading this property closes both popups as a side effect, and it always reports false,
        /// including after an error; assignments are ignored.
        /// </summary>
        public override bool InTransaction
        {
            get
            {
                try
                {
                    CloseChildWindow();
                    return false;
                }
                catch (Exception ex)
                {
                    Logger.LogError("error exiting the Mosaic screen", ex);
                    return false;
                }
            }
            set { }
        }

        /// <summary>
        /// The edit lifecycle has no effect on this screen; nothing is buffered between begin and
        /// end.
        /// </summary>
        public override void BeginEdit()
        {
        }

        public override void EndEdit()
        {
        }

        public override void CancelEdit()
        {
        }
    }
}
