/*
 * Review screen for images captured in OEM mode. Setting Data to a PatientDetails loads every
 * image under the patient's latest visit path from the image repository, selects the image whose
 * id equals LatestImageId, and draws it into RenderedImage. Selecting, deleting or relabelling an
 * image keeps ImagesCaptured, the file on disk and the patient's latest image id in step. A
 * laterality change renames the image file by replacing one character of its name. Navigation goes
 * back to live filming or, for NeoHD and ClassicHD players with the DM feature licensed, on to
 * mosaic review, and both pages receive the same patient object.
 */
using Dorvetec.Trinethra.Base;
using Dorvetec.Trinethra.Com;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Repositories;
using Dorvetec.Trinethra.Resources;
using Dorvetec.Trinethra.Resources.UiElements;
using Dorvetec.Trinethra.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Dorvetec.Trinethra.VM.ViewModels.TeleMode
{
    public class OemImageHistoryViewModel : BaseViewModel
    {
        /// <summary>
        /// Image bytes are always copied into the bitmap starting from its first byte.
        /// </summary>
        private readonly int offset = 0;
        WriteableBitmap renderedImage;
        ObservableCollection<ImageDetails> imagesCaptured;
        ImageDetails selectedImage;
        IImageRepository repo;
        public ActivePatient ActiveCurrentPatient
        {
            get; set;
        }

        public RelayCommand GoToImaging { get; set; }

        public RelayCommand<ImageDetails> SelectedItemChangedCommand
        {
            get; set;
        }
        public RelayCommand<ImageDetails> DeleteImageCommand
        {
            get; set;
        }
        public RelayCommand MosaicTool { get; set; }
        bool mosaicToolVisibility;
        public bool IsMosaicAvailable
        {
            get
            {
                return mosaicToolVisibility;
            }
            set
            {
                mosaicToolVisibility = value;
                OnPropertyChanged("IsMosaicAvailable");
            }

        }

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

        public RelayCommand VideoPauseCommand
        {
            get; set;
        }
        public ImageDetails SelectedImage
        {
            get
            {
                return selectedImage;
            }
            set
            {
                selectedImage = value;
                OnPropertyChanged("SelectedImage");
            }
        }
        ImageTypes imageOperatingMode;
        public ImageTypes ImageOperatingMode
        {
            get
            {
                return imageOperatingMode;
            }
            set
            {
                imageOperatingMode = value;
                OnPropertyChanged("ImageOperatingMode");
            }
        }
        public ObservableCollection<ImageDetails> ImagesCaptured
        {
            get
            {
                return imagesCaptured;
            }
            set
            {
                // Assigning null keeps the existing collection but still raises the change
                // notification.
                if (value != null)
                {
                    imagesCaptured = value;
                }
                OnPropertyChanged("ImagesCaptured");
            }
        }
        private bool lateralityVisibility = true;
        public bool LateralityVisibility
        {
            get { return lateralityVisibility; }
            set
            {
                lateralityVisibility = value;
                OnPropertyChanged("LateralityVisibility");
            }
        }
        private string currentTime = string.Empty;
        public string CurrentTime
        {
            get
            {
                return currentTime;
            }
            set
            {
                currentTime = value;
                OnPropertyChanged("CurrentTime");
            }
        }

        private WriteableBitmap playerData;
        public WriteableBitmap PlayerData
        {
            get
            {
                return playerData;
            }
            set
            {
                playerData = value;
                OnPropertyChanged("PlayerData");
            }
        }
        private bool montageLicense;
        private bool imageToolsVisibility;
        public bool ImageToolsVisibility
        {
            get
            {
                return imageToolsVisibility;
            }
            set
            {
                imageToolsVisibility = value;
                OnPropertyChanged("ImageToolsVisibility");
            }
        }

        #region image load fn 
        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
        public static extern void CopyMemory(IntPtr dest, IntPtr source,
            uint Length);
        string textCaptureMode = string.Empty;
        public string TextCaptureMode
        {
            get
            {
                return textCaptureMode;
            }
            set
            {
                textCaptureMode = value;
                OnPropertyChanged("TextCaptureMode");
            }
        }
        #endregion
        public OemImageHistoryViewModel()
        {
            repo = Resolver.Resolve<IImageRepository>();
            // Created once at capture size; SelectionChanges writes each image's bytes into this
            // bitmap instead of creating a new one.
            RenderedImage = new WriteableBitmap(ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight,
                ImageBuffers.Xdpi, ImageBuffers.Ydpi, ImageBuffers.MediaFormat, null);
            SelectedItemChangedCommand = new RelayCommand<ImageDetails>(SelectionChanges);
            DeleteImageCommand = new RelayCommand<ImageDetails>(DeleteImage);
            GoToImaging = new RelayCommand(GoToLive);
            MosaicTool = new RelayCommand(GoToMosaic);
            ImageToolsVisibility = true;
            // The DM feature flag is read once, at construction; both IsMosaicAvailable and
            // GoToMosaic rely on this stored value.
            montageLicense = Licenser.IsFeatureActive("DM");
            IsMosaicAvailable = ((ImageBuffers.PlayerType == Products.NeoHD || ImageBuffers.PlayerType == Products.ClassicHD)
                              && montageLicense);
        }

        private void GoToMosaic()
        {
            try
            {

                // Checked again here, so invoking the command without the license does nothing.
                if (!montageLicense)
                    return;
                // Points the patient at the selected image so the mosaic page opens on it; with no
                // selection this throws, and the catch logs the error.
                patient.LatestVisitId = SelectedImage.VisitId;
                patient.LatestImageId = SelectedImage.ImageId;
                PageTurner.ChangePage(Pages.MosaicReview, Data);
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while navigating to montage from Review screen", ex);
            }
        }

        private void GoToLive()
        {
            PageTurner.ChangePage(Pages.LiveFilming, Data);
        }

        /// <summary>
        /// Both crop modes are labelled from SelectedImage.ImageCaptureMode, so SelectedImage must
        /// be set first; any mode not listed yields an empty string.
        /// </summary>
        private string SetCaptureModeText(ImageTypes CaptureMode)
        {
            string captureMode = string.Empty;
            switch (CaptureMode)
            {
                case ImageTypes.Cornea:
                    captureMode = "Cornea";
                    break;
                case ImageTypes.LiveCrop:
                case ImageTypes.QACrop:
                    if (SelectedImage.ImageCaptureMode == CaptureModes.Montage)
                    {
                        captureMode = "Montage";
                    }
                    else
                    {
                        captureMode = "Retina";
                    }
                    break;
                case ImageTypes.TearFilm:
                    captureMode = "Tear film";
                    break;
                case ImageTypes.RedFree:
                case ImageTypes.LiveRedFree:
                    captureMode = "Redfree";
                    break;
                case ImageTypes.Meibomian:
                    captureMode = "Meibomian gland";
                    break;
                case ImageTypes.Sclera:
                    captureMode = "Sclera";
                    break;
                case ImageTypes.TearMiniscus:
                    captureMode = "Tear Miniscus";
                    break;
            }
            return captureMode;
        }
        #region DBOperations
        private void DeleteImage(ImageDetails image)
        {
            try
            {
                // The image is removed only when the user answers Yes; it is taken out of the list
                // before the repository.
                if (DesktopAlertHelper.ShowRadConfirmWindow(Localizer.GetText("DIALOG_DELETIONCONFIRMATION") + " " +
                                                            Localizer.GetText("IMAGE_S"), "Yes", "No") == (int)CustomDialogResult.OkOrYes)
                {
                    ImagesCaptured.Remove(image);
                    repo.Remove(image);
                    // The first remaining image becomes the selection. Deleting the last image
                    // clears the bitmap and hides the laterality and tool controls.
                    if (ImagesCaptured.Count > 0)
                    {
                        LateralityVisibility = true;
                        SelectionChanges(ImagesCaptured[0]);
                        ImagesCaptured[0].IsSelected = true;
                        // Refreshes the default view so the list shows the new IsSelected flag.
                        CollectionViewSource.GetDefaultView(ImagesCaptured).Refresh();
                    }
                    else
                    {
                        RenderedImage = null;
                        LateralityVisibility = false;
                        ImageToolsVisibility = false;
                        PlayerData = null;
                    }
                }
            }
            catch (IOException ex)
            {
                Logger.LogError("Error while deleting an image", ex);
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while deleting an image", ex);
            }
        }
        #endregion
        

        #region op
        /// <summary>
        /// The parameter has the same name as the selectedImage field. The bytes are drawn first,
        /// then SelectedImage is set, and only after that is the mode text computed, because it
        /// reads SelectedImage.
        /// </summary>
        private void SelectionChanges(ImageDetails selectedImage)
        {
            try
            {
                var imageInBytes = ImageUtil.GetImageByteArrayFromLocation(selectedImage.FilePath);
                RenderedImage.FromByteArray(imageInBytes, offset, imageInBytes.Length);
                // Raised by hand because the bitmap instance is unchanged, so the property setter
                // never runs.
                OnPropertyChanged("RenderedImage");

                SelectedImage = selectedImage;

                TextCaptureMode = SetCaptureModeText(SelectedImage.OperatingMode);
                patient.LatestImageId = selectedImage.ImageId;
                // Assigning goes through ConfirmLaterality, and SelectedImage was just set, so the
                // values already match: no prompt appears and the stored value is the image's own.
                if (Laterality != null)
                {
                    Laterality = selectedImage.Laterality;
                }

            }
            catch (Exception ex)
            {
                Logger.LogError("error changing selection", ex);
            }
        }
        #endregion
        string laterality;
        /// <summary>
        /// The setter does not store the incoming value directly; ConfirmLaterality decides which
        /// value is kept.
        /// </summary>
        public string Laterality
        {
            get
            {
                return laterality;
            }
            set
            {
                laterality = ConfirmLaterality(value);
                OnPropertyChanged("Laterality");
            }
        }

        /// <summary>
        /// Returns the laterality to keep. On Yes, the character at index 5 of the image name
        /// becomes the first letter of the new value; for example, "abcdeRxyz.jpg" with "Left"
        /// becomes "abcdeLxyz.jpg". A name shorter than six characters, an empty value, or a failed
        /// move throws, and the old laterality is returned.
        /// </summary>
        private string ConfirmLaterality(string value)
        {
            try
            {
                if (SelectedImage.Laterality != value)
                {
                    if (DesktopAlertHelper.ShowRadConfirmWindow(Localizer.GetText("DIALOG_LATERALITYCHANGE_OEM"), "Yes", "No") == (int)CustomDialogResult.OkOrYes)
                    {
                        var directory = Path.GetDirectoryName(selectedImage.FilePath);
                        StringBuilder temporary = new StringBuilder(SelectedImage.ImageName);
                        temporary[5] = value[0];

                        var imageName = temporary.ToString();
                        string fullPath = directory + "\\" + imageName;
                        lock (new object())
                        {
                            GC.Collect();
                            GC.WaitForPendingFinalizers();
                            // When the new letter equals the old one, the name does not change and
                            // no file is moved.
                            if (selectedImage.ImageName != imageName)
                            {
                                File.Move(selectedImage.FilePath, fullPath);
                            }
                        }

                        // The image record is updated only after a successful move, so the stored
                        // path always matches the file on disk.
                        SelectedImage.Laterality = value;
                        SelectedImage.ImageName = imageName;
                        SelectedImage.FilePath = fullPath;

                        OnPropertyChanged("SelectedImage");
                        return value;
                    }
                    else
                    {
                        return SelectedImage.Laterality;
                    }
                }
                else
                {
                    return SelectedImage.Laterality;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("error updating laterality", ex);
                return SelectedImage.Laterality;
            }
        }

        #region DB Ops

        /// <summary>
        /// Set through Data and handed on unchanged to the live and mosaic pages, so its
        /// LatestImageId and LatestVisitId changes reach those pages.
        /// </summary>
        private PatientDetails patient;
        public IList<ImageDetails> ImageDetails
        {
            get
            {
                return imageDetails;
            }
            set
            {
                imageDetails = value;
                OnPropertyChanged("ImageDetails");
            }
        }
        private IList<ImageDetails> imageDetails;

        public override object Data
        {
            get
            {
                return patient;
            }

            set
            {
                // Any value that is not a PatientDetails throws InvalidCastException here. The
                // images load before Data change is announced.
                patient = (PatientDetails)value;
                LoadImages();
                OnPropertyChanged("Data");
            }
        }

        private void LoadImages()
        {
            try
            {
                ImagesCaptured = new ObservableCollection<ImageDetails>(repo.GetAll(patient.LatestVisitPath));
                // First throws when no image has LatestImageId; the catch logs it, leaving the
                // list loaded but nothing selected or drawn.
                var image = ImagesCaptured.First((x) => x.ImageId == patient.LatestImageId);
                SelectionChanges(image);
                image.IsSelected = true;
                // Writes the backing field directly, bypassing ConfirmLaterality and its prompt,
                // then raises the notification by hand.
                laterality = image.Laterality;
                OnPropertyChanged("Laterality");
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while loading images in Review screen (OEM mode) ", ex);
            }
        }
        #endregion
    }
}
