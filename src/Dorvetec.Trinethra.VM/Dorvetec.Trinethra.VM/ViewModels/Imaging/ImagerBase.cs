/*
 * Shared capture and review logic for imaging screens. The constructor resolves the repositories,
 * takes the shared ImagePlayer and reads image and quality settings. A derived class must set
 * patient before LoadImages, which fills Images and CapturedImages for the latest visit, picks the
 * save format and creates the visit folder. SaveImage decodes camera buffers, stores them through
 * SaveToRepo, puts a thumbnail first in CapturedImages, optionally grades quality through the
 * remote analysis service and writes EXIF metadata. Quality flags travel as an "a:,g:,s:,d:,nu:"
 * string in LocationDetails, written by AnalyseResults and read back by GetIqaComment.
 */
using Dorvetec.Trinethra.Base;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.ImagingApi;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Repositories;
using Dorvetec.Trinethra.Resources;
using Dorvetec.Trinethra.Resources.UiElements;
using Dorvetec.Trinethra.Util;
using Dorvetec.Trinethra.Web;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace Dorvetec.Trinethra.VM.ViewModels.Imaging
{
    public abstract class ImagerBase : BaseViewModel
    {
        /// <summary>
        /// Shared camera player taken from ApplicationManager in the constructor; AddExifData reads
        /// its prop for the camera property item.
        /// </summary>
        protected ImagePlayer cam;
        protected IImageRepository repo;

        /// <summary>
        /// Thresholds that AnalyseResults compares service scores against; null when reading them
        /// failed, which the constructor reports.
        /// </summary>
        protected AdvancedSettingsModel advanced;
        protected ImagerSettings settings;
        protected IReviewRepository reviewRepo;
        protected ISettingsRepository settingRepo;

        protected bool showOverlay;
        protected string overlayText;
        protected bool showLaterality;

        /// <summary>
        /// Patient whose latest visit supplies the id, the folder and the listed images; it is not
        /// assigned in this class.
        /// </summary>
        protected PatientDetails patient;
        protected int tnWidth;
        protected int tnHeight;


        /// <summary>
        /// videoPath, isVideo and isIRImage are copied as they stand into each ImageDetails built
        /// by SaveToRepo.
        /// </summary>
        protected string videoPath;
        protected string imagePath;
        protected bool isVideo;
        protected bool isIRImage;

        /// <summary>
        /// Save format, chosen in LoadImages from settings.ImageFormat.
        /// </summary>
        protected System.Drawing.Imaging.ImageFormat format;
        protected abstract void InitCamera();

        /// <summary>
        /// Overwritten in the constructor by ImageBuffers.MaxCapturedImagesPerVisit, so 150 holds
        /// only until then.
        /// </summary>
        private int MaxCaptureImageCnt = 150;

        #region Abtract and Virtual Methods 

        /// <summary>
        /// Fallback text shown by AssessImageQuality when grading yields no text.
        /// </summary>
        protected abstract string GetImageType();

        #region Virtual Methods
        public virtual IList<Thumbnail> CapturedImages { get; set; }
        public virtual IList<ImageDetails> Images { get; set; }

        public virtual bool ShowNoTnData { get; set; }

        public virtual string Laterality { get; set; }
        public virtual ImageAllignmentModes ImageAlignmentMode { get; set; }
        public virtual ImageTypes OperatingMode { get; set; }

        public virtual CaptureModes CaptureMode { get; set; }

        public virtual ImageClassification Anatomy { get; set; }
        #endregion

        #endregion

        #region Functions
        public ImagerBase()
        {
            this.repo = Resolver.Resolve<IImageRepository>();
            this.reviewRepo = Resolver.Resolve<IReviewRepository>();
            this.settingRepo = Resolver.Resolve<ISettingsRepository>();

            this.cam = ApplicationManager.cam;
            this.settings = repo.GetImageSettings();
            this.advanced = repo.GetAdvancedSettings();

            this.MaxCaptureImageCnt = ImageBuffers.MaxCapturedImagesPerVisit;

            // A missing quality settings record is only logged and alerted; construction still
            // completes.
            if (this.advanced == null)
            {
                Logger.LogInfo("Error while Imaging Quality Parameters.");
                DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("IMAGE_QUALITY_ANALYSYS"),
                "Error in reading the ImageQuality settings", null);
            }

        }

        /// <summary>
        /// Returns true and warns once the visit is full, e.g. with a limit of 150 and 150
        /// thumbnails; below the limit it returns false without an alert.
        /// </summary>
        protected bool CapturedImagesLimit()
        {
            if (CapturedImages.Count >= MaxCaptureImageCnt)
            {
                DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("ATTENTION"), Localizer.GetText("CAPTURED_IMAGES_LIMIT"), "");
                return true;
            }
            return false;
        }

        protected void LoadImages()
        {
            try
            {

                // OEM builds list images by visit folder; other builds query by visit id and drop
                // rows marked deleted.
                if (ApplicationData.IsOem)
                {
                    Images = new System.Collections.ObjectModel.ObservableCollection<ImageDetails>(repo.GetAll(patient.LatestVisitPath));
                }
                else
                {
                    Images = new System.Collections.ObjectModel.ObservableCollection<ImageDetails>(repo.GetAll(patient.LatestVisitId).Where(x => x.IsDeleted == false));
                }
                // Drives the empty-state hint in the view.
                ShowNoTnData = Images.Count == 0;

                LoadThumbnails();

                // Only "png" and "bmp", in any case, pick those formats; any other value,
                // including "jpg", saves as JPEG.
                switch (settings.ImageFormat.ToLower())
                {
                    case "png":
                        format = System.Drawing.Imaging.ImageFormat.Png;
                        break;
                    case "bmp":
                        format = System.Drawing.Imaging.ImageFormat.Bmp;
                        break;
                    default:
                        format = System.Drawing.Imaging.ImageFormat.Jpeg;
                        break;
                }
                imagePath = patient.LatestVisitPath;
                // Captures are written into the latest visit folder, so it is created here when
                // absent.
                if (!System.IO.Directory.Exists(imagePath))
                {
                    System.IO.Directory.CreateDirectory(imagePath);
                }

            }
            catch (Exception ex)
            {
                Logger.LogError("Error while initializing Imaging screen", ex);
            }

        }



        /// <summary>
        /// Inserting at index i keeps CapturedImages in the same order as Images, ahead of any
        /// thumbnails already present.
        /// </summary>
        private void LoadThumbnails()
        {
            for (int i = 0; i < Images.Count; i++)
            {
                string iqatext = "";
                // Images with stored quality flags show the graded comment; others fall back to a
                // label built from mode, capture type and focus.
                if (string.IsNullOrEmpty(Images[i].LocationDetails))
                {
                    iqatext = SetToolTipText(Images[i].OperatingMode, Images[i].ImageCaptureMode, Images[i].Imagefocus);
                }
                else
                {
                    iqatext = GetIqaComment(Images[i].LocationDetails);
                }
                CapturedImages.Insert(i, new Thumbnail() { Id = Images[i].ImageId, Image = ImageUtil.GetThumbnail(Images[i].FilePath), IQText = iqatext });
            }
        }

        /// <summary>
        /// Maps the image mode to an anatomy label. Fundus and OCUPOC read "Montage" in montage
        /// capture and "Retina" otherwise. MGD splits by upper or lower gland focus, and unlisted
        /// modes give an empty string.
        /// </summary>
        private string SetToolTipText(ImageTypes ImageMode, CaptureModes CaptureType, ImageAllignmentModes Imagefocus)
        {
            string text = string.Empty;
            switch (ImageMode)
            {
                case ImageTypes.External:
                    text = "Cornea";
                    break;
                case ImageTypes.Fundus:
                case ImageTypes.OCUPOC:
                    if (CaptureType == CaptureModes.Montage)
                    {
                        text = "Montage";
                    }
                    else
                    {
                        text = "Retina";
                    }
                    break;
                case ImageTypes.TearFilm:
                    text = "Tear film";
                    break;
                case ImageTypes.Optomap:
                case ImageTypes.Redfree:
                    text = "Redfree";
                    break;
                case ImageTypes.MGD:
                    if (Imagefocus == ImageAllignmentModes.Lower_Meibomiun_gland)
                    {
                        text = "Meibomian lower gland";
                    }
                    else if (Imagefocus == ImageAllignmentModes.Upper_Meibomiun_gland)
                    {
                        text = "Meibomian upper gland";
                    }
                    else
                    {
                        text = "Meibomian gland";
                    }
                    break;
                case ImageTypes.Sclera:
                    text = "Sclera";
                    break;
                case ImageTypes.TearMeniscus:
                    text = "Tear Miniscus";
                    break;

                default:
                    text = "";
                    break;
            }

            return text;
        }


        protected void SaveImage(byte[] irBuffer, byte[] captureBuffer)
        {
            Bitmap irimage=null;
            System.Drawing.Image irthumbnail = null;
            string iqa = "";
            ImageDetails img;


            // An IR frame is kept only when a buffer came in and IR is enabled for the current
            // mode: posterior IR for Fundus in Single or External capture, or anterior IR for
            // External or Sclera mode.
            if (irBuffer != null &&
                ((settings.PosteriorIR && OperatingMode == ImageTypes.Fundus && (CaptureMode == CaptureModes.Single || CaptureMode == CaptureModes.External))
                || (settings.AnteriorIR && (OperatingMode == ImageTypes.External || OperatingMode == ImageTypes.Sclera))))
            {
                // The IR frame is decoded at live-view size; the main capture below is decoded at
                // capture size.
                irimage = ImageUtil.GetBitmapFromByteArray(irBuffer,
                    ImageBuffers.LiveWidth,
                    ImageBuffers.LiveHeight);

                irthumbnail = GetThumbnail(irimage, ImageBuffers.TnWidth,
                    ImageBuffers.TnHeight);

                // The IR image is stored as its own record before the main one; its id is not used
                // afterwards.
                int cnt = SaveToRepo(irimage, irthumbnail).ImageId;
            }

            Bitmap bitmap = ImageUtil.GetBitmapFromByteArray(captureBuffer, ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight);
            System.Drawing.Image thumbnail = GetThumbnail(bitmap, ImageBuffers.TnWidth, ImageBuffers.TnHeight);

            img= SaveToRepo(bitmap, thumbnail);

            var id = img.ImageId;
       
            // Invoke is synchronous, so the thumbnail exists before AssessImageQuality looks it up
            // by id. Index 0 shows the newest capture first, with empty quality text until grading
            // answers.
            Application.Current.Dispatcher.Invoke(() =>
            {
                   CapturedImages.Insert(0, new Thumbnail() { Id = id, Image = ImageUtil.GetBitmapImage(thumbnail), IQText = iqa });
                    base.OnPropertyChanged("CapturedImages");
                    ShowNoTnData = false;
               
            });

            // Grading runs only with AI grading enabled and in Single or External capture.
            // AssessImageQuality returns before the service answers, so iqa here is normally still
            // empty and the real text reaches the thumbnail later.
            if (settings.AiGradingEnabled)
            {
                if (CaptureMode == CaptureModes.Single || CaptureMode == CaptureModes.External)
                {
                  iqa = AssessImageQuality(img);
                  Logger.LogInfo("Saving ImageQualitytext to DB for ImageID" + img.ImageId.ToString() + "With ImageQuality : " + iqa);                
                }
            }

            // EXIF writing follows the start of grading; the quality flags are embedded here only
            // if LocationDetails is already set by then.
            AddExifData(img);
            
        }

        /// <summary>
        /// GDI+ requires an abort callback; TncallBack always returns false, so thumbnail
        /// generation never aborts.
        /// </summary>
        protected System.Drawing.Image GetThumbnail(Bitmap bmp, int width, int height)
        {
            System.Drawing.Image.GetThumbnailImageAbort callback = new System.Drawing.Image.GetThumbnailImageAbort(TncallBack);
            return (bmp.GetThumbnailImage(width, height, callback, IntPtr.Zero));
        }

        bool TncallBack()
        {
            return false;
        }

        /// <summary>
        /// Starts the analysis on the thread pool without awaiting it. On a reply the flags are
        /// stored, tag 37510 is rewritten and the file is saved again. Then, on the UI thread, the
        /// text, or GetImageType() when empty, is shown as an alert and set on the thumbnail with
        /// the same id.
        /// </summary>
        protected string AssessImageQuality(ImageDetails img)
        {
            string iqa = "";
            IqaRequest req = new IqaRequest { file = img.FilePath };
            var r_task= Task.Run(async () =>
             {
                 var resp = await DorvetecSmartInteractions.CallIqAnalysis(req);
                 if (resp != null)
                 {
                     iqa = AnalyseResults(resp, img);
                     repo.UpdateImageQualityData(img);
                     if (!string.IsNullOrEmpty(img.LocationDetails))
                     {
                         PropertyItem imgIQAcomfort = ImageUtil.AddMetadata(img.LocationDetails, 37510);
                         img.Image.SetPropertyItem(imgIQAcomfort);
                     }
                     img.Image.Save(img.FilePath, img.Format);
                 }

                  Application.Current.Dispatcher.Invoke(() =>
                 {
                     iqa = string.IsNullOrEmpty(iqa) ? GetImageType() : iqa;
                     if (!string.IsNullOrEmpty(iqa))
                     {
                         DesktopAlertHelper.ShowDesktopAlert("Image quality",iqa, "");
                         CapturedImages.First(x => x.Id == img.ImageId).IQText = iqa;
                         base.OnPropertyChanged("CapturedImages");
                     }
                 });
                 return;
             });
            
           
            return iqa;
        }

        /// <summary>
        /// Builds the advice text and the flag string together. Any status other than exactly
        /// "SUCCESS" sets all five flags to 1 and returns the service message. Otherwise each score
        /// above its threshold sets its flag and adds an advice line; e.g. glare 0.4 over a
        /// threshold of 0.3, with other scores below theirs, gives "a:0,g:1,s:0,d:0,nu:0". No flag
        /// set yields the good-quality text.
        /// </summary>
        protected string AnalyseResults(IqaResponse resp, ImageDetails img)
        {
            if (resp.status != "SUCCESS")
            {
                img.LocationDetails = $"a:{1},g:{1},s:{1},d:{1},nu:{1}";
                return resp.message;
            }
            StringBuilder sb = new StringBuilder();
            int artifact = 0, glare = 0, saturation = 0, darkness = 0, nonUniform = 0;
            if (resp.artifacts > advanced.Artifact)
            {
                artifact = 1;
                sb.Append(Localizer.GetText("IFU_image_artefact"));
                sb.AppendLine(Localizer.GetText("IFU_image_adjust_lighting"));
            }
            if (resp.glare > advanced.Glare)
            {
                glare = 1;
                sb.Append(Localizer.GetText("IFU_image_glare"));
                sb.AppendLine(Localizer.GetText("IFU_image_adjust_position"));
            }
            if (resp.saturatedDisk > advanced.SaturatedDisk)
            {
                saturation = 1;
                sb.Append(Localizer.GetText("IFU_image_saturated_od"));
                sb.AppendLine(Localizer.GetText("IFU_image_reduce_brightness"));
            }
            if (resp.tooDark > advanced.Darkness)
            {
                darkness = 1;
                sb.Append(Localizer.GetText("IFU_image_darkness"));
                sb.AppendLine(Localizer.GetText("IFU_image_increase_brightness"));
            }
            if (resp.unevenIllumination > advanced.Uniformity)
            {
                nonUniform = 1;
                sb.Append(Localizer.GetText("IFU_image_non_uniformity"));
                sb.AppendLine(Localizer.GetText("IFU_image_adjust_alignment"));
            }
            if (sb.Length == 0)
            {
                sb.Append(Localizer.GetText("IFU_image_good_quality"));
            }
            img.LocationDetails = $"a:{artifact},g:{glare},s:{saturation},d:{darkness},nu:{nonUniform}";
            return sb.ToString();
        }


     
        /// <summary>
        /// Builds the record from the current screen state and the imagePath folder; the later
        /// steps use the record that repo.Add returns, including its ImageId.
        /// </summary>
        protected ImageDetails SaveToRepo(Bitmap bmp, System.Drawing.Image tn)
        {
            ImageDetails img = new ImageDetails()
            {
                PatientId = patient.PatientID,
                VisitId = patient.LatestVisitId,
                FilePath = imagePath,
                Laterality = Laterality,
                ImageCaptureMode = CaptureMode,
                Format = this.format,
                Image = bmp,
                Tn = tn,
                OperatingMode = OperatingMode,
                Imagefocus = ImageAlignmentMode,
                IsVideo = isVideo,
                VideoPath = videoPath,
                IsIR = isIRImage
            };
            img = repo.Add(img);
            return img;
        }

        /// <summary>
        /// Writes metadata only when the camera supplies a property item; without one, this method
        /// neither tags nor saves the file. The camera item is reused, with its Id switched by
        /// format.
        /// </summary>
        protected virtual void AddExifData(ImageDetails img)
        {
            if (cam.prop != null)
            {
                if (format == System.Drawing.Imaging.ImageFormat.Png)
                {
                    cam.prop.Id = 0x0320;
                }
                else
                {
                    cam.prop.Id = 0x927C;
                }

                img.Image.SetPropertyItem(cam.prop);

                PropertyItem imgversion = ImageUtil.AddMetadata(Assembly.GetExecutingAssembly().GetName().Version.ToString(), 0x0131);
                img.Image.SetPropertyItem(imgversion);  // 305 for version

                PropertyItem imgDateTime = ImageUtil.AddMetadata(DateTime.Now.ToString(), 0x0132);
                img.Image.SetPropertyItem(imgDateTime);  // 306 for DateTime

                PropertyItem imgArtist = ImageUtil.AddMetadata("Dorvetec Health Pvt.ltd.", 0x0110);
                img.Image.SetPropertyItem(imgArtist);  //272 for Artist

                PropertyItem imgManufacturer = ImageUtil.AddMetadata(ProductCodes.GetNameForcode(ApplicationData.ProductCode), 0x010f);
                img.Image.SetPropertyItem(imgManufacturer);  //271 for Manufacturer

                // An empty laterality becomes "L", both on the record and in the tag.
                if (string.IsNullOrEmpty(img.Laterality))
                {
                    img.Laterality = "L";
                }

                PropertyItem imglaterality = ImageUtil.AddMetadata(img.Laterality, 0x010e);
                img.Image.SetPropertyItem(imglaterality);

                // 37510 is the EXIF UserComment tag; here it carries the quality flag string.
                if (!string.IsNullOrEmpty(img.LocationDetails))
                {
                    PropertyItem imgIQAcomfort = ImageUtil.AddMetadata(img.LocationDetails, 37510);
                    img.Image.SetPropertyItem(imgIQAcomfort);
                }

                // JPEG is saved through an explicit encoder with the configured quality; other
                // formats use the default encoder.
                if (img.Format == System.Drawing.Imaging.ImageFormat.Jpeg)
                {
                    img.Image.Save(img.FilePath, ImageUtil.GetEncoder(img.Format), ImageUtil.GetJpgQuality());
                }
                else
                {
                    img.Image.Save(img.FilePath, img.Format);
                }
            }

        }


        /// <summary>
        /// Reverses the flag string from AnalyseResults: each "key:1" token adds the same advice
        /// lines, so "a:0,g:1,s:0,d:0,nu:0" yields only the glare lines. Each token must contain
        /// ':', otherwise indexing subtokens[1] throws. Unknown keys are ignored, and when no flag
        /// is set the good-quality text is returned.
        /// </summary>
        protected string GetIqaComment(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return string.Empty;
            }
            var tokens = data.Split(',');
            StringBuilder sb = new StringBuilder();
            foreach (var token in tokens)
            {
                var subtokens = token.Split(':');
                if (subtokens[0] == "a" && subtokens[1] == "1")
                {
                    sb.Append(Localizer.GetText("IFU_image_artefact"));
                    sb.AppendLine(Localizer.GetText("IFU_image_adjust_lighting"));
                }
                if (subtokens[0] == "g" && subtokens[1] == "1")
                {
                    sb.Append(Localizer.GetText("IFU_image_glare"));
                    sb.AppendLine(Localizer.GetText("IFU_image_adjust_position"));
                }
                if (subtokens[0] == "s" && subtokens[1] == "1")
                {
                    sb.Append(Localizer.GetText("IFU_image_saturated_od"));
                    sb.AppendLine(Localizer.GetText("IFU_image_reduce_brightness"));
                }
                if (subtokens[0] == "d" && subtokens[1] == "1")
                {
                    sb.Append(Localizer.GetText("IFU_image_darkness"));
                    sb.AppendLine(Localizer.GetText("IFU_image_increase_brightness"));
                }
                if (subtokens[0] == "nu" && subtokens[1] == "1")
                {
                    sb.Append(Localizer.GetText("IFU_image_non_uniformity"));
                    sb.AppendLine(Localizer.GetText("IFU_image_adjust_alignment"));
                }
            }
            if (sb.Length == 0)
            {
                sb.Append(Localizer.GetText("IFU_image_good_quality"));
            }
            return sb.ToString();
        }
        #endregion

    }
}
