/*
 * Drives a screen for marking lesions on the stored images of a patient's latest visit. It lists
 * the images whose operating mode is fundus, external, anterior or EPI. For the chosen image it
 * builds a binary candidate mask from the green channel. On each canvas click with the "lesions"
 * tool, it outlines the largest contour found in an 80-pixel box around the click. Setting Data
 * loads the list, the LesionMarkerLoaded command picks the starting image, and SwitchImage loads
 * pixels, stored lesions and the mask before any click is handled; outlines live in a separate
 * overlay image that is added to the input image and copied into RenderedImage and OverLayImage
 * after every change.
 */
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using Dorvetec.Trinethra.Base;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Resources;
using Dorvetec.Trinethra.Resources.ImageToolBase;
using Dorvetec.Trinethra.Resources.UiElements;
using Dorvetec.Trinethra.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Dorvetec.Trinethra.UI.ImageTools.ViewModels
{
    public class LesionMarkerVM : ImageToolsBaseVM
    {

        /// <summary>
        /// Static, so one value is shared by every instance of this view model. It is set true in
        /// LesionLoaded, and no code in this class sets it back to false. It keeps the
        /// SelectedImage setter and the unsaved-change check in SwitchImage idle until the first
        /// load.
        /// </summary>
        private static bool lesionLoaded = false;
        public ILesionMarker LesionMarkerAnnotator = null;
        private bool selectedLesion = false;
        /// <summary>
        /// Side in pixels of the square searched around a click in MarkLesions. CheckLesion and
        /// RedrawLesions rebuild that same square from a stored mouse position.
        /// </summary>
        private readonly int boxSize = 80;
        /// <summary>
        /// Side of the square boundary stored with each lesion. This square is recentred on the
        /// found contour rather than on the click.
        /// </summary>
        private readonly int ROISize = 80;
        /// <summary>
        /// Binary mask built by detectLesionSet for the current image. MarkLesions sets its ROI to
        /// the click box before searching contours, so SwitchImage must have run before a click is
        /// handled.
        /// </summary>
        private Image<Gray, byte> redLesionMask = null;
        /// <summary>
        /// Image of the input size that holds only drawn outlines. It is added to inputImg to
        /// produce outputImage, which is what gets displayed.
        /// </summary>
        private Image<Bgr, byte> overlayImg = null;
        private Image<Bgr, byte> inputImg = null;
        private Image<Bgr, byte> outputImage = null;
        private List<LesionInfo> lesionSet = null;
        /// <summary>
        /// Snapshot taken with Clone after each load, save, reset or unsaved-data prompt.
        /// CheckImageValueChanged and the SelectedImage setter act only once it is non-null.
        /// </summary>
        private ImageDetails oldImageToEdit = null;
        /// <summary>
        /// Lesion count at the last load, save or reset. CheckImageValueChanged compares the
        /// current count with it to decide whether to ask about unsaved data.
        /// </summary>
        private int prevLesionCount = 0;

        public List<LesionInfo> oldLesionSet { get; set; } = null;



        /// <summary>
        /// Reading returns the patient. Setting stores the value through the base class, then
        /// reloads the image list and the first display via initLesionMarker, and only then raises
        /// the change.
        /// </summary>
        public override object Data
        {
            get { return patient; }
            set
            {
                base.Data = value;
                initLesionMarker();
                this.OnPropertyChanged("Data");
            }

        }
        private WriteableBitmap renderedImage = null;
        public WriteableBitmap RenderedImage
        {
            get { return renderedImage; }
            set
            {
                renderedImage = value;
                this.OnPropertyChanged("RenderedImage");

            }
        }

        #region propery Binding
        private IList<ImageDetails> images;

        public RelayCommand LesionMarkerLoaded { get; set; }
        public IList<ImageDetails> Images
        {
            get { return images; }
            set
            {
                images = value;
                this.OnPropertyChanged("Images");
            }
        }

        private ImageDetails selectedImage;

        public RelayCommand<string> ReportSelectionCommand { get; set; }

        public ImageDetails SelectedImage
        {
            get { return selectedImage; }
            set
            {
                if (selectedImage == value)
                {
                    return;
                }
                selectedImage = value;

                // Before loading completes, the value is only stored. Afterwards SwitchImage does
                // the loading; it assigns SelectedImage again with the same value, which returns
                // at the equality check above.
                if (selectedImage != null && lesionLoaded && oldImageToEdit != null)
                {
                    SwitchImage(selectedImage);
                    this.OnPropertyChanged("SelectedImage");
                }
            }
        }

        private int selectedItemIndex;

        public int SelectedItemIndex
        {
            get { return selectedItemIndex; }
            set
            {
                selectedItemIndex = value;
                this.OnPropertyChanged("SelectedItemIndex");

            }
        }


        private string selectedTool = "pan";
        public string SelectedTool
        {
            get { return selectedTool; }
            set
            {
                selectedTool = value;
                this.OnPropertyChanged("SelectedTool");
            }
        }
        private bool canvasVisibility = true;
        public bool CanvasVisibility
        {
            get { return canvasVisibility; }
            set
            {
                canvasVisibility = value;
                this.OnPropertyChanged("CanvasVisibility");
            }
        }

        private string filterSelection;

        public string FilterSelection
        {
            get { return filterSelection; }
            set
            {
                // An equal value returns early, so re-selecting the same filter does not rebuild
                // the list.
                if (filterSelection == value)
                {
                    return;
                    //No need to proceed any further
                }
                else
                {
                    filterSelection = value;
                    SelectedFilterItem(filterSelection);
                    this.OnPropertyChanged("FilterSelection");
                }

            }
        }

        private ImageDetails overLayImage;

        public ImageDetails OverLayImage
        {
            get { return overLayImage; }
            set
            {
                overLayImage = value;
                this.OnPropertyChanged("OverLayImage");
            }
        }

        public RelayCommand CanvasMouseDown { get; set; }

        public RelayCommand DeleteLesionMark { get; set; }
        #endregion
        #region Methods and EventHandlers

        /// <summary>
        /// Creates a blank bitmap and an input buffer at the capture size. SwitchImage later writes
        /// each image file's bytes into this fixed-size inputImg.
        /// </summary>
        public LesionMarkerVM()
        {
            LesionMarkerLoaded = new RelayCommand(LesionLoaded);
            ToolSelectionCommand = new RelayCommand<string>(SelectTool);
            ReportSelectionCommand = new RelayCommand<string>(ReportTemplateSelection);
            DeleteLesionMark = new RelayCommand(DeleteLesion);
            ToolSelectionCommand = new RelayCommand<string>(SelectTool);


            CanvasMouseDown = new RelayCommand(CanvasMouseDownClick);
            RenderedImage = new WriteableBitmap(ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight, ImageBuffers.Xdpi, ImageBuffers.Ydpi, ImageBuffers.MediaFormat, null);
            OverLayImage = new ImageDetails();
            inputImg = new Image<Bgr, byte>(ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight);
            lesionSet = new List<LesionInfo>();
            // The montage report template is hidden for these three product types and shown for
            // every other one.
            if (ImageBuffers.PlayerType == Products.TRINETHRA_SINGLE_CAM || ImageBuffers.PlayerType == Products.HMTL || ImageBuffers.PlayerType == Products.DHN)
            {
                MontageTemplateVisibility = false;
            }
            else
            {
                MontageTemplateVisibility = true;
            }
        }

        /// <summary>
        /// Handles LesionMarkerLoaded. It chooses the image whose id equals patient.LatestImageId,
        /// or the first image when none matches, and shows it with SwitchImage. When the list is
        /// null or empty, it alerts that no images were found.
        /// </summary>
        private void LesionLoaded()
        {
            try
            {
                if (Images?.Count > 0)
                {
                    ImageDetails img = Images.FirstOrDefault(i => i.ImageId == patient.LatestImageId);

                    if (img == null)
                    {
                        // Set before SwitchImage, whose unsaved-change check tests this flag.
                        lesionLoaded = true;

                        SwitchImage(Images[0]);
                    }
                    else
                    {
                        // At this point lesionLoaded may still be false, in which case this
                        // assignment only stores the selection; the explicit SwitchImage below
                        // does the loading.
                        SelectedImage = img;
                        // Linear search for the index so the list selection highlights the same
                        // item. The index stays 0 only when no id matches.
                        int SelectedItemIndex1 = 0;
                        for (int i = 0; i < Images.Count; i++)
                        {
                            if (Images[i].ImageId == SelectedImage.ImageId)
                            {
                                SelectedItemIndex1 = i;
                                break;
                            }
                        }
                        lesionLoaded = true;

                        SelectedItemIndex = SelectedItemIndex1;
                        SwitchImage(Images[SelectedItemIndex1]);

                    }
                }
                else
                {
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("NO_IMAGES_FOUND"), string.Empty);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error in LesionMarker Load", ex);
            }
            // Set even after an exception or an empty list, so later selections are handled.
            lesionLoaded = true;
        }

        /// <summary>
        /// Keeps the latest visit's non-deleted images in the four operating modes and shows the
        /// one matching LatestImageId in renderedImage. When none matches, Image is null and
        /// showImage clears the bitmap.
        /// </summary>
        private void initLesionMarker()
        {
            var images = reviewRepo.GetImageDetails(patient.LatestVisitId).Where(i => (i.OperatingMode == ImageTypes.FUNDUS 
            || i.OperatingMode == ImageTypes.EXTERNAL 
            || i.OperatingMode == ImageTypes.ANTERIOR || i.OperatingMode == ImageTypes.EPI) 
            && !i.IsDeleted);

            Images = new ObservableCollection<ImageDetails>(images);

            Image = images.FirstOrDefault(i => i.ImageId == patient.LatestImageId);
            showImage();
        }

        /// <summary>
        /// Handles toolbar commands. After the switch, every tool name, including actions such as
        /// "save" and "reset", becomes SelectedTool and is passed to the annotator. Clicks
        /// therefore mark lesions only while "lesions" is the last tool chosen.
        /// </summary>
        public void SelectTool(string tool)
        {
            switch (tool)
            {
                case "cancel":
                    try
                    {
                        // Offers to save unsaved changes, then records the current image so the
                        // review page opens on it. The two removals drop the first two entries of
                        // the page stack before navigating.
                        CheckImageValueChanged();
                        patient.LatestVisitId = Image.VisitId;
                        patient.LatestImageId = Image.ImageId;
                        PageTurner.PageStack.RemoveAt(0);
                        PageTurner.PageStack.RemoveAt(0);
                        PageTurner.ChangePage(Pages.REVIEWPAGE, Data);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError("Error while closing LesionMarker screen and navigating to Review screen", ex);
                    }
                    break;
                case "zoomin":
                    LesionMarkerAnnotator.ZoomIn();
                    break;
                case "zoomout":
                    LesionMarkerAnnotator.ZoomOut();
                    break;

                case "fittoview":
                    LesionMarkerAnnotator.Reset();
                    break;

                case "lesions":
                    SelectedTool = tool;

                    break;

                case "pan":
                    SelectedTool = "pan";
                    ShowOrHidePan = false;

                    break;

                case "disablepan":
                    SelectedTool = "disablepan";
                    ShowOrHidePan = true;
                    break;       

                case "show":
                    ShowandHideVisible = false;
                    CanvasVisibility = true;
                    break;

                case "hide":
                    ShowandHideVisible = true;
                    CanvasVisibility = false;
                    break;

                case "reportWindowPopup":
                    ShowReportFormat = true;
                    break;

                case "reportWindowHide":
                    ShowReportFormat = false;
                    break;

                case "save":
                    // After saving, the snapshot and count are refreshed, so
                    // CheckImageValueChanged no longer sees a difference.
                    SaveLesions();
                    oldImageToEdit = Image.Clone();
                    prevLesionCount = Image.LesionInfo.Count;
                    break;

                case "clear":
                    // Clears only the overlay and the in-memory lists; the repository is not
                    // touched here.
                    ClearLesions();
                    lesionSet.Clear();
                    Image.LesionInfo.Clear();
                    break;

                case "reset":

                    // After confirmation, removes all stored lesions and the edit state for the
                    // image, empties the overlay, and resets the count and snapshot. It then
                    // forces a garbage collection and waits for finalizers before deleting the
                    // image's annotation JPEG under the relative Annotations folder.
                    if (DesktopAlertHelper.ShowRadConfirmWindow(Localizer.GetText("DIALOG_IMAGE_RESET"), "Yes", "No") == (int)CustomDialogResult.OkOrYes)
                    {
                        Image.IsEdited = false;
                        Image.AddInReport = false;
                        LesionMarkerAnnotator.Reset();
                        reviewRepo.DeleteAllLesions(Image);
                        Image.LesionInfo.Clear();
                        reviewRepo.UpdateImageEditState(Image, false, "lession");
                        ClearLesions();
                        prevLesionCount = 0;                        
                        oldImageToEdit = Image.Clone();
                        this.OnPropertyChanged("Image");                       
                        CollectionViewSource.GetDefaultView(Images).Refresh();
                        GC.Collect();
                        GC.WaitForPendingFinalizers();


                        if (File.Exists("Annotations\\" + Image.ImageId + ".jpeg"))
                        {
                            File.Delete("Annotations\\" + Image.ImageId + ".jpeg");

                        }
                    }

                    break;
            }
            SelectedTool = tool;
            LesionMarkerAnnotator.SelectTool(tool);
        }

        /// <summary>
        /// Loads an image for editing in a fixed order. It resets the view and disables pan, then
        /// offers to save changes on the previous image. Next it reads the pixels into inputImg,
        /// rebuilds the overlay and mask, fetches stored lesions, takes a snapshot and redraws. The
        /// unsaved check must run before Image is replaced, since it reads the current Image.
        /// </summary>
        private void SwitchImage(ImageDetails img)
        {
            try
            {
                LesionMarkerAnnotator?.Reset();
                SelectTool("disablepan");
                if (img != null && oldImageToEdit != null && lesionLoaded)
                {
                    CheckImageValueChanged();
                }
                if (img != null)
                {
                    SelectedImage = img;
                    Image = img;
                    this.OnPropertyChanged("Image");
                    OverLayImage = Image;
                    this.OnPropertyChanged("OverLayImage");
                    // The file bytes are copied into the fixed-size inputImg buffer.
                    // showInputImage must follow so the overlay and the mask are rebuilt from the
                    // new pixels.
                    inputImg.Bytes = SelectedImage.FilePath.GetByteArrayFromPath();
                    {
                        showInputImage();
                        OverLayImage = Image;
                        lesionSet = reviewRepo.GetLesionInformation(Image.ImageId);
                        Image.LesionInfo = lesionSet;
                        if(Image.LesionInfo!=null)
                        {
                            prevLesionCount = Image.LesionInfo.Count;
                            oldLesionSet = Image?.LesionInfo;
                        }
                           
                        oldImageToEdit = Image.Clone();
                        RedrawLesions(lesionSet);
                        laterality = Image.Laterality;
                        this.OnPropertyChanged("Laterality");
                        // Any stored lesion marks the image as edited and refreshes the list view
                        // so its item shows that state.
                        if (Image.LesionInfo.Count > 0)
                        {
                            Image.IsEdited = true;
                            CollectionViewSource.GetDefaultView(Images).Refresh();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error in LesionMarker SwitchImage", ex);
            }
        }

        /// <summary>
        /// Compares only the lesion count with prevLesionCount and asks whether to save when they
        /// differ. Whatever the answer, the snapshot is retaken, but prevLesionCount is not updated
        /// here. Example: 3 lesions loaded and one marked gives 4 ≠ 3, so the prompt appears; any
        /// change that leaves the count at 3 does not prompt.
        /// </summary>
        private void CheckImageValueChanged()
        {
            if (image.LesionInfo !=null && oldImageToEdit!=null)
            {
                if (Image.LesionInfo.Count != prevLesionCount)
                {
                    if (DesktopAlertHelper.ShowRadConfirmWindow(Localizer.GetText("UNSAVED_DATA"), "Yes", "No") == (int)CustomDialogResult.OkOrYes)
                    {
                        SaveLesions();
                        oldImageToEdit = Image.Clone();
                    }
                    else
                    {
                        oldImageToEdit = Image.Clone();
                    }
                }
                else
                {
                    oldImageToEdit = Image.Clone();
                }
            }
        }

        /// <summary>
        /// Copies CaptureBufferSize bytes of the raw file of Image into renderedImage, or clears
        /// the bitmap when no image is set. Unlike SwitchImage, it draws no overlay.
        /// </summary>
        private void showImage()
        {
            if (Image != null)
            {
                byte[] bytes = Image.FilePath.GetByteArrayFromPath();
                renderedImage.FromByteArray(bytes, 0, ImageBuffers.CaptureBufferSize);
            }
            else
            {
                renderedImage.Clear();
            }
        }

        private void CanvasMouseDownClick()
        {
            MarkLesions();
        }

        private void MarkLesions()
        {
            System.Windows.Point mousePosition;

            int contourIdx = 0;
            try
            {

                // Clicks are ignored unless the lesion tool is active.
                if (SelectedTool == "lesions")
                {
                    mousePosition = LesionMarkerAnnotator.GetMousePosition();

                    if (Image.LesionInfo.Count > 0)
                    {
                        selectedLesion = false;
                        // CheckLesion returns 1 or 0. A positive result means the new box would
                        // touch an existing lesion boundary, so no lesion is added and the user is
                        // alerted instead.
                        if ((Convert.ToInt32(CheckLesion(Image.LesionInfo, mousePosition))) > 0)
                        {
                            selectedLesion = true;
                        }
                        else
                        {
                            selectedLesion = false;
                        }
                    }
                    else
                    {
                        selectedLesion = false;
                    }

                    if (!selectedLesion)
                    {
                        // Builds a box of boxSize centred on the click, where boxSize / 2 is
                        // integer 40. Example: a click at (300,200) gives the rectangle
                        // (260,160,80,80).
                        var rect = new Rectangle(System.Convert.ToInt32(mousePosition.X - boxSize / 2), System.Convert.ToInt32(mousePosition.Y - boxSize / 2), boxSize, boxSize);

                        redLesionMask.ROI = new Rectangle(rect.X, rect.Y, boxSize, boxSize);

                        using (Mat hierarchy = new Mat())
                        {
                            using (VectorOfVectorOfPoint contours = new VectorOfVectorOfPoint())
                            {
                                double maxArea = 0;
                                // Contours are found only inside the ROI, so their points are
                                // relative to the box's top-left corner.
                                CvInvoke.FindContours(redLesionMask, contours, hierarchy, RetrType.Tree, ChainApproxMethod.ChainApproxNone);
                                // -1 means no contour was found. Only contours with an area above
                                // zero can be chosen, so the largest positive-area contour wins
                                // and ties keep the earlier index.
                                contourIdx = -1;

                                for (int i = 0; i < contours.Size; i++)
                                {
                                    double area = CvInvoke.ContourArea(contours[i]);
                                    if (area > maxArea)
                                    {
                                        maxArea = area;
                                        contourIdx = i;
                                    }
                                }
                                //Extract the lesion contour and plot it on the overlay image
                                if (contourIdx >= 0)
                                {

                                    VectorOfPoint array = new VectorOfPoint(contours[contourIdx].ToArray());

                                    // The offset moves the ROI-relative points into full-image
                                    // coordinates, because overlayImg has no ROI set here.
                                    CvInvoke.DrawContours(overlayImg, contours, contourIdx, new MCvScalar(190, 143, 0), 2, LineType.AntiAlias, null, 0, new Point(redLesionMask.ROI.X, redLesionMask.ROI.Y));

                                    //extract the boundary element

                                    Rectangle lesionBoundary = CvInvoke.BoundingRectangle(array);

                                    // Recentres a ROISize square on the centre of the contour's
                                    // bounding box. Example: an ROI at (260,160) and a bounding
                                    // box (20,30,10,12) give a centre of (25,36), so the stored
                                    // boundary is (245,156,80,80).
                                    Rectangle updatedROI = redLesionMask.ROI;

                                    double centroidx = lesionBoundary.X + lesionBoundary.Width / 2.0;
                                    double centroidy = lesionBoundary.Y + lesionBoundary.Height / 2.0;


                                    updatedROI.X = (int)(updatedROI.X + centroidx - ROISize / 2);
                                    updatedROI.Y = (int)(updatedROI.Y + centroidy - ROISize / 2);
                                    updatedROI.Width = ROISize;
                                    updatedROI.Height = ROISize;


                                    // Points are kept relative to the click box, and the click
                                    // position is stored with them. RedrawLesions needs both to
                                    // rebuild the outline later.
                                    Image.LesionInfo.Add(new LesionInfo { ImageID = Image.ImageId, mousePosition = mousePosition, boundary = updatedROI, listofPoints = array.ToArray() });
                                    this.OnPropertyChanged("ImageToEdit");

                                }
                                else
                                {
                                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("LESION_NOT_DETECTED"), string.Empty);
                                }
                                inputImg.ROI = Rectangle.Empty;
                                // Byte images add with saturation at 255, so outline pixels
                                // brighten the image beneath them.
                                outputImage = overlayImg + inputImg;


                                OverLayImage.BitMapImage = outputImage.Bytes;
                                RenderedImage.FromByteArray(outputImage.Bytes);
                                this.OnPropertyChanged("OverLayImage");
                            }
                        }
                    }
                    else
                    {
DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("ALREADY_LESION_SELECTED_IN_THIS_REGION"), string.Empty);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while marking lesion", ex);
            }
        }

        /// <summary>
        /// Tests the four corners of a boxSize square centred on the click against each stored
        /// boundary. It returns 1 on the first hit and 0 otherwise, including for an empty list.
        /// Example: with boundary (245,156,80,80) and a click at (340,200), the corner (300,160)
        /// lies inside, giving 1. Contains includes the left and top edges but not the right and
        /// bottom ones.
        /// </summary>
        private int CheckLesion(List<LesionInfo> lesionInfo, System.Windows.Point mousePos)
        {

            foreach (LesionInfo lesion in lesionInfo)
            {
                if (lesion.boundary.Contains(new Point((int)(mousePos.X - boxSize / 2), (int)(mousePos.Y - boxSize / 2))))
                {
                    return 1;
                }
                else if (lesion.boundary.Contains(new Point((int)(mousePos.X + boxSize / 2), (int)(mousePos.Y - boxSize / 2))))
                {
                    return 1;
                }
                else if (lesion.boundary.Contains(new Point((int)(mousePos.X - boxSize / 2), (int)(mousePos.Y + boxSize / 2))))
                {
                    return 1;
                }
                else if (lesion.boundary.Contains(new Point((int)(mousePos.X + boxSize / 2), (int)(mousePos.Y + boxSize / 2))))
                {
                    return 1;
                }
            }
            return 0;
        }

        /// <summary>
        /// Method used to redraw the lesions in the UI
        /// </summary>
        /// <param name="lesion">List of LesionInfo type</param>
        private void RedrawLesions(List<LesionInfo> lesion)
        {

            try
            {
                if (lesion != null)
                {
                    // Starts from a blank overlay so that removed lesions disappear. With a null
                    // list, the overlay is left as it is and only recomposed.
                    ClearLesions();
                    foreach (LesionInfo lesionInfo in lesion)
                    {
                        // Each outline is drawn through an ROI rebuilt from its stored click
                        // position, because its points are relative to that box. The ROI is
                        // cleared first so the new rectangle is read in full-image coordinates.
                        overlayImg.ROI = Rectangle.Empty;
                        var rect = new Rectangle(System.Convert.ToInt32(lesionInfo.mousePosition.X - boxSize / 2), System.Convert.ToInt32(lesionInfo.mousePosition.Y - boxSize / 2), boxSize, boxSize);
                        overlayImg.ROI = rect;
                        overlayImg.DrawPolyline(lesionInfo.listofPoints, true, new Bgr(190, 143, 0), 2, LineType.AntiAlias, 0);

                    }
                }

                overlayImg.ROI = Rectangle.Empty;
                outputImage = overlayImg + inputImg;
                OverLayImage.BitMapImage = outputImage.Bytes;
                RenderedImage.FromByteArray(outputImage.Bytes);
                this.OnPropertyChanged("OverLayImage");
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while redrawing a lesion", ex);
            }
        }

        private void ClearLesions()
        {
            try
            {
                // Disposes the old overlay and replaces it with a blank one of the input size,
                // then recomposes and displays the result.
                overlayImg.Dispose();
                overlayImg = new Image<Bgr, byte>(inputImg.Width, inputImg.Height);
                outputImage = overlayImg + inputImg;
                OverLayImage.BitMapImage = outputImage.Bytes;
                RenderedImage.FromByteArray(outputImage.Bytes);
                overlayImg.ROI = Rectangle.Empty;
                this.OnPropertyChanged("OverLayImage");
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while clearing lesions", ex);
            }
        }

        private void showInputImage()
        {

            // Must run after inputImg holds the new pixels. It allocates a fresh overlay and
            // output at the input size, then rebuilds the mask.
            overlayImg = new Image<Bgr, byte>(inputImg.Width, inputImg.Height);
            outputImage = new Image<Bgr, byte>(inputImg.Width, inputImg.Height);

            detectLesionSet();
        }

        private void detectLesionSet()
        {
            // Channel 1 of a Bgr image is green.
            Image<Gray, byte> gImage = inputImg[1].Copy();

            // A median blur with aperture 193 gives a smooth background estimate. Subtracting the
            // original from it, with bytes saturating at zero, keeps only pixels darker than their
            // surroundings.
            var medImage = inputImg[1].SmoothMedian(193);
            redLesionMask = medImage.Sub(gImage);

            Gray meanIntensity;
            MCvScalar meanStd;

            redLesionMask.AvgSdv(out meanIntensity, out meanStd);

            // The threshold is the mean plus 1.3 standard deviations of the difference image.
            // Example: a mean of 10 and a deviation of 5 give 16.5, so values above it become 255
            // and all others 0.
            double thresh = meanIntensity.Intensity + 1.3 * meanStd.V0;

            redLesionMask._ThresholdBinary(new Gray(thresh), new Gray(255));
            // One dilation, then an opening with a 3x3 rectangular kernel run twice, removes small
            // specks while keeping larger regions.
            redLesionMask._Dilate(1);


            var kernel = CvInvoke.GetStructuringElement(ElementShape.Rectangle, new Size(3, 3), new Point(1, 1));
            CvInvoke.MorphologyEx(redLesionMask, redLesionMask, MorphOp.Open, kernel, new Point(1, 1), 2, BorderType.Reflect101, new MCvScalar(255, 0, 0));

        }

        private void SaveLesions()
        {
            // The result of AddOrUpdateLesionDetails only decides the edited flag and the saved
            // message. Update runs either way, and the list view is then refreshed.
            if (reviewRepo.AddOrUpdateLesionDetails(Image))
            {
                Image.IsEdited = true;
                DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("DATA_SAVED"), string.Empty);
            }
            reviewRepo.Update(Image);
            OnPropertyChanged("Image");
            CollectionViewSource.GetDefaultView(Images).Refresh();
        }

        private void DeleteLesion()
        {
            try
            {

                // Removes the first lesion in lesionSet whose boundary contains the delete
                // position, then redraws. It does nothing when the list is empty or no boundary
                // contains the point.
                if (lesionSet.Any())
                {
                    System.Windows.Point mousePos = LesionMarkerAnnotator.GetDeleteLesionPosition();
                    var selectedLesion = lesionSet.FirstOrDefault(x => x.boundary.Contains(Convert.ToInt32(mousePos.X), Convert.ToInt32(mousePos.Y)));

                    if (selectedLesion != null)
                    {
                        lesionSet.Remove(selectedLesion);
                        RedrawLesions(lesionSet);
                    }



                }
            }
            catch(Exception ex)
            {            
            Logger.LogError("Error while deleting lesion",ex);
            }
        }

        public override void MarkForReportUpdation()
        {
            CollectionViewSource.GetDefaultView(this.Images).Refresh();
        }

        private void SelectedFilterItem(string obj)
        {
            try
            {

                // Rebuilds Images for ALL, LEFT (Laterality "L") or RIGHT ("R") with the same mode
                // filter as initLesionMarker; any other value leaves the list unchanged. It then
                // selects the first image, or clears the display, hides the canvas and alerts when
                // the list is empty. Exceptions are discarded without logging.
                switch (obj)
                {
                    case "ALL":
                        Images = new ObservableCollection<ImageDetails>(reviewRepo.GetImageDetails(patient.LatestVisitId).Where(i => (i.OperatingMode == ImageTypes.FUNDUS 
                        || i.OperatingMode == ImageTypes.EXTERNAL 
                        || i.OperatingMode == ImageTypes.ANTERIOR
                        || i.OperatingMode == ImageTypes.EPI) 
                        && !i.IsDeleted));
                        break;
                    case "LEFT":
                        Images = new ObservableCollection<ImageDetails>(reviewRepo.GetImageDetails(patient.LatestVisitId).Where(i => (i.OperatingMode == ImageTypes.FUNDUS 
                        || i.OperatingMode == ImageTypes.EXTERNAL 
                        || i.OperatingMode == ImageTypes.ANTERIOR 
                        || i.OperatingMode == ImageTypes.EPI) 
                        && !i.IsDeleted && i.Laterality == "L"));
                        break;
                    case "RIGHT":
                        Images = new ObservableCollection<ImageDetails>(reviewRepo.GetImageDetails(patient.LatestVisitId).Where(i => (i.OperatingMode == ImageTypes.FUNDUS 
                        || i.OperatingMode == ImageTypes.EXTERNAL 
                        || i.OperatingMode == ImageTypes.ANTERIOR  
                        || i.OperatingMode == ImageTypes.EPI) 
                        && !i.IsDeleted && i.Laterality == "R"));
                        break;
                }
                if (Images != null && Images.Count > 0)
                {
                    SelectedItemIndex = 0;
                    SelectedImage = Images.First();
                }
                else
                {
                    Image.BitMapImage = null;
                    RenderedImage = new WriteableBitmap(ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight, ImageBuffers.Xdpi, ImageBuffers.Ydpi, ImageBuffers.MediaFormat, null);
                    Image.IsVideo = false;
                    SelectedImage = null;
                    this.OnPropertyChanged("Image");
                    CanvasVisibility = false;
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("NO_IMAGES_FOUND"), string.Empty);
                }
            }
            catch (Exception)
            {

            }
        }

        private void ReportTemplateSelection(string template)
        {
            // Offers to save, records the current image, and counts marked images through the
            // repository, passing the montage flag only for "MONTAGE". Minimums are one for
            // STANDARD_ONE and MONTAGE, two for the two-image templates, and four for the
            // four-image ones. Example: 3 marked for STANDARD_FOUR shows an alert and stays on
            // this page.
            CheckImageValueChanged();
            patient.LatestVisitId = Image.VisitId;
            patient.LatestImageId = Image.ImageId;

            int markedCount = reviewRepo.GetMarkedImages(patient.LatestVisitId, template == "MONTAGE");
            bool valid = true;
            switch (template)
            {
                case "STANDARD_ONE":
                    if (markedCount < 1)
                    {
                        DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("ONE_IMAGES_SELECTED"), string.Empty);
                        valid = false;
                    }
                    break;

                case "STANDARD_TWO":
                    if (markedCount < 2)
                    {
                        DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("TWO_IMAGES_SELECTED"), string.Empty);
                        valid = false;
                    }
                    break;

                case "STANDARD_FOUR":
                    if (markedCount < 4)
                    {
                        DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("FOUR_IMAGES_SELECTED"), string.Empty);
                        valid = false;
                    }
                    break;
                case "MONTAGE":
                    if (markedCount < 1)
                    {
                        DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("ONE_IMAGES_SELECTED"), string.Empty);
                        valid = false;
                    }
                    break;

                case "LANDSCAPE_TWO":
                    if (markedCount < 2)
                    {
                        DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("TWO_IMAGES_SELECTED"), string.Empty);
                        valid = false;
                    }
                    break;
                case "LANDSCAPE_FOUR":
                    if (markedCount < 4)
                    {
                        DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("FOUR_IMAGES_SELECTED"), string.Empty);
                        valid = false;
                    }
                    break;
                case "NURA_STANDARD_FOUR":
                    {
                        // Forces the count to 1, so this template passes however many images are
                        // marked.
                        markedCount = 1;
                    }
                    break;
            }

            // TEXT proceeds even with zero marked images. Template names outside the switch
            // proceed whenever at least one image is marked.
            if (markedCount > 0 || template == "TEXT")
            {
                if (valid)
                {
                    patient.SelectedReportTemplate = template;
                    PageTurner.ChangePage(Pages.REPORT_STEP_ONE, Data);
                }
            }
        }
        public override bool InTransaction
        {
            // Writes the current image's visit and image ids back to the patient and always
            // reports false. If that write fails, the error is logged and false is still returned.
            // The setter ignores any value.
            get
            {
                try
                {
                    patient.LatestVisitId = Image.VisitId;
                    patient.LatestImageId = Image.ImageId;
                    return false;
                }
                catch (Exception ex)
                {
                    Logger.LogError("error exiting the LesionMarker screen", ex);
                    return false;
                }
            }
            set
            {
            }
        }
        #endregion
        public override void BeginEdit()
        {
        }

        public override void CancelEdit()
        {
        }

        public override void EndEdit()
        {
        }

    }
}
