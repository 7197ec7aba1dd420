/*
 * Backs a WPF screen for cup-to-disc analysis of eye images from a patient's latest visit. It
 * loads the visit's images, renders the selected one into a single reused WriteableBitmap, and
 * passes tool commands to the GlaucomaAnalyserAnnotator view. Disc and cup outlines come either
 * from the annotator or from DorvetecSmartInteractions.CallGatAnalysis, whose response fills
 * GlaucomaFeaturesValues, a pipe-joined measurement string and the stored GlaucomaInfo through
 * reviewRepo. oldImageDetails holds a clone of the image as last loaded or saved, and
 * CheckImageValueChanged compares it with the annotator's points before switching or leaving, so
 * unsaved edits can still be saved. A depth view crops the disc region, turns one colour channel
 * into a smoothed height map and hands both to the annotator to build a rotatable mesh.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Emgu.CV;
using Emgu.CV.Structure;
using Dorvetec.Trinethra.Base;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Repositories;
using Dorvetec.Trinethra.Repositories.Db;
using Dorvetec.Trinethra.Resources;
using Dorvetec.Trinethra.Resources.ImageToolBase;
using Dorvetec.Trinethra.Resources.UiElements;
using static Dorvetec.Trinethra.UI.ImageTools.Views.GlaucomaAnalyser;
using Dorvetec.Trinethra.Util;
using Dorvetec.Trinethra.Web;
using Emgu.CV.CvEnum;
using Point = System.Windows.Point;

namespace Dorvetec.Trinethra.UI.ImageTools.ViewModels
{
    public class GlaucomaAnalyserVM : ImageToolsBaseVM
    {
        /// <summary>
        /// Static, so every instance of this view model shares it. It is private and only ever
        /// assigned true in this class, so once any instance has loaded it stays true for later
        /// instances. SwitchImage loads stored disc/cup data, and the SelectedImage setter switches
        /// images, only while it is true.
        /// </summary>
        private static bool glaucomaLoad;
        /// <summary>
        /// Clone of the current image, retaken after each load, switch, save, clear or reset.
        /// CheckImageValueChanged compares the annotator's live points and the measurement string
        /// against it to detect unsaved work. While it is null, the SelectedImage setter does not
        /// switch images.
        /// </summary>
        private ImageDetails oldImageDetails;
        private readonly IReportRepository reportRepo;
        /// <summary>
        /// The view-side annotator that owns the drawing canvas. It is public and not assigned in
        /// this class. Most tool actions call it without a null check, so it must be set before
        /// commands run.
        /// </summary>
        public IGlaucomaAnalyser GlaucomaAnalyserAnnotator;
        #region Properties

        /// <summary>
        /// The getter returns patient rather than the base value.
        /// </summary>
        public override object Data
        {
            get
            {
                return patient;
            }
            set
            {
                // base.Data receives the value first; initGlaucomaAnalyser then reads
                // patient.LatestVisitId and patient.LatestImageId to rebuild Images.
                base.Data = value;
                initGlaucomaAnalyser();
                OnPropertyChanged("Data");
            }
        }

        /// <summary>
        /// Allocated once at capture resolution. showImage and DisplayBlendView overwrite its
        /// pixels in place, and it is replaced only when a filter leaves no images.
        /// </summary>
        private WriteableBitmap renderedImage;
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

        private bool canvasVisibility = true;

        private IList<ImageDetails> images;
        public IList<ImageDetails> Images
        {
            get { return images; }
            set { images = value; OnPropertyChanged("Images"); }
        }

        private ImageDetails selectedImage;
        public ImageDetails SelectedImage
        {
            get
            {
                return selectedImage;
            }

            set
            {
                // An unchanged value returns at once. This also stops re-entry: when SwitchImage
                // assigns SelectedImage = img after arriving through this setter, the field
                // already equals img.
                if (selectedImage == value)
                    return;
                selectedImage = value;
                // Before the screen has loaded, or before any snapshot exists, the value is stored
                // without switching and without a change notification; GlaucomaLoaded relies on
                // this and then switches explicitly.
                if (selectedImage != null && glaucomaLoad && oldImageDetails != null)
                {
                   
                    SwitchImage(selectedImage);
                    OnPropertyChanged("SelectedImage");
                }
            }
        }
        
        private int selectedItemIndex;
        public int SelectedItemIndex
        {
            get
            {
                return selectedItemIndex;
            }
            set { selectedItemIndex = value; OnPropertyChanged("SelectedItemIndex"); }
        }



        private string selectedTool;

        public string SelectedTool
        {
            get
            {
                return selectedTool;
            }
            set { selectedTool = value; OnPropertyChanged("SelectedTool"); }
        }

        public bool CanvasVisibility
        {
            get
            {
                return canvasVisibility;
            }
            set
            { canvasVisibility = value; OnPropertyChanged("CanvasVisibility"); }
        }

        private string filterSelection;
        /// <summary>
        /// Assigning the current filter again does nothing. A new filter rebuilds Images through
        /// SelectedFilterItem before notifying; for example, "LEFT" keeps only images whose
        /// Laterality is "L".
        /// </summary>
        public string FilterSelection { get { return filterSelection; } set { if (filterSelection == value) return; filterSelection = value; SelectedFilterItem(filterSelection); OnPropertyChanged("FilterSelection"); } }


        /// <summary>
        /// Holds the ten measurement strings shown on screen. Its fields are set one by one, and
        /// only the single GlaucomaFeaturesValues notification is raised afterwards.
        /// </summary>
        private GlaucomaFeatures glaucomaFeaturesValues;
        public GlaucomaFeatures GlaucomaFeaturesValues
        {
            get { return glaucomaFeaturesValues; }
            set { glaucomaFeaturesValues = value; OnPropertyChanged("GlaucomaFeaturesValues"); }
        }

        /// <summary>
        /// SelectTool toggles CupVisibility and DiscVisibility so that turning one on turns the
        /// other off.
        /// </summary>
        private bool cupVisibility;
        public bool CupVisibility
        {
            get { return cupVisibility; }
            set { cupVisibility = value; OnPropertyChanged("CupVisibility"); }
        }

        private bool discVisibility;
        public bool DiscVisibility
        {
            get { return discVisibility; }
            set { discVisibility = value; OnPropertyChanged("DiscVisibility"); }
        }

        private string riskText;
        public string RiskText
        {
            get { return riskText; }
            set { riskText = value; OnPropertyChanged("RiskText"); }
        }

        /// <summary>
        /// Eye power for the latest visit, read when the screen loads and sent as refractive_power
        /// with every analysis request.
        /// </summary>
        private GlassPrescription glassPower;
        public GlassPrescription GlassPower
        {
            get
            {
                return glassPower;
            }
            set
            {

                if (glassPower == value)
                    return;
                glassPower = value;
                OnPropertyChanged("GlassPower");
            }
        }

        /// <summary>
        /// Busy overlay, raised while an analysis request is running and cleared on both the
        /// success and failure paths of AutoComputeDisctoCupDetails.
        /// </summary>
        private bool showWaitingOverlay;
        public bool ShowWaitingOverlay
        {
            get
            {
                return showWaitingOverlay;
            }
            set
            {
                showWaitingOverlay = value;
                OnPropertyChanged("ShowWaitingOverlay");
            }
        }
        
        #endregion

        #region Commands

        #region Tools

        #region General Commands

        public RelayCommand GlaucomaScreenLoaded { get ; set; }
        public RelayCommand KeyUp { get; set; }
        public RelayCommand KeyDown { get; set; }
        public RelayCommand KeyLeft { get; set; }
        public RelayCommand KeyRight { get; set; }
        #endregion General Commands


        #region Report Types

        public RelayCommand<string> ReportSelectionCommand { get; set; }
        #endregion Report Types
        #endregion Tools
        #endregion Commands

        #region Constructor

        /// <summary>
        /// Wires the commands, allocates the render bitmap at capture size, creates empty
        /// measurement and report containers, and starts with the pan tool selected.
        /// </summary>
        public GlaucomaAnalyserVM()
        {
            reportRepo = new ReportRepository();
            GlaucomaScreenLoaded = new RelayCommand(GlaucomaLoaded);
            // Tool buttons reach SelectTool with a tool name string.
            ToolSelectionCommand = new RelayCommand<string>(SelectTool);
            ReportSelectionCommand = new RelayCommand<string>(ReportTemplateSelection);

            KeyUp = new RelayCommand(Up);
            KeyDown = new RelayCommand(Down);
            KeyLeft = new RelayCommand(Left);
            KeyRight = new RelayCommand(Right);

            // Its size and pixel format must match ImageBuffers.CaptureBufferSize, because
            // showImage copies exactly that many bytes into it.
            RenderedImage = new WriteableBitmap(ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight, ImageBuffers.Xdpi,
                 ImageBuffers.Ydpi, ImageBuffers.MediaFormat, null);
            GlaucomaFeaturesValues = new GlaucomaFeatures();

            reportContent = new ReportData();
            SelectedTool = "pan";

            // Auto-detection is hidden when ImageBuffers.PlayerType is Products.EVISIONSCOPE and
            // shown for any other player type.
            if(ImageBuffers.PlayerType == Products.EVISIONSCOPE)
            {
                CDRAutoDetectionVisibility = false;
            }
            else
            {
                CDRAutoDetectionVisibility = true;
            }
        }
        #endregion

        /// <summary>
        /// Runs when the view reports it has loaded, after Data has filled Images. It picks the
        /// patient's latest image if it is in the list, or the first image otherwise. glaucomaLoad
        /// is set true before SwitchImage runs, so stored outlines are drawn. On a new instance
        /// oldImageDetails starts null, so this first switch skips the unsaved-changes prompt.
        /// </summary>
        private void GlaucomaLoaded()
        {
            try
            {
                
                if (Images?.Count > 0)
                {
                    var latimg = Images.FirstOrDefault(i => i.ImageId == patient.LatestImageId);
                    if (latimg == null)
                    {
                        glaucomaLoad = true;
                        SwitchImage(Images[0]);
                    }
                    else
                    {
                        // With glaucomaLoad possibly still false, this only stores the selection;
                        // the SwitchImage call below does the actual switch.
                        SelectedImage = latimg;
                        // Linear search for the selected image's position. For example, if it is
                        // the third entry, index becomes 2, and SelectedItemIndex then matches the
                        // selection.
                        int index = 0;
                        for (int i = 0; i < Images.Count; i++)
                        {
                            if (Images[i].ImageId == SelectedImage.ImageId)
                            {
                                index = i;
                                break;
                            }
                        }
                        glaucomaLoad = true;
                        SelectedItemIndex = index;
                        SwitchImage(Images[index]);
                    }
                }
                else
                {
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("NO_IMAGES_FOUND"), string.Empty);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error in GlaucomaAnalyser Load", ex);
            }
            // Set even when there are no images or loading failed, so later selections switch
            // normally. The eye power is also fetched on every path.
            glaucomaLoad = true;
            GlassPower = reviewRepo.GetEyePower(patient.LatestVisitId);

        }
        #region Public Methods
        /// <summary>
        /// Keeps only non-deleted images whose OperatingMode is ANTERIOR, FFA, RETINOSCOPY or
        /// TOPCON; SelectedFilterItem and CheckOsODMarkedImages use the same filter. base.Image
        /// becomes the patient's latest image, or null when that image is not in the set, in which
        /// case showImage clears the bitmap.
        /// </summary>
        private void initGlaucomaAnalyser()
        {
            var imgs = reviewRepo.GetImageDetails(patient.LatestVisitId).Where(i => (i.OperatingMode == ImageTypes.ANTERIOR || i.OperatingMode == ImageTypes.FFA || i.OperatingMode == ImageTypes.RETINOSCOPY || i.OperatingMode == ImageTypes.TOPCON) && i.IsDeleted == false);

            Images = new ObservableCollection<ImageDetails>(imgs);
            base.Image = imgs.FirstOrDefault(i => i.ImageId == patient.LatestImageId);
            showImage();
        }

        /// <summary>
        /// Handles a tool string from the view. The report popup is hidden first on every call.
        /// After the switch, the tool is always recorded in SelectedTool and forwarded to the
        /// annotator, so a string that matches no case still reaches the annotator.
        /// </summary>
        public void SelectTool(string tool)
        {
            ShowReportFormat = false;
            switch (tool)
            {
                case "fittoview":
                    GlaucomaAnalyserAnnotator.Reset();
                    break;

                case "pan":
                    SelectedTool = "pan";
                    ShowOrHidePan = false;
                    break;

                case "disablepan":
                    SelectedTool = "disablepan";
                    ShowOrHidePan = true;
                    break;

                case "zoomin":
                    GlaucomaAnalyserAnnotator.ZoomIn();
                    break;

                case "zoomout":
                    GlaucomaAnalyserAnnotator.ZoomOut();
                    break;

                case "show":
                    ShowandHideVisible = false;
                    CanvasVisibility = true;
                    break;

                case "hide":
                    ShowandHideVisible = true;
                    CanvasVisibility = false;
                    break;

                case "detect":
                    AutoDetection();
                    // AutoDetection returns at its first await, so this snapshot is taken before
                    // the detection result is applied. A successful result is saved later and
                    // takes its own snapshot.
                    oldImageDetails = Image.Clone();
                    break;
                case "compute":
                    ComputeDisctoCupDetails();
                    oldImageDetails = Image.Clone();
                    break;
                case "disc":
                    // Disc and cup editing exclude each other: turning one on turns the other off,
                    // while turning one off leaves the other as it was.
                    DiscVisibility = !DiscVisibility;
                    if (DiscVisibility)
                        CupVisibility = false;
                    break;
                case "cup":
                    CupVisibility = !CupVisibility;
                    if (CupVisibility)
                        DiscVisibility = false;
                    break;
                case "cleardisc":
                    ClearAnalysis();
                    break;
                case "reset":
                    DeleteGlaucomaAnalysis();
                    break;
                case "cancel":
                    CloseGlaucomaTool();
                    break;
                case "blendview":
                    DisplayBlendView();
                    break;
                case "depthview":
                    DisplayDepthView();
                    break;
                case "normalview":
                    DepthViewVisibility = false;
                    showImage();
                    break;
                case "save":
                    
                    SaveCupAndDiscInformation();

                    oldImageDetails = Image.Clone();
                    break;
                case "reportWindowPopup":
                    ShowReportFormat = true;
                    break;
            }

            // Changing the outline being edited, or clearing it, blanks the displayed measurements
            // and resets the annotator view, because the old numbers no longer match the outlines.
            if (tool == "cup" || tool == "disc" || tool == "cleardisc")
            {
                ResetMeasurements();
                GlaucomaAnalyserAnnotator.Reset();
            }
            SelectedTool = tool;
            GlaucomaAnalyserAnnotator.SelectTool(tool);
        }

        /// <summary>
        /// Needs at least one disc point from the annotator. The steps must run in this order:
        /// translateOdBOx sets odBox, generateTexture crops both loaded images to it,
        /// generateDepthMap consumes and disposes the second crop, and renderDepth resizes both
        /// results and builds the mesh.
        /// </summary>
        private void DisplayDepthView()
        {
            discPoints = GlaucomaAnalyserAnnotator.GetDiscPoint();
            if (discPoints.Count > 0)
            {
                DepthViewVisibility = true;
                translateOdBOx();
                generateTexture();
                generateDepthMap();
                renderDepth();
            }
            else
            {
                DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("MARK_DISC_FOR_3D"), string.Empty);
            }

        }

        #region Save or Cancel Annotations
        /// <summary>
        /// Offers to save unsaved edits, records the current image as the patient's latest, and
        /// removes the entry at index 0 of PageTurner.PageStack twice before opening the Review
        /// page. Any exception along the way is logged and the page does not change.
        /// </summary>
        private void CloseGlaucomaTool()
        {
            try
            {
                CheckImageValueChanged();
                patient.LatestVisitId = Image.VisitId;
                patient.LatestImageId = Image.ImageId;
                PageTurner.PageStack.RemoveAt(0);
                PageTurner.PageStack.RemoveAt(0);
                PageTurner.ChangePage(Pages.REVIEW, Data);
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while closing Glaucoma screen and navigating to Review screen", ex);
            }
        }
        #endregion

        /// <summary>
        /// Removes the outlines from the canvas and blanks the stored measurement string, but
        /// leaves the point lists in Image.CdrInfo as they were. Setting resp to null means the
        /// next save stores no GAT result, because SaveResponseValuesToDB then writes null.
        /// </summary>
        private void ClearAnalysis()
        {
            GlaucomaAnalyserAnnotator?.ClearAllCanvasChildren();
            Image.CdrInfo.DiscandCupMessurePoints = string.Empty;
            resp = null;
            oldImageDetails = Image.Clone();

        }
        /// <summary>
        /// Acts only after the user confirms. It wipes the in-memory outlines, measurements and GAT
        /// response and marks the image as neither edited nor in the report. It then saves the edit
        /// state, deletes the stored CDRANALYSIS record and refreshes the list view.
        /// </summary>
        private void DeleteGlaucomaAnalysis()
        {
            if (DesktopAlertHelper.ShowRadConfirmWindow(Localizer.GetText("DIALOG_IMAGE_RESET"), "Yes", "No") == (int)CustomDialogResult.OkOrYes)
            {
                resp = null;
                Image.IsEdited = false;
                Image.AddInReport = false;
                ResetMeasurements();
                GlaucomaAnalyserAnnotator.Reset();
                GlaucomaAnalyserAnnotator?.ClearAllCanvasChildren();
                ReInitializeCupDisc();
                Image.CdrInfo?.DiscPoints?.Clear();
                Image.CdrInfo?.CupPoints?.Clear();
                Image.CdrInfo.DiscandCupMessurePoints = string.Empty;
                OnPropertyChanged("Image");
                reviewRepo.UpdateImageEditState(Image,false,"glaucoma"); 
                reviewRepo.DeleteImageAnalysis(Image.ImageId, ImageAnalysisType.CDRANALYSIS);
                oldImageDetails = Image.Clone();
                CollectionViewSource.GetDefaultView(Images).Refresh();
                // A full collection plus pending finalizers runs before the file delete, so
                // objects awaiting finalization that still hold the annotation file are released
                // first.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                // The annotation image is stored at Annotations\<ImageId>.jpeg relative to the
                // current directory, the same path SaveAnnotatedImage writes.
                if (File.Exists("Annotations\\" + Image.ImageId.ToString() + ".jpeg"))
                {
                    File.Delete("Annotations\\" + Image.ImageId.ToString() + ".jpeg");
                }
            }

        }

        /// <summary>
        /// Moves the screen to img. It first drops the GAT response, hides the depth and report
        /// views and puts the annotator in disablepan mode. If a snapshot exists, it then prompts
        /// about unsaved work on the image being left. Once the screen has loaded, it redraws the
        /// stored outlines and measurements for img. Finally it makes img the selected and base
        /// image, snapshots it and renders it. Errors are logged.
        /// </summary>
        private void SwitchImage(ImageDetails img)
        {
            try
            {
                resp = null;

                DepthViewVisibility = false;
                ShowReportFormat = false;
                GlaucomaAnalyserAnnotator?.Reset();
                SelectTool("disablepan");

                // CheckImageValueChanged still compares against the image being left, because
                // base.Image is replaced only further down.
                if (img != null && oldImageDetails != null && glaucomaLoad )
                {
                    CheckImageValueChanged();
                }

                if (img != null)
                {
                    if (glaucomaLoad)
                    {
                        GlaucomaAnalyserAnnotator?.ClearAllCanvasChildren();
                        ResetMeasurements();
                        var val = reviewRepo.GetImageDiscandCupDetails(img.ImageId);
                        if (val != null)
                        {
                            // Stored outlines are applied only when there are at least four disc
                            // points. Otherwise the canvas stays empty and the measurements stay
                            // blank from ResetMeasurements.
                            if (val.DiscPoints != null && val.DiscPoints.Count >= 4)
                            {

                                img.CdrInfo.DiscPoints = val.DiscPoints;
                                img.CdrInfo.CupPoints = val.CupPoints;
                                img.CdrInfo.DiscandCupMessurePoints = val.DiscandCupMessurePoints;
                                GlaucomaAnalyserAnnotator?.AutoDiscPoints(val.DiscPoints);
                                GlaucomaAnalyserAnnotator?.AutoCupPoints(val.CupPoints);
                                var ch = val.DiscandCupMessurePoints;
                                string[] ss = null;
                                CanvasVisibility = true;
                                // The stored string holds ten fields in the order
                                // AutoComputeDisctoCupDetails writes them. It is split on '|' when
                                // a pipe is present and on ',' otherwise; for example,
                                // "0.5|0.3|..." puts 0.5 in VerticalCDRRatio. A string with fewer
                                // than ten fields makes the indexing throw, and the catch below
                                // logs it.
                                if (!string.IsNullOrEmpty(ch))
                                {
                                    if (ch.Contains("|"))
                                    {
                                        ss = ch.Split('|');

                                    }
                                    else
                                    {
                                        ss = ch.Split(',');
                                    }
                                    GlaucomaFeaturesValues.VerticalCDRRatio = ss[0];
                                    GlaucomaFeaturesValues.AreaCDRRatio = ss[1];
                                    GlaucomaFeaturesValues.OpticDiscArea = ss[2];
                                    GlaucomaFeaturesValues.CupArea = ss[3];
                                    GlaucomaFeaturesValues.MinRIMWidth = ss[4];
                                    GlaucomaFeaturesValues.MaxRIMWidth = ss[5];
                                    GlaucomaFeaturesValues.Superior = ss[6];
                                    GlaucomaFeaturesValues.Inferior = ss[7];
                                    GlaucomaFeaturesValues.Nasal = ss[8];
                                    GlaucomaFeaturesValues.Temporal = ss[9];
                                    OnPropertyChanged("GlaucomaFeaturesValues");
                                }
                            }
                        }
                    }
                    // When SwitchImage was reached from the SelectedImage setter, the field
                    // already equals img, so this assignment returns at once instead of switching
                    // again.
                    SelectedImage = img;
                    // The snapshot is taken after the stored outlines are copied into img, so
                    // freshly loaded data does not count as an unsaved change.
                    oldImageDetails = img.Clone();
                    base.Image = img;
                    OnPropertyChanged("Image");
                    // laterality keeps the image's side for SaveCupAndDiscInformation, which
                    // compares it with Image.Laterality.
                    laterality = base.Image.Laterality;
                    OnPropertyChanged("Laterality");
                    showImage();
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error in GlaucomaAnalyser SwitchImage", e);
            }
        }

        /// <summary>
        /// Reads the current image file as raw bytes and copies CaptureBufferSize bytes into
        /// renderedImage. With no image, the bitmap is cleared instead. Failures are logged.
        /// </summary>
        private void showImage()
        {
            try
            {
                if (Image != null)
                {
                    var pixels = ImageUtil.GetByteArrayFromPath(Image.FilePath);
                    renderedImage.FromByteArray(pixels, 0, ImageBuffers.CaptureBufferSize);

                }
                else
                {
                    renderedImage.Clear();
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error while rendering image ", e);
            }

        }

        /// <summary>
        /// Gives the image a fresh DiscandCup, so Image no longer references any point lists from
        /// an earlier analysis.
        /// </summary>
        private void ReInitializeCupDisc()
        {

            Image.CdrInfo = new DiscandCup();

            if (Image != null && Image.CdrInfo.CupPoints != null && Image.CdrInfo.DiscPoints != null)
            {
                Image.CdrInfo.CupPoints.Clear();
                Image.CdrInfo.DiscPoints.Clear();
                Image.CdrInfo.DiscandCupMessurePoints = string.Empty;
            }
        }
        /// <summary>
        /// Last GAT response. It is nulled on switch, clear and reset. SaveResponseValuesToDB reads
        /// it on every save, so a save without a fresh response stores no GAT result.
        /// </summary>
        private GatResponse resp;
        /// <summary>
        /// Requests fully automatic detection. No points are sent, laterality "L" maps to "OS" and
        /// any other value to "OD", and the file is the selected image's path.
        /// </summary>
        private void AutoDetection()
        {
            ShowWaitingOverlay = true;
            var req = new GatRequest()
            {
                file = SelectedImage.FilePath,
                PointsDisc = null,
                PointsCup = null,
                laterality = Image.Laterality == "L" ? "OS" : "OD",
                device = ApplicationData.ProductCode,
                refractive_power = GlassPower
            };
            AutoComputeDisctoCupDetails(req);
        }
        /// <summary>
        /// This is async void, so callers cannot await it. The request runs on a pool thread and
        /// its Result is stored in resp; the rest of the method continues after that, once the
        /// command that started it has already returned. A status of "error" in any letter case
        /// counts as failure.
        /// </summary>
        private async void AutoComputeDisctoCupDetails(GatRequest req)
        {
            try
            {
                await Task.Run(() =>
                {
                    var res = DorvetecSmartInteractions.CallGatAnalysis(req);
                    resp = res.Result;
                });
                if (resp != null && resp.status.ToLower() != "error")
                {
                    List<System.Windows.Point> receivedDiscPoints = resp.PointsDisc;
                    // Reorders the disc points by index: result position 0 takes received point 0,
                    // position 1 takes point 5, position 2 takes point 2, and so on through
                    // 0,5,2,6,1,7,3,4. At least eight disc points must arrive; otherwise the
                    // indexing throws and the catch logs it.
                    List<System.Windows.Point> orderedDiscPoints = new List<int>() { 0, 5, 2, 6, 1, 7, 3, 4 }.Select(i => receivedDiscPoints[i]).ToList();
                    GlaucomaAnalyserAnnotator.AutoDiscPoints(orderedDiscPoints);
                    Image.CdrInfo.DiscPoints = orderedDiscPoints;

                    GlaucomaAnalyserAnnotator.AutoCupPoints(resp.PointsCup);
                    Image.CdrInfo.CupPoints = resp.PointsCup;

                    GlaucomaFeaturesValues.VerticalCDRRatio = resp.Vcdr.ToString();
                    GlaucomaFeaturesValues.AreaCDRRatio = resp.cdrArea.ToString();
                    GlaucomaFeaturesValues.OpticDiscArea = resp.discArea.ToString();
                    GlaucomaFeaturesValues.CupArea = resp.cupArea.ToString();
                    GlaucomaFeaturesValues.MinRIMWidth = resp.minRimWidth.ToString();
                    GlaucomaFeaturesValues.MaxRIMWidth = resp.maxRimWidth.ToString();
                    GlaucomaFeaturesValues.Superior = resp.superior.ToString();
                    GlaucomaFeaturesValues.Inferior = resp.inferior.ToString();
                    GlaucomaFeaturesValues.Nasal = resp.nasal.ToString();
                    GlaucomaFeaturesValues.Temporal = resp.temporal.ToString();
                    Image.CdrInfo.DiscandCupMessurePoints = string.Empty;
                    // The values are joined with pipes in the fixed order VerticalCDRRatio,
                    // AreaCDRRatio, OpticDiscArea, CupArea, MinRIMWidth, MaxRIMWidth, Superior,
                    // Inferior, Nasal, Temporal, which is the order SwitchImage parses back.
                    Image.CdrInfo.DiscandCupMessurePoints = GlaucomaFeaturesValues.VerticalCDRRatio + "|" + GlaucomaFeaturesValues.AreaCDRRatio + "|" + GlaucomaFeaturesValues.OpticDiscArea + "|" + GlaucomaFeaturesValues.CupArea + "|" + GlaucomaFeaturesValues.MinRIMWidth + "|" + GlaucomaFeaturesValues.MaxRIMWidth + "|" + GlaucomaFeaturesValues.Superior + "|" + GlaucomaFeaturesValues.Inferior + "|" + GlaucomaFeaturesValues.Nasal + "|" + GlaucomaFeaturesValues.Temporal;
                    OnPropertyChanged("GlaucomaFeaturesValues");
                    // Saves at once, so both auto-detection and manual compute store their results
                    // without a separate save.
                    SaveCupAndDiscInformation();
                }
                else
                {
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("UNABLE_CDRANALYSIS"), string.Empty);
                }
                ShowWaitingOverlay = false;
            }
            catch (Exception ex)
            {
                ShowWaitingOverlay = false;
                Logger.LogError("Error while calculating disc and cup", ex);
            }
        }

        /// <summary>
        /// Decodes a base64 image, resizes it to the capture size, replaces any existing
        /// Annotations\&lt;ImageId&gt;.jpeg and writes a copy drawn onto a new Bitmap. Errors are
        /// logged rather than raised.
        /// </summary>
        private void SaveAnnotatedImage(string cdrimageData)
        {
            try
            {
                Bitmap bm = Resources.UiElements.ReSizeImage.Resize(ImageUtil.BitmapImage2Bitmap(ImageUtil.Base64StringToBitmapImage(cdrimageData)), ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight);
                
                if (!Directory.Exists(Environment.CurrentDirectory + "\\Annotations"))
                {
                    Directory.CreateDirectory(Environment.CurrentDirectory + "\\Annotations");
                }
                if (File.Exists("Annotations\\" + Image.ImageId.ToString() + ".jpeg"))
                {
                    File.Delete("Annotations\\" + Image.ImageId.ToString() + ".jpeg");
                }
                // The resized bitmap is drawn into bm2 and disposed, then bm is pointed at bm2,
                // which is saved.
                using (var bm2 = new Bitmap(bm.Width, bm.Height))
                {
                    Graphics g = Graphics.FromImage(bm2);
                    g.DrawImage(bm, new Rectangle(0, 0, bm2.Width, bm2.Height), 0, 0, bm.Width, bm.Height, GraphicsUnit.Pixel);
                    bm.Dispose();
                    bm = bm2;
                    bm.Save("Annotations\\" + Image.ImageId.ToString() + ".jpeg");
                    bm.Dispose();
                }

            }
            catch (Exception ex)
            {
                Logger.LogError("Error while saving cdr annotated image", ex);
            }
        }

        /// <summary>
        /// Replaces CdrInfo with the annotator's current outlines and requests measurements for
        /// them. Both the disc and the cup need at least four points. Otherwise the user is told
        /// outlines are missing, no request is sent, and CdrInfo keeps the partial points just
        /// read.
        /// </summary>
        private void ComputeDisctoCupDetails()
        {
            image.CdrInfo = new DiscandCup();
            image.CdrInfo.DiscPoints = GlaucomaAnalyserAnnotator.GetDiscPoint();
            image.CdrInfo.CupPoints = GlaucomaAnalyserAnnotator.GetCupPoints();

            if (image.CdrInfo.DiscPoints.Count >= 4 && image.CdrInfo.CupPoints.Count >= 4)
            {
                ShowWaitingOverlay = true;
                var req = new GatRequest()
                {
                    file = SelectedImage.FilePath,
                    PointsDisc = GlaucomaAnalyserAnnotator.GetDiscPoint(),
                    PointsCup = GlaucomaAnalyserAnnotator.GetCupPoints(),
                    laterality = Image.Laterality == "L" ? "OS" : "OD",
                    device = ApplicationData.ProductCode,
                    refractive_power = GlassPower
                };
                AutoComputeDisctoCupDetails(req);

            }
            else
            {
                DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("NOTIFICATION_CUPDISCMISSING"), string.Empty);
            }
        }

        /// <summary>
        /// Copies the annotator's outlines onto Image, writes the GAT result, then the disc/cup
        /// details, then the whole image record, and refreshes the list. If either point list is
        /// null, it alerts and returns before the record update and before taking a new snapshot.
        /// Exceptions are logged as info, and the snapshot is still retaken.
        /// </summary>
        private void SaveCupAndDiscInformation()
        {
            try
            {
                Image.CdrInfo.DiscPoints = GlaucomaAnalyserAnnotator.GetDiscPoint();
                Image.CdrInfo.CupPoints = GlaucomaAnalyserAnnotator.GetCupPoints();
                // When the image's side differs from the laterality field, the image takes the
                // Laterality value before anything is written.
                if (Image.Laterality != laterality)
                    Image.Laterality = Laterality;

                SaveResponseValuesToDB();
                if (Image.CdrInfo.DiscPoints != null && Image.CdrInfo.CupPoints != null)
                {


                    // Only a successful disc/cup write marks the image edited, shows the saved
                    // message and asks the annotator to save its annotations. A false result still
                    // falls through to reviewRepo.Update.
                    if (reviewRepo.AddOrUpdateImageDiscandCupDetails(Image))
                    {
                        Image.IsEdited = true;
                        DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("DATA_SAVED"), string.Empty);
                        GlaucomaAnalyserAnnotator.SaveAnnotations(Image);
                    }


                }
                else
                {
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("SAVE_ERROR_MESSAGE"), string.Empty);
                    return;
                }
                reviewRepo.Update(Image);
                CollectionViewSource.GetDefaultView(Images).Refresh();
            }
            catch (Exception ex)
            {
                Logger.LogInfo("Error in Saving Cup and Disc Values ", ex);
            }
            oldImageDetails = Image.Clone();
        }
        /// <summary>
        /// Writes Image.GlaucomaInfo through UpdateGatResult on every call. The full response is
        /// copied only when resp exists, its status is not "error" in any letter case, and both
        /// point lists on Image are non-empty. Every other case writes null, which clears the
        /// stored result.
        /// </summary>
        private void SaveResponseValuesToDB()
        {
            if (resp != null)
            {
                if (resp.status.ToLower() != "error")
                {
                    if (Image.CdrInfo.DiscPoints != null && Image.CdrInfo.CupPoints != null && Image.CdrInfo.DiscPoints.Count > 0 && Image.CdrInfo.CupPoints.Count > 0)
                    {
                        Image.GlaucomaInfo = new GlaucomaAnalyser()
                        {
                            cdrArea = resp.cdrArea,
                            CDRImage = string.Empty,
                            cupArea = resp.cupArea,
                            cupCenterX = resp.cupCenterX,
                            cupCenterY = resp.cupCenterY,
                            cupRadius = resp.cupRadius,
                            discArea = resp.discArea,
                            Hcdr = resp.Hcdr,
                            inferior = resp.inferior,
                            maxRimWidth = resp.maxRimWidth,
                            message = resp.message,
                            minRimWidth = resp.minRimWidth,
                            nasal = resp.nasal,
                            odCenterX = resp.odCenterX,
                            odCenterY = resp.odCenterY,
                            odMajor = resp.odMajor,
                            odMinor = resp.odMinor,
                            PointsCup = resp.PointsCup,
                            PointsDisc = resp.PointsDisc,
                            score = resp.score,
                            status = resp.status,
                            superior = resp.superior,
                            temporal = resp.temporal,
                            Vcdr = resp.Vcdr

                        };


                        reviewRepo.UpdateGatResult(Image);
                    }
                    else
                    {
                        Image.GlaucomaInfo = null;
                        reviewRepo.UpdateGatResult(Image);
                    }
                }
                else
                {
                    Image.GlaucomaInfo = null;
                    reviewRepo.UpdateGatResult(Image);
                }

            }
            else
            {
                Image.GlaucomaInfo = null;
                reviewRepo.UpdateGatResult(Image);
            }
        }

        /// <summary>
        /// Renders the blend view of the current image file into the same bitmap. It replaces the
        /// normal view until normalview calls showImage again.
        /// </summary>
        private void DisplayBlendView()
        {
            try
            {
                var bytes = Image.FilePath.GetBlendView().BitmapToByteArray(0, 0);
                renderedImage.FromByteArray(bytes, 0, ImageBuffers.CaptureBufferSize);
            }
            catch (Exception ex)
            {
                Logger.LogInfo("Error in Creating Depth View Image ", ex);
            }
        }

        /// <summary>
        /// Refreshes the list's default view without reloading Images from the repository.
        /// </summary>
        public override void MarkForReportUpdation()
        {
            CollectionViewSource.GetDefaultView(Images).Refresh();
        }
        /// <summary>
        /// Reloads the visit's images for "ALL", "LEFT" (Laterality "L") or "RIGHT" (Laterality
        /// "R"); any other value keeps the current Images. A non-empty result selects its first
        /// entry, which switches the image through the SelectedImage setter once the screen has
        /// loaded. An empty result blanks the view with a fresh bitmap, hides the canvas and tells
        /// the user no images were found.
        /// </summary>
        private void SelectedFilterItem(string obj)
        {
            try
            {


                switch (obj)
                {
                    case "ALL":
                        Images = new ObservableCollection<ImageDetails>(reviewRepo.GetImageDetails(patient.LatestVisitId).Where(i => (i.OperatingMode == ImageTypes.ANTERIOR || i.OperatingMode == ImageTypes.FFA || i.OperatingMode == ImageTypes.RETINOSCOPY || i.OperatingMode == ImageTypes.TOPCON) && i.IsDeleted == false));
                        break;
                    case "LEFT":
                        Images = new ObservableCollection<ImageDetails>(reviewRepo.GetImageDetails(patient.LatestVisitId).Where(i => ((i.OperatingMode == ImageTypes.ANTERIOR || i.OperatingMode == ImageTypes.FFA || i.OperatingMode == ImageTypes.RETINOSCOPY || i.OperatingMode == ImageTypes.TOPCON) && i.IsDeleted == false && i.Laterality == "L")));
                        break;
                    case "RIGHT":
                        Images = new ObservableCollection<ImageDetails>(reviewRepo.GetImageDetails(patient.LatestVisitId).Where(i => ((i.OperatingMode == ImageTypes.ANTERIOR || i.OperatingMode == ImageTypes.FFA || i.OperatingMode == ImageTypes.RETINOSCOPY || i.OperatingMode == ImageTypes.TOPCON) && i.IsDeleted == false && i.Laterality == "R")));
                        break;
                }
                if (Images != null && Images.Count > 0)
                {
                    SelectedItemIndex = 0;
                    SelectedImage = Images.First();
                }
                else
                {

                    image.BitMapImage = null;
                    RenderedImage = new WriteableBitmap(ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight, ImageBuffers.Xdpi,
              ImageBuffers.Ydpi, ImageBuffers.MediaFormat, null);
                    image.IsVideo = false;
                    SelectedImage = null;
                    OnPropertyChanged("Image");
                    CanvasVisibility = false;
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("NO_IMAGES_FOUND"), string.Empty);
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error While Filtering GlaucomaAnalyser Screen Images", e);
            }

        }



        /// <summary>
        /// Requires oldImageDetails to be set. A missing snapshot CdrInfo is treated as empty point
        /// lists and an empty string. Outlines count as changed according to
        /// CheckPointsXandYValues, and measurements count as changed on any ordinal string
        /// difference. On a change the user may save. In every compared case the snapshot is
        /// retaken, so the same changes are not reported twice. Without an annotator, nothing is
        /// compared.
        /// </summary>
        private void CheckImageValueChanged()
        {

            if (oldImageDetails.CdrInfo == null)
            {
                oldImageDetails.CdrInfo = new DiscandCup() { DiscandCupMessurePoints = string.Empty, CupPoints = new List<Point>(), DiscPoints = new List<Point>() };

            }
            var currentDiscPoints = GlaucomaAnalyserAnnotator?.GetDiscPoint();
            var currentCupPoints = GlaucomaAnalyserAnnotator?.GetCupPoints();
            if (currentDiscPoints != null && currentCupPoints != null)
            {
                bool isDiscPointsModified = CheckPointsXandYValues(currentDiscPoints, oldImageDetails?.CdrInfo?.DiscPoints);
                bool isCupPointsModified = CheckPointsXandYValues(currentCupPoints, oldImageDetails?.CdrInfo?.CupPoints);

                bool isMeasurementsModified = !string.Equals(Image.CdrInfo?.DiscandCupMessurePoints, oldImageDetails.CdrInfo?.DiscandCupMessurePoints);
                if (isDiscPointsModified || isCupPointsModified || isMeasurementsModified)
                {
                    var res = DesktopAlertHelper.ShowRadConfirmWindow(Localizer.GetText("GA_UNSAVED"), "Yes", "No");
                    if (res == (int)CustomDialogResult.OkOrYes)
                    {
                        SaveCupAndDiscInformation();
                        oldImageDetails = Image.Clone();
                    }
                    else
                    {
                        oldImageDetails = Image.Clone();

                    }
                }
                else
                {
                    oldImageDetails = Image.Clone();

                }
            }
        }

        /// <summary>
        /// Reports a change when exactly one list is empty, when the counts differ, or when any
        /// pair at the same index differs by more than 2 on either axis. For example, (11,12)
        /// against (10,10) is unchanged because neither difference exceeds 2, while (10,13) against
        /// (10,10) is a change. Two empty lists count as unchanged.
        /// </summary>
        private bool CheckPointsXandYValues(List<Point> CurrentPoints, List<Point> OldPoints)
        {
            if (CurrentPoints?.Count != 0 || OldPoints?.Count != 0 )
            {
                if (CurrentPoints?.Count == 0 && OldPoints?.Count != 0)
                {
                    return true;
                }
                else if (CurrentPoints?.Count != 0 && OldPoints?.Count == 0)
                {
                    return true;
                }
                else if (CurrentPoints?.Count != 0 && OldPoints?.Count != 0)
                {

                    if (CurrentPoints?.Count == OldPoints?.Count)
                    {
                        for (int i = 0; i <= (CurrentPoints?.Count - 1); i++)
                        {

                            if (Math.Abs(CurrentPoints[i].X - OldPoints[i].X) > 2 || Math.Abs(CurrentPoints[i].Y - OldPoints[i].Y) > 2)
                            {
                                return true;
                            }
                        }
                    }
                    else 
                    {
                        return true;
                    }
                }
                return false;

            }
            return false;
        }

        /// <summary>
        /// Blanks the ten displayed measurements and raises one notification for the whole
        /// container.
        /// </summary>
        private void ResetMeasurements()
        {
            GlaucomaFeaturesValues.VerticalCDRRatio = "";
            GlaucomaFeaturesValues.AreaCDRRatio = "";
            GlaucomaFeaturesValues.OpticDiscArea = "";
            GlaucomaFeaturesValues.CupArea = "";
            GlaucomaFeaturesValues.MinRIMWidth = "";
            GlaucomaFeaturesValues.MaxRIMWidth = "";
            GlaucomaFeaturesValues.Superior = "";
            GlaucomaFeaturesValues.Inferior = "";
            GlaucomaFeaturesValues.Nasal = "";
            GlaucomaFeaturesValues.Temporal = "";
            OnPropertyChanged("GlaucomaFeaturesValues");
        }

        /// <summary>
        /// CheckOsODMarkedImages fills this through the field, which does not raise ReportContent's
        /// change notification.
        /// </summary>
        private ReportData reportContent;

        public ReportData ReportContent
        {
            get { return reportContent; }
            set
            {
                reportContent = value;
                OnPropertyChanged("ReportContent");  
            }
        }

        /// <summary>
        /// Records the current image as the patient's latest and gathers the visit's marked images
        /// split by side. It opens the report page with the chosen template when at least one side
        /// has a marked image. For GLAUCOMA_STANDARD_TWO with nothing marked it shows a notice
        /// instead; other templates with nothing marked stay here after the notice from
        /// CheckOsODMarkedImages.
        /// </summary>
        private void ReportTemplateSelection(string template)
        {
            patient.LatestVisitId = Image.VisitId;
            patient.LatestImageId = Image.ImageId;
            var tempMarkedImages = reviewRepo.GetMarkedImages(patient.LatestVisitId, (template == "MONTAGE") ? true : false); //Get Marked Images. 
            CheckOsODMarkedImages();

            if (template == "GLAUCOMA_STANDARD_TWO" && reportContent.OSMarkedImages.Count < 1 && reportContent.ODMarkedImages.Count < 1)
            {
                DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("ONE_IMAGES_SELECTED"), string.Empty);
            }
            else if (reportContent.OSMarkedImages.Count > 0 || reportContent.ODMarkedImages.Count > 0)
            {

                patient.SelectedReportTemplate = template;
                PageTurner.ChangePage(Pages.GENERATEREPORT, Data);
            }


        }


        /// <summary>
        /// OSMarkedImages holds left ("L") and ODMarkedImages right ("R") still images of the same
        /// four operating modes, excluding deleted images and videos. The user is warned when
        /// either side has none, but that alone does not block the report.
        /// </summary>
        private void CheckOsODMarkedImages()
        {
            reportContent = reportRepo.GetReportContentData(patient.PatientID, patient.LatestVisitId);
            reportContent.MarkedImages = reportRepo.GetImagesForReport(patient.PatientID, patient.LatestVisitId);
            reportContent.OSMarkedImages = reportContent.MarkedImages.FindAll(i => ((i.OperatingMode == ImageTypes.ANTERIOR || i.OperatingMode == ImageTypes.FFA || i.OperatingMode == ImageTypes.RETINOSCOPY || i.OperatingMode == ImageTypes.TOPCON) && i.IsDeleted == false && i.Laterality == "L" && i.ImageCaptureMode != CaptureModes.Video));
            reportContent.ODMarkedImages = reportContent.MarkedImages.FindAll(i => ((i.OperatingMode == ImageTypes.ANTERIOR || i.OperatingMode == ImageTypes.FFA || i.OperatingMode == ImageTypes.RETINOSCOPY || i.OperatingMode == ImageTypes.TOPCON) && i.IsDeleted == false && i.Laterality == "R" && i.ImageCaptureMode != CaptureModes.Video));
            if (reportContent.OSMarkedImages.Count == 0 || reportContent.ODMarkedImages.Count == 0)
                DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("Select_OS_OD"), string.Empty);


        }
        #endregion Public Methods

        #region PatientObjectStatus Methods

        /// <summary>
        /// To Check whether the object is in Transaction
        /// </summary>
        public override bool InTransaction
        {
            // Reading this records the current image as the patient's latest and always returns
            // false. If that throws, the exception is logged and false is still returned. The
            // setter ignores its value.
            get
            {
                try
                {
                    patient.LatestVisitId = Image.VisitId;
                    patient.LatestImageId = Image.ImageId;
                    return false;
                }
                catch (Exception e)
                {
                    Logger.LogError("error exiting the GlaucomaAnalyser screen", e);
                    return false;
                }

            }
            set
            {

            }
        }
        /// <summary>
        /// No edit transaction is kept, so BeginEdit, EndEdit and CancelEdit do nothing.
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
        #endregion PatientObjectStatus Methods



        #region Depth Map

        private bool depthViewVisibility;
        public bool DepthViewVisibility
        {
            get { return depthViewVisibility; }
            set { depthViewVisibility = value; OnPropertyChanged("DepthViewVisibility"); }
        }

        /// <summary>
        /// Region around the optic disc in image pixels. translateOdBOx sets it, and it is used as
        /// the crop for both the texture and the depth map.
        /// </summary>
        private Rectangle odBox;
        private List<Point> discPoints;

        /// <summary>
        /// texture is the colour crop. oriImgforthreeDView is a second load of the file cropped to
        /// the same box, which generateDepthMap consumes and disposes.
        /// </summary>
        private Image<Bgr, byte> texture, oriImgforthreeDView;
        private Image<Gray, byte> depthMap;

        /// <summary>
        /// Fits the minimal bounding circle around the disc points. The box's top-left corner lies
        /// r+150 pixels left of and above the centre, and each side is 3r+150. For centre (500,400)
        /// and r=100 the box is X=250, Y=150, 450 by 450, reaching X=700, which is 200 past the
        /// centre on the right. The corner is then converted to canvas coordinates for the overlay
        /// position.
        /// </summary>
        private void translateOdBOx()
        {
            Point tmp = new Point();
            double r = 0;
            ClosestCircle.FindMinimalBoundingCircle(discPoints, ref tmp, ref r);
            odBox.X = (int)(tmp.X) - (int)(r + 150);
            odBox.Y = (int)tmp.Y - (int)(r + 150);
            odBox.Width = (int)(r * 2) + (int)r + 150;
            odBox.Height = (int)(r * 2) + (int)r + 150;
            LeftVal = GlaucomaAnalyserAnnotator.GetCanvasX(odBox.X);
            TopVal = GlaucomaAnalyserAnnotator.GetCanvasY(odBox.Y);


        }

        /// <summary>
        /// Loads the image file twice: once through System.Drawing, converted to an Emgu image, and
        /// once directly. Both are cropped to odBox through their ROI, and the first crop is copied
        /// into texture. The System.Drawing bitmap and the temporary image are disposed; the second
        /// crop stays for generateDepthMap.
        /// </summary>
        private void generateTexture()
        {
            Bitmap img = new Bitmap(Image.FilePath);
            Graphics CDRImage = Graphics.FromImage(img);


            Image<Bgr, byte> tmp = new Image<Bgr, byte>(img.ToMat());
            oriImgforthreeDView = new Image<Bgr, byte>(image.FilePath);

            tmp.ROI = odBox;
            oriImgforthreeDView.ROI = odBox;
            texture = tmp.Copy();
            tmp.Dispose();
            img.Dispose();
        }

        /// <summary>
        /// Takes channel 0 of the cropped colour image, which is blue in Bgr order. It inverts the
        /// values so that 40 becomes 215 and darker pixels stand higher, then smooths the result
        /// with a 9 by 9 Gaussian, sigma 9. Because it disposes oriImgforthreeDView,
        /// generateTexture must run before each call.
        /// </summary>
        private void generateDepthMap()
        {
            depthMap = oriImgforthreeDView.Copy()[0];
            oriImgforthreeDView.Dispose();
            depthMap = depthMap.Not();
            depthMap._SmoothGaussian(9, 9, 9, 9);
        }

        /// <summary>
        /// Resizes the texture and the height map to the same 195 by 195 grid with cubic
        /// interpolation, so each texture pixel lines up with one height sample. Both are then
        /// passed as bitmaps to the annotator's CreateMesh.
        /// </summary>
        private void renderDepth()
        {
            texture = texture.Resize(195, 195, Inter.Cubic);
            depthMap = depthMap.Resize(195, 195, Inter.Cubic);

            GlaucomaAnalyserAnnotator.CreateMesh(texture.ToBitmap(), depthMap.ToBitmap());

        }
        /// <summary>
        /// TopVal and LeftVal are the canvas coordinates of odBox's top-left corner, set by
        /// translateOdBOx.
        /// </summary>
        private int topVal;
        public int TopVal
        {
            get { return topVal; }
            set { topVal = value; OnPropertyChanged("TopVal"); }
        }

        private int leftVal;
        public int LeftVal
        {
            get { return leftVal; }
            set { leftVal = value; OnPropertyChanged("LeftVal"); }
        }
        /// <summary>
        /// The arrow commands act only while the depth view is showing. Up and down pass Y_Plus and
        /// Y_Minus to the annotator's Rotate, and left and right pass X_Plus and X_Minus; otherwise
        /// they do nothing.
        /// </summary>
        private void Up()
        {
            if (DepthViewVisibility)
            {
                GlaucomaAnalyserAnnotator.Rotate(RoatationType.Y_Plus);
            }
        }

        private void Down()
        {
            if (DepthViewVisibility)
            {
                GlaucomaAnalyserAnnotator.Rotate(RoatationType.Y_Minus);
            }
        }

        private void Left()
        {
            if (DepthViewVisibility)
            {
                GlaucomaAnalyserAnnotator.Rotate(RoatationType.X_Plus);
            }
        }

        private void Right()
        {
            if (DepthViewVisibility)
            {
                GlaucomaAnalyserAnnotator.Rotate(RoatationType.X_Minus);
            }
        }

        #endregion Depth Map
    }


}
