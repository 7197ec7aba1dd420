/*
 * Drives a side-by-side image comparison screen for one patient. The left panel lists images of
 * the patient's latest visit, and the right panel lists images of a visit picked from the
 * patient's visit history. Setting Data fills the left list. The screen-loaded command loads the
 * history and picks a visit, and that choice fills the right list. Picking a list index or
 * stepping next/previous assigns LeftImage or RightImage, whose setters render at once: on NEOHD
 * they first re-size the native imaging tools and buffers for the image's resolution, then turn
 * the file into pixel bytes (raw, adjusted or enhanced) and write them into that panel's
 * WriteableBitmap. Both panels share the working buffers, firstTimeProcess, imgLoading and one
 * native tool session, so the panel rendered last decides their size; zoom and reset go to the
 * ICompareImages view.
 */
using Dorvetec.Trinethra.Base;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Repositories.Db;
using Dorvetec.Trinethra.Resources;
using Dorvetec.Trinethra.Resources.ImageToolBase;
using Dorvetec.Trinethra.Resources.UiElements;
using Dorvetec.Trinethra.UI.ImageTools.Views;
using Dorvetec.Trinethra.Util;
using Dorvetec.Trinethra.Util.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Dorvetec.Trinethra.Loging;

namespace Dorvetec.Trinethra.UI.ImageTools.ViewModels
{
    public class CompareImagesVM : ImageToolsBaseVM
    {
        #region "variables"
        /// <summary>
        /// Used only to fetch the patient's visit list in GetVisitHistoryForPatient.
        /// </summary>
        private VisitRepository visitRepo = new VisitRepository();
        /// <summary>
        /// View-side handler for per-panel zoom and reset. SelectTool calls it directly, so it must
        /// be set before any tool command runs; the grid and filter paths skip it while it is null.
        /// </summary>
        public ICompareImages Icompareimages;
        /// <summary>
        /// Number of interior control points in the tone curve built by processImageBCforClassic;
        /// with 4 the curve has 6 points in all.
        /// </summary>
        private int gmapLength = 4;
        /// <summary>
        /// Set while a panel renders; the next/previous commands do nothing while it is true.
        /// </summary>
        private bool imgLoading = false;
        /// <summary>
        /// Holds the first processed result, or the shared output buffer chosen by
        /// InitImageBuffer*, depending on which ran last.
        /// </summary>
        private byte[] tempProcessImage;
        /// <summary>
        /// Processing stage counter: 0 before any adjustment, 1 after the first, 2 after any later
        /// one; it decides whether a result lands in tempProcessImage or finalProcessImage.
        /// </summary>
        private int firstTimeProcess = 0;
        /// <summary>
        /// Latest pixel buffer produced; ApplyBrightnessAndContrast has the native calls rewrite it
        /// in place.
        /// </summary>
        private byte[] originalImage;
        /// <summary>
        /// Source bitmap for the Classic lookup-table path; InitImageBuffer* replaces it with a
        /// blank bitmap of the new size.
        /// </summary>
        private Bitmap originalImageBMP = null;
        private byte[] finalProcessImage = null;
        /// <summary>
        /// Result code of the last native adjustment call; each call overwrites it, so only the
        /// sharpness result remains and nothing reads it afterwards.
        /// </summary>
        private ResponsneCode statusType;
        /// <summary>
        /// Cursor into RightPanelImagesToCompare used by next/previous; ChangeRightPanelImage syncs
        /// it to the selected index.
        /// </summary>
        private int righti = 0;
        /// <summary>
        /// Left-panel counterpart of righti, indexing LeftPanelImagesToCompare.
        /// </summary>
        private int lefti = 0;
        #endregion
        #region "Commands"
        /// <summary>
        /// Bound to the view's load; runs ComapareScreenLoaded to fill the history and the right
        /// panel.
        /// </summary>
        public RelayCommand ScreenLoaded { get; set; }
        /// <summary>
        /// Grid commands return a panel to its thumbnail list; next/previous step through the list
        /// in single-image mode.
        /// </summary>
        public RelayCommand RightPanelGridCommand { get; set; }
        public RelayCommand RightPanelNextCommand { get; set; }
        public RelayCommand RightPanelPreviousCommand { get; set; }
        public RelayCommand LeftPanelGridCommand { get; set; }
        public RelayCommand LeftPanelNextCommand { get; set; }
        public RelayCommand LeftPanelPreviousCommand { get; set; }
        #endregion
        #region " Properties"
        /// <summary>
        /// The getter returns the base patient field, not the stored value. The setter assigns
        /// base.Data first because initCompareImages then reads patient.LatestVisitId to fill the
        /// left panel.
        /// </summary>
        public override object Data
        {
            get
            {
                return patient;
            }

            set
            {
                base.Data = value;
                initCompareImages();
                OnPropertyChanged("Data");
            }
        }
        /// <summary>
        /// The Visit instance from PatientVisits whose id matches VisitToCompare;
        /// FilterRightPanelImages queries with its VisitID.
        /// </summary>
        public Visit VisitToCompareVistID { get; set; }
        private WriteableBitmap leftPanelRenderedImage;
        /// <summary>
        /// Bitmap bound to the left panel. InitImageBufferLeftPanel may swap in a new instance
        /// sized for the image's resolution, so the setter notifies the binding; ShowLeftPanelImage
        /// then writes pixels through the backing field into that new instance.
        /// </summary>
        public WriteableBitmap LeftPanelRenderedImage
        {
            get { return this.leftPanelRenderedImage; }
            set
            {
                this.leftPanelRenderedImage = value;
                OnPropertyChanged("LeftPanelRenderedImage");
            }
        }
        private WriteableBitmap rightPanelRenderedImage;
        /// <summary>
        /// Right-panel counterpart of LeftPanelRenderedImage, replaced by
        /// InitImageBufferRightPanel.
        /// </summary>
        public WriteableBitmap RightPanelRenderedImage
        {
            get { return this.rightPanelRenderedImage; }
            set
            {
                this.rightPanelRenderedImage = value;
                OnPropertyChanged("RightPanelRenderedImage");
            }
        }
        private string selectedTool;
        public string SelectedTool
        {
            get { return this.selectedTool; }
            set
            {
                this.selectedTool = value;
                OnPropertyChanged("SelectedTool");
            }
        }
        private List<Visit> patientVisits;
        /// <summary>
        /// Visits of the current patient, filled by GetVisitHistoryForPatient and searched by
        /// VisitToCompare.
        /// </summary>
        public List<Visit> PatientVisits
        {
            get { return this.patientVisits; }
            set
            {
                this.patientVisits = value;
                OnPropertyChanged("PatientVisits");
            }
        }
        private Visit visitToCompare;
        /// <summary>
        /// Choosing a visit reloads the right panel at once. The value must not be null and must
        /// match a visit in PatientVisits, since both the lookup and the load dereference the
        /// result.
        /// </summary>
        public Visit VisitToCompare
        {
            get { return this.visitToCompare; }
            set
            {
                this.visitToCompare = value;

                OnPropertyChanged("VisitToCompare");
                VisitToCompareVistID = PatientVisits.FirstOrDefault(v => v.VisitID == visitToCompare.VisitID);
                OpenSelectedVisitImages(VisitToCompareVistID.VisitID);
            }
        }

        private bool rightPanelImageSelectionMode;
        /// <summary>
        /// True while one right-panel image is shown, false while the thumbnail grid is shown.
        /// </summary>
        public bool RightPanelImageSelectionMode
        {
            get { return this.rightPanelImageSelectionMode; }
            set
            {
                this.rightPanelImageSelectionMode = value;
                OnPropertyChanged("RightPanelImageSelectionMode");
            }
        }

        private IList<ImageDetails> rightPanelImagesToCompare;
        /// <summary>
        /// The equality check compares references, so assigning the same list instance raises no
        /// change notification.
        /// </summary>
        public IList<ImageDetails> RightPanelImagesToCompare
        {
            get { return rightPanelImagesToCompare; }
            set
            {
                if (rightPanelImagesToCompare == value) return;
                rightPanelImagesToCompare = value;
                OnPropertyChanged("RightPanelImagesToCompare");
            }
        }


        private int rightPanelSelectedItemIndex;
        /// <summary>
        /// -1 clears the selection without loading anything; any other value must be a valid index
        /// and renders that image. The field is assigned before ChangeRightPanelImage runs because
        /// that method reads this property back to sync righti.
        /// </summary>
        public int RightPanelSelectedItemIndex
        {
            get { return rightPanelSelectedItemIndex; }
            set
            {
                rightPanelSelectedItemIndex = value;
                if (rightPanelSelectedItemIndex != -1)
                    ChangeRightPanelImage(RightPanelImagesToCompare[rightPanelSelectedItemIndex]);
                OnPropertyChanged("RightPanelSelectedItemIndex");
            }
        }
        private bool rightPanelPreviousButtonVisiblity = true;
        /// <summary>
        /// Bound to the right panel's previous button; the navigation methods recompute it after
        /// each move.
        /// </summary>
        public bool RightPanelPreviousButtonVisiblity
        {
            get { return rightPanelPreviousButtonVisiblity; }
            set
            {
                rightPanelPreviousButtonVisiblity = value;
                OnPropertyChanged("RightPanelPreviousButtonVisiblity");
            }
        }
        private bool rightPanelNextButtonVisiblity = true;
        public bool RightPanelNextButtonVisiblity
        {
            get { return rightPanelNextButtonVisiblity; }
            set
            {
                rightPanelNextButtonVisiblity = value;
                OnPropertyChanged("RightPanelNextButtonVisiblity");
            }
        }

        private ImageDetails rightImage = new ImageDetails();
        /// <summary>
        /// Assigning renders the image at once through ShowRightPanelImage, before the change is
        /// announced.
        /// </summary>
        public ImageDetails RightImage
        {
            get { return rightImage; }
            set
            {
                rightImage = value;
                ShowRightPanelImage();
                OnPropertyChanged("RightImage");
            }
        }


        private ImageFilter rightpanelfilterSelection;
        /// <summary>
        /// Re-selecting the current filter does nothing; a new filter reloads the right list
        /// through FilterRightPanelImages.
        /// </summary>
        public ImageFilter RightPanelFilterSelection
        {
            get { return rightpanelfilterSelection; }
            set
            {
                if (rightpanelfilterSelection == value) return;
                rightpanelfilterSelection = value;
                OnPropertyChanged("RightPanelFilterSelection");
                FilterRightPanelImages();
            }
        }
        private bool leftPanelImageSelectionMode;
        /// <summary>
        /// Left-panel counterpart of RightPanelImageSelectionMode.
        /// </summary>
        public bool LeftPanelImageSelectionMode
        {
            get { return this.leftPanelImageSelectionMode; }
            set
            {
                this.leftPanelImageSelectionMode = value;
                OnPropertyChanged("LeftPanelImageSelectionMode");
            }
        }

        private IList<ImageDetails> leftPanelImagesToCompare;
        /// <summary>
        /// Same reference check as the right list: the same instance raises no notification.
        /// </summary>
        public IList<ImageDetails> LeftPanelImagesToCompare
        {
            get { return leftPanelImagesToCompare; }
            set
            {
                if (leftPanelImagesToCompare == value) return;
                leftPanelImagesToCompare = value;
                OnPropertyChanged("LeftPanelImagesToCompare");
            }
        }


        private int leftPanelSelectedItemIndex;
        /// <summary>
        /// Same rule as the right index: -1 clears without loading, and the field is set first
        /// because ChangeLeftPanelImage reads it back into lefti.
        /// </summary>
        public int LeftPanelSelectedItemIndex
        {
            get { return leftPanelSelectedItemIndex; }
            set
            {
                leftPanelSelectedItemIndex = value;
                if (leftPanelSelectedItemIndex != -1)
                    ChangeLeftPanelImage(LeftPanelImagesToCompare[leftPanelSelectedItemIndex]);
                OnPropertyChanged("LeftPanelSelectedItemIndex");
            }
        }
        private bool leftPanelPreviousButtonVisiblity = true;
        public bool LeftPanelPreviousButtonVisiblity
        {
            get { return leftPanelPreviousButtonVisiblity; }
            set
            {
                leftPanelPreviousButtonVisiblity = value;
                OnPropertyChanged("LeftPanelPreviousButtonVisiblity");
            }
        }
        private bool leftPanelNextButtonVisiblity = true;
        public bool LeftPanelNextButtonVisiblity
        {
            get { return leftPanelNextButtonVisiblity; }
            set
            {
                leftPanelNextButtonVisiblity = value;
                OnPropertyChanged("LeftPanelNextButtonVisiblity");
            }
        }

        private ImageDetails leftImage = new ImageDetails();
        /// <summary>
        /// Assigning renders at once through ShowLeftPanelImage.
        /// </summary>
        public ImageDetails LeftImage
        {
            get { return leftImage; }
            set
            {
                leftImage = value;
                ShowLeftPanelImage();
                OnPropertyChanged("LeftImage");
            }
        }

        private ImageFilter leftpanelfilterSelection;
        /// <summary>
        /// A new left filter reloads the left list through FilterLeftPanelImages; the same value is
        /// ignored.
        /// </summary>
        public ImageFilter LeftPanelFilterSelection
        {
            get { return leftpanelfilterSelection; }
            set
            {
                if (leftpanelfilterSelection == value) return;
                leftpanelfilterSelection = value;
                OnPropertyChanged("LeftPanelFilterSelection");
                FilterLeftPanelImages();
            }
        }
        #endregion

        #region "Constructor"
        /// <summary>
        /// Both panels start with bitmaps at the default capture size, so Clear and rendering have
        /// a target before any resolution switch.
        /// </summary>
        public CompareImagesVM()
        {
            LeftPanelRenderedImage = new WriteableBitmap(ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight, ImageBuffers.Xdpi, ImageBuffers.Ydpi, ImageBuffers.MediaFormat, null);
            RightPanelRenderedImage = new WriteableBitmap(ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight, ImageBuffers.Xdpi, ImageBuffers.Ydpi, ImageBuffers.MediaFormat, null);
            ScreenLoaded = new RelayCommand(ComapareScreenLoaded);

            // ToolSelectionCommand is not declared in this class; here it sends the tool key
            // strings to SelectTool.
            ToolSelectionCommand = new RelayCommand<string>(SelectTool);

            RightPanelGridCommand = new RelayCommand(ShowRightPanelGridView);
            RightPanelPreviousCommand = new RelayCommand(ShowRightPanelPreviousCommand);
            RightPanelNextCommand = new RelayCommand(ShowRightPanelNextCommand);

            LeftPanelGridCommand = new RelayCommand(ShowLeftPanelGridView);
            LeftPanelPreviousCommand = new RelayCommand(ShowLeftPanelPreviousCommand);
            LeftPanelNextCommand = new RelayCommand(ShowLeftPanelNextCommand);
        }



        #endregion



        #region "functions"
        /// <summary>
        /// Loads the visit history, then selects the visit whose id equals the patient's latest
        /// visit. That assignment fills the right panel, so at first both panels list the same
        /// visit's images.
        /// </summary>
        private void ComapareScreenLoaded()
        {
            GetVisitHistoryForPatient();
            if (PatientVisits != null)
            {
                VisitToCompare = PatientVisits.FirstOrDefault(v => v.VisitID == patient.LatestVisitId);
            }
        }

        private void GetVisitHistoryForPatient()
        {
            // Replaces the visit list; a new patient needs this call again before VisitToCompare
            // can be matched.
            this.PatientVisits = visitRepo.GetVisits(this.patient.PatientID);
        }

        /// <summary>
        /// Takes the non-deleted images of the patient's latest visit and hands them to the left
        /// panel, which filters them further.
        /// </summary>
        private void initCompareImages()
        {

            var images = reviewRepo.GetAllImageDetails(this.patient.LatestVisitId).Where(x => !x.IsDeleted);
            LoadImagesForLeftPanel(images);
        }

        /// <summary>
        /// Keys starting with "L" act on the left panel and "R" on the right. Any other string
        /// skips the switch and is only stored in SelectedTool, which is updated in every case.
        /// </summary>
        private void SelectTool(string obj)
        {
            switch (obj)
            {
                case "Lzoomin":
                    Icompareimages.LeftPanelZoomIn();
                    break;
                case "Lzoomout":
                    Icompareimages.LeftPanelZoomOut();
                    break;
                case "Lreset":
                    Icompareimages.LeftPaneReset();
                    break;
                case "Rzoomin":
                    Icompareimages.RightPanelZoomIn();
                    break;
                case "Rzoomout":
                    Icompareimages.RightPanelZoomOut();
                    break;
                case "Rreset":
                    Icompareimages.RightPaneReset();
                    break;
                default:
                    break;
            }
            SelectedTool = obj;
        }

        #region "Right Panel"
        /// <summary>
        /// Renders RightImage into the right bitmap; a null image only clears the panel.
        /// </summary>
        private void ShowRightPanelImage()
        {


            if (rightImage != null)
            {
                imgLoading = true;
                // Runs before any processing because it may replace RightPanelRenderedImage and
                // the working buffers with ones sized for this image's resolution.
                InitImageBufferRightPanel(rightImage.ImgResolution);
                byte[] bitmapArray = null;
                // With no ImageEditType, the stored brightness, contrast, sharpness and
                // enhancement are applied; otherwise the file bytes are shown as they are.
                if (rightImage.ImageEditType == null)
                {
                    // True only when all three adjustments are zero, that is, when no brightness,
                    // contrast or sharpness change is stored.
                    bool brightnessState =
                    rightImage.Brightness == 0 &&
                    rightImage.Contrast == 0 &&
                    rightImage.Sharpness == 0;
                    bitmapArray = ProcessBrightnessAndContrast(brightnessState, rightImage);

                    // Enhancement replaces the result only when no adjustment is stored and on
                    // NEOHD; an image with Brightness 10 and enhance level 2 shows the brightness
                    // result without enhancement.
                    if (brightnessState && rightImage.ImgEnhanceLevel > 0 && ImageBuffers.PlayerType == Products.NEOHD)
                    {
                        bitmapArray = ProcessEnhance(rightImage.FilePath, rightImage.ImgEnhanceLevel);
                    }
                    // The whole byte array, from offset 0, goes into the right-panel bitmap
                    // through FromByteArray.
                    rightPanelRenderedImage.FromByteArray(bitmapArray, 0, bitmapArray.Length);
                }
                else
                {
                    bitmapArray = ImageUtil.GetByteArrayFromPath(rightImage.FilePath);
                    rightPanelRenderedImage.FromByteArray(bitmapArray, 0, bitmapArray.Length);
                }
               
            }
            else
            {
                rightPanelRenderedImage.Clear();
            }
            // Runs after both branches, ending the loading guard and clearing any wait cursor set
            // during processing.
            imgLoading = false;
            Cursor.Current = Cursors.Default;
        }
        /// <summary>
        /// Acts only on NEOHD; on other players the bitmap and buffers keep their current size.
        /// Resolution "20" selects the high-res size, "1" the one-megapixel size, and anything
        /// else, including null, "null" and "5", the default capture size. Each case shuts down and
        /// restarts the native imaging tools at that size, then swaps in a new right bitmap and
        /// buffers only if both calls succeed; otherwise the previous ones stay. This runs on every
        /// render, even when the resolution is unchanged, and exceptions are only logged.
        /// </summary>
        void InitImageBufferRightPanel(string imgResolution)
        {
            if (ImageBuffers.PlayerType == Products.NEOHD)
            {
                try
                {
                    switch (imgResolution)
                    {
                        case "20":
                            {
                                var ReleaseRes = ImageToolsUtil.ImagingTools_Exit();
                                var imagingToolRes = ImageToolsUtil.ImagingTools_Init(ImageBuffers.CaptureWidthHighRes, ImageBuffers.CaptureHeightHighRes);
                                if (ReleaseRes == ResponsneCode.Success && imagingToolRes == ResponsneCode.Success)
                                {
                                    RightPanelRenderedImage = new WriteableBitmap(ImageBuffers.CaptureWidthHighRes, ImageBuffers.CaptureHeightHighRes, ImageBuffers.Xdpi, ImageBuffers.Ydpi, ImageBuffers.MediaFormat, null);
                                    originalImageBMP = new Bitmap(ImageBuffers.CaptureWidthHighRes, ImageBuffers.CaptureHeightHighRes);
                                    this.tempProcessImage = ImageBuffers.OutputImageHR;
                                    this.originalImage = ImageBuffers.OriginalImageHR;
                                    // Three bytes per pixel, so a 100 × 50 image gets 15,000
                                    // bytes.
                                    this.finalProcessImage = new byte[ImageBuffers.CaptureWidthHighRes * ImageBuffers.CaptureHeightHighRes * 3];
                                }
                                break;
                            }
                        case "1":
                            {
                                var ReleaseRes = ImageToolsUtil.ImagingTools_Exit();
                                var imagingToolRes = ImageToolsUtil.ImagingTools_Init(ImageBuffers.BufferOneMpWidthNhd, ImageBuffers.BufferOneMpHeightNhd);
                                if (ReleaseRes == ResponsneCode.Success && imagingToolRes == ResponsneCode.Success)
                                {
                                    RightPanelRenderedImage = new WriteableBitmap(ImageBuffers.BufferOneMpWidthNhd, ImageBuffers.BufferOneMpHeightNhd, ImageBuffers.Xdpi, ImageBuffers.Ydpi, ImageBuffers.MediaFormat, null);
                                    originalImageBMP = new Bitmap(ImageBuffers.BufferOneMpWidthNhd, ImageBuffers.BufferOneMpHeightNhd);
                                    this.tempProcessImage = ImageBuffers.OutputImage_OneMp;
                                    this.originalImage = ImageBuffers.OriginalImage_OneMp;
                                    this.finalProcessImage = new byte[ImageBuffers.BufferOneMpWidthNhd * ImageBuffers.BufferOneMpHeightNhd * 3];
                                }
                                break;
                            }
                        case "null":
                        case "5":
                        default:
                            {
                                var ReleaseRes = ImageToolsUtil.ImagingTools_Exit();
                                var imagingToolRes = ImageToolsUtil.ImagingTools_Init(ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight);
                                if (ReleaseRes == ResponsneCode.Success && imagingToolRes == ResponsneCode.Success)
                                {
                                    RightPanelRenderedImage = new WriteableBitmap(ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight, ImageBuffers.Xdpi, ImageBuffers.Ydpi, ImageBuffers.MediaFormat, null);
                                    originalImageBMP = new Bitmap(ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight);
                                    this.tempProcessImage = ImageBuffers.OutputImage;
                                    this.originalImage = ImageBuffers.OriginalImage;
                                    this.finalProcessImage = new byte[ImageBuffers.CaptureWidth * ImageBuffers.CaptureHeight * 3];
                                }
                                break;
                            }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogInfo("Error in InitImageBufferRightPanel compare screen ", ex);
                }
            }
        }

        /// <summary>
        /// Leaves single-image mode and sets the index to -1, which the index setter treats as no
        /// selection, then resets zoom when a view is attached.
        /// </summary>
        private void ShowRightPanelGridView()
        {
            RightPanelImageSelectionMode = false;
            RightPanelSelectedItemIndex = -1;
            Icompareimages?.RightPaneReset();
        }

        /// <summary>
        /// Loads the chosen visit's images into the right panel, keeping non-deleted, non-montage,
        /// non-video images with the highest ImageId first. A non-empty list opens in grid mode; an
        /// empty one shows an alert, blanks the panel and hides both buttons. Exceptions are logged
        /// and not rethrown.
        /// </summary>
        private void OpenSelectedVisitImages(int visitID)
        {
            try
            {
                var images = reviewRepo.GetAllImageDetails(visitID).Where(x => !x.IsDeleted);
                // A new collection instance each time, so the reference check in the setter always
                // passes and the binding is notified.
                RightPanelImagesToCompare = new ObservableCollection<ImageDetails>(images.Where(x => x.ImageCaptureMode != CaptureModes.Montage && !x.IsVideo).Where(x => !x.IsDeleted).OrderByDescending(x => x.ImageId));
                if (RightPanelImagesToCompare.Count > 0)
                {
                    // Restarts the next/previous cursor at the first image for the new list.
                    righti = 0;
                    RightPanelImageSelectionMode = false;
                    ShowRightPanelGridView();
                }
                else
                {
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("NO_IMAGES_FOUND"), string.Empty);
                    rightPanelRenderedImage.Clear();
                    RightPanelImageSelectionMode = false;
                    RightPanelPreviousButtonVisiblity = false;
                    RightPanelNextButtonVisiblity = false;

                }
            }
            catch (Exception ex)
            {
                Logger.LogInfo("Error in OpenSelectedVisitImages compare screen ", ex);
            }
        }
        /// <summary>
        /// Called from the index setter. It switches to single-image mode, renders the image
        /// through RightImage, then syncs righti and sets the buttons: with 3 images, index 0 hides
        /// previous and shows next, and index 2 shows previous and hides next.
        /// </summary>
        private void ChangeRightPanelImage(ImageDetails image)
        {
            RightPanelImageSelectionMode = true;
            RightImage = image;
            this.righti = this.RightPanelSelectedItemIndex;
            if (righti == 0)
            {
                RightPanelPreviousButtonVisiblity = false;
            }
            else
            {
                RightPanelPreviousButtonVisiblity = true;
            }

            if (righti == RightPanelImagesToCompare.Count - 1)
            {
                RightPanelNextButtonVisiblity = false;
            }
            else
            {
                RightPanelNextButtonVisiblity = true;
            }
        }

        /// <summary>
        /// Steps one image back unless a render is in progress. With 3 images and righti 2, both
        /// buttons show, item 1 renders and righti becomes 1. From 1, previous is hidden, item 0
        /// renders and righti becomes 0. At 0 it only hides previous and returns.
        /// RightPanelSelectedItemIndex is not changed here.
        /// </summary>
        private void ShowRightPanelPreviousCommand()
        {
            try
            {
                if (!imgLoading)
                {
                    if (righti <= 0)
                    {
                        righti = 0;
                        RightPanelPreviousButtonVisiblity = false;
                        return;
                    }
                    RightPanelPreviousButtonVisiblity = true;
                    if (righti == 1)
                    {
                        RightPanelPreviousButtonVisiblity = false;
                    }
                    if (righti == RightPanelImagesToCompare.Count)
                    {
                        RightPanelNextButtonVisiblity = false;
                    }
                    else
                    {
                        RightPanelNextButtonVisiblity = true;
                    }

                    // The image is shown before the cursor moves, so the new index is righti - 1
                    // until the decrement below.
                    RightImage = RightPanelImagesToCompare[righti - 1];
                    righti--;
                }
            }
            catch (Exception ex)
            {
                Logger.LogInfo("Error in ShowRightPanelPreviousCommand compare screen ", ex);
            }
        }
        /// <summary>
        /// Steps one image forward unless a render is in progress. With 3 images: from righti 0
        /// next stays visible, item 1 renders and righti becomes 1. From 1 next is hidden, item 2
        /// renders and righti becomes 2. At 2 the cursor drops to 1 and then rises back to 2, so
        /// item 2 renders again. With one image or none, index 1 is out of range and the catch logs
        /// it.
        /// </summary>
        private void ShowRightPanelNextCommand()
        {
            try
            {
                if (!imgLoading)
                {
                    if (righti >= RightPanelImagesToCompare.Count - 1)
                    {
                        RightPanelNextButtonVisiblity = false;
                        righti--;
                    }
                    else
                    {
                        RightPanelNextButtonVisiblity = true;
                        if (righti == RightPanelImagesToCompare.Count - 2)
                        {
                            RightPanelNextButtonVisiblity = false;
                        }
                    }
                    // Only reached below zero after the decrement above on a list with at most one
                    // image; the cursor is clamped back to 0.
                    if (righti < 0)
                    {
                        righti = 0;
                        RightPanelPreviousButtonVisiblity = false;
                    }
                    else
                    {
                        RightPanelPreviousButtonVisiblity = true;
                    }
                    RightImage = RightPanelImagesToCompare[righti + 1];
                    righti++;
                }
            }
            catch (Exception ex)
            {
                Logger.LogInfo("Error in ShowRightPanelNextCommand compare screen ", ex);
            }
        }

        /// <summary>
        /// Re-queries the compared visit's images through FilterItem, so a visit must already be
        /// chosen. A non-empty result opens its first image directly, unlike
        /// OpenSelectedVisitImages, and resets zoom; a null or empty result shows an alert, blanks
        /// the panel and hides both buttons.
        /// </summary>
        private void FilterRightPanelImages()
        {
            RightPanelImagesToCompare = UIImageToolsUtil.FilterItem(rightpanelfilterSelection, VisitToCompareVistID.VisitID);
            if (RightPanelImagesToCompare != null && RightPanelImagesToCompare.Count > 0)
            {
                RightPanelSelectedItemIndex = 0;
                Icompareimages?.RightPaneReset();
            }
            else
            {
                DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("NO_IMAGES_FOUND"), string.Empty);
                rightPanelRenderedImage.Clear();
                RightPanelPreviousButtonVisiblity = false;
                RightPanelNextButtonVisiblity = false;
            }
        }
        #endregion


        #region "Left Panel"

        /// <summary>
        /// Keeps the same subset and order as the right panel, then opens the image matching
        /// patient.LatestImageId. If that id is not in the list, FindIndex gives -1 and the index
        /// setter loads nothing, leaving the left panel in grid mode.
        /// </summary>
        private void LoadImagesForLeftPanel(IEnumerable<ImageDetails> images)
        {
            LeftPanelImagesToCompare = new ObservableCollection<ImageDetails>(images.Where(x => x.ImageCaptureMode != CaptureModes.Montage && !x.IsVideo).Where(x => !x.IsDeleted).OrderByDescending(x => x.ImageId));
            var previousImageLevel = LeftPanelImagesToCompare.ToList().FindIndex(i => i.ImageId == patient.LatestImageId);
            if (LeftPanelImagesToCompare.Count > 0)
            {
                // The index setter below overwrites this through ChangeLeftPanelImage whenever a
                // match is found.
                lefti = 0;
                LeftPanelSelectedItemIndex = previousImageLevel;
            }
            else
            {
                leftPanelRenderedImage.Clear();
                LeftPanelImageSelectionMode = false;
                LeftPanelPreviousButtonVisiblity = false;
                LeftPanelNextButtonVisiblity = false;
            }
        }

        /// <summary>
        /// Left-panel counterpart of ShowRightPanelImage: the same steps, writing into the left
        /// bitmap and sharing imgLoading and the working buffers.
        /// </summary>
        private void ShowLeftPanelImage()
        {
            if (leftImage != null)
            {
                imgLoading = true;
                // Must come first, as it may replace LeftPanelRenderedImage and the shared buffers
                // for this image's resolution.
                InitImageBufferLeftPanel(leftImage.ImgResolution);
                byte[] bitmapArray = null;
                if (leftImage.ImageEditType == null)
                {
                    bool brightnessState =
                        leftImage.Brightness == 0 &&
                        leftImage.Contrast == 0 &&
                        leftImage.Sharpness == 0;
                    bitmapArray = ProcessBrightnessAndContrast(brightnessState, leftImage);
                    // Same rule as the right panel: enhancement applies only with no stored
                    // adjustment, level above 0, and NEOHD.
                    if (brightnessState && leftImage.ImgEnhanceLevel > 0 && ImageBuffers.PlayerType == Products.NEOHD)
                    {
                        bitmapArray = ProcessEnhance(leftImage.FilePath, leftImage.ImgEnhanceLevel);
                    }
                    leftPanelRenderedImage.FromByteArray(bitmapArray, 0, bitmapArray.Length);
                }
                else
                {
                    bitmapArray = ImageUtil.GetByteArrayFromPath(leftImage.FilePath);
                    leftPanelRenderedImage.FromByteArray(bitmapArray, 0, bitmapArray.Length);
                }
               
            }
            else
            {
                leftPanelRenderedImage.Clear();
            }
            imgLoading = false;
            Cursor.Current = Cursors.Default;
        }
        /// <summary>
        /// Same resolution mapping and restart of the one shared native tool session as
        /// InitImageBufferRightPanel, but it replaces the left bitmap; rendering either panel sizes
        /// the tools and shared buffers for that panel's image.
        /// </summary>
        void InitImageBufferLeftPanel(string imgResolution)
        {
            if (ImageBuffers.PlayerType == Products.NEOHD)
            {
                try
                {
                    switch (imgResolution)
                    {
                        case "20":
                            {
                                var ReleaseRes = ImageToolsUtil.ImagingTools_Exit();
                                var imagingToolRes = ImageToolsUtil.ImagingTools_Init(ImageBuffers.CaptureWidthHighRes, ImageBuffers.CaptureHeightHighRes);
                                if (ReleaseRes == ResponsneCode.Success && imagingToolRes == ResponsneCode.Success)
                                {
                                    LeftPanelRenderedImage = new WriteableBitmap(ImageBuffers.CaptureWidthHighRes, ImageBuffers.CaptureHeightHighRes, ImageBuffers.Xdpi, ImageBuffers.Ydpi, ImageBuffers.MediaFormat, null);
                                    originalImageBMP = new Bitmap(ImageBuffers.CaptureWidthHighRes, ImageBuffers.CaptureHeightHighRes);
                                    this.tempProcessImage = ImageBuffers.OutputImageHR;
                                    this.originalImage = ImageBuffers.OriginalImageHR;
                                    this.finalProcessImage = new byte[ImageBuffers.CaptureWidthHighRes * ImageBuffers.CaptureHeightHighRes * 3];
                                }
                                break;
                            }
                        case "1":
                            {
                                var ReleaseRes = ImageToolsUtil.ImagingTools_Exit();
                                var imagingToolRes = ImageToolsUtil.ImagingTools_Init(ImageBuffers.BufferOneMpWidthNhd, ImageBuffers.BufferOneMpHeightNhd);
                                if (ReleaseRes == ResponsneCode.Success && imagingToolRes == ResponsneCode.Success)
                                {
                                    LeftPanelRenderedImage = new WriteableBitmap(ImageBuffers.BufferOneMpWidthNhd, ImageBuffers.BufferOneMpHeightNhd, ImageBuffers.Xdpi, ImageBuffers.Ydpi, ImageBuffers.MediaFormat, null);
                                    originalImageBMP = new Bitmap(ImageBuffers.BufferOneMpWidthNhd, ImageBuffers.BufferOneMpHeightNhd);
                                    this.tempProcessImage = ImageBuffers.OutputImage_OneMp;
                                    this.originalImage = ImageBuffers.OriginalImage_OneMp;
                                    this.finalProcessImage = new byte[ImageBuffers.BufferOneMpWidthNhd * ImageBuffers.BufferOneMpHeightNhd * 3];
                                }
                                break;
                            }
                        case "null":
                        case "5":
                        default:
                            {
                                var ReleaseRes = ImageToolsUtil.ImagingTools_Exit();
                                var imagingToolRes = ImageToolsUtil.ImagingTools_Init(ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight);
                                if (ReleaseRes == ResponsneCode.Success && imagingToolRes == ResponsneCode.Success)
                                {
                                    LeftPanelRenderedImage = new WriteableBitmap(ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight, ImageBuffers.Xdpi, ImageBuffers.Ydpi, ImageBuffers.MediaFormat, null);
                                    originalImageBMP = new Bitmap(ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight);
                                    this.tempProcessImage = ImageBuffers.OutputImage;
                                    this.originalImage = ImageBuffers.OriginalImage;
                                    this.finalProcessImage = new byte[ImageBuffers.CaptureWidth * ImageBuffers.CaptureHeight * 3];
                                }
                                break;
                            }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogInfo("Error in InitImageBufferLeftPanel compare screen ", ex);
                }
            }
        }

        /// <summary>
        /// Returns the left panel to its grid: the -1 index loads nothing, and zoom resets when a
        /// view is attached.
        /// </summary>
        private void ShowLeftPanelGridView()
        {
            LeftPanelImageSelectionMode = false;
            LeftPanelSelectedItemIndex = -1;
            Icompareimages?.LeftPaneReset();
        }
        /// <summary>
        /// Mirror of ChangeRightPanelImage: renders via LeftImage, syncs lefti from
        /// LeftPanelSelectedItemIndex and hides previous at 0 and next at the last index.
        /// </summary>
        private void ChangeLeftPanelImage(ImageDetails image)
        {
            LeftPanelImageSelectionMode = true;
            LeftImage = image;
            this.lefti = this.LeftPanelSelectedItemIndex;
            if (lefti == 0)
            {
                LeftPanelPreviousButtonVisiblity = false;
            }
            else
            {
                LeftPanelPreviousButtonVisiblity = true;
            }

            if (lefti == LeftPanelImagesToCompare.Count - 1)
            {
                LeftPanelNextButtonVisiblity = false;
            }
            else
            {
                LeftPanelNextButtonVisiblity = true;
            }
        }

        /// <summary>
        /// Same stepping as ShowRightPanelPreviousCommand on the left list; at lefti 0 it only
        /// hides previous.
        /// </summary>
        private void ShowLeftPanelPreviousCommand()
        {
            try
            {
                if (!imgLoading)
                {
                    if (lefti <= 0)
                    {
                        lefti = 0;
                        LeftPanelPreviousButtonVisiblity = false;
                        return;
                    }
                    LeftPanelPreviousButtonVisiblity = true;
                    if (lefti == 1)
                    {
                        LeftPanelPreviousButtonVisiblity = false;
                    }
                    if (lefti == LeftPanelImagesToCompare.Count)
                    {
                        LeftPanelNextButtonVisiblity = false;
                    }
                    else
                    {
                        LeftPanelNextButtonVisiblity = true;
                    }

                    LeftImage = LeftPanelImagesToCompare[lefti - 1];
                    lefti--;
                }
            }
            catch (Exception ex)
            {
                Logger.LogInfo("Error in ShowLeftPanelPreviousCommand compare screen ", ex);
            }
        }
        /// <summary>
        /// Same stepping as ShowRightPanelNextCommand: at the last index the last image renders
        /// again, and with one image or none the out-of-range read is logged.
        /// </summary>
        private void ShowLeftPanelNextCommand()
        {
            try
            {
                if (!imgLoading)
                {
                    if (lefti >= LeftPanelImagesToCompare.Count - 1)
                    {
                        LeftPanelNextButtonVisiblity = false;
                        lefti--;
                    }
                    else
                    {
                        LeftPanelNextButtonVisiblity = true;
                        if (lefti == LeftPanelImagesToCompare.Count - 2)
                        {
                            LeftPanelNextButtonVisiblity = false;
                        }
                    }
                    if (lefti < 0)
                    {
                        lefti = 0;
                        LeftPanelPreviousButtonVisiblity = false;
                    }
                    else
                    {
                        LeftPanelPreviousButtonVisiblity = true;
                    }
                    LeftImage = LeftPanelImagesToCompare[lefti + 1];
                    lefti++;
                }
            }
            catch (Exception ex)
            {
                Logger.LogInfo("Error in ShowLeftPanelNextCommand compare screen ", ex);
            }
        }

        /// <summary>
        /// Filters the images of the patient's latest visit rather than a chosen one; a non-empty
        /// result opens its first image, and an empty or null one alerts and blanks the panel.
        /// </summary>
        private void FilterLeftPanelImages()
        {
            LeftPanelImagesToCompare = UIImageToolsUtil.FilterItem(leftpanelfilterSelection, this.patient.LatestVisitId);
            if (LeftPanelImagesToCompare != null && LeftPanelImagesToCompare.Count > 0)
            {
                LeftPanelSelectedItemIndex = 0;
                Icompareimages?.LeftPaneReset();
            }
            else
            {
                DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("NO_IMAGES_FOUND"), string.Empty);
                leftPanelRenderedImage.Clear();
                LeftPanelPreviousButtonVisiblity = false;
                LeftPanelNextButtonVisiblity = false;
            }
        }
        #endregion
        #region "Image Functions"
        /// <summary>
        /// Returns the bytes to display for an image. When no adjustment is stored, it loads the
        /// file bytes into img.BitMapImage and tempProcessImage, sets firstTimeProcess to 1 and
        /// returns the file bytes, except for montage images, which go on to processing. With
        /// adjustments, Classic players use the lookup-table path and others the native tools. Any
        /// exception is logged, the cursor is reset and the raw file bytes are returned.
        /// </summary>
        private byte[] ProcessBrightnessAndContrast(bool brightnessState, ImageDetails img)
        {
            try
            {
                if (brightnessState)
                {
                    if (img.Brightness == 0 &&
                    img.Contrast == 0 &&
                    img.Sharpness == 0)
                    {
                        // Stores the bytes on the ImageDetails item itself, so the list entry
                        // keeps them after this call.
                        img.BitMapImage = ImageUtil.GetByteArrayFromPath(img.FilePath);
                        tempProcessImage = img.BitMapImage;
                        firstTimeProcess = 1;
                    }
                    if (img.ImageCaptureMode != CaptureModes.Montage)
                    {
                        return ImageUtil.GetByteArrayFromPath(img.FilePath);
                    }
                }
                if (ImageBuffers.PlayerType == Products.Classic)
                {// Classic Brightness, Contrast Functions
                    return processImageBCforClassic(img);
                }
                else
                {// NEO HD Brightness, Contrast  Functions
                    return ApplyBrightnessAndContrast(img);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error in compare screen ProcessBrightnessandcontrasttool", ex);
                Cursor.Current = Cursors.Default;
                return ImageUtil.GetByteArrayFromPath(img.FilePath);
            }
        }

        /// <summary>
        /// Builds a tone curve and applies brightness and contrast to the image's bitmap through
        /// CalculateAndApplyLUT; sharpness is not used on this path. The result is stored on
        /// img.BitMapImage and returned.
        /// </summary>
        private byte[] processImageBCforClassic(ImageDetails img)
        {
            //Classic Brightness, Contrast Functions
            if (img == null && RightPanelImagesToCompare.Count == 1)
            {
                // With a null image and a single right-panel entry, the bitmap comes from that
                // entry's file instead.
                originalImageBMP = ImageUtil.GetBitmapFromLocation(RightPanelImagesToCompare[0].FilePath);
            }
            else
            {
                originalImageBMP = ImageUtil.GetBitmapFromLocation(img.FilePath);
            }
            Cursor.Current = Cursors.WaitCursor;
            // With gmapLength 4 the points are (0,0), (51,51), (102,102), (153,153), (204,204) and
            // (255,255), a straight diagonal that brightness and contrast then bend.
            Point[] gp = new Point[gmapLength + 2];
            gp[0] = new Point(0, 0);
            for (int i = 1; i < gmapLength + 1; i++)
            {
                gp[i] = new Point(i * 51, i * 51);
            }
            gp[gp.Length - 1] = new Point(255, 255);
            originalImage = ImageUtil.CalculateAndApplyLUT(gp, img.Brightness, img.Contrast, originalImageBMP);
            // The first processed result goes to tempProcessImage and later ones to
            // finalProcessImage; after the first call the counter stays at 2.
            if (firstTimeProcess == 0)
            {
                tempProcessImage = originalImage;
                firstTimeProcess = 1;
            }
            else if (firstTimeProcess >= 1)
            {

                finalProcessImage = originalImage;
                firstTimeProcess = 2;
            }
            img.BitMapImage = originalImage;
            return originalImage;
        }
        /// <summary>
        /// Reads the file bytes, then applies brightness, contrast and sharpness in that order,
        /// each native call using the same array as input and output, so the effects add up.
        /// High-resolution captures get no mask and the HR playback flag; other captures get a mask
        /// built from resolution, capture mode and operating mode. The return codes are stored but
        /// not checked.
        /// </summary>
        private byte[] ApplyBrightnessAndContrast(ImageDetails img)
        {
            Cursor.Current = Cursors.WaitCursor;
            originalImage = ImageUtil.GetByteArrayFromPath(img.FilePath);
            var isHrPlayback = (img.ImageCaptureMode == CaptureModes.HRImage) ? true : false;
            var mask = (img.ImageCaptureMode == CaptureModes.HRImage) ? null : ImageUtil.InitMaskForBcs(img.ImgResolution, img.ImageCaptureMode, img.OperatingMode);
            statusType = ImageToolsUtil.ImagingTools_ApplyBrightness(originalImage, originalImage, img.Brightness, mask, isHrPlayback);
            statusType = ImageToolsUtil.ImagingTools_ApplyContrast(originalImage, originalImage, img.Contrast, mask, isHrPlayback);
            statusType = ImageToolsUtil.ImagingTools_ApplySharpness(originalImage, originalImage, img.Sharpness, mask, isHrPlayback);
            if (firstTimeProcess == 0)
            {
                tempProcessImage = originalImage;
                firstTimeProcess = 1;
            }
            else if (firstTimeProcess >= 1)
            {
                finalProcessImage = originalImage;
                firstTimeProcess = 2;
            }
            img.BitMapImage = originalImage;
            return originalImage;
        }

        /// <summary>
        /// Runs the NEOHD enhancement at the given level. A null result or an exception falls back
        /// to the raw file bytes; on success the wait cursor stays set until the calling
        /// Show*PanelImage resets it.
        /// </summary>
        private byte[] ProcessEnhance(string filePath, int imgEnhanceLevel)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                return Util.Util.Enhance.Enhance_NEO_HD(filePath, imgEnhanceLevel) ?? ImageUtil.GetByteArrayFromPath(filePath);
            }
            catch (Exception ex)
            {
                Cursor.Current = Cursors.Default;
                Logger.LogInfo("Error in compare screen ProcessEnhance ", ex);
                return ImageUtil.GetByteArrayFromPath(filePath);
            }
        }
        #endregion

        #endregion
    }
}
