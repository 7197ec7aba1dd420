/*
 * Drives a WPF tear meniscus measuring screen. It loads the non-deleted TearM images of the
 * patient's latest visit, renders the chosen one into a fixed-size writeable bitmap, and lets the
 * user place points through an IAnnotation. On compute it sends the first two points and the image
 * path to a remote analysis call and stores the returned height. Setting Data loads the image
 * list, and the TearMeniscusLoaded command then picks the starting image and sets TMLoaded, after
 * which image changes go through SwitchImage. The oldImageDetails snapshot and the datajson result
 * carry state between SwitchImage, SaveAnalysis and the toolbar handler SelectTool.
 */
using System;
using System.Windows.Media.Imaging;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows;
using System.IO;
using System.Windows.Data;
using System.Drawing;
using Dorvetec.Trinethra.Base;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Util;
using Dorvetec.Trinethra.Resources;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Resources.UiElements;
using Dorvetec.Trinethra.Web;
using System.Collections;
using Emgu.CV;
using Emgu.CV.Structure;
using Binding = System.Windows.Data.Binding;
using Path = System.IO.Path;
using Dorvetec.Trinethra.Resources.ImageToolBase;
using Point = System.Windows.Point;
using Color = System.Windows.Media.Color;

namespace Dorvetec.Trinethra.UI.ImageTools.ViewModels
{
    public class TearMinicusAnalyserVM : ImageToolsBaseVM
    {
        #region Properties

        public IAnnotation annotator { get; set; }
        /// <summary>
        /// Static, so it is shared by every instance of this view model; this class only ever sets
        /// it to true. Until it is true the SelectedImage setter stores the value without
        /// switching, and SwitchImage skips loading saved points.
        /// </summary>
        static bool TMLoaded = false;
        private int saveMGDData;
        /// <summary>
        /// Last successful analysis result, set only by GetAIResult. SaveAnalysis prefers it over
        /// raw annotator points while its points are non-null, so SwitchImage and the reset tool
        /// null it to keep a result from being saved onto a different image.
        /// </summary>
        AIData datajson;
        public RelayCommand Cancel { get; set; }
        public List<Point> TMPoints { get; set; }

        private bool canvasVisibility = true;
        /// <summary>
        /// Clone of Image taken after load, compute, clear, save and reset. CheckImageValueChanged
        /// compares the annotator's current points against its TearInfo points to decide whether
        /// there are unsaved edits. The SelectedImage setter only switches once it is non-null.
        /// </summary>
        private ImageDetails oldImageDetails;
        private string tMValue;

        public string TMValue
        {
            get { return tMValue; }
            set { tMValue = value; OnPropertyChanged(nameof(TMValue)); }
        }


        public bool CanvasVisibility
        {
            get { return canvasVisibility; }
            set
            {
                canvasVisibility = value;
                OnPropertyChanged(nameof(CanvasVisibility));
            }
        }

        private int selectedItemIndex;
        public int SelectedItemIndex
        {
            get { return selectedItemIndex; }
            set
            {
                selectedItemIndex = value;
                OnPropertyChanged(nameof(SelectedItemIndex));
            }
        }

        private IList<ImageDetails> images;
        public IList<ImageDetails> Images
        {
            get { return images; }
            set
            {
                images = value;
                OnPropertyChanged(nameof(Images));
            }
        }
        private ImageDetails selectedImage;
        public ImageDetails SelectedImage
        {
            get { return selectedImage; }
            set
            {
                // The equality check also stops recursion, because SwitchImage assigns
                // SelectedImage = img again after the field already holds img. Change notification
                // is raised only on the switching path, so a value stored before loading is not
                // announced.
                if (selectedImage == value)
                    return;
                selectedImage = value;
                if (selectedImage != null && TMLoaded && oldImageDetails != null)
                {

                    SwitchImage(selectedImage);
                    OnPropertyChanged(nameof(SelectedImage));
                }
            }
        }
        private WriteableBitmap renderedImage;
        public WriteableBitmap RenderedImage
        {
            get { return renderedImage; }
            set { renderedImage = value; OnPropertyChanged(nameof(RenderedImage)); }
        }

        public override object Data
        {
            get { return patient; }
            // initTearMinicus reads patient, so it runs after base.Data has handled the new value.
            set
            {
                base.Data = value;
                initTearMinicus();
                OnPropertyChanged(nameof(Data));
            }
        }

        private string selectedTool;

        public string SelectedTool
        {
            get { return selectedTool; }
            set { selectedTool = value; OnPropertyChanged(nameof(SelectedTool)); }
        }
        private string filterSelection;
        TmaResponse tmaResp;

        public string FilterSelection
        {
            get { return filterSelection; }
            set
            {
                // Choosing the same filter again is ignored, so the image list is not re-queried
                // and the current selection is kept.
                if (filterSelection == value)
                {
                    return;
                }
                filterSelection = value;
                SelectedFilterItem(filterSelection);
                OnPropertyChanged(nameof(FilterSelection));
            }
        }

        public RelayCommand TearMeniscusLoaded { get; set; }
        public RelayCommand<string> ReportSelectionCommand { get; set; }


        #endregion

        #region Constructor
        public TearMinicusAnalyserVM()
        {
            TearMeniscusLoaded = new RelayCommand(TMALoaded);
            // The bitmap is sized from the capture settings once here; showImage writes each image
            // into this same object, so every file must fit that size and format.
            RenderedImage = new WriteableBitmap(ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight, ImageBuffers.Xdpi, ImageBuffers.Ydpi, ImageBuffers.MediaFormat, null);
            Cancel = new RelayCommand(cancelTMA);
            ToolSelectionCommand = new RelayCommand<string>(SelectTool);
            ReportSelectionCommand = new RelayCommand<string>(ReportTemplateSelection);
            datajson = new AIData();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Starts on the image matching patient.LatestImageId, or on the first image if that id is
        /// not in the list. The loop finds its position so the list's SelectedItemIndex matches.
        /// TMLoaded is set before each SwitchImage call so stored points are loaded and drawn.
        /// </summary>
        private void TMALoaded()
        {
            try
            {
                if (Images?.Count > 0)
                {
                    ImageDetails imageObject = Images.FirstOrDefault(i => i.ImageId == patient.LatestImageId);
                    if (imageObject == null)
                    {
                        TMLoaded = true;
                        SwitchImage(Images[0]);
                    }
                    else
                    {
                        // On a first load TMLoaded is still false here, so the setter only stores
                        // the image and the SwitchImage call below does the actual loading.
                        SelectedImage = imageObject;
                        int index = 0;
                        for (int i = 0; i < Images.Count; i++)
                        {
                            if (Images[i].ImageId == SelectedImage.ImageId)
                            {
                                index = i;
                                break;
                            }
                        }
                        TMLoaded = true;
                        SelectedItemIndex = index;
                        SwitchImage(Images[index]);
                    }
                }
                else
                {
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("NO_IMAGES_FOUND"), string.Empty);
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error while Loading TearMeniscusAnalyser", e);
            }
            // Set again outside the try, so the screen counts as loaded even when there are no
            // images or loading threw.
            TMLoaded = true;
        }

        private void initTearMinicus()
        {
            // Deferred query: it is enumerated twice, once for the list and once to find Image.
            // Image stays null when the latest image is not a non-deleted TearM image, and
            // showImage then clears the bitmap.
            var collection = reviewRepo.GetImageDetails(patient.LatestVisitId).Where(i => i.OperatingMode == ImageTypes.TearM && i.IsDeleted == false);
            Images = new ObservableCollection<ImageDetails>(collection);
            Image = collection.FirstOrDefault(i => i.ImageId == patient.LatestImageId);
            showImage();
        }

        /// <summary>
        /// Every tool name, including ones with no case, is stored in SelectedTool and forwarded to
        /// the annotator after the switch. Any exception is logged and not rethrown.
        /// </summary>
        private void SelectTool(string tool)
        {
            try
            {
                switch (tool)
                {
                    case "disablepan":
                        ShowOrHidePan = true;
                        break;
                    case "clearpoint":
                        annotator.ClearPoints();
                        TMValue = "";
                        oldImageDetails = Image.Clone();
                        break;

                    case "zoomin":
                        annotator.ZoomIn();
                        break;

                    case "cancel":
                        PageTurner.ChangePage(Pages.ReviewPage, Data);
                        break;

                    case "zoomout":
                        annotator.ZoomOut();
                        break;

                    case "compute":
                        // At least two points are required, and only the first two are sent. Extra
                        // points are ignored by the analysis call.
                        TMPoints = annotator?.GetTearMeniscusPoints();
                        if (TMPoints.Count < 2)
                        {
                            DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("IFU_TMA_draw_points"), string.Empty);
                        }
                        else
                        {
                            GetAIResult(TMPoints);
                        }
                        // The snapshot is refreshed even when too few points were drawn or the
                        // analysis failed.
                        oldImageDetails = Image.Clone();
                        break;

                    case "show":
                        ShowandHideVisible = false;
                        CanvasVisibility = true;
                        break;

                    case "hide":
                        ShowandHideVisible = true;
                        CanvasVisibility = false;
                        break;

                    case "draw":
                        CanvasVisibility = true;
                        break;

                    case "save":
                        SaveAnalysis();
                        oldImageDetails = Image.Clone();
                        break;

                    case "fittoview":
                        annotator.Reset();
                        break;

                    case "pan":
                        ShowOrHidePan = false;
                        break;

                    case "reset":
                        {
                            // Reset is confirmed first, then clears the edit and report flags, the
                            // annotator, the stored points, the pending AI result and the database
                            // analysis. It finally removes the annotation JPEG named by ImageId
                            // under the relative Annotations folder.
                            var result = DesktopAlertHelper.ShowRadConfirmWindow(Localizer.GetText("DIALOG_IMAGE_RESET"), "Yes", "No");
                            if (result == (int)CustomDialogResult.OkOrYes)
                            {
                                Image.IsEdited = false;
                                Image.AddInReport = false;
                                annotator.Reset();
                                annotator.ClearPoints();
                                TMValue = string.Empty;
                                Image.TearInfo?.TearPoints?.Clear();
                                datajson.points = null;
                                datajson.tmh_mm = null;
                                OnPropertyChanged(nameof(Image));
                                reviewRepo.DeleteImageAnalysis(Image.ImageId, ImageAnalysisType.TearM);
                                oldImageDetails = Image.Clone();
                                CollectionViewSource.GetDefaultView(Images).Refresh();
                                // A full collection and a wait for pending finalizers run before
                                // the delete. Any unreachable object still holding the annotation
                                // file is therefore finalized first.
                                GC.Collect();
                                GC.WaitForPendingFinalizers();
                                var path = "Annotations\\";
                                if (File.Exists(path + Image.ImageId + ".jpeg"))
                                {
                                    File.Delete(path + Image.ImageId + ".jpeg");
                                }
                            }
                        }
                        break;
                }
                SelectedTool = tool;
                annotator?.SelectTool(tool);
            }
            catch (Exception e)
            {
                Logger.LogError("Error while selecting tool in Tear Meniscus: " + tool, e);
            }
        }

        /// <summary>
        /// Blocks on resp.Result until the remote call finishes. A null response, or a status equal
        /// to "error" in any letter case, shows the failure alert.
        /// </summary>
        private void GetAIResult(List<Point> points)
        {
            try
            {
                var resp = DorvetecSmartInteractions.CallTmaAnalysis(new TmaRequest
                {
                    file = SelectedImage.FilePath,
                    PointOne = points[0],
                    PointTwo = points[1]
                });
                tmaResp = resp.Result;
                if (tmaResp != null && tmaResp.status.ToLower() != "error")
                {
                    var value = Math.Round(Convert.ToDouble(tmaResp.tmh_mm), 2);
                    datajson.points = points;
                    datajson.tmh_mm = value.ToString();
                    TMValue = value.ToString() + " mm";
                    SaveAnalysis();
                }
                else
                {
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("UNABLE_TMA"), string.Empty);
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error while converting AI result", e);
            }
        }

        /// <summary>
        /// Records the current image as the patient's latest so the review page reopens on it. It
        /// then drops the two entries at index 0 of the page stack before navigating. If Image is
        /// null the error is logged and no navigation happens.
        /// </summary>
        private void cancelTMA()
        {
            try
            {
                patient.LatestVisitId = Image.VisitId;
                patient.LatestImageId = Image.ImageId;
                PageTurner.PageStack.RemoveAt(0);
                PageTurner.PageStack.RemoveAt(0);
                PageTurner.ChangePage(Pages.ReviewPage, Data);
            }
            catch (Exception e)
            {
                Logger.LogError("Error while exiting TearMinicusAnalyserVM", e);
            }
        }

        /// <summary>
        /// Clears the pending AI result before the unsaved-changes check. A save triggered by that
        /// check therefore stores the annotator's own points for the outgoing image, not a stale
        /// analysis.
        /// </summary>
        void SwitchImage(ImageDetails img)
        {
            try
            {
                tmaResp = null;
                datajson.points = null;
                datajson.tmh_mm = null;
                annotator?.Reset();
                annotator?.ZoomIn();
                SelectTool("disablepan");
                if (img != null && oldImageDetails != null && TMLoaded == true)
                {
                    // Runs before ClearPoints and before Image is replaced, so it still sees the
                    // points drawn on the outgoing image and saves to that image.
                    CheckImageValueChanged();
                }
                if (img != null)
                {
                    if (TMLoaded == true)
                    {
                        annotator?.ClearPoints();
                        TMValue = string.Empty;
                        // Loads the stored points and height for the incoming image and draws
                        // them. TMValue is left blank when no height was stored.
                        var v = reviewRepo.GetTmeDetails(img.ImageId);
                        if (v != null && v.TearPoints != null)
                        {
                            if (img.TearInfo == null)
                            {
                                img.TearInfo = new TearMiniscus();
                            }
                            img.TearInfo.TearPoints = v.TearPoints;
                            img.TearInfo.TearminiscusHeight = v.TearminiscusHeight;
                            annotator.DrawLine(v.TearPoints);
                            TMValue = v.TearminiscusHeight + " mm";
                            if (v.TearminiscusHeight == null || v.TearminiscusHeight == "")
                            {
                                TMValue = string.Empty;
                            }
                        }
                    }
                    // When reached from the SelectedImage setter, the field already equals img and
                    // the setter returns at once.
                    SelectedImage = img;
                    // The snapshot is taken after the stored points are copied into img.TearInfo,
                    // so a freshly opened image does not count as edited.
                    oldImageDetails = img.Clone();
                    Image = img;
                    OnPropertyChanged(nameof(Image));
                    laterality = Image.Laterality;
                    OnPropertyChanged(nameof(Laterality));
                    showImage();
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error in TMA SwitchImage", e);
            }
        }

        /// <summary>
        /// Copies CaptureBufferSize bytes from offset 0 of the file's bytes into the bitmap in
        /// place. It writes through the field, so no property change is raised and bindings keep
        /// the same bitmap object.
        /// </summary>
        private void showImage()
        {
            try
            {
                if (Image != null)
                {
                    var bitmapArray = ImageUtil.GetByteArrayFromPath(Image.FilePath);
                    renderedImage.FromByteArray(bitmapArray, 0, ImageBuffers.CaptureBufferSize);
                }
                else
                {
                    renderedImage.Clear();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while rendering image ", ex);
            }
        }

        /// <summary>
        /// If the annotator's points differ from the stored ones, the stored height is blanked,
        /// since it no longer matches the points. A pending AI result then replaces TearInfo
        /// entirely with its points and height. Nothing is written when the resulting points are
        /// null.
        /// </summary>
        private void SaveAnalysis()
        {
            try
            {
                if (Image.TearInfo == null)
                {
                    Image.TearInfo = new TearMiniscus();
                }
                var currentPoints = annotator?.GetTearMeniscusPoints();
                if (CheckPointsXandYValues(currentPoints, Image.TearInfo.TearPoints))
                {
                    Image.TearInfo.TearminiscusHeight = string.Empty;
                }
                Image.TearInfo.TearPoints = currentPoints;
                if (datajson.points != null)
                {
                    Image.TearInfo = new TearMiniscus();
                    Image.TearInfo.TearPoints = datajson.points;
                    Image.TearInfo.TearminiscusHeight = datajson.tmh_mm;
                }
                if (Image.TearInfo.TearPoints != null)
                {
                    Image.IsEdited = true;
                    if (reviewRepo.UpdateTearMiniscus(Image))
                    {
                        DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("DATA_SAVED"), string.Empty);
                        annotator.SaveAnnotations(Image);
                    }
                    else
                    {
                        DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("SAVE_ERROR_MESSAGE"), string.Empty);
                        // On a failed database update the method returns before the snapshot
                        // refresh below. Switching images will then ask about unsaved changes
                        // again.
                        return;
                    }

                    CollectionViewSource.GetDefaultView(Images).Refresh();
                }
            }

            catch (Exception ex)
            {
                // Exceptions are logged at info level and the snapshot is still refreshed below.
                Logger.LogInfo("Error while adding Tear tool values to db", ex);
            }
            oldImageDetails = Image.Clone();
        }

        /// <summary>
        /// Requires a non-null oldImageDetails; callers check it. If the annotator is null or
        /// returns no point list, nothing is prompted and the snapshot is left as it was. Otherwise
        /// the snapshot is refreshed whichever answer is given.
        /// </summary>
        private void CheckImageValueChanged()
        {
            if (oldImageDetails.TearInfo == null)
            {
                oldImageDetails.TearInfo = new TearMiniscus();
            }
            var CurrentPoints = annotator?.GetTearMeniscusPoints();
            if (CurrentPoints != null)
            {
                if (CheckPointsXandYValues(CurrentPoints, oldImageDetails?.TearInfo?.TearPoints))
                {
                    var result = DesktopAlertHelper.ShowRadConfirmWindow(Localizer.GetText("GA_UNSAVED"), "Yes", "No");
                    if (result == (int)CustomDialogResult.OkOrYes)
                    {
                        SaveAnalysis();
                        oldImageDetails = Image.Clone();
                    }
                    else
                    {
                        oldImageDetails = Image.Clone();
                        return;
                    }
                }
                else
                {
                    oldImageDetails = Image.Clone();
                    return;
                }
            }
        }

        /// <summary>
        /// Returns true only when both lists are non-empty and either their counts differ or some
        /// point moved more than 2 in X or Y. Old points (10,10),(50,60) and current points
        /// (11,12),(50,60) give diffs 1 and 2, so the result is false. Moving the first point to
        /// (13,10) gives a diff of 3, so the result is true.
        /// </summary>
        private bool CheckPointsXandYValues(List<Point> CurrentPoints, List<Point> OldPoints)
        {
            // Either list empty, or both null, returns false here. Exactly one null and the other
            // non-empty falls through to the final return false.
            if ((CurrentPoints?.Count == 0 || OldPoints?.Count == 0) || (CurrentPoints?.Count == 0 && OldPoints?.Count == 0) || CurrentPoints == null && OldPoints == null)
            {
                return false;
            }
            if (CurrentPoints != null && OldPoints != null)
            {
                if (CurrentPoints?.Count == OldPoints?.Count)
                {
                    for (int i = 0; i <= CurrentPoints?.Count - 1; i++)
                    {
                        if ((Math.Abs(CurrentPoints[i].X - OldPoints[i].X) > 2) || (Math.Abs(CurrentPoints[i].Y - OldPoints[i].Y) > 2))
                        {
                            return true;
                        }
                    }
                    return false;
                }
                else
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Re-queries the visit's TearM images with laterality "L" or "R". An unknown value keeps
        /// the current list but still reselects its first image.
        /// </summary>
        private void SelectedFilterItem(string obj)
        {
            try
            {
                switch (obj)
                {
                    case "ALL":
                        Images = new ObservableCollection<ImageDetails>(reviewRepo.GetImageDetails(patient.LatestVisitId).Where(i => i.OperatingMode == ImageTypes.TearM && i.IsDeleted == false));
                        break;
                    case "LEFT":
                        Images = new ObservableCollection<ImageDetails>(reviewRepo.GetImageDetails(patient.LatestVisitId).Where(i => i.OperatingMode == ImageTypes.TearM && i.IsDeleted == false && i.Laterality == "L"));
                        break;
                    case "RIGHT":
                        Images = new ObservableCollection<ImageDetails>(reviewRepo.GetImageDetails(patient.LatestVisitId).Where(i => i.OperatingMode == ImageTypes.TearM && i.IsDeleted == false && i.Laterality == "R"));
                        break;
                    default:
                        break;
                }
                if (Images != null && Images.Count > 0)
                {
                    SelectedItemIndex = 0;
                    // Selecting the first image goes through the SelectedImage setter, which
                    // switches to it once loading has finished.
                    SelectedImage = Images.First();
                }
                else
                {
                    // With no matching images, the display is blanked and a new empty bitmap
                    // replaces RenderedImage. Image itself stays assigned, only its bitmap is
                    // cleared.
                    Image.BitMapImage = null;
                    RenderedImage = new WriteableBitmap(ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight, ImageBuffers.Xdpi, ImageBuffers.Ydpi, ImageBuffers.MediaFormat, null);
                    Image.IsVideo = false;
                    SelectedImage = null;
                    OnPropertyChanged(nameof(Image));
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("NO_IMAGES_FOUND"), string.Empty);
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error While Filtering Tear Minuscus Screen Images", e);
            }
        }

        public override void MarkForReportUpdation()
        {
            // Refreshing the default view makes bound lists re-read each image's state, such as
            // report marking, without rebuilding Images.
            CollectionViewSource.GetDefaultView(Images).Refresh();
        }

        /// <summary>
        /// Counts the images marked for the visit; a "MONTAGE" template passes true to the count
        /// query. Any positive count navigates to the report page. A zero count for
        /// "DryEyeA4Report" shows an alert, and other templates stay put silently.
        /// </summary>
        void ReportTemplateSelection(string template)
        {
            patient.LatestVisitId = Image.VisitId;
            patient.LatestImageId = Image.ImageId;
            var count = reviewRepo.GetMarkedImages(patient.LatestVisitId, template == "MONTAGE");
            if (template == "DryEyeA4Report" && count < 1)
            {
                DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("ONE_IMAGES_SELECTED"), string.Empty);
            }
            if (count > 0)
            {
                patient.SelectedReportTemplate = template;
                PageTurner.ChangePage(Pages.ReportPage, Data);
            }
        }

        /// <summary>
        /// Reading this records the current image as the patient's latest and always reports no
        /// open transaction. A null Image is logged and still yields false. The setter ignores
        /// values.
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
                    Logger.LogError("error exiting the TearMinicus screen", ex);
                    return false;
                }
            }
            set { }
        }
        public override void BeginEdit()
        {
        }
        public override void EndEdit()
        {
        }
        public override void CancelEdit()
        {
        }

        #endregion
    }
    
    /// <summary>
    /// Holds the analysis result between compute and save. GetAIResult fills points and tmh_mm, and
    /// SaveAnalysis copies them into the image's TearInfo.
    /// </summary>
    public class AIData
    {
        public string message { get; set; }
        public string status { get; set; }
        public string tmh_mm { get; set; }
        public List<Point> points { get; set; }
    }
}
