/*
 * Lets a user measure how opaque the pupil is in the retro-illumination images of the patient's
 * latest visit, and save the result per image. Setting Data loads the image list. The load command
 * then picks a starting image through SwitchImage. SwitchImage first asks about unsaved edits on
 * the outgoing image, then loads the new bitmap and any stored pupil region. DetectandDrawPupil
 * turns the region, whether stored, drawn or auto-detected, into an opacity percentage and a
 * rendered output bitmap. The fields dbROI and pupilEditMode choose which source
 * DetectandDrawPupil uses. The oldImageToEdit snapshot is what CheckImageValueChanged compares
 * against before switching, closing or opening a report.
 */
using Dorvetec.Trinethra.Base;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Resources;
using Dorvetec.Trinethra.Resources.ImageToolBase;
using Dorvetec.Trinethra.Resources.UiElements;
using Dorvetec.Trinethra.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Dorvetec.Trinethra.UI.ImageTools.ViewModels
{
    public class OpacityDetectionVM : ImageToolsBaseVM
    {
        /// <summary>
        /// Static, so it is shared by every instance. It is only ever set to true, at the end of
        /// loading, and once true it lets SelectedImage changes trigger SwitchImage.
        /// </summary>
        private static bool OpacityLoaded;
        /// <summary>
        /// True when the current image's pupil region came from the repository. DetectandDrawPupil
        /// then reuses that region instead of detecting or reading the drawn circle.
        /// </summary>
        private bool dbROI;
        /// <summary>
        /// Clone of Image taken after each load, save or prompt. CheckImageValueChanged compares
        /// its PupilROI with the live one to decide whether to ask about unsaved data.
        /// </summary>
        private ImageDetails oldImageToEdit;

        /// <summary>
        /// The getter returns the base patient object. The setter stores the value through the base
        /// class and then reloads the retro-illumination image list.
        /// </summary>
        public override object Data
        {
            get => patient;
            set
            {
                base.Data = value;
                initOpacityDetection();
                OnPropertyChanged("Data");
            }
        }

        /// <summary>
        /// Set by the "draw" tool. It is required by "calculate", and it makes DetectandDrawPupil
        /// take the region from the annotator's circle.
        /// </summary>
        private bool pupilEditMode;
        public IOpacityDetection OpacityDetectionAnnotator;

        /// <summary>
        /// Integer region (offsets, width, height) handed to the ImageToolsUtil detection calls. It
        /// is refilled from whichever pupil source is in use before each call.
        /// </summary>
        private Roi m_roi;
        /// <summary>
        /// Readonly and assigned Success in the constructor, so the Success checks in
        /// DetectandDrawPupil pass for the whole lifetime of the instance.
        /// </summary>
        private readonly ResponsneCode opacityStatus;

        private PupilInformation pupil;
        private WriteableBitmap renderedImage;
        /// <summary>
        /// Chooses between the automatic-detection branch and the manual-circle branch of
        /// DetectandDrawPupil.
        /// </summary>
        private bool autoPupilDetection = true;

        private IList<ImageDetails> images;
        private ImageDetails selectedImage;
        private int selectedItemIndex;
        private string selectedTool;
        private string filterSelection;
        private string opacityPercentageUI;

        public WriteableBitmap RenderedImage
        {
            get => renderedImage;
            set
            {
                renderedImage = value;
                OnPropertyChanged("RenderedImage");
            }
        }
        public IList<ImageDetails> Images
        {
            get => images;
            set
            {
                images = value;
                OnPropertyChanged("Images");
            }
        }

        /// <summary>
        /// Equal values return early. That early return is what stops the nested assignment inside
        /// SwitchImage from switching a second time.
        /// </summary>
        public ImageDetails SelectedImage
        {
            get => selectedImage;
            set
            {
                if (selectedImage == value)
                {
                    return;
                }

                selectedImage = value;
                // Before loading has finished, or while no snapshot exists, the value is only
                // stored: nothing is switched and no change is raised.
                if (selectedImage != null && OpacityLoaded && oldImageToEdit != null)
                {
                    SwitchImage(selectedImage);
                    OnPropertyChanged("SelectedImage");
                }
            }
        }

        public int SelectedItemIndex
        {
            get => selectedItemIndex;
            set
            {
                selectedItemIndex = value;
                OnPropertyChanged("SelectedItemIndex");
            }
        }

        public string SelectedTool
        {
            get => selectedTool;
            set
            {
                selectedTool = value;
                OnPropertyChanged("SelectedTool");
            }
        }

        /// <summary>
        /// A new value rebuilds Images through SelectedFilterItem before notifying. An unchanged
        /// value does nothing.
        /// </summary>
        public string FilterSelection
        {
            get => filterSelection;
            set
            {
                if (filterSelection == value)
                {
                    return;
                }
                filterSelection = value;
                SelectedFilterItem(filterSelection);
                OnPropertyChanged("FilterSelection");
            }
        }

        public string OpacityPercentageUI
        {
            get => opacityPercentageUI;
            set
            {
                opacityPercentageUI = value;
                OnPropertyChanged("OpacityPercentageUI");
            }
        }

        private bool ellipseVisibility = true;
        private ImageDetails originalImage;

        public ImageDetails OriginalImage
        {
            get => originalImage;
            set
            {
                originalImage = value;
                OnPropertyChanged("OriginalImage");
            }
        }

        public bool EllipseVisibility
        {
            get => ellipseVisibility;
            set
            {
                ellipseVisibility = value;
                OnPropertyChanged("EllipseVisibility");
            }
        }

        public RelayCommand OpacityDetectionLoaded { get; set; }

        public RelayCommand<string> ReportSelectionCommand { get; set; }
        public RelayCommand ResizePupilAreaCommand { get; private set; }
        public RelayCommand DeletePupilAreaCommand { get; private set; }

        public RelayCommand<object> MouseDownCommand { get; private set; }
        public RelayCommand<object> MouseMoveCommand { get; private set; }
        public RelayCommand<object> MouseLeaveCommand { get; private set; }

        /// <summary>
        /// Wires the commands, allocates a blank bitmap sized to the capture dimensions, and sets
        /// the montage visibility from the player type.
        /// </summary>
        public OpacityDetectionVM()
        {
            OpacityDetectionLoaded = new RelayCommand(LesionLoaded);
            ToolSelectionCommand = new RelayCommand<string>(SelectTool);
            ReportSelectionCommand = new RelayCommand<string>(ReportTemplateSelection);

            MouseDownCommand = new RelayCommand<object>(MousePointDownEvent);
            MouseLeaveCommand = new RelayCommand<object>(MouseLeaveEvent);
            MouseMoveCommand = new RelayCommand<object>(MouseMoveEvent);
            ResizePupilAreaCommand = new RelayCommand(ResizePupil);
            DeletePupilAreaCommand = new RelayCommand(DeletePupil);

            RenderedImage = new WriteableBitmap(ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight,
                ImageBuffers.Xdpi, ImageBuffers.Ydpi, ImageBuffers.MediaFormat, null);

            // Reads ImageToolsUtil.IsInitialized and discards the value; any effect comes from
            // that getter.
            _ = ImageToolsUtil.IsInitialized;
            opacityStatus = ResponsneCode.Success;

            EllipseVisibility = true;

            // The montage template is hidden for the three Artemis player types and shown for
            // every other one.
            if (ImageBuffers.PlayerType == Products.DORVETEC_ARTEMIS || ImageBuffers.PlayerType == Products.DORVETEC_ARTEMIS_2
                || ImageBuffers.PlayerType == Products.DORVETEC_ARTEMIS_WIDE)
                MontageTemplateVisibility = false;
            else
                MontageTemplateVisibility = true;
        }

        /// <summary>
        /// Chooses the first image to show. It prefers the image whose id matches
        /// patient.LatestImageId and otherwise falls back to the first image in the list.
        /// </summary>
        private void LesionLoaded()
        {
            try
            {
                if (Images?.Count > 0)
                {
                    var image = Images.FirstOrDefault(i => i.ImageId == patient.LatestImageId);
                    if (image == null)
                    {
                        // OpacityLoaded is raised before SwitchImage, so the unsaved-change check
                        // inside SwitchImage is not skipped because of the flag.
                        OpacityLoaded = true;
                        SwitchImage(Images[0]);
                    }
                    else
                    {
                        // On a first load oldImageToEdit is still null, so this assignment only
                        // stores the value and the explicit SwitchImage below does the work.
                        SelectedImage = image;
                        // Finds the list position of the chosen image so the list control can
                        // highlight it. For example, a match on the third element gives index 2.
                        int index = 0;
                        for (int i = 0; i < Images.Count; i++)
                        {
                            if (Images[i].ImageId == SelectedImage.ImageId)
                            {
                                index = i;
                                break;
                            }
                        }
                        OpacityLoaded = true;
                        SelectedItemIndex = index;
                        SwitchImage(Images[index]);
                    }
                }
                else
                {
                    // An empty or null list shows a "no images" alert instead of selecting
                    // anything.
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"),
                                    Localizer.GetText("NO_IMAGES_FOUND"), string.Empty);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error in OpacityDetection Load", ex);
            }
            // Runs even after an empty list or a logged exception, so later SelectedImage changes
            // always start switching images.
            OpacityLoaded = true;
        }
        private void initOpacityDetection()
        {
            // Keeps only retro-illumination images that are not deleted, from the patient's latest
            // visit.
            var imageList = reviewRepo.GetImageDetails(patient.LatestVisitId).Where(i => i.OperatingMode == ImageTypes.RETRO_ILLUMINATION && !i.IsDeleted);
            Images = new System.Collections.ObjectModel.ObservableCollection<ImageDetails>(imageList);
            // Image becomes the patient's latest image, or null when it is not in the filtered
            // set. showImage then renders it or clears the bitmap.
            Image = imageList.FirstOrDefault(i => i.ImageId == patient.LatestImageId);
            showImage();
        }

        /// <summary>
        /// Applies a toolbar action to local state and the annotator. Whatever the case,
        /// SelectedTool is set to the tool name afterwards and the name is forwarded to the
        /// annotator, including unknown names.
        /// </summary>
        public void SelectTool(string tool)
        {
            switch (tool)
            {
                case "fittoview": OpacityDetectionAnnotator.Reset(); break;
                // ShowOrHidePan is the inverse of pan mode: false while panning and true once pan
                // is disabled.
                case "pan": SelectedTool = "pan"; ShowOrHidePan = false; break;
                case "disablepan": SelectedTool = "disablepan"; ShowOrHidePan = true; break;
                case "zoomin": OpacityDetectionAnnotator.ZoomIn(); break;
                case "zoomout": OpacityDetectionAnnotator.ZoomOut(); break;
                // ShowandHideVisible is always set opposite to EllipseVisibility.
                case "show": ShowandHideVisible = false; EllipseVisibility = true; break;

                case "hide": ShowandHideVisible = true; EllipseVisibility = false; break;

                // Clearing both flags makes DetectandDrawPupil take the automatic detection path.
                // The detected region is then saved straight away.
                case "detect":
                    if (!autoPupilDetection)
                        break;
                    dbROI = false;
                    pupilEditMode = false;
                    DetectandDrawPupil();
                    SaveROI(Image);
                    OnPropertyChanged("Image");
                    break;

                // Starts a user-drawn circle and clears the shown percentage. Entering edit mode
                // is what later allows "calculate".
                case "draw":
                    OpacityDetectionAnnotator.CreatePupil();
                    EllipseVisibility = true;
                    pupilEditMode = true;
                    OpacityPercentageUI = null;
                    break;

                // The nested call briefly sets SelectedTool to "disablepan". The assignment after
                // the switch then restores it to "save".
                case "save": SelectTool("disablepan"); SaveROI(Image); OnPropertyChanged("Image"); break;

                // Ignored unless "draw" was used first. With edit mode on, DetectandDrawPupil
                // reads the drawn circle, and the result is saved.
                case "calculate":
                    if (!pupilEditMode)
                        break;
                    
                        SelectTool("disablepan");
                        EllipseVisibility = true;
                        DetectandDrawPupil();
                        SaveROI(Image);
                        OnPropertyChanged("Image");
                    break;

                case "clear": ClearOpacityValues(); break;
                case "reset": DeleteOpacityValues(); break;
                case "cancel": CloseOpacityTools(); break;

                case "reportWindowPopup":
                    ShowReportFormat = true;
                    break;

                case "reportWindowHide":
                    ShowReportFormat = false;
                    break;

                default:
                    break;
            }

            SelectedTool = tool;
            OpacityDetectionAnnotator.SelectTool(tool);
        }

        /// <summary>
        /// Before leaving, asks about unsaved edits and records the current image in the patient,
        /// so the review page opens on it.
        /// </summary>
        private void CloseOpacityTools()
        {
            try
            {
                if (Image != null && oldImageToEdit != null)
                    CheckImageValueChanged();

                if (Image != null)
                {
                    patient.LatestVisitId = Image.VisitId;
                    patient.LatestImageId = Image.ImageId;
                }

                // Removes the two entries at the front of the page stack before navigating. If
                // this throws, the error is logged and no navigation happens.
                PageTurner.PageStack.RemoveAt(0);
                PageTurner.PageStack.RemoveAt(0);
                PageTurner.ChangePage(Pages.ReviewPage, Data);
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while closing OpacityDetection screen and navigating to Review screen", ex);
            }
        }

        /// <summary>
        /// Runs only after the user confirms. It wipes the stored opacity result of the current
        /// image: edit flags, region, drawn pupil, repository edit state and the saved annotation
        /// file.
        /// </summary>
        private void DeleteOpacityValues()
        {
            int selectedValue = DesktopAlertHelper.ShowRadConfirmWindow(Localizer.GetText("DIALOG_IMAGE_RESET"), "Yes", "No");
            if (selectedValue == (int)CustomDialogResult.OkOrYes)
            {
                Image.IsEdited = false;
                Image.AddInReport = false;
                OpacityDetectionAnnotator.Reset();
                OpacityPercentageUI = null;
                Image.PupilROI = null;
                OpacityDetectionAnnotator.DeletePupilEvent();
                reviewRepo.UpdateImageEditState(Image, false, "opacity");
                pupilEditMode = false;
                RenderedImage.FromByteArray(image.BitMapImage);

                // The snapshot is retaken after the region is cleared, so the reset does not later
                // show up as an unsaved change.
                oldImageToEdit = Image.Clone();
                OnPropertyChanged("Image");
                CollectionViewSource.GetDefaultView(Images).Refresh();
                GC.Collect();
                GC.WaitForPendingFinalizers();
                // The file is looked up by a relative path built from the image id, for example
                // Annotations\42.jpeg for id 42.
                if (File.Exists("Annotations\\" + Image.ImageId.ToString() + ".jpeg"))
                {
                    File.Delete("Annotations\\" + Image.ImageId.ToString() + ".jpeg");
                }
                // Re-renders from the image file on disk and replaces the bitmap written a few
                // lines above.
                showImage();
            }
        }

        /// <summary>
        /// Clears the drawn region only in memory; the repository is not touched.
        /// </summary>
        private void ClearOpacityValues()
        {
            // The snapshot is taken before the region is emptied. A stored region of any size
            // above 1 therefore differs from the new empty one, and the next switch or close asks
            // whether to save.
            oldImageToEdit = Image.Clone();
            OpacityDetectionAnnotator.DeletePupilEvent();
            Image.PupilROI = new PupilInformation();
            pupilEditMode = false;
            OpacityPercentageUI = null;
            showImage();
        }

        /// <summary>
        /// Moves the screen to img. The order matters: the unsaved-change check runs while Image
        /// still refers to the outgoing image, and only then is Image replaced.
        /// </summary>
        private void SwitchImage(ImageDetails img)
        {
            try
            {
                OpacityDetectionAnnotator?.Reset();
                SelectTool("disablepan");

                if (img != null && oldImageToEdit != null && OpacityLoaded)
                {
                    CheckImageValueChanged();
                }

                if (img != null)
                {
                    // Setting the property to the value it already holds returns early in the
                    // setter, so this does not recurse into SwitchImage.
                    SelectedImage = img;
                    oldImageToEdit = img.Clone();

                    Image = img;
                    OnPropertyChanged("Image");
                    OriginalImage = img;

                    // The bitmap is reloaded from the file every time, which drops any output
                    // bitmap left from an earlier calculation.
                    Image.BitMapImage = ImageUtil.GetByteArrayFromPath(SelectedImage.FilePath);
                    // The laterality backing field is assigned directly, so its change
                    // notification is raised by hand.
                    laterality = Image.Laterality;
                    OnPropertyChanged("Laterality");
                    OpacityPercentageUI = null;

                    var roi = reviewRepo.GetImageROIDetails(Image.ImageId);
                    // A stored region counts only when both height and width are non-zero;
                    // otherwise the image is treated as having no region.
                    if (roi != null && roi.Height != 0 && roi.Width != 0)
                    {
                        dbROI = true;
                        pupilEditMode = false;
                        m_roi.xOffset = (int)roi.PointXY.X;
                        m_roi.yOffset = (int)roi.PointXY.Y;
                        m_roi.height = roi.Height;
                        m_roi.width = roi.Width;

                        image.PupilROI = roi;
                        // The stored percentage is rounded to three places, for example 12.34567
                        // becomes 12.346 and is shown as "12.346". The backing field is set
                        // without notification; DetectandDrawPupil sets the property again
                        // afterwards.
                        image.PupilROI.OpacityPercentage = Math.Round(roi.OpacityPercentage, 3);
                        opacityPercentageUI = image.PupilROI.OpacityPercentage.ToString("0.000");

                        // The snapshot is retaken after the stored region is attached, so a
                        // freshly loaded region never counts as an edit.
                        oldImageToEdit = Image.Clone();
                        DetectandDrawPupil();
                    }
                    else
                    {
                        OpacityDetectionAnnotator?.DeletePupilEvent();
                        dbROI = false;
                        // With automatic detection off, the image opens ready for a manual circle.
                        // Both paths show the raw image.
                        if (!autoPupilDetection)
                        {
                            pupilEditMode = true;
                            showImage();
                        }
                        else
                            showImage();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error While OpacityDetection SwitchImage", ex);
            }
        }

        /// <summary>
        /// Asks whether to save when the live region differs from the snapshot, then always
        /// refreshes the snapshot so the same change is not asked about twice. If the live region
        /// is null, nothing happens and the snapshot stays.
        /// </summary>
        private void CheckImageValueChanged()
        {
            // A missing snapshot region is treated as zero size at the origin. Any live region
            // wider or taller than 1, or placed away from the origin, then counts as a change.
            if (oldImageToEdit.PupilROI == null)
            {
                oldImageToEdit.PupilROI = new PupilInformation()
                {
                    Width = 0,
                    PointXY = new System.Windows.Point(0, 0),
                    Height = 0
                };
            }
            if (Image.PupilROI != null && oldImageToEdit.PupilROI != null)
            {
                // Width and height may drift by up to 1 without a prompt, but the position must
                // match exactly. For example, old height 100 and new height 101 passes, while 102
                // prompts.
                if (Math.Abs(Image.PupilROI.Height - oldImageToEdit.PupilROI.Height) > 1
                || Math.Abs(Image.PupilROI.Width - oldImageToEdit.PupilROI.Width) > 1 || !Equals(Image.PupilROI.PointXY.X, oldImageToEdit.PupilROI.PointXY.X)
                || !Equals(Image.PupilROI.PointXY.Y, oldImageToEdit.PupilROI.PointXY.Y))
                {
                    int selectedValue = DesktopAlertHelper.ShowRadConfirmWindow(Localizer.GetText("UNSAVED_DATA"), "Yes", "No");
                    if (selectedValue == (int)CustomDialogResult.OkOrYes)
                    {
                        OpacityDetectionAnnotator.SaveAnnotations(Image);
                        SaveROI(Image);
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
        /// Renders the current image file into the existing bitmap, copying CaptureBufferSize bytes
        /// from offset 0. With no image, the bitmap is cleared. The bitmap instance stays the same,
        /// so no property change is raised.
        /// </summary>
        private void showImage()
        {
            if (Image != null)
            {
                var temp = ImageUtil.GetByteArrayFromPath(Image.FilePath);
                renderedImage.FromByteArray(temp, 0, ImageBuffers.CaptureBufferSize);
            }
            else
            {

                renderedImage.Clear();
            }
        }

        /// <summary>
        /// Removes the drawn pupil and the stored region in the repository; the alert appears only
        /// when the repository reports success. Image.PupilROI itself is left as it is.
        /// </summary>
        private void DeletePupil()
        {
            OpacityDetectionAnnotator.DeletePupilEvent();

            if (reviewRepo.DeleteImageROIDetails(Image))
            {
                DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("ROI_DELETED_SUCCESSFULLY"), string.Empty);
            }
            pupilEditMode = false;
        }

        /// <summary>
        /// Draws the ellipse for the current pupil field, so callers must set pupil first.
        /// </summary>
        private void ResizePupil()
        {
            OpacityDetectionAnnotator.CreateImage(pupil);
        }

        private void MouseMoveEvent(object obj)
        {
            OpacityDetectionAnnotator.MouseMoveEvent(obj);
        }

        /// <summary>
        /// After the annotator handles the event, its current circle becomes Image.PupilROI. That
        /// is how drags and resizes become changes that CheckImageValueChanged can detect.
        /// </summary>
        public void MouseLeaveEvent(object obj)
        {
            OpacityDetectionAnnotator.MouseLeaveEvent(obj);

            var temp = OpacityDetectionAnnotator.CircleValue();
            Image.PupilROI = temp;
        }

        public void MousePointDownEvent(object obj)
        {
            // Mouse-down is passed to the annotator only while the draw tool is active.
            if(SelectedTool == "draw")
            {
                OpacityDetectionAnnotator.MouseDownEvent(obj);
            }
        }

        /// <summary>
        /// Builds a new ImageDetails from the file on disk. Identity and location fields come from
        /// OriginalImage, while report and adjustment fields come from the current Image. If an
        /// exception occurs, the partly filled object is still returned.
        /// </summary>
        private ImageDetails ReloadImage()
        {
            ImageDetails details = new ImageDetails();

            try
            {
                details.BitMapImage = ImageUtil.GetByteArrayFromPath(SelectedImage.FilePath);
                details.PupilROI = OriginalImage.PupilROI;
                details.ImageId = OriginalImage.ImageId;
                details.Laterality = OriginalImage.Laterality;
                details.VisitId = OriginalImage.VisitId;
                details.LocationDetails = OriginalImage.LocationDetails;
                details.OperatingMode = OriginalImage.OperatingMode;
                details.FilePath = OriginalImage.FilePath;

                details.AddInReport = Image.AddInReport;

                details.Brightness = Image.Brightness;
                details.Contrast = Image.Contrast;
                details.Sharpness = Image.Sharpness;
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while reloading an image", ex);
            }
            return details;
        }

        /// <summary>
        /// Callers pass Image. Without a region it shows an error and returns before the snapshot
        /// is refreshed. Otherwise it stores the region, and only on success marks the image edited
        /// and saves annotations.
        /// </summary>
        private void SaveROI(ImageDetails image)
        {
            try
            {
                if (Image != null && Image.PupilROI != null)
                {
                    var isSaved = reviewRepo.AddOrUpdateImageROIDetails(image);
                    if (isSaved)
                    {
                        Image.IsEdited = true;
                        OnPropertyChanged("Image");
                        DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("DATA_SAVED"), string.Empty);
                        OpacityDetectionAnnotator.SaveAnnotations(Image);
                    }

                }
                else
                {
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("SAVE_ERROR_MESSAGE"), string.Empty);
                    return;
                }
                // Runs whether or not the region save reported success, and refreshes the list so
                // items show the new state.
                reviewRepo.Update(Image);
                CollectionViewSource.GetDefaultView(Images).Refresh();
            }
            catch (Exception ex)
            {
                Logger.LogError("Error While Saving OpacityDetection Image", ex);
            }
            // Also reached after a logged exception, so the snapshot matches Image even when the
            // save failed.
            oldImageToEdit = Image.Clone();
        }

        /// <summary>
        /// Rounds to three decimals and caps at 100. NaN is returned unchanged and negative values
        /// are not clamped. For example, 123.45678 rounds to 123.457 and is then capped to 100.
        /// </summary>
        private static double RoundOpacityValue(double value)
        {
            if (!double.IsNaN(value))
            {
                value = Math.Round(value, 3);
                if (value > 100)
                {
                    value = 100;
                }
            }
            return value;
        }

        /// <summary>
        /// Computes the opacity mask and percentage for the current image from one of three region
        /// sources: the stored region, the annotator's drawn circle, or automatic pupil detection.
        /// Each source writes the result to Image.PupilROI, the percentage text and the rendered
        /// output.
        /// </summary>
        private void DetectandDrawPupil()
        {
            try
            {
                double opacityPercentage = 0;

                // The value from ImageBuffers.OriginalImage is replaced at once: the input is
                // always the image file read from disk.
                byte[] pInput = ImageBuffers.OriginalImage;
                pInput = ImageUtil.GetByteArrayFromPath(Image.FilePath);

                byte[] pOutput = ImageBuffers.OutputImage;
                ShowandHideVisible = false;
                // A stored region is used only while the user is not editing. Once "draw" sets
                // edit mode, the drawn circle takes precedence.
                if (dbROI && !pupilEditMode)
                {
                    EllipseVisibility = true;
                    pupil = Image.PupilROI;
                    OpacityDetectionAnnotator.MouseDownEvent(pupil);
                    ResizePupil();

                    // The stored region is copied into m_roi so the mask call measures exactly the
                    // area that was saved.
                    m_roi.height = Image.PupilROI.Height;
                    m_roi.width = Image.PupilROI.Width;
                    m_roi.xOffset = (int)Image.PupilROI.PointXY.X;
                    m_roi.yOffset = (int)Image.PupilROI.PointXY.Y;

                    ImageToolsUtil.ImagingTools_DetectPupilOpacityMask(pInput, m_roi, pOutput, out opacityPercentage);

                    image.PupilROI.OpacityPercentage = RoundOpacityValue(opacityPercentage);

                    OpacityPercentageUI = image.PupilROI.OpacityPercentage.ToString("0.000");

                    Image.BitMapImage = pOutput;
                    RenderedImage.FromByteArray(pOutput);
                    OnPropertyChanged("Image");
                }
                else if (autoPupilDetection)
                {
                    // In edit mode the region is whatever circle the user drew. After the mask
                    // call, the region is rewritten from m_roi so Image.PupilROI matches what was
                    // measured.
                    if (pupilEditMode)
                    {
                        pupil = OpacityDetectionAnnotator.CircleValue();

                        m_roi.height = pupil.Height;
                        m_roi.width = pupil.Width;
                        m_roi.xOffset = (int)pupil.PointXY.X;
                        m_roi.yOffset = (int)pupil.PointXY.Y;

                        Image.PupilROI = pupil;
                        if ((opacityStatus == ResponsneCode.Success))
                        {
                            ResponsneCode status = ImageToolsUtil.ImagingTools_DetectPupilOpacityMask(pInput, m_roi, pOutput, out opacityPercentage);
                            Image.PupilROI.Height = m_roi.height;
                            Image.PupilROI.Width = m_roi.width;
                            Image.PupilROI.PointXY = new System.Windows.Point(m_roi.xOffset, m_roi.yOffset);
                            Image.PupilROI.OpacityPercentage = RoundOpacityValue(opacityPercentage);

                            OpacityPercentageUI = image.PupilROI.OpacityPercentage.ToString("0.000");

                            Image.BitMapImage = pOutput;
                            RenderedImage.FromByteArray(pOutput);

                            // On failure the output is still rendered first, and the failure
                            // handler then reverts the display and empties the region.
                            if (status == ResponsneCode.Failure)
                            {
                                ShowAutoDetectionFailedMessage();
                            }
                        }
                    }
                    else
                    {
                        if (opacityStatus == ResponsneCode.Success)
                        {
                            // Auto-detection fills m_roi with the detected pupil. On failure
                            // nothing further is computed and the method returns.
                            var status = ImageToolsUtil.ImagingTools_DetectPupil(pInput, ImageBuffers.PlayerType, out m_roi);

                            if (status == ResponsneCode.Failure)
                            {
                                ShowAutoDetectionFailedMessage();
                                return;
                            }

                            // The detected region becomes the pupil. It is passed to the annotator
                            // so the ellipse is drawn at the detected position before opacity is
                            // measured.
                            pupil = new PupilInformation { Height = m_roi.height, Width = m_roi.width, PointXY = new System.Windows.Point(m_roi.xOffset, m_roi.yOffset) };
                            OpacityDetectionAnnotator.MouseDownEvent(pupil);
                            EllipseVisibility = true;
                            ResizePupil();

                            Image.PupilROI = pupil;
                            ImageToolsUtil.ImagingTools_DetectPupilOpacityMask(pInput, m_roi, pOutput, out opacityPercentage);
                            Image.PupilROI.Height = m_roi.height;
                            Image.PupilROI.Width = m_roi.width;
                            Image.PupilROI.PointXY = new System.Windows.Point((double)m_roi.xOffset, (double)m_roi.yOffset);

                            Image.PupilROI.OpacityPercentage = RoundOpacityValue(opacityPercentage);

                            OpacityPercentageUI = image.PupilROI.OpacityPercentage.ToString("0.000");
                            OnPropertyChanged("Image");
                            Image.BitMapImage = pOutput;
                            RenderedImage.FromByteArray(pOutput);

                            OnPropertyChanged("Image");
                        }
                    }
                }
                else
                {
                    // Manual path: a zero-size circle means nothing was drawn, so the method
                    // returns and leaves the current result as it is.
                    if (pupilEditMode)
                    {
                        pupil = OpacityDetectionAnnotator?.CircleValue();

                        if (pupil.Height == 0 && pupil.Width == 0)
                        {
                            return;
                        }
                        else
                        {
                            OpacityDetectionAnnotator.MouseDownEvent(pupil);
                            ResizePupil();

                            m_roi.height = pupil.Height;
                            m_roi.width = pupil.Width;
                            m_roi.xOffset = (int)pupil.PointXY.X;
                            m_roi.yOffset = (int)pupil.PointXY.Y;

                            Image.PupilROI = pupil;

                            var status = ImageToolsUtil.ImagingTools_DetectPupilOpacityMask(pInput, m_roi, pOutput, out opacityPercentage);
                            Image.PupilROI.Height = m_roi.height;
                            Image.PupilROI.Width = m_roi.width;
                            Image.PupilROI.PointXY = new System.Windows.Point(m_roi.xOffset, m_roi.yOffset);
                            Image.PupilROI.OpacityPercentage = RoundOpacityValue(opacityPercentage);

                            OpacityPercentageUI = image.PupilROI.OpacityPercentage.ToString("0.000");

                            Image.BitMapImage = pOutput;
                            RenderedImage.FromByteArray(pOutput);

                            if (status == ResponsneCode.Failure)
                            {
                                ShowAutoDetectionFailedMessage();
                            }
                        }



                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Errorduring pupil detection", ex);
            }
        }

        /// <summary>
        /// Removes and hides the ellipse, redraws the image's current bitmap, gives the image an
        /// empty region, and alerts the user.
        /// </summary>
        private void ShowAutoDetectionFailedMessage()
        {
            OpacityDetectionAnnotator.DeletePupilEvent();
            EllipseVisibility = false;

            RenderedImage.FromByteArray(image.BitMapImage);
            Image.PupilROI = new PupilInformation();

            DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("AUTO_DETECTION_FAILED"), string.Empty);
        }

        /// <summary>
        /// Rebuilds the list for "ALL", "LEFT" (laterality "L") or "RIGHT" (laterality "R"). Any
        /// other value keeps the current list but still reselects.
        /// </summary>
        private void SelectedFilterItem(string obj)
        {
            try
            {
                switch (obj)
                {
                    case "ALL":
                        Images = new System.Collections.ObjectModel.ObservableCollection<ImageDetails>(reviewRepo
                                          .GetImageDetails(patient.LatestVisitId).Where(i => i.OperatingMode ==
                                          ImageTypes.RETRO_ILLUMINATION && !i.IsDeleted));
                        break;
                    case "LEFT":
                        Images = new System.Collections.ObjectModel.ObservableCollection<ImageDetails>(reviewRepo
                                          .GetImageDetails(patient.LatestVisitId).Where(i => i.OperatingMode ==
                                          ImageTypes.RETRO_ILLUMINATION && !i.IsDeleted && i.Laterality == "L"));
                        break;
                    case "RIGHT":
                        Images = new System.Collections.ObjectModel.ObservableCollection<ImageDetails>(reviewRepo
                                          .GetImageDetails(patient.LatestVisitId).Where(i => i.OperatingMode ==
                                          ImageTypes.RETRO_ILLUMINATION && !i.IsDeleted && i.Laterality == "R"));
                        break;
                }

                // Selecting the first item goes through the SelectedImage setter, which switches
                // images once loading is done.
                if (Images != null && Images.Count > 0)
                {
                    SelectedItemIndex = 0;
                    SelectedImage = Images.First();
                }
                else
                {
                    // With no matching images the display is blanked and nothing is selected. If
                    // Image is null here, the exception is caught and logged.
                    Image.BitMapImage = null;
                    RenderedImage = new WriteableBitmap(ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight,
                    ImageBuffers.Xdpi, ImageBuffers.Ydpi, ImageBuffers.MediaFormat, null);
                    Image.IsVideo = false;
                    SelectedImage = null;
                    OnPropertyChanged("Image");
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("NO_IMAGES_FOUND"), string.Empty);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error While Filtering OpacityDetection Screen Images", ex);
            }
        }

        /// <summary>
        /// Refreshes the list's default view so items re-read any properties that changed.
        /// </summary>
        public override void MarkForReportUpdation()
        {
            CollectionViewSource.GetDefaultView(Images).Refresh();
        }

        /// <summary>
        /// Asks about unsaved edits and records the current image, then opens the report page when
        /// enough images are marked for the chosen template.
        /// </summary>
        private void ReportTemplateSelection(string template)
        {
            if (Image != null && oldImageToEdit != null)
                CheckImageValueChanged();

            if (Image != null)
            {
                patient.LatestVisitId = Image.VisitId;
                patient.LatestImageId = Image.ImageId;
            }

            // The second argument is true only for the montage template, so marked images are
            // counted differently for it.
            var markedImagesCount = reviewRepo.GetMarkedImages(patient.LatestVisitId, (template == "MONTAGE"));
            bool proceed = true;
            // Minimum marked images per template: 1 for STANDARD_ONE and MONTAGE, 2 for the TWO
            // layouts, 4 for the FOUR layouts. For example, STANDARD_FOUR with 3 marked shows an
            // alert and stays on this screen.
            switch (template)
            {
                case "STANDARD_ONE":
                    if (markedImagesCount < 1)
                    {
                        DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("ONE_IMAGES_SELECTED"), string.Empty);
                        proceed = false;
                    }
                    break;
                case "STANDARD_TWO":
                    if (markedImagesCount < 2)
                    {
                        DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("TWO_IMAGES_SELECTED"), string.Empty);
                        proceed = false;
                    }
                    break;
                case "STANDARD_FOUR":
                    if (markedImagesCount < 4)
                    {
                        DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("FOUR_IMAGES_SELECTED"), string.Empty);
                        proceed = false;
                    }
                    break;
                case "MONTAGE":
                    if (markedImagesCount < 1)
                    {
                        DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("ONE_IMAGES_SELECTED"), string.Empty);
                        proceed = false;
                    }
                    break;
                case "LANDSCAPE_TWO":
                    if (markedImagesCount < 2)
                    {
                        DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("TWO_IMAGES_SELECTED"), string.Empty);
                        proceed = false;
                    }
                    break;
                case "LANDSCAPE_FOUR":
                    if (markedImagesCount < 4)
                    {
                        DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("FOUR_IMAGES_SELECTED"), string.Empty);
                        proceed = false;
                    }
                    break;
            }
            // TEXT can open with no marked images. Any other template, known or not, needs at
            // least one marked image and a passed minimum check.
            if (markedImagesCount > 0 || template == "TEXT")
            {
                if (proceed)
                {
                    patient.SelectedReportTemplate = template;
                    PageTurner.ChangePage(Pages.ImageToolsReportPage, Data);
                }
            }
        }

        #region TransactionProvider methods

        /// <summary>
        /// Reading it records the current image in the patient as a side effect and always returns
        /// false. If Image is null, the error is logged and false is still returned.
        /// </summary>
        public override bool InTransaction
        {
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
                    Logger.LogError("error exiting the OpacityDetecion screen", ex);
                    return false;
                }
            }

            // Assignments are ignored.
            set
            {
                // Method intentionally left empty.
            }
        }

        public override void BeginEdit()
        {
            // Method intentionally left empty.
        }

        public override void EndEdit()
        {
            // Method intentionally left empty.
        }

        public override void CancelEdit()
        {
            // Method intentionally left empty.
        }
        #endregion
    }
}
