/*
 * Backs a tab that lists the latest visit's non-deleted video records and shows a still picture
 * for the selected one. It sends that record's video path to an analysis call that returns frame
 * groups, lets the user re-analyse a group, and can save or reset the result. Data's setter fills
 * the list, and the loaded command then picks the record matching the patient's latest image id
 * and routes it through SwitchVideo. SwitchVideo loads any stored result from the repository,
 * clones the record into oldImageDetails and renders its still or a mask. The static LliLoad flag
 * keeps SelectedImage from switching videos until the loaded command has run. isSaved tracks
 * pending results, so switching videos or choosing a report first offers to save, and the edit
 * hooks report or save them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Dorvetec.Trinethra.Base;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Resources;
using Dorvetec.Trinethra.Resources.ImageToolBase;
using Dorvetec.Trinethra.Resources.UiElements;
using Dorvetec.Trinethra.Util;
using Dorvetec.Trinethra.Web;

namespace Dorvetec.Trinethra.UI.ImageTools.ViewModels
{
    public class LipidLayerAnalyserVM : ImageToolsBaseVM
    {
        #region Class level variables

        /// <summary>
        /// Clone of the record last shown by SwitchVideo; SelectedImage switches videos only once
        /// this is set, so on a fresh instance earlier selections are just stored.
        /// </summary>
        ImageDetails oldImageDetails;

        /// <summary>
        /// Static, so it is shared by every instance of this view model; it stays false until
        /// LLILoaded runs, which keeps SelectedImage from switching videos while Data is first
        /// being set.
        /// </summary>
        static bool LliLoad;

        PopupWindow dialog;

        /// <summary>
        /// Pack URI of the placeholder still that SwitchVideo renders when the record has no
        /// FilePath.
        /// </summary>
        const String VIDEO_MASK = "pack://application:,,,/Dorvetec.Trinethra.Resources;component/Resources/MaskImages/ClassicHD/TearGland.png";

        /// <summary>
        /// Byte array of the mask bitmap, built once in the constructor.
        /// </summary>
        byte[] videoMask;

        #endregion Class level variables

        //To init LLi screen only when tab is loaded
        public RelayCommand LipidLayerAnalyserLoaded
        { get; set; }

        WriteableBitmap renderedImage;

        bool showWaitingOverlay;

        bool videoGrid;

        String filterSelection;

        int selectedItemIndex;

        IList<ImageDetails> images;

        ImageDetails selectedImage;

        RelayCommand analyseVideo;

        RelayCommand<Group> analyse;

        IList<Group> groups;

        Group final;

        string blinkFreq;

        string blinkTime;

        RelayCommand<LliImages> _selectedItem;

        string selectedFrame;

        /// <summary>
        /// Video path handed to the analysis call; empty until SwitchVideo has run.
        /// </summary>
        string selectedLLIvideoPath = "";

        /// <summary>
        /// Starts true; cleared after a successful analysis or re-analysis, and set again on a
        /// successful save or when the user declines to save in CheckImageValueChanged.
        /// </summary>
        bool isSaved = true;

        #region Constructor

        /// <summary>
        /// Sizes the rendered bitmap and mask buffer from the product code: "ULT" uses the
        /// high-resolution capture size with width × height × channels bytes, any other code uses
        /// the standard capture size and LiveBufferSize; the mask buffer is then replaced by the
        /// converted mask bitmap.
        /// </summary>
        public LipidLayerAnalyserVM() : base()
        {
            // The tab shows its first video through this command rather than through Data, so the
            // record list is already filled before any switch happens.
            LipidLayerAnalyserLoaded = new RelayCommand(LLILoaded);

            if (ApplicationData.ProductCode != "ULT")
            {
                RenderedImage = new WriteableBitmap(ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight, ImageBuffers.Xdpi, ImageBuffers.Ydpi, ImageBuffers.MediaFormat, null);

                videoMask = new byte[ImageBuffers.LiveBufferSize];
            }
            else if (ApplicationData.ProductCode == "ULT")
            {
                RenderedImage = new WriteableBitmap(ImageBuffers.CaptureWidthHighRes, ImageBuffers.CaptureHeightHighRes, ImageBuffers.Xdpi, ImageBuffers.Ydpi, ImageBuffers.MediaFormat, null);

                videoMask = new byte[ImageBuffers.CaptureWidthHighRes * ImageBuffers.CaptureHeightHighRes * ImageBuffers.Channels];
            }

            // Tool buttons pass "save" or "reset" to SelectTool.
            ToolSelectionCommand = new RelayCommand<string>(SelectTool);

            ReportSelectionCommand = new RelayCommand<string>(ReportTemplateSelection);

            //To set mask
            videoMask = ImageUtil.BitmapToByteArray(ImageUtil.GetBitmapFromLocation(ImageBuffers.VideoMask), 0, 0);
        }


        #endregion Constructor

        #region Overridden members
        /// <summary>
        /// Bound in the constructor to ReportTemplateSelection, which receives the template name.
        /// </summary>
        public RelayCommand<string> ReportSelectionCommand { get; set; }

        //Rendered Image on Screen
        public WriteableBitmap RenderedImage
        {
            get { return renderedImage; }
            set
            {
                renderedImage = value;
                OnPropertyChanged(nameof(RenderedImage));
            }
        }

        //Data from caller to init bindings
        public override object Data
        {
            get { return patient; }
            // initLLI runs after the base setter and queries the repository by
            // patient.LatestVisitId; the change is raised only after the list is built.
            set
            {
                base.Data = value;
                initLLI();
                OnPropertyChanged(nameof(Data));
            }
        }



        #endregion Overridden members

        #region Properties

        //Show waiting overlay on Analysing LLi
        public bool ShowWaitingOverlay
        {
            get { return showWaitingOverlay; }
            set
            {
                showWaitingOverlay = value;
                OnPropertyChanged(nameof(ShowWaitingOverlay));
            }
        }

        //Show grid of analysed video frames
        public bool VideoGrid
        {
            get { return videoGrid; }
            set
            {
                videoGrid = value;
                OnPropertyChanged(nameof(VideoGrid));
            }
        }

        public String FilterSelection
        {
            get
            {
                return filterSelection;
            }

            // Assigning the current value does nothing; a new value reloads Images through
            // SelectedFilterItem before the change is raised.
            set
            {
                if (filterSelection == value)
                    return;

                filterSelection = value;

                SelectedFilterItem(filterSelection);
                OnPropertyChanged(nameof(FilterSelection));
            }
        }

        public int SelectedItemIndex
        {
            get
            {
                return selectedItemIndex;
            }

            set
            {
                selectedItemIndex = value;

                OnPropertyChanged(nameof(SelectedItemIndex));
            }
        }

        /// <summary>
        /// Path of the selected LLI video
        /// </summary>
        public string SelectedLLIvideoPath
        {
            get
            {
                return selectedLLIvideoPath;
            }

            // Raises no change notification; the value is set by SwitchVideo and read by
            // DoVideoAnalysis.
            set
            {
                selectedLLIvideoPath = value;
            }
        }

        //Images of LLI Type
        public IList<ImageDetails> Images
        {
            get
            {
                return images;
            }

            set
            {
                images = value;
                OnPropertyChanged(nameof(Images));
            }
        }

        //Selected Image for switching Video in view
        public ImageDetails SelectedImage
        {
            get
            {
                return selectedImage;
            }

            // The field is always stored, but the video is switched and the change raised only
            // after LLILoaded has set LliLoad and SwitchVideo has filled oldImageDetails. Until
            // then, as during initLLI, the value is kept silently, and a null value never
            // switches.
            set
            {
                if (selectedImage == value)
                    return;

                selectedImage = value;

                if (selectedImage != null && LliLoad && oldImageDetails != null)
                {
                    SwitchVideo(selectedImage);

                    OnPropertyChanged(nameof(SelectedImage));
                }
            }
        }

        //Cammand to Auto Analyse Video
        public RelayCommand AnalyseVideo
        {
            // Created lazily on first read and reused afterwards; the same pattern is used for
            // Reanalyse and SelectedItem.
            get
            {
                if (analyseVideo == null)
                    analyseVideo = new RelayCommand(DoVideoAnalysis);

                return analyseVideo;
            }
        }

        //Command to re-analyse a frame group
        public RelayCommand<Group> Reanalyse
        {
            get
            {
                if (analyse == null)
                    analyse = new RelayCommand<Group>(DoReanalysis);

                return analyse;
            }
        }

        //Video Frame Extractions
        public IList<Group> LliFrames
        {
            get
            {
                return groups;
            }

            set
            {
                groups = value;
                OnPropertyChanged(nameof(LliFrames));
            }
        }

        //Final Group
        public Group FinalGroup
        {
            get
            {
                return final;
            }

            set
            {
                final = value;
                OnPropertyChanged(nameof(FinalGroup));
            }
        }

        //Blink Frequency
        public string BlinkFrequency
        {
            get { return blinkFreq; }
            set
            {
                blinkFreq = value;
                OnPropertyChanged(nameof(BlinkFrequency));
            }
        }

        //Blink Duration
        public string BlinkDuration
        {
            get { return blinkTime; }
            set
            {
                blinkTime = value;
                OnPropertyChanged(nameof(BlinkDuration));
            }
        }
        //Command to select image from flyover
        public RelayCommand<LliImages> SelectedItem
        {
            get
            {
                if (_selectedItem == null)
                    _selectedItem = new RelayCommand<LliImages>(GetselectItem);

                return _selectedItem;
            }
        }

        //Image to show when user clicks flyover
        public string SelectedFrame
        {
            get { return selectedFrame; }
            set
            {
                selectedFrame = value;
                OnPropertyChanged(nameof(SelectedFrame));
            }
        }

        #endregion Properties

        #region functions
        /// <summary>
        /// Method used to initalize LLi Screen when its loaded
        /// </summary>
        private void LLILoaded()
        {
            // If a listed record has the patient's latest image id, it is selected and its index
            // found by a linear scan; otherwise the first record is shown. For example, ids [5, 8,
            // 9] with latest id 8 give index 1, so SelectedItemIndex becomes 1 and Images[1] is
            // switched in.
            try
            {
                if (Images?.Count > 0)
                {
                    ImageDetails SelectDetails = Images.FirstOrDefault(i => i.ImageId == patient.LatestImageId);

                    if (SelectDetails == null)
                    {
                        LliLoad = true;
                        SwitchVideo(Images[0]);
                    }
                    else
                    {
                        // On a first load this only stores the selection, because oldImageDetails
                        // is still null; the explicit SwitchVideo call below does the showing.
                        SelectedImage = SelectDetails;

                        int index = 0;

                        for (int i = 0; i < Images.Count; i++)
                            if (Images[i].ImageId == SelectedImage.ImageId)
                            {
                                index = i;
                                break;
                            }

                        LliLoad = true;

                        SelectedItemIndex = index;

                        SwitchVideo(Images[index]);

                    }
                }
                else
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("NO_IMAGES_FOUND"), string.Empty);

            }
            catch (Exception ex)
            {
                Logger.LogError("Error while Loading LipidLayerAnalyser", ex);
            }
            // Runs after the try/catch, so later selections switch videos even when loading failed
            // or found no records.
            LliLoad = true;
        }

        /// <summary>
        /// To fetch LLi Information and update view
        /// </summary>
        void initLLI()
        {
            // Keeps only non-deleted video records of the latest visit; on a fresh instance,
            // selecting the first one only stores it, since oldImageDetails is still null.
            Images = new ObservableCollection<ImageDetails>(reviewRepo.GetImageDetails(patient.LatestVisitId).Where(i => i.IsVideo && !i.IsDeleted));

            if (Images.Count > 0)
                SelectedImage = Images.First();
        }

        /// <summary>
        /// Method used for saving and updating LLI results to DB
        /// </summary>
        /// <param name="tool">Tool Selection</param>
        private void SelectTool(string tool)
        {
            // Only "save" and "reset" act; any other string is ignored.
            switch (tool)
            {
                case "save":
                    {
                        SaveLLIAnalysis();
                        break;
                    }
                case "reset":
                    {
                        DeleteLLIAnalysis();
                        break;
                    }
            }
        }

        /// <summary>
        /// Acts only when the user confirms. It clears the on-screen results and detaches the
        /// extracted still from the record, then deletes the stored result and shows the mask.
        /// After refreshing the list view, it removes the .jpeg sharing the video's folder and base
        /// name.
        /// </summary>
        private void DeleteLLIAnalysis()
        {
            if (DesktopAlertHelper.ShowRadConfirmWindow(Localizer.GetText("DIALOG_IMAGE_RESET"), "Yes", "No") == (int)CustomDialogResult.OkOrYes)
            {
                //Clear LLi Results from view
                ClearAnalysis();

                //To Clear Lli from this image from visit
                Image.FilePath = null;
                Image.IsEdited = false;

                Image.AddInReport = false;

                OnPropertyChanged(nameof(Image));

                //Delete Results from DB
                reviewRepo.DeleteImageAnalysis(Image.ImageId, ImageAnalysisType.LipidLayerInterferometry);

                //To Show Placeholder Image on Clearing Image
                showImage(ImageBuffers.VideoMask);

                // Refreshes the default collection view so list items bound to the changed record
                // redraw.
                CollectionViewSource.GetDefaultView(Images).Refresh();

                //GC.Collect..to Quickly release image to update UI
                GC.Collect();
                GC.WaitForPendingFinalizers();

                string fileName = Path.GetFileNameWithoutExtension(Image.VideoPath);

                // For a VideoPath of dir\clip.avi this builds dir\clip.jpeg; a missing file is
                // simply skipped.
                string filepath = Path.GetDirectoryName(Image.VideoPath) + Path.DirectorySeparatorChar + fileName + ".jpeg";

                if (File.Exists(filepath))
                {
                    File.Delete(filepath);
                }
            }
        }

        //Method to Switch Video / Lli Results to view
        private void SwitchVideo(ImageDetails img)
        {
            // First offers to save pending results for the outgoing record, then clears the
            // results panel and, when the repository holds a stored result for img, rebuilds
            // FinalGroup and the blink values from it. A grade string that Convert.ToInt32 can't
            // parse throws into the catch, which hides the overlay and grid. It then makes img the
            // current Image, keeps a clone in oldImageDetails and renders the saved still or the
            // mask.
            try
            {
                CheckImageValueChanged();

                if (img != null)
                {
                    ClearAnalysis();

                    LipidLayerInterferometry lli = reviewRepo.GetLliData(img.ImageId);

                    if (lli != null)
                    {
                        // ClearAnalysis has just set FinalGroup to null, so a fresh Group is
                        // created here every time.
                        if (FinalGroup == null)
                            FinalGroup = new Group();

                        if (FinalGroup.SelectedFrame == null)
                            FinalGroup.SelectedFrame = new LliImages();

                        FinalGroup.Classification = Convert.ToInt32(lli.Grade);

                        FinalGroup.GroupName = lli.Group;

                        FinalGroup.ImageUsed = lli.ImageTimeStamp;

                        BlinkDuration = lli.AverageInterBlinkDuration;

                        BlinkFrequency = lli.BlinkFrequency;

                        // Findings text is derived from the integer classification parsed above.
                        FinalGroup.Findings = LliUtil.GetFindings(FinalGroup.Classification);

                        FinalGroup.SelectedFrame.Path = lli.ImageUsedPath;

                    }

                    SelectedLLIvideoPath = img.VideoPath;

                    // When SwitchVideo was called from the SelectedImage setter, the field already
                    // equals img, so the setter returns at its equality check instead of switching
                    // again.
                    SelectedImage = img;

                    oldImageDetails = img.Clone();

                    Image = img;

                    OnPropertyChanged(nameof(Image));

                    //For Laterality service display
                    laterality = Image.Laterality;
                    OnPropertyChanged(nameof(Laterality));

                    //To Show Video from MainScreen
                    string filepath = image.FilePath == null ? VIDEO_MASK : image.FilePath;

                    showImage(filepath);

                    // The frame grid appears only after a fresh analysis, not for results loaded
                    // from the repository.
                    ShowWaitingOverlay = VideoGrid = false;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while switching video in LLi tool", ex);
                ShowWaitingOverlay = VideoGrid = false;
            }
        }

        /// <summary>
        /// To show Image on LLi Tool
        /// </summary>
        /// <param name="filepath">Path of Image to be shown</param>
        private void showImage(string filepath)
        {
            // Reads the file into bytes and copies them into the existing RenderedImage with a
            // byte count fixed by product code: CaptureBufferSize, or high-resolution width ×
            // height × channels for "ULT". Failures are logged and not rethrown.
            try
            {
                //For non ULT Image
                if (ApplicationData.ProductCode != "ULT")
                    RenderedImage.FromByteArray(ImageUtil.GetByteArrayFromPath(filepath), 0, ImageBuffers.CaptureBufferSize);
                //For ULT Image
                else if (ApplicationData.ProductCode == "ULT")
                    RenderedImage.FromByteArray(ImageUtil.GetByteArrayFromPath(filepath), 0, ImageBuffers.CaptureWidthHighRes * ImageBuffers.CaptureHeightHighRes * ImageBuffers.Channels);
            }
            catch (Exception e)
            {
                Logger.LogError("Error while rendering image in LLI analyser", e);
            }
        }

        /// <summary>
        /// To Call Video Analysis as Event
        /// </summary>
        private void DoVideoAnalysis()
        {
            // The overlay goes up before analysis starts; fetchanalysis returns at its first
            // await, so this command returns at once.
            ShowWaitingOverlay = true;

            fetchanalysis(SelectedLLIvideoPath);
        }

        /// <summary>
        /// This will do an AI analysis on the LLI video frames.
        /// AI analysis will create group sets of the same appearnce.
        /// Caller:DoVideoAnalysis
        /// </summary>
        /// <param name="filePath"></param>
        private async void fetchanalysis(String filePath)
        {
            // The request runs on a thread-pool task and blocks there on .Result. The extract
            // folder is the registry-provided path plus \LLI. Exceptions thrown inside the task
            // surface at the await and are caught below, where the overlay and grid are hidden on
            // the UI thread.
            try
            {
                await Task.Run(() =>
                {
                    LliResponse response = DorvetecSmartInteractions.CallLliAnalysis(new LliRequset { file = filePath, extract_path = $"{ImageUtil.GetTELDAVIOPathFromRegistry()}\\LLI" }).Result;


                    // A null response, or a status other than "success" compared
                    // case-insensitively, takes the else branch and shows the failure alert.
                    if (response != null && response.status.Equals("success", StringComparison.InvariantCultureIgnoreCase))
                    {
                        ImageDetails details = LliUtil.GetVideoAnalysis(response);

                        LliFrames = details.Groups;

                        // With groups present, the top group becomes FinalGroup and both blink
                        // values are formatted to two decimals; without them the grid is still
                        // shown with empty results.
                        if (LliFrames != null)
                        {
                            ComputeFinalGrade();

                            BlinkFrequency = ComputeBlinkFrequency(details);
                            BlinkDuration = ComputeAvgInterBlinkTime(details);
                        }

                        ShowWaitingOverlay = false;
                        VideoGrid = true;

                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            // Cleared on the UI thread, so a later switch, report choice or
                            // InTransaction check treats the new results as unsaved.
                            isSaved = false;

                            DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("ANALYSIS_SUCCESS"), string.Empty);
                        });
                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("UNABLE_LLI"), string.Empty);
                        });

                        ShowWaitingOverlay = false;
                        VideoGrid = false;

                    }
                });

            }
            catch (Exception ex)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ShowWaitingOverlay = VideoGrid = false;
                });

                Logger.LogError("LLI Auto analysis Error while fetching AI result ", ex);
            }
        }

        /// <summary>
        /// Method used to Compute the Final grade
        /// </summary>
        void ComputeFinalGrade()
        {
            // Takes the first group whose classification equals the maximum, so ties go to the
            // earliest group; for example, classifications [2, 4, 4] pick the group at index 1. An
            // empty LliFrames makes Max throw.
            Group topgroup = LliFrames.First(f => f.Classification == LliFrames.Max(fr => fr.Classification));
            //set the first value - the group with the highest classification
            FinalGroup = topgroup;


        }

        /// <summary>
        /// Method used to Compute the BlinkFrequencvy
        /// </summary>
        String ComputeBlinkFrequency(ImageDetails video)
        {
            // The F2 format gives exactly two decimal places, so 3.456 becomes "3.46" with the
            // current culture's separator.
            return video.BlinkFrequency.ToString("F2");
        }

        /// <summary>
        /// Method used to Compute the InterBlinkDurataion
        /// </summary>
        String ComputeAvgInterBlinkTime(ImageDetails video)
        {
            return video.InterBlinkDurataion.ToString("F2");
        }


        /// <summary>
        /// Method used to re analyse video frames extracted
        /// </summary>
        /// <param name="grp">Frame group to be re-analysed</param>
        void DoReanalysis(Group grp)
        {
            // Re-runs the frame analysis for one group, then re-picks the top group across all of
            // LliFrames and marks results unsaved; errors are logged without an alert.
            try
            {
                grp = LliUtil.GetFrameAnalysis(grp);

                ComputeFinalGrade();

                isSaved = false;

                DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("ANALYSIS_SUCCESS"), string.Empty);
            }
            catch (Exception e)
            {
                Logger.LogError("Error on LLI re-analysis", e);
            }

        }

        //Method to clear Lli Results on Video Switch
        void ClearAnalysis()
        {
            // Empties the results before another record's data is loaded; the null FinalGroup is
            // what makes SwitchVideo build a fresh group.
            LliFrames = null;

            BlinkDuration = "";

            BlinkFrequency = "";

            FinalGroup = null;
        }

        /// <summary>
        /// Method used to save LLI results to DB
        /// </summary>
        private void SaveLLIAnalysis()
        {
            // Copies FinalGroup's grade, group name, frame timestamp and frame path, plus the
            // blink strings, into a new LipidLayerInterferometry on Image. It then writes the
            // chosen frame and its thumbnail and persists through the repository. With no
            // FinalGroup the property reads throw and the error is only logged.
            try
            {
                if (Image.LipidLayerInfo == null)
                    Image.LipidLayerInfo = new LipidLayerInterferometry();

                Image.LipidLayerInfo = new LipidLayerInterferometry
                {
                    Grade = FinalGroup.Classification.ToString(),
                    Group = FinalGroup.GroupName,
                    ImageTimeStamp = FinalGroup.ImageUsed,
                    AverageInterBlinkDuration = BlinkDuration,
                    BlinkFrequency = BlinkFrequency,
                    ImageUsedPath = FinalGroup.SelectedFrame.Path,
                };

                //Saving Results and Extracted Image to Visit
                ExtractImageToVisit();

                // Only a true result marks the record edited and saved and refreshes the list;
                // false shows an error and leaves isSaved unchanged.
                if (reviewRepo.UpdateLliResults(Image))
                {
                    Image.IsEdited = true;
                    isSaved = true;

                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("DATA_SAVED"), string.Empty);
                }
                else
                {
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("SAVE_ERROR_MESSAGE"), string.Empty);
                    return;
                }

                CollectionViewSource.GetDefaultView(Images).Refresh();
            }
            catch (Exception e)
            {
                Logger.LogError("Error while saving LLI Analysis", e);
            }
        }

        /// <summary>
        /// Method used to extract informations from LLI video in
        /// </summary>
        void ExtractImageToVisit()
        {
            // Image.FilePath takes the path returned for the selected frame resized to the
            // standard capture size, and the thumbnail is made from that file. A failure is only
            // logged, so SaveLLIAnalysis still goes on to the repository update.
            try
            {
                Image.FilePath = ImageUtil.ResizeAndCopyImage(FinalGroup.SelectedFrame.Path, Image.VideoPath, ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight);

                SaveTn(Image.FilePath);
            }
            catch (Exception e)
            {
                Logger.LogError("LLI error : While extracting Image", e);
            }
        }

        //To Save Tn of Extracted LLI Image
        void SaveTn(string filePath)
        {
            // Treats the file as raw pixel bytes at the standard capture size, shrinks the bitmap
            // through GetThumbnail and saves it as JPEG at the path GetThumbnailPath derives from
            // the file path.
            Image image = ImageUtil.GetThumbnail(ImageUtil.GetBitmapFromByteArray(ImageUtil.GetByteArrayFromPath(filePath), ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight), 120, 181);

            string path = ImageUtil.GetThumbnailPath(filePath);

            image.Save(path, System.Drawing.Imaging.ImageFormat.Jpeg);
        }

        /// <summary>
        /// To check if there is any unsaved changes in the Image, if so this will show popup to save/discard the changes
        /// </summary>
        void CheckImageValueChanged()
        {
            // Prompts only when a record is shown and results are unsaved. Yes saves, and isSaved
            // then becomes true only if the repository update succeeds; No discards by setting
            // isSaved, so later checks stop prompting.
            if (Image != null)
            {
                if (!isSaved)
                {
                    if (DesktopAlertHelper.ShowRadConfirmWindow(Localizer.GetText("UNSAVED_DATA"), "Yes", "No") == (int)CustomDialogResult.OkOrYes)
                    {
                        //Save LLI changes
                        SaveLLIAnalysis();
                        return;
                    }
                    isSaved = true;
                }
            }
        }

        /// <summary>
        /// Stores the clicked frame's path for the popup's binding, then opens the popup.
        /// </summary>
        private void GetselectItem(LliImages item)
        {
            SelectedFrame = item.Path;

            showPopup();
        }

        //Method to show Popup on new Window
        private void showPopup()
        {
            // Closes the popup this view model last opened, so clicking another frame replaces it
            // rather than stacking windows.
            dialog?.Close();

            // Passes this view model to the window with the "videoframe" key; Show is modeless, so
            // the tab stays usable while it is open.
            dialog = new PopupWindow(this, "videoframe")
            {
                Title = Localizer.GetText("EXTRACTED_IMAGE")
            };

            //Show Dialog on top
            dialog.Show();
        }

        /// <summary>
        /// Method used for selecting filters based on Images
        /// </summary>
        /// <param name="obj">Item selected in ComboBox</param>
        private void SelectedFilterItem(string obj)
        {
            try
            {
                // "ALL" keeps every non-deleted video, while "LEFT" and "RIGHT" also require
                // laterality "L" or "R"; any other value leaves Images as it was. A non-empty list
                // selects its first item, and an empty one blanks the bitmap and current record
                // and shows an alert.
                switch (obj)
                {
                    case "ALL":
                        Images = new ObservableCollection<ImageDetails>(reviewRepo.GetImageDetails(patient.LatestVisitId).Where(i => i.IsVideo && !i.IsDeleted));
                        break;

                    case "LEFT":
                        Images = new ObservableCollection<ImageDetails>(reviewRepo.GetImageDetails(patient.LatestVisitId).Where(i => i.Laterality == "L" && !i.IsDeleted && i.IsVideo));
                        break;

                    case "RIGHT":
                        Images = new ObservableCollection<ImageDetails>(reviewRepo.GetImageDetails(patient.LatestVisitId).Where(i => i.Laterality == "R" && !i.IsDeleted && i.IsVideo));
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

                    RenderedImage = ApplicationData.ProductCode == "ULT" ? new WriteableBitmap(ImageBuffers.CaptureWidthHighRes, ImageBuffers.CaptureHeightHighRes, ImageBuffers.Xdpi, ImageBuffers.Ydpi, ImageBuffers.MediaFormat, null) : new WriteableBitmap(ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight, ImageBuffers.Xdpi, ImageBuffers.Ydpi, ImageBuffers.MediaFormat, null);

                    Image.IsVideo = false;

                    // A null value is stored without switching, since the setter only switches on
                    // non-null values.
                    SelectedImage = default(ImageDetails);

                    OnPropertyChanged(nameof(Image));

                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("NO_IMAGES_FOUND"), string.Empty);
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error while selecting filter LLI analyser", e);
            }
        }

        /// <summary>
        /// Only refreshes the default view of Images so bound items redraw.
        /// </summary>
        public override void MarkForReportUpdation()
        {
            CollectionViewSource.GetDefaultView(Images).Refresh();
        }

        /// <summary>
        /// Offers to save first, then points the patient's latest visit and image ids at the
        /// current record. The report page opens only if the repository counts at least one marked
        /// record for that visit; with zero, "DryEyeA4Report" shows an alert and other templates do
        /// nothing.
        /// </summary>
        private void ReportTemplateSelection(string template)
        {
            CheckImageValueChanged();
            patient.LatestVisitId = Image.VisitId;
            patient.LatestImageId = Image.ImageId;
            int selectedItems = reviewRepo.GetMarkedDryEye(patient.LatestVisitId);
            if (template == "DryEyeA4Report" && selectedItems < 1)
            {
                DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("ONE_IMAGES_SELECTED"), string.Empty);
            }
            if (selectedItems > 0)
            {
                patient.SelectedReportTemplate = template;
                PageTurner.ChangePage(Pages.ReportSelection, Data);
            }
        }
        /// <summary>
        /// Returns true while results are unsaved. The getter also copies the current record's
        /// visit and image ids into patient, any exception reads as false, and setting does
        /// nothing.
        /// </summary>
        public override bool InTransaction { get
            {
                try
                {
                    patient.LatestVisitId = Image.VisitId;
                    patient.LatestImageId = Image.ImageId;
                    if (Image != null)
                    {
                        if (!isSaved)
                        {
                            return true;
                        }
                       
                    }
                    return false;
                }
                catch (Exception ex)
                {
                    Logger.LogError("error exiting the LipidLayerAnalyser screen", ex);
                    return false;
                }
            }
            set {}
        }
        public override void BeginEdit()
        {
            
        }
        /// <summary>
        /// Saves without checking isSaved; BeginEdit and CancelEdit do nothing, so cancelling keeps
        /// unsaved results in memory.
        /// </summary>
        public override void EndEdit()
        {

            SaveLLIAnalysis();
        }
        public override void CancelEdit()
        {
            
        }
        #endregion
    }
}
