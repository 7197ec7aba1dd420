/*
 * Drives the upload screen for a patient's latest visit. The constructor reads DHP and DICOM
 * settings that decide which upload actions show. Assigning Data loads the filtered images,
 * pre-checks those marked for the report and builds spooler details shared by every queued image.
 * Tool commands go through SelectTool, which closes any preview and dispatches to selection,
 * upload or cancel. Both upload paths call CreateDcmAndAddImagesToSpooler, which writes a DICOM
 * file per selected image, queues it with per-target statuses and logs one audit entry.
 * DisplayQueueNotification turns its 0, 1 or -1 code into an alert.
 */
using Dorvetec.Trinethra.AdditionalFeatures;
using Dorvetec.Trinethra.Base;
using Dorvetec.Trinethra.Com;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.DICM;
using Dorvetec.Trinethra.DICM.Data;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Repositories.Db;
using Dorvetec.Trinethra.Resources.UiElements;
using Dorvetec.Trinethra.UI.ImageTools.ViewModels;
using Dorvetec.Trinethra.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using Resources = Dorvetec.Trinethra.Resources;
using System.Windows.Automation;
using Dorvetec.Trinethra.UI.ImageTools.Views;
using Dorvetec.Trinethra.Resources.ImageToolBase;
using System.Windows;
using Dorvetec.Trinethra.UI.ImageTools.ImageToolsPopup;
using System.Windows.Data;

namespace Dorvetec.Trinethra.UI.ImageTools.ViewModels
{
    /// <summary>
    /// View model of Upload Images to upload the selected images to dhp and dicom
    /// </summary>
    public class UploadImages : ImageToolsBaseVM
    {
        #region Private Members

        /// <summary>
        /// Preview pop-up currently open, if any. Every tool action, filter change and exit from
        /// the screen closes it, and showPopup replaces it.
        /// </summary>
        private PopupWindow dialog;
        /// <summary>
        /// Snapshot of the checked images that both upload paths read. It is rebuilt by the
        /// SelectImage command, EnlargeImage, SelectMarkedImages and SelectAllImages, not by Images
        /// itself, so a checkbox change reaches an upload only after one of those runs.
        /// </summary>
        private List<ImageDetails> SelectedImages;
        private bool purgeEnabled = false;
        /// <summary>
        /// Patient and worklist fields built on each Data assignment. Each image in an upload
        /// overwrites its DICOM path, instance IDs, type, laterality and location before it is
        /// queued.
        /// </summary>
        private SpoolerImageDetails spoolerImageDetails;
        private WorklistDetailsModel worklistDetails;
        private DhpConfigurationModel dhpConfigData;
        private ActiveTimer activeTimer;
        private string dhpUserName = string.Empty;
        /// <summary>
        /// First item returned by ImageUtil.GetVersionNumber, written into every DICOM frame.
        /// </summary>
        private string SoftwareVersion = string.Empty;
        private string selectedTool = string.Empty;
        private IList<ImageDetails> images;
        private string selectedFrame = string.Empty;
        /// <summary>
        /// Space-separated image IDs of the last upload, used as the audit log key. It starts as
        /// "0" and is rebuilt on each non-empty upload.
        /// </summary>
        private string imgIdList = "0";
        private ImageFilter filterSelection;
        private bool dhpAvailable;
        private bool dicomAvailable;
        #endregion

        #region Getter Setter

        public override object Data
        {
            set
            {
                base.Data = value;
                // Reloads the images, worklist and spooler details for the newly assigned data.
                initUploadImages();
                OnPropertyChanged("Data");
            }
            get
            {
                // Returns the patient field rather than the raw value passed to the setter.
                return this.patient;
            }
        }

        /// <summary>
        /// Gets or Sets the selected tools
        /// </summary>
        public string SelectedTool
        {
            get
            {
                return selectedTool;
            }
            set
            {
                selectedTool = value;
                OnPropertyChanged("SelectedTool");
            }
        }

        /// <summary>
        /// Property holding the current review images
        /// </summary>
        public IList<ImageDetails> Images
        {
            get
            {
                return images;
            }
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

        /// <summary>
        /// Gets or Sets the image frame which is selected for enlarging
        /// </summary>
        public string SelectedFrame
        {
            get
            {
                return selectedFrame;
            }
            set
            {
                selectedFrame = value;
                OnPropertyChanged("SelectedFrame");
            }
        }

        /// <summary>
        /// Gets or sets the selected image filter type
        /// </summary>
        public ImageFilter FilterSelection
        {
            get
            {
                return filterSelection;
            }
            set
            {
                filterSelection = value;
                OnPropertyChanged("FilterSelection");
                // Changing the filter closes the preview, reloads the list for the patient's
                // latest visit and re-checks images marked for the report, which also rebuilds
                // SelectedImages.
                CloseChildWindow();
                Images = UIImageToolsUtil.FilterItem(this.filterSelection, this.patient.LatestVisitId);
                SelectMarkedImages();
            }
        }

        /// <summary>
        /// Gets or sets the dhp display condition in UI.
        /// </summary>
        public bool DhpAvailable
        {
            get
            {
                return dhpAvailable;
            }

            set
            {
                dhpAvailable = value;
                OnPropertyChanged("DhpAvailable");
            }
        }

        /// <summary>
        /// Gets or sets the dicom dispaly condition in UI.
        /// </summary>
        public bool DicomAvailable
        {
            get
            {
                return dicomAvailable;
            }

            set
            {
                dicomAvailable = value;
                OnPropertyChanged("DicomAvailable");
            }
        }

        /// <summary>
        /// Command to enlarge image
        /// </summary>
        public RelayCommand SelectImage { get; set; }

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public UploadImages()
        {
            ToolSelectionCommand = new RelayCommand<string>(SelectTool);
            SelectImage = new RelayCommand(LoadSelectedImage);
            // The DHP settings must load before initDicomUpload, which reads dhpConfigData.
            initDhpUpload();
            initDicomUpload();
            initVersionNumber();
        }

        /// <summary>
        /// Method to init all.
        /// </summary>
        private void initUploadImages()
        {
            activeTimer = ActiveTimer.GetInstance;                       
            // Assigning the filter runs its setter, so the marked images are loaded and
            // pre-selected as part of initialisation.
            FilterSelection = ImageFilter.Marked;
            // The worklist must be read before GetSpoolerImageDetails, which copies its accession
            // number, study ID and study description.
            worklistDetails = reviewRepo.GetWorklistDetails(patient.LatestVisitId);            
            spoolerImageDetails = GetSpoolerImageDetails();
        }

        /// <summary>
        /// Method to init dhp upload function
        /// </summary>
        private void initDhpUpload()
        {
            dhpConfigData = settingRepo.GetDhpSettings();
            dhpUserName = dhpConfigData.UserName;
            purgeEnabled = dhpConfigData.PurgeData;
            // DHP is offered only for product code "NHD" with DHP enabled in the settings;
            // otherwise DhpAvailable keeps its false default.
            if (ApplicationData.ProductCode == "NHD" && dhpConfigData.EnableDHP)
            {
                DhpAvailable = true;
            }
        }

        /// <summary>
        /// Method to init dicom upload function
        /// </summary>
        private void initDicomUpload()
        {
            // The DICOM action needs the "DC" licence feature. It is hidden when DICOM store
            // upload is linked, because UploadImagesForDhp then queues the DICOM status itself.
            DicomAvailable = Licenser.IsFeatureActive("DC");
            if (dhpConfigData.LinkDicomeStoreUpload)
            {
                DicomAvailable = false;
            }
        }

        /// <summary>
        /// Method to init the version number.
        /// </summary>
        private void initVersionNumber()
        {
            var output = ImageUtil.GetVersionNumber();
            SoftwareVersion = output.Item1;
        }

        private SpoolerImageDetails GetSpoolerImageDetails()
        {
            // VisitDateTime uses a 12-hour clock with an AM/PM marker. FhTeleVisitDate is the
            // visit in Unix seconds; the conversion to DateTimeOffset applies the local offset
            // unless the value is UTC.
            return new SpoolerImageDetails
            {
                MRN = patient.MRN,
                PatientID = patient.PatientID.ToString(),
                FullName = patient.FullName,
                VisitDateTime = patient.LatestVisit.ToString("dd-MMM-yyyy hh:mm:ss tt"),
                DhpUserName = dhpUserName,
                AccessionNumber = worklistDetails.AccessionNumber,
                StudyID = worklistDetails.StudyID,
                StudyDescription = worklistDetails.StudyDescription,
                VisitLocation = patient.LatestVisitPath,
                FhTeleVisitDate = ((DateTimeOffset)patient.LatestVisit).ToUnixTimeSeconds().ToString()
            };
        }

        /// <summary>
        /// Method to Eanlarge the image
        /// </summary>
        /// <param name="item"></param>
        public void EnlargeImage(ImageDetails item)
        {
            // Refreshes the selection snapshot before opening the "videoframe" preview for the
            // chosen file.
            SelectedImages = Images.Where(x => x.IsSelected).ToList();
            SelectedFrame = item.FilePath;
            showPopup("videoframe", "IMAGE_PREVIEW");
        }

        /// <summary>
        /// Method to popup window.
        /// </summary>
        /// <param name="vm"></param>
        /// <param name="txt"></param>
        private void showPopup(string vm, string txt)
        {
            // Closes any earlier preview, so dialog holds only the newest one.
            dialog?.Close();
            dialog = new PopupWindow(this, vm);
            dialog.Title = Resources.Localizer.GetText(txt);
            dialog.Show();
        }

        /// <summary>
        /// Method to select the event to be performed.
        /// </summary>
        /// <param name="tool">name of the tool</param>
        private void SelectTool(string tool)
        {
            // Closing the preview first means every tool name, matched or not, drops it.
            // SelectedTool is then set to the name even when no case matched.
            CloseChildWindow();
            switch (tool)
            {
                case "selectall":
                    SelectAllImages();
                    break;
                case "clearmarking":
                    ClearAllSelectedImages();
                    break;
                case "dhpupload":
                    DhpUpload();
                    break;
                case "dicomupload":
                    UploadImagesForDicom();
                    break;
                case "cancel":
                    CloseUploadImagesWindow();
                    break;
            }
            SelectedTool = tool;
        }

        /// <summary>
        /// Method to itiliaze Dhp Upload 
        /// </summary> 
        private void DhpUpload()
        {
            // With purging on, the upload waits for confirmation. Choosing No returns without
            // queueing anything.
            if (purgeEnabled)
            {
                var res = DesktopAlertHelper.ShowRadConfirmWindow(Resources.Localizer.GetText("UPLOAD_CONFIRM_PURGE"), Resources.Localizer.GetText("YES"), Resources.Localizer.GetText("NO"));
                if (res == (int)CustomDialogResult.OkOrYes)
                {
                    bool isUpload = UploadImagesForDhp();
                    if (isUpload)
                    {
                        // After a successful queue, the visit timer is stopped if it is still
                        // running. The patient is then cleared as active and deleted from the
                        // local database, and the screen returns to image review. A failed queue
                        // leaves the patient in place.
                        if (activeTimer.CheckForActiveTimerStatusForVisit(patient.LatestVisitId) == (int)ActiveTimer.TimerState.RUNNING)
                        {
                            activeTimer.StopTimer(patient.PatientID, patient.LatestVisitId);
                        }
                        PageTurner.ClearActivePatient();
                        reviewRepo.DeletePatientFromDB(patient.PatientID);
                        PageTurner.ChangePage(Pages.ImageReview, null);
                    }
                }
                else
                {
                    return;
                }
            }
            else
            {
                // Without purging, the result is used only for the alert that
                // DisplayQueueNotification has already shown.
                UploadImagesForDhp();
            }
        }

        /// <summary>
        /// Method to select images .
        /// </summary>
        private void LoadSelectedImage()
        {
            SelectedImages = Images.Where(x => x.IsSelected).ToList();
        }

        /// <summary>
        /// Method to select marked images.
        /// </summary>
        private void SelectMarkedImages()
        {
            // Only images flagged AddInReport are checked; the others keep their current
            // IsSelected value.
            if (Images != null && Images.Count > 0)
            {
                foreach (var img in Images)
                {
                    if (img.AddInReport)
                    {
                        img.IsSelected = true;
                    }
                }
                OnPropertyChanged("Images");
                CollectionViewSource.GetDefaultView(Images).Refresh();
                SelectedImages = Images.Where(x => x.IsSelected).ToList();
            }
        }

        /// <summary>
        /// Method that executes when "Upload" is clicked to upload images for dhp
        /// </summary>
        private bool UploadImagesForDhp()
        {
            // DHP upload always queues with DHP status READY. The DICOM status is READY only when
            // DICOM store upload is linked; otherwise it is NOT_REQUIRED.
            var isDicomFileNameRequired = dhpConfigData.LinkDicomeStoreUpload;
            UploadStatusType dicomStatus = isDicomFileNameRequired ? UploadStatusType.READY : UploadStatusType.NOT_REQUIRED;
            int res = CreateDcmAndAddImagesToSpooler(UploadStatusType.READY, dicomStatus);
            return DisplayQueueNotification(res);
        }

        /// <summary>
        /// Method that executes when "Upload for Dicom" is clicked to upload images For Dicom
        /// </summary>
        private bool UploadImagesForDicom()
        {
            // DICOM-only upload: DHP status NOT_REQUIRED, DICOM status READY.
            int res = CreateDcmAndAddImagesToSpooler(UploadStatusType.NOT_REQUIRED, UploadStatusType.READY);
            return DisplayQueueNotification(res);
        }

        /// <summary>
        /// Method that creates the dicom files of the selected images and adds them to the spooler
        /// </summary>
        private int CreateDcmAndAddImagesToSpooler(UploadStatusType dorvetecCareStatus, UploadStatusType dicomStatus)
        {
            try
            {
                // Returns 0 after queueing every selected image, 1 when SelectedImages is null or
                // empty, and -1 if an exception escapes. DisplayQueueNotification maps these codes
                // to alerts.
                if (SelectedImages != null && SelectedImages.Count > 0)
                {
                    imgIdList = string.Empty;
                    foreach (ImageDetails img in SelectedImages)
                    {
                        int? age = 0;
                        var frame = new Frame();
                        frame.Id = img.ImageId;
                        // Builds the audit key: IDs 5 and 9 give " 5 9", with a leading space.
                        imgIdList = imgIdList + " " + img.ImageId;
                        frame.VisitPath = patient.LatestVisitPath;
                        frame.Data = ImageUtil.GetBitmapFromLocation(img.FilePath);
                        frame.Mrn = spoolerImageDetails.MRN;
                        frame.Name = spoolerImageDetails.FullName;
                        frame.File = img.FilePath;
                        frame.ImageID = img.ImageId;
                        frame.Laterality = img.Laterality;
                        frame.Gender = ImageUtil.GetGenderCode(patient.Gender);
                        try
                        {
                            // Age is counted in weeks, and is taken from the repository when there
                            // is no birth date.
                            if (patient.DateOfBirth == null)
                                age = reviewRepo.GetAge(patient.PatientID);
                            else
                                age = Conversions.CalculateDobToWeeks(patient.DateOfBirth);
                            // Zero weeks leaves Age empty. Up to 52 weeks is written as
                            // zero-padded weeks, so 30 gives "030W". Beyond that it is written as
                            // zero-padded years, so a conversion result of 2 gives "002Y".
                            if (age != 0)
                            {
                                if (age <= 52)
                                {
                                    frame.Age = (age.ToString()).PadLeft(3, '0') + "W";
                                }
                                else
                                {
                                    frame.Age = (Conversions.ConvertWeeksToYears(age)).ToString().PadLeft(3, '0') + "Y";
                                }
                            }
                            else
                            {
                                frame.Age = string.Empty;
                            }
                        }
                        catch (Exception ex)
                        {
                            // An age failure is logged, and the frame still goes ahead with an
                            // empty Age.
                            Logger.LogError("Error while calculating age during DICOM file creation", ex);
                            frame.Age = string.Empty;
                        }
                        frame.InstanceCreationDate = DateTime.Now;
                        frame.InstanceCreationTime = DateTime.Now;
                        frame.BirthDate = ImageUtil.GetNullDateToString(patient.DateOfBirth);
                        frame.BirthTime = string.Empty;
                        frame.StudyDate = patient.LatestVisit;
                        frame.SeriesDate = patient.LatestVisit;
                        frame.StudyTime = patient.LatestVisit;
                        frame.SeriesTime = patient.LatestVisit;
                        frame.AcquisitionDate = img.DateCreated;
                        frame.AcquisitionDateTime = img.DateCreated;
                        frame.AcquisitionTime = img.DateCreated;
                        frame.StudyDescription = patient.StudyDescription;
                        frame.ReferringPhysician = patient.ReferredDoctor;
                        frame.Manufacturer = ProductCodes.GetManufacturerName(ApplicationData.ProductCode);
                        frame.ManufactureModelName = ProductCodes.GetNameForcode(ApplicationData.ProductCode);
                        // A null device number becomes an empty string, as do missing accession
                        // and study IDs below.
                        frame.DeviceId = reviewRepo.GetDeviceNumber(img.DeviceID) ?? string.Empty;
                        frame.SoftwareVersion = this.SoftwareVersion;
                        frame.SeriesNumber = "1";
                        frame.AcquisitionNumber = img.ImageId;
                        frame.InstanceNumber = img.ImageId;
                        frame.Fov = ProductCodes.GetFovForCode(ApplicationData.ProductCode).ToString();
                        frame.AccessionNumber = worklistDetails.AccessionNumber ?? string.Empty;
                        frame.StudyInstanceUID = worklistDetails.StudyID ?? string.Empty;
                        frame.Institution = string.Empty;
                        frame.AnatomicRegionSequence = string.Empty;
                        frame.SynchronizationTrigger = string.Empty;
                        frame.PupilDilated = ProductCodes.GetPupilDilated(ApplicationData.ProductCode);
                        frame.AnatomicalOrientationType = ImageUtil.GetCodeForImageType(img.OperatingMode);
                        // CreateDicomFile returns the file path and the SOP instance, study and
                        // series IDs. These are copied into the shared spooler details before this
                        // image is queued.
                        var res = IOD.CreateDicomFile(frame);
                        spoolerImageDetails.DCMFilePath = res.Item1;
                        spoolerImageDetails.SopInstanceID = res.Item2;
                        spoolerImageDetails.StudyID = res.Item3;
                        spoolerImageDetails.SeriesID = res.Item4;
                        spoolerImageDetails.ImageType = ImageUtil.SetCaptureModeText(img.OperatingMode, img.ImageCaptureMode, img.Imagefocus);
                        spoolerImageDetails.Laterality = img.Laterality;
                        spoolerImageDetails.VisitLocation = patient.LatestVisitPath;
                        // The spooler result is only logged; it does not change the returned code.
                        var updateResult = reviewRepo.AddImagesToSpooler(img, spoolerImageDetails, dorvetecCareStatus, dicomStatus);
                        Logger.LogInfo($"AddImagesToSpooler: DCMFilePath: {spoolerImageDetails.DCMFilePath}  ||||  Image {img.FilePath} Save status: {updateResult}");
                    }
                    // Clears the last DICOM path from the shared details once the batch is queued.
                    spoolerImageDetails.DCMFilePath = string.Empty;
                    // One audit row covers the whole batch, keyed by imgIdList.
                    UpdateAuditLog();
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("error while Create dcm and add images to spooler", ex);
                return -1;
            }
        }

        /// <summary>
        /// Method that add dicom upload log into Auditlog table
        /// </summary>
        private void UpdateAuditLog()
        {
            // Writes through a new SettingsRepository instance rather than settingRepo, with empty
            // old and new values. The column name is "DICOMUpload" for DHP uploads as well, since
            // both paths call this.
            AuditTrailModel aud = new AuditTrailModel();
            aud.TableName = "Image";
            aud.PrimaryKey = imgIdList;
            aud.ColumnName = "DICOMUpload";
            aud.NewValue = string.Empty;
            aud.OldValue = string.Empty;
            aud.Date = DateTime.Now;
            SettingsRepository s = new SettingsRepository();
            s.AddAuditLogs(aud);
        }

        /// <summary>
        /// Method that displays queue notification when upload
        /// </summary>
        private bool DisplayQueueNotification(int res)
        {
            switch (res)
            {
                case 0:
                    {
                        // Success also unchecks all images and empties SelectedImages, so clicking
                        // upload again reports that no images are selected.
                        DesktopAlertHelper.ShowDesktopAlert(Resources.Localizer.GetText("MESSAGE"), Resources.Localizer.GetText("QUEUED_IMAGES"), string.Empty);
                        ClearAllSelectedImages();
                        return true;
                    }
                case 1:
                    {
                        DesktopAlertHelper.ShowDesktopAlert(Resources.Localizer.GetText("MESSAGE"), Resources.Localizer.GetText("PLEASE_SELECT_IMAGES"), string.Empty);
                        return false;
                    }
                case -1:
                    {
                        DesktopAlertHelper.ShowDesktopAlert(Resources.Localizer.GetText("MESSAGE"), Resources.Localizer.GetText("QUEUED_IMAGES_FAILED"), string.Empty);
                        return false;
                    }
                // Unknown codes show nothing and count as failure.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Method to select All Images.
        /// </summary>
        private void SelectAllImages()
        {
            if (Images != null && Images.Count > 0)
            {
                foreach (var img in Images)
                {
                    // Every image is checked and the snapshot is rebuilt. The view refresh makes
                    // the bound list redraw, since the collection reference is unchanged.
                    img.IsSelected = true;
                }
                OnPropertyChanged("Images");
                CollectionViewSource.GetDefaultView(Images).Refresh();
                SelectedImages = Images.Where(x => x.IsSelected).ToList();
            }
        }

        /// <summary>
        /// Method to clear all selected images.
        /// </summary>
        private void ClearAllSelectedImages()
        {
            // With a null or empty list nothing happens, and the snapshot is left untouched as
            // well.
            if (Images != null && Images.Count > 0)
            {
                foreach (var img in Images)
                {
                    img.IsSelected = false;
                }
                OnPropertyChanged("Images");
                CollectionViewSource.GetDefaultView(Images).Refresh();
                if (SelectedImages != null && SelectedImages.Count>0)
                {
                    SelectedImages.Clear();
                }
            }
        }

        /// <summary>
        /// Method to close window.
        /// </summary>
        private void CloseUploadImagesWindow()
        {
            try
            {
                CloseChildWindow();
                // Removes the first two page stack entries, then returns to ImageTools with the
                // current patient. Any exception is logged and the screen stays open.
                PageTurner.PageStack.RemoveAt(0);
                PageTurner.PageStack.RemoveAt(0);
                PageTurner.ChangePage(Pages.ImageTools, this.Data);
            }
            catch(Exception ex)
            {
                Logger.LogError("Error while closing UploadImages" , ex);
            }
        }

        /// <summary>
        /// Method to close child popup window
        /// </summary>
        private void CloseChildWindow()
        {
            dialog?.Close();
        }

        /// <inheritdoc/>
        public override bool InTransaction 
        {
            get
            {
                try
                {
                    // Reading InTransaction closes the preview and reports false on every path.
                    CloseChildWindow();
                    return false;
                }
                catch (Exception e)
                {
                    Logger.LogError("error exiting the UploadImages screen", e);
                    return false;
                }
            }
            // Assigned values are discarded.
            set { }
        }

        /// <inheritdoc/>
        public override void BeginEdit() { }

        /// <inheritdoc/>
        public override void EndEdit() { }

        /// <inheritdoc/>
        public override void CancelEdit() { }
        

    }
}
