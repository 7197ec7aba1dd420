/*
 * Drives a meibography analysis screen: it lists the non-deleted meibography images of the
 * patient's latest visit, renders the chosen one into a reused bitmap, and shows stored or newly
 * computed gland results beside the annotator's eyelid and gland markings. Setting Data loads the
 * list. The load command then picks the latest image and calls SwitchImage, which the
 * SelectedImage setter and the filter also reach once the static MgaLoad flag and the
 * oldImageDetails snapshot are set. Tool strings route through SelectTool; auto-detect and compute
 * send a request through CallMgdAnalysis, and the response kept in mgResp is displayed and passed
 * to SaveAnalysis. Before another image replaces the current one, CheckImageValueChanged compares
 * the annotator's points against the oldImageDetails clone and offers to save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using Dorvetec.Trinethra.Base;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Resources;
using Dorvetec.Trinethra.Resources.ImageToolBase;
using Dorvetec.Trinethra.Resources.UiElements;
using Dorvetec.Trinethra.UI.ImageTools.Views;
using Dorvetec.Trinethra.Web;
using System.Windows.Data;
using System.Runtime;
using Dorvetec.Trinethra.Util;

using Task = System.Threading.Tasks.Task;
using System.Windows.Controls.Primitives;
using Emgu.CV;
using Emgu.CV.Structure;

namespace Dorvetec.Trinethra.UI.ImageTools.ViewModels
{
    public class MieboScoreAnalyserVM : ImageToolsBaseVM
    {
        /// <summary>
        /// Marking canvas. Results are drawn into it through AutoEyeLidPoints and AutoGlandPoints,
        /// and its current points are read back with GetEyeLidPoints and GetGlandPoints for
        /// computing, saving and the unsaved-change check.
        /// </summary>
        public IMGD annotator { get; set; }
        /// <summary>
        /// Set only by the compute tool, from the annotator, just before the points are sent for
        /// analysis; GlandPoints below is filled the same way.
        /// </summary>
        public List<Point> EyeLidPoints { get; set; }
        public List<Point> GlandPoints { get; set; }

        #region Member Variables

        /// <summary>
        /// Static, so it is shared by every instance and keeps its value after this screen is left;
        /// it starts false, MGALoaded sets it true, and nothing in this class sets it back. It
        /// gates both the SelectedImage setter and SwitchImage's loading of stored results.
        /// </summary>
        private static bool MgaLoad;
        private string toolsDataPath = "";
        private bool canvasVisibility = true;
        private string selectedImagePath;
        private int saveMGDData;
        /// <summary>
        /// Clone of the current image, taken after each switch, save, compute, auto-detect or
        /// clear, and used as the baseline for unsaved edits. It stays null until the first
        /// SwitchImage, which keeps the SelectedImage setter inert until then.
        /// </summary>
        private ImageDetails oldImageDetails = null;
        public bool CanvasVisibility
        {
            get { return canvasVisibility; }
            set
            {
                canvasVisibility = value;
                OnPropertyChanged("CanvasVisibility");
            }
        }

        private bool showWaitingOverlay;

        public bool ShowWaitingOverlay
        {
            get { return showWaitingOverlay; }
            set
            {
                showWaitingOverlay = value;
                OnPropertyChanged("ShowWaitingOverlay");
            }
        }

        private string atropy;

        public string Atropy
        {
            get { return atropy; }
            set
            {
                atropy = value;
                OnPropertyChanged("Atropy");
            }
        }


        private string meiboScore;

        public string MeiboScore
        {
            get { return meiboScore; }
            set
            {
                meiboScore = value;
                OnPropertyChanged("MeiboScore");
            }
        }

        private string glandThickness;

        public string GlandThickness
        {
            get { return glandThickness; }
            set
            {
                glandThickness = value;
                OnPropertyChanged("GlandThickness");
            }
        }

        private string gapThickness;

        public string GapThickness
        {
            get { return gapThickness; }
            set
            {
                gapThickness = value;
                OnPropertyChanged("GapThickness");
            }
        }

        private string thicknessRatio;

        public string ThicknessRatio
        {
            get { return thicknessRatio; }
            set
            {
                thicknessRatio = value;
                OnPropertyChanged("ThicknessRatio");
            }
        }

        private int selectedItemIndex;

        public int SelectedItemIndex
        {
            get { return selectedItemIndex; }
            set
            {
                selectedItemIndex = value;
                OnPropertyChanged("SelectedItemIndex");
            }
        }

        private System.Collections.Generic.IList<ImageDetails> images;

        public System.Collections.Generic.IList<ImageDetails> Images
        {
            get { return images; }
            set
            {
                images = value;
                OnPropertyChanged("Images");
            }
        }


        private ImageDetails selectedImage;

        public ImageDetails SelectedImage
        {
            get => selectedImage;
            set
            {
                // Reselecting the same image does nothing, which also stops SwitchImage's own
                // assignment of SelectedImage from re-entering SwitchImage.
                if (selectedImage == value)
                    return;
                selectedImage = value;
                // Before loading finishes the value is only stored, with no switch and no change
                // notification; afterwards a new selection runs SwitchImage, which first offers to
                // save edits to the previous image.
                if (selectedImage != null && MgaLoad && oldImageDetails != null)
                {
                    SwitchImage(selectedImage);
                    OnPropertyChanged("SelectedImage");
                }
            }
        }

        private WriteableBitmap renderedImage;

        /// <summary>
        /// Image Object To display on MG Screen
        /// </summary>
        public WriteableBitmap RenderedImage
        {
            get { return renderedImage; }
            set
            {
                renderedImage = value;
                OnPropertyChanged("RenderedImage");
            }
        }

        public override object Data
        {
            get => this.patient;
            set
            {
                // The value goes to the base before initMeiboScoreMinicus runs, which reads the
                // patient's latest visit and image ids.
                base.Data = value;
                initMeiboScoreMinicus();
                
                OnPropertyChanged("Data");
            }
        }

        private string selectedTool;

        public string SelectedTool
        {
            get { return selectedTool; }
            set
            {
                selectedTool = value;
                OnPropertyChanged("SelectedTool");
            }
        }

        private string filterSelection;

        public string FilterSelection
        {
            get => filterSelection;
            set
            {
                // Skipping an unchanged value avoids re-querying the repository and resetting the
                // selection to the first image.
                if (filterSelection == value)
                    return;
                filterSelection = value;
                SelectedFilterItem(filterSelection);
                OnPropertyChanged("FilterSelection");
            }
        }

        /// <summary>
        /// MGA Load command to handle different operations on page Load event
        /// </summary>
        public RelayCommand MieboScoreAnalyserLoaded { get; set; }

        /// <summary>
        /// Command to cancel MGA save and Report Annotation 
        /// </summary>
        public RelayCommand Cancel { get; set; }

        /// <summary>
        /// Command when handling report templates
        /// </summary>
        public RelayCommand<string> ReportSelectionCommand { get; set; }

        /// <summary>
        /// Last analysis response, set by GetAIResult and cleared by SwitchImage; SaveAnalysis
        /// attaches its metrics only when it is non-null and not an error.
        /// </summary>
        private MgdResponse mgResp;
        #endregion

        /// <summary>
        /// Constructor for MGA VM
        /// </summary>
        public MieboScoreAnalyserVM()
        {
            MieboScoreAnalyserLoaded = new RelayCommand(MGALoaded);
            // The bitmap is allocated once at capture size and format; showImage copies each
            // image's bytes into it, so RenderedImage keeps this same instance.
            RenderedImage = new WriteableBitmap(ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight, ImageBuffers.Xdpi,
                ImageBuffers.Ydpi, ImageBuffers.MediaFormat, null);
            ToolSelectionCommand = new RelayCommand<string>(SelectTool);
            Cancel = new RelayCommand(cancelMGA);
            ReportSelectionCommand = new RelayCommand<string>(ReportTemplateSelection);
            ShowWaitingOverlay = false;
           
        }

        #region Methods

        /// <summary>
        /// Loading page on MG Screen
        /// </summary>
        private void MGALoaded()
        {
            try
            {
                
                // The patient's latest image is preferred; if it is not in the list, the first
                // image is shown.
                if (Images?.Count > 0)
                    {
                        var firstOrDefault = Images.FirstOrDefault(i => i.ImageId == patient.LatestImageId);

                        if (firstOrDefault == null)
                        {
                            // The flag must be set before SwitchImage so stored results are loaded
                            // for the image.
                            MgaLoad = true;
                            SwitchImage(Images[0]);
                        }
                        else
                        {
                            // On the first load oldImageDetails is still null, so this assignment
                            // only stores the selection and does not switch.
                            SelectedImage = firstOrDefault;
                            int count = 0;
                            // Finds the latest image's list position. With Images [A, B, C] and
                            // LatestImageId equal to B's id, count ends as 1, the list selects
                            // index 1 and B is switched in.
                            for (int indx = 0; indx < Images.Count; indx++)

                            {
                                if (Images[indx].ImageId == SelectedImage.ImageId)
                                {
                                    count = indx;
                                    break;
                                }
                            }

                            MgaLoad = true;
                            SelectedItemIndex = count;
                            SwitchImage(Images[count]);
                        }
                    }
                    else
                        DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"),
                            Localizer.GetText("NO_IMAGES_FOUND"), string.Empty);
                
                
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while Loading MeiboScoreAnalyser", ex);
            }
            // Set again after the catch so a failed load still lets later selections switch
            // images.
            MgaLoad = true;
        }
        private void initMeiboScoreMinicus()
        {
            // Only meibography images of the latest visit that are not marked deleted are listed.
            ImageDetails[] images = reviewRepo.GetImageDetails(patient.LatestVisitId).Where(i => i.OperatingMode == ImageTypes.MEIBOGRAPHY && !i.IsDeleted).ToArray();
            Images = new System.Collections.ObjectModel.ObservableCollection<ImageDetails>(images);
            // Image stays null when the latest image is not in that list, and showImage then
            // clears the bitmap.
            Image = images.FirstOrDefault(i => i.ImageId == patient.LatestImageId);
            showImage();
        }

        private void GetAIanalysis()
        {
            ShowWaitingOverlay = true;
            string filename = "";
            // Sends the path recorded by the last SwitchImage, or a fixed fallback path before any
            // switch. No points are sent, unlike the compute tool.
            if (!string.IsNullOrEmpty(selectedImagePath))
            {
                filename = selectedImagePath;
            }
            else
            {
                filename = "Z:\\Tools\\MG\\image.Jpeg";
            }
            MgdRequest data = new MgdRequest()
            {
                file = filename
            };
            GetAIResult(data);

        }
        private async void GetAIResult(MgdRequest request)
        {
            try
            {
                // The analysis call runs on a pool thread. After the await, execution resumes on
                // the captured context, so when started from a UI command the properties and
                // annotator below are updated on the UI thread.
                await Task.Run(async () =>
                {
                    MgdResponse resp =
                        await DorvetecSmartInteractions.CallMgdAnalysis(request);
                    mgResp = resp;
                });


                // Status is compared case-insensitively, so "Error" or "ERROR" also counts as
                // failure.
                if (mgResp!=null && mgResp.status.ToLower() != "error")
                {
                    MeiboScore = mgResp.meiboscore.ToString();
                    var rounded = Math.Round(mgResp.atropy_percentage, 2);
                     Atropy = rounded.ToString();
                    // Values are rounded to two decimals and formatted with the current culture,
                    // e.g. a gap_thickness of 0.4567 shows as "0.46 mm"; ratio and atrophy get no
                    // unit.
                    GapThickness = Math.Round(mgResp.gap_thickness, 2).ToString()+" mm";
                    GlandThickness = Math.Round(mgResp.gland_thickness, 2).ToString() + " mm";
                    ThicknessRatio = Math.Round(mgResp.ratio, 2).ToString();

                    // The returned points are drawn first because SaveAnalysis reads points back
                    // from the annotator, not from mgResp.
                    annotator.AutoEyeLidPoints(mgResp.PointsEyelid);
                    annotator.AutoGlandPoints(mgResp.PointsContour);
                    SaveAnalysis();
                }

                else
                {
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"),
                        Localizer.GetText("UNABLE_MGA"),
                        string.Empty);
                }

                ShowWaitingOverlay = false;
            }
            catch (Exception ex)
            {
                // Dispatcher.Invoke clears the overlay on the application's UI thread, whichever
                // thread reaches this handler.
                System.Windows.Application.Current.Dispatcher.Invoke(() => { ShowWaitingOverlay = false; } );
                Logger.LogError("Error while decripting python result ", ex);
            }
        }

        /// <summary>
        /// Command to handle cancel of MGA and Report Annotation 
        /// </summary>
        private void cancelMGA()
        {
            try
            {
                // If Image is null this throws, the error is logged, and no navigation happens.
                patient.LatestVisitId = this.Image.VisitId;
                patient.LatestImageId = this.Image.ImageId;
                PageTurner.PageStack.RemoveAt(0);
                PageTurner.PageStack.RemoveAt(0);
                PageTurner.ChangePage(Pages.ReviewScreen, this.Data);
            }
            catch (Exception e)
            {
                Logger.LogError("Error while exiting MeiboScoreAnalyserVm", e);
            }
        }

        private void SwitchImage(ImageDetails img)
        {
            try
            {
                // Dropping the previous response keeps SaveAnalysis from attaching its metrics to
                // the new image unless a new analysis completes.
                mgResp = null;
                annotator?.Reset();
                // Each switch returns the tool to disablepan, so pan mode does not carry over to
                // the next image.
                SelectTool("disablepan");
                // The unsaved-change check must run here, before the canvas is cleared and before
                // Image is reassigned. It reads the annotator's points for the previous image, and
                // any save it triggers writes to that previous Image.
                if (img != null && oldImageDetails!=null && MgaLoad)
                {
                    CheckImageValueChanged();
                }
                if (img != null)
                {
                    if (MgaLoad)
                    {
                        annotator?.ClearAllCanvasChildren();
                        ClearAnalysisResult();
                        // Stored results are shown only when both point lists exist; otherwise the
                        // canvas and results stay empty after the clear above.
                        MieboScore MeibScoreresult = reviewRepo.GetMgaData(img.ImageId);
                        if (MeibScoreresult != null && MeibScoreresult.PointsEyelid != null &&
                            MeibScoreresult.PointsContour != null)
                        {
                            if (img.MieboScoreInfo == null)
                            {
                                img.MieboScoreInfo = new MieboScore();
                            }

                            // The stored lists are copied onto the image so the snapshot taken
                            // below holds the same points the annotator was given.
                            img.MieboScoreInfo.PointsEyelid = MeibScoreresult.PointsEyelid;
                            img.MieboScoreInfo.PointsContour = MeibScoreresult.PointsContour;
                            annotator.AutoEyeLidPoints(MeibScoreresult.PointsEyelid);
                            annotator.AutoGlandPoints(MeibScoreresult.PointsContour);
                            MeiboScore = MeibScoreresult.meiboscore.ToString();
                            var rounded = Math.Round(MeibScoreresult.atropy_percentage, 2);
                            Atropy = rounded.ToString();
                            GapThickness = Math.Round(MeibScoreresult.gap_thickness, 2).ToString() + " mm";
                            GlandThickness = Math.Round(MeibScoreresult.gland_thickness, 2).ToString() + " mm";
                            ThicknessRatio = Math.Round(MeibScoreresult.thickness_ratio, 2).ToString();

                        }
                    }
                    // selectedImagePath feeds the auto-detect request, and the clone below becomes
                    // the baseline for the next unsaved-change check.
                    selectedImagePath = img.FilePath;
                    SelectedImage = img;
                    oldImageDetails = img.Clone();
                    this.Image = img;
                    OnPropertyChanged("Image");
                    this.laterality = this.Image.Laterality;
                    OnPropertyChanged("Laterality");
                    showImage();
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error in MieboScore SwitchImage", e);
            }
        }

        /// <summary>
        /// Method to render image on MGA screen
        /// </summary>
        private void showImage()
        {
            try
            {
                // Copies the file's bytes into the reused bitmap, using the capture buffer size as
                // the length; with no Image the bitmap is cleared instead.
                if (Image != null)
                {
                    var imageSource = ImageUtil.GetByteArrayFromPath(Image.FilePath);
                    renderedImage.FromByteArray(imageSource,0,ImageBuffers.CaptureBufferSize);
                }
                else
                {
                    renderedImage.Clear();
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error while rendering image ",e);
            }
        }


        /// <summary>
        /// Method to handle different tool selection in MGA screen
        /// </summary>
        /// <param name="tool"></param>
        private void SelectTool(string tool)
        {
            try
            {
                // After its case runs, each tool string is stored as SelectedTool and forwarded to
                // annotator.SelectTool. This means glandmark, eyelidmark and unknown strings,
                // which have no case work, still reach the annotator.
                switch (tool)
                {
                    case "fittoview":
                        annotator.Reset();
                        break;

                    case "glandmark":
                        break;

                    case "disablepan":
                        SelectedTool = "disablepan";
                        ShowOrHidePan = true;
                        break;

                    case "autodetect":
                        GetAIanalysis();
                        // GetAIResult returns here at its first await, so this clone is taken
                        // before the response arrives; SaveAnalysis takes a fresh one after a
                        // successful result.
                        oldImageDetails=this.Image.Clone();
                        break;

                    case "eyelidmark":
                        break;

                    case "zoomin":
                        annotator.ZoomIn();
                        break;

                    case "cancel":
                        PageTurner.ChangePage(Pages.ReviewScreen, this.Data);
                        break;

                    case "zoomout":
                        this.annotator.ZoomOut();
                        break;

                    // Sends the user's current eyelid and gland markings along with the path; the
                    // response goes through the same GetAIResult path as auto-detect, including
                    // the save.
                    case "compute":
                        ShowWaitingOverlay = true;
                        EyeLidPoints = annotator.GetEyeLidPoints();
                        GlandPoints = annotator.GetGlandPoints();
                        MgdRequest data = new MgdRequest()
                        {
                            file =SelectedImage.FilePath,
                            PointsEyelid = EyeLidPoints,
                            PointsContour = GlandPoints

                        };
                        GetAIResult(data);
                        oldImageDetails=this.Image.Clone();
                        break;

                    // Show and hide set ShowandHideVisible to the opposite of CanvasVisibility, so
                    // after either tool the two flags hold opposite values.
                    case "show":
                        ShowandHideVisible = false;
                        CanvasVisibility = true;
                        break;

                    case "hide":
                        ShowandHideVisible = true;
                        CanvasVisibility = false;
                        break;

                    case "edit":
                        ClearAnalysisResult();
                        break;

                    case "save":
                        SaveAnalysis();
                        oldImageDetails=this.Image.Clone();
                        break;

                    case "pan":
                        SelectedTool = tool;
                        ShowOrHidePan = false;
                        break;

                    case "clearmarking":
                        annotator.ClearAllCanvasChildren();
                        ClearAnalysisResult();
                        oldImageDetails=this.Image.Clone();
                        break;

                    // After confirmation, clears the view, markings, results and stored MGD
                    // analysis and unmarks the image for the report. It then re-snapshots the
                    // image so the cleared state is not reported as unsaved.
                    case "reset":
                        if (DesktopAlertHelper.ShowRadConfirmWindow(Localizer.GetText("DIALOG_IMAGE_RESET"), "Yes",
                                "No") == (int)CustomDialogResult.OkOrYes)
                        {
                            Image.IsEdited = false;
                            Image.AddInReport = false;
                            annotator.Reset();
                            annotator.ClearAllCanvasChildren();
                            ClearAnalysisResult();
                            Image.MieboScoreInfo?.PointsEyelid?.Clear();
                            Image.MieboScoreInfo?.PointsContour?.Clear();
                            OnPropertyChanged("Image");
                            reviewRepo.DeleteImageAnalysis(Image.ImageId, ImageAnalysisType.MGD);
                            oldImageDetails = this.Image.Clone();
                            CollectionViewSource.GetDefaultView(Images).Refresh();
                            // A forced collection and finalizer wait run before deleting the
                            // image's annotation file, which is found by image id relative to the
                            // working directory.
                            GC.Collect();
                            GC.WaitForPendingFinalizers();
                            if (File.Exists("Annotations\\" + Image.ImageId.ToString() + ".jpeg"))
                                File.Delete("Annotations\\" + Image.ImageId.ToString() + ".jpeg");
                        }
                        break;
                }
                SelectedTool = tool;
                annotator.SelectTool(tool);
            }
            catch (Exception e)
            {
                Logger.LogError("Error while selecting tool in MGD: "+tool,e);
            }
        }

        private void ClearAnalysisResult()
        {
            // Chained assignment sets all five results to empty, raising a change notification for
            // each.
            GlandThickness = GapThickness = ThicknessRatio = Atropy = MeiboScore = "";
        }

        /// <summary>
        /// Method to save MGA Results
        /// </summary>
        private void SaveAnalysis()
        {
            try
            {
                // The annotator's points overwrite the stored ones; the metrics are replaced only
                // when a usable response exists and both lists have at least one point.
                if(Image.MieboScoreInfo==null)
                    Image.MieboScoreInfo=new MieboScore();
                Image.MieboScoreInfo.PointsEyelid= annotator.GetEyeLidPoints();
                Image.MieboScoreInfo.PointsContour= annotator.GetGlandPoints();
                if (mgResp != null && mgResp.status.ToLower() != "error"
                    && Image.MieboScoreInfo.PointsEyelid != null && Image.MieboScoreInfo.PointsContour != null && Image.MieboScoreInfo.PointsEyelid.Count>0 && Image.MieboScoreInfo.PointsContour.Count>0)
                {
                    // A new MieboScore replaces the old one, mapping the response's ratio to
                    // thickness_ratio. Without a usable response, such as after manual edits with
                    // no compute, earlier metrics stay alongside the new points.
                    this.Image.MieboScoreInfo = new MieboScore()
                    {
                    PointsEyelid = Image.MieboScoreInfo.PointsEyelid,
                        PointsContour = Image.MieboScoreInfo.PointsContour,
                        atropy_percentage = mgResp.atropy_percentage,
                        meiboscore = mgResp.meiboscore,
                        gap_thickness = mgResp.gap_thickness,
                        gland_thickness = mgResp.gland_thickness,
                        thickness_ratio = mgResp.ratio
                    };

                }

                // Only non-null lists are required, so empty markings are also persisted and the
                // image is marked edited.
                if (Image.MieboScoreInfo.PointsEyelid != null && Image.MieboScoreInfo.PointsContour != null)
                {

                    Image.IsEdited = true;
                    if (reviewRepo.UpdateMgdResult(Image))
                    {
                        DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"),
                            Localizer.GetText("DATA_SAVED"),
                            string.Empty);
                        annotator.SaveAnnotations(Image);
                    }
                    else
                    {
                        DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"),
                            Localizer.GetText("SAVE_ERROR_MESSAGE"),
                            string.Empty);
                        // Returning skips the list refresh and the snapshot below, so the edits
                        // still count as unsaved at the next image switch.
                        return;
                    }

                    CollectionViewSource.GetDefaultView(Images).Refresh();
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error while saving MGD Analysis", e);
            }
            // Runs after a successful save and after a caught exception, making the current image
            // the new baseline.
            oldImageDetails=this.Image.Clone();

        }

        /// <summary>
        /// Method to handle different filter based on EyeTypes 
        /// </summary>
        /// <param name="obj"></param>
        private void SelectedFilterItem(string obj)
        {
            try
            {
                // Each filter re-queries the latest visit; LEFT and RIGHT match Laterality "L" and
                // "R" exactly. Any other value leaves Images unchanged but still reselects its
                // first item.
                switch (obj)
                {
                    case "ALL":
                        Images = new System.Collections.ObjectModel.ObservableCollection<ImageDetails>(
                            reviewRepo.GetImageDetails(patient.LatestVisitId).Where(i =>
                                i.OperatingMode == ImageTypes.MEIBOGRAPHY && !i.IsDeleted));
                        break;

                    case "LEFT":
                        Images = new System.Collections.ObjectModel.ObservableCollection<ImageDetails>(
                            reviewRepo.GetImageDetails(patient.LatestVisitId).Where(i =>
                                i.OperatingMode == ImageTypes.MEIBOGRAPHY && !i.IsDeleted && i.Laterality=="L"));
                        break;

                    case "RIGHT":
                        Images = new System.Collections.ObjectModel.ObservableCollection<ImageDetails>(
                            reviewRepo.GetImageDetails(patient.LatestVisitId).Where(i =>
                                i.OperatingMode == ImageTypes.MEIBOGRAPHY && !i.IsDeleted && i.Laterality=="R"));
                        break;
                }

                if (Images != null && Images.Count > 0)
                {
                    SelectedItemIndex = 0;
                    // Through the SelectedImage setter, this switches to the first image once
                    // loading is done and runs the unsaved-change check for the image being left.
                    SelectedImage = Images.First();
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error While Filtering MeiboScore Screen Images", e);
            }

        }

        /// <summary>
        /// Method to handle when report Images Updation is Marked 
        /// </summary>
        public override void MarkForReportUpdation()
        {
            // Refreshing the default view makes bound items re-read their values without
            // rebuilding Images.
            CollectionViewSource.GetDefaultView(Images).Refresh();
        }

        /// <summary>
        /// Method to check whether ImageValue is Changed in MGA
        /// </summary>
        private void CheckImageValueChanged()
        {
            if (oldImageDetails.MieboScoreInfo == null)
                    oldImageDetails.MieboScoreInfo = new MieboScore();
            var currentEyeLidPoints = annotator?.GetEyeLidPoints();
            var currentGlandPoints = annotator?.GetGlandPoints();
            // With no annotator or no point lists, the check is skipped and the snapshot is left
            // unchanged.
            if (currentEyeLidPoints != null && currentGlandPoints != null)
            {
                // A change in either list is enough to prompt. Yes saves through SaveAnalysis into
                // the previous image, since Image is not yet reassigned; both answers then reset
                // the snapshot.
                if (CheckPointsXandYValues(currentEyeLidPoints, oldImageDetails?.MieboScoreInfo?.PointsEyelid) ||
                    CheckPointsXandYValues(currentGlandPoints, oldImageDetails?.MieboScoreInfo?.PointsContour))
                {
                    var res = DesktopAlertHelper.ShowRadConfirmWindow(Localizer.GetText("GA_UNSAVED"), "Yes",
                        "No");
                    if (res == (int)CustomDialogResult.OkOrYes)
                    { 
                        this.SaveAnalysis();
                        oldImageDetails = Image.Clone();
                        return;
                    }

                    oldImageDetails = Image.Clone();
                    return;
                }

                else
                    oldImageDetails = Image.Clone();

            }
        }

        /// <summary>
        /// Method to check whether the points X and Y values are changed or edited in MG Screen
        /// </summary>
        /// <param name="CurrentPoints"></param>
        /// <param name="OldPoints"></param>
        /// <returns></returns>
        private bool CheckPointsXandYValues(List<Point> CurrentPoints, List<Point> OldPoints)
        {
            // Returns true for a change, and false whenever either list is null. Equal-length
            // lists, including two empty ones, are compared point by point. Lists of different
            // lengths count as changed, e.g. 5 current points against 6 stored.
            if ((!(CurrentPoints?.Count == 0) || !(OldPoints?.Count == 0)) &&
                ((CurrentPoints?.Count == 0 && OldPoints == null && OldPoints?.Count == 0) ||
                 (CurrentPoints==null && CurrentPoints?.Count==0 && OldPoints?.Count==0) || (CurrentPoints == null || OldPoints == null)))
                return false;
            else if (CurrentPoints?.Count == OldPoints?.Count)
            {
                for (int i = 0; i < CurrentPoints.Count; i++)
                {
                    var point1 = CurrentPoints[i];
                    var point2 = OldPoints[i];
                    // A coordinate must move by more than 2 to count, e.g. (10,10) against (12,11)
                    // is unchanged but (13,10) is a change.
                    if (Math.Abs(point1.X - point2.X) > 2 || Math.Abs(point1.Y - point2.Y) > 2)
                        return true;
                }

                return false;
            }
            else
            {
                return true;
            }

        }


        /// <summary>
        /// Method to handle different report templates on MGA Screen
        /// </summary>
        /// <param name="template"></param>
        private void ReportTemplateSelection(string template)
        {
            patient.LatestVisitId = this.Image.VisitId;
            patient.LatestImageId = this.Image.ImageId;
            // The result is used as a count of marked images for the visit, with montage marking
            // selected when the template is MONTAGE.
            int markedIndex = reviewRepo.GetMarkedImages(patient.LatestVisitId,
                template == "MONTAGE");
            // Only DryEyeA4Report warns when nothing is marked; any template navigates only with
            // at least one marked image, so a count of 0 for another template does nothing
            // visible.
            if (template == "DryEyeA4Report" && markedIndex < 1)
            {
                DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"),
                    Localizer.GetText("ONE_IMAGES_SELECTED"),
                    string.Empty);
            }

            if (markedIndex > 0)

            {
                patient.SelectedReportTemplate = template;
                PageTurner.ChangePage(Pages.ShowReport, this.Data);
            }
        }


        #endregion

        #region Interface Functions for Image Screen

        /// <summary>
        /// On Page transfer doing all requied validation methods
        /// </summary>
        public override bool InTransaction
        {
            get
            {
                 try
                {
                    
                    // Reading this property records the current image's ids on the patient and
                    // returns false on both paths; if Image is null, the error is logged and false
                    // is still returned.
                    patient.LatestVisitId = Image.VisitId;
                    patient.LatestImageId = Image.ImageId;
                    return false;
                }
                catch (Exception ex)
                {
                    Logger.LogError("error exiting the MieboScoreAnalyser screen", ex);
                    return false;
                }
            }
            // The setter discards the value.
            set { }
            
        }

        /// <summary>
        /// The edit hooks do nothing on this screen.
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

        #endregion



    }
}
