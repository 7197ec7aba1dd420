/*
 * Stores captured eye images, thumbnails and videos on disk and records them in the database,
 * reads image, imager and advanced settings back, and keeps device and device-health rows. Add and
 * AddImageDetails each open their own TrinethraDbContext, while every other database method works
 * through the one context taken from Repository.DataContext at construction, so its tracked
 * changes are shared across calls on this instance. Add writes the image and thumbnail files first
 * and inserts the row after, so a failed insert leaves the files in place. Most methods catch
 * their exceptions, log them, and signal failure through their return value.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Persistance;
using Dorvetec.Trinethra.Persistance.Entities;
using Dorvetec.Trinethra.Util;
using Newtonsoft.Json;

namespace Dorvetec.Trinethra.Repositories.Db
{
    public partial class ImageRepository : IImageRepository, IRepository<ImageDetails>
    {
        /// <summary>
        /// Shared context from Repository.DataContext; Get, GetAll, Remove, Update,
        /// UpdateImageQualityData, the settings readers and the device methods all read and save
        /// through it.
        /// </summary>
        private TrinethraDbContext context;

        /// <summary>
        /// True when the registry lookup returns false, either because the stored value converts to
        /// false or because the lookup threw; a missing value leaves it false. When true, Add also
        /// writes a raw bitmap copy of each non-IR image.
        /// </summary>
        private bool IsFDA;
        /// <summary>
        /// Overwritten by every Add that writes a raw copy, so it only holds the folder of the most
        /// recent one.
        /// </summary>
        private string rawFolderPathforFDA = "";
        public ImageRepository()
        {
            context = Repository.DataContext;
            // The registry is read once here, so a later registry change does not affect this
            // instance.
            IsFDA = !GetImageToolsfromRegistery();
        }

        /// <summary>
        /// Reads the value through ImageUtil and converts it with Convert.ToBoolean. A null value
        /// counts as true, and an exception is logged and counts as false.
        /// </summary>
        private bool GetImageToolsfromRegistery()
        {
            try
            {
                var obj = ImageUtil.GetImageToolsfromRegisteryVal();
                if (obj != null) return Convert.ToBoolean(obj);
                return true;
            }
            catch (System.Exception ex)
            {
                Logger.LogError($"error getting image tools from registry", ex);
                return false;
            }
        }
        /// <summary>
        /// Saves the picture and its thumbnail under a new GUID file name, optionally writes a raw
        /// copy, then inserts an Image row and copies its new ImageID back into the model. Errors
        /// while saving files are not caught here and leave this method; database errors are logged
        /// and the model comes back without a new ImageId.
        /// </summary>
        public ImageDetails Add(ImageDetails model)
        { 
            using (var entities = new TrinethraDbContext())
            {
                // One GUID names the main file, the thumbnail derived from it and the raw copy, so
                // all three can be matched. For example, folder C:\img and a Jpeg format give
                // C:\img\<guid>.Jpeg, because ImageFormat.Jpeg.ToString() yields "Jpeg".
                var imageGuid = Guid.NewGuid().ToString();

                string fileName;
                string tnpath;
                if (model.Image != null)
                {
                    // A video frame is always stored as JPEG with default encoder settings,
                    // whatever model.Format says.
                    if (model.IsVideo)
                    {
                        fileName = model.FilePath + Path.DirectorySeparatorChar + imageGuid + "." + ImageFormat.Jpeg.ToString();
                        tnpath = ImageUtil.GetThumbnailPath(fileName);

                        model.Image.Save(fileName, ImageFormat.Jpeg);
                        model.Tn.Save(tnpath, ImageFormat.Jpeg);
                    }
                    else
                    {
                        fileName = model.FilePath + Path.DirectorySeparatorChar + imageGuid + "." + model.Format?.ToString();
                        tnpath = ImageUtil.GetThumbnailPath(fileName);
                        // Only this player type saves the source image directly with the
                        // configured JPEG quality; every other case first copies it into a new
                        // Bitmap that is disposed after the save.
                        if (ImageBuffers.PlayerType == Products.Icare_DP_Monoscopic && model.Format == ImageFormat.Jpeg)
                        {
                           model.Image.Save(fileName, ImageUtil.GetEncoder(ImageFormat.Jpeg), ImageUtil.GetJpgQuality());
                        }
                        else
                        {
                            using (var bt = new Bitmap(model.Image))
                            {
                                if (model.Format == ImageFormat.Jpeg)
                                {
                                    bt.Save(fileName, ImageUtil.GetEncoder(ImageFormat.Jpeg), ImageUtil.GetJpgQuality());
                                }
                                else
                                {
                                    bt.Save(fileName, model.Format);
                                }
                            }
                        }
                        // The thumbnail is saved in the same format as the main file, without the
                        // quality encoder.
                        model.Tn.Save(tnpath, model.Format);
                    }
                }
                else
                {
                    fileName = null;
                    tnpath = ImageUtil.GetThumbnailPath(model.VideoPath);
                    model.Tn.Save(tnpath, model.Format);
                }

                // The raw copy needs all three: the raw mode flag, a type other than "IR", and an
                // actual image.
                if (IsFDA&&model.ImageType!="IR"&&model.Image != null)
                {
                    var iflocation = model.FilePath;
                    // The RAW subfolder is created on first use under the same folder as the main
                    // image.
                    rawFolderPathforFDA = $"{iflocation}" + "\\RAW";
                    if (!Directory.Exists(rawFolderPathforFDA))
                    {
                        Directory.CreateDirectory(rawFolderPathforFDA);
                    }
                    var fdaFileName = $"{rawFolderPathforFDA}" + Path.DirectorySeparatorChar   + imageGuid + ".bmp";
                    model.Image.Save(fdaFileName);
                }

                // FilePath changes meaning here, from the target folder to the full saved file
                // path, or null for a video-only entry.
                model.FilePath = fileName;
                try
                {
                    var image = new Persistance.Entities.Image();
                    image.VisitID = model.VisitId;
                    image.ImagePath = fileName;
                    image.Laterality = model.Laterality;
                    // Created and updated times both come from local time at insert.
                    image.DateCreated = DateTime.Now;
                    image.DateUpdated = DateTime.Now;
                    image.IsVideo = model.IsVideo;
                    image.VideoPath = model.VideoPath;
                    image.ImageType = model.OperatingMode;
                    image.ImageCaptureMode = model.ImageCaptureMode;
                    image.FocusRegion = model.Imagefocus;
                    image.DeviceID = model.DeviceID;
                    image.ImageResolution = model.ImgResolution;
                    image.MaskXPos = model.MaskXPos;
                    image.MaskYPos = model.MaskYPos;
                    image.IsIR = model.IsIR;
                    image.IsEdited = model.IsEdited;
                    image.Brightness = model.Brightness;
                    image.Contrast = model.Contrast;
                    image.Sharpness = model.Sharpness;
                    image.EnhanceLevel = model.ImgEnhanceLevel;
                    image.ImageEditType = model.ImageEditType;
                    image.OriginalImageID = model.OriginalImageID;
                    entities.Images.Add(image);
                    entities.SaveChanges();
                    // ImageID is read only after SaveChanges, which is when the framework fills in
                    // the key of the inserted row.
                    model.ImageId = image.ImageID;
                }
                catch (System.Transactions.TransactionException dbEx)
                {
                    Logger.LogError("Error while adding image to repository: TransactionException Add()", dbEx);
                }
                catch (Exception ex)
                {
                    Logger.LogError("Error while adding image to repository: Add()", ex);
                }
            }
            return model;
        }

        /// <summary>
        /// Stores the whole extended details object as one JSON string linked to imageId. Failures
        /// are only logged, so the caller cannot tell whether the row was written.
        /// </summary>
        public void AddImageDetails(int imageId, ImageDetailsExtended imageDetails)
        {
            try
            {
                using (var entities = new TrinethraDbContext())
                {
                    var imageDetailsEntity = new ImageDetailsEntity();
                    imageDetailsEntity.ImageID = imageId;
                    imageDetailsEntity.Details = JsonConvert.SerializeObject(imageDetails);
                    entities.ImageDetails.Add(imageDetailsEntity);
                    entities.SaveChanges();
                }
            }
            catch (System.Transactions.TransactionException dbEx)
            {
                Logger.LogError("Error while adding imageDetails to repository: TransactionException Add()", dbEx);
                
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while adding imageDetails to repository: Add()", ex);
               
            }
        }

        public void AddRange(IEnumerable<ImageDetails> entities)
        {
            
        }

        public IEnumerable<ImageDetails> Find(System.Linq.Expressions.Expression<Func<ImageDetails, bool>> predicate)
        {
           
            return null;
        }

        /// <summary>
        /// First() throws when no row has this id and nothing here catches it. Only the id, path
        /// and type are filled; every other property keeps its default.
        /// </summary>
        public ImageDetails Get(int id)
        {
            var image = context.Images.Where(i => i.ImageID == id).First();

            return new ImageDetails()
            {
                ImageId = image.ImageID,
                FilePath = image.ImagePath,
                ImageType = image.ImageType.ToString()
            };
        }

        /// <summary>
        /// Returns every image of the visit, newest ImageID first, including rows flagged as
        /// deleted; callers filter on IsDeleted themselves. On any error it returns null, not an
        /// empty list.
        /// </summary>
        public IEnumerable<ImageDetails> GetAll(int visitId)
        {
            try
            {
                var photos = new List<ImageDetails>();
                var imageRecord = context.Images.Where(i => i.VisitID == visitId).OrderByDescending(i => i.ImageID);

                foreach (var image in imageRecord)
                {
                    ImageDetails img = new ImageDetails()
                    {
                        ImageId = image.ImageID,
                        VisitId = image.VisitID,
                        FilePath = image.ImagePath,
                        IsDeleted = image.IsDeleted,
                        IsVideo = image.IsVideo,
                        IsEdited = image.IsEdited,
                        AddInReport = image.IsAddinReport,
                        VideoPath = image.VideoPath,
                        Laterality = image.Laterality,
                        ImageType = image.ImageType.ToString(),
                        Brightness = image.Brightness,
                        Contrast = image.Contrast,
                        Sharpness = image.Sharpness,
                        OperatingMode = image.ImageType,
                        ImageCaptureMode = image.ImageCaptureMode,
                        Imagefocus = image.FocusRegion,
                        Thumbnail = image.ImagePath == null ?  ImageUtil.GetThumbnail(image.VideoPath) : ImageUtil.GetThumbnail(image.ImagePath),
                        LocationDetails = image.LocationDetails


                    };
                    photos.Add(img);
                }
                return photos;
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while reading image details from db", ex);
                return null;
            }
        }

        /// <summary>
        /// Soft delete: the row stays and only IsDeleted is set. An id with no matching row is
        /// silently ignored.
        /// </summary>
        public void Remove(ImageDetails image)
        {
            try
            {
                Persistance.Entities.Image result = context.Images.Where(i => i.ImageID == image.ImageId).FirstOrDefault();

                if (result != null)
                {
                    result.IsDeleted = true;
                    context.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("error deleting image", ex);
            }
        }

        public void RemoveRange(IEnumerable<ImageDetails> entities)
        {
            
        }

        /// <summary>
        /// Inserts a row when none has this ImageId, otherwise updates the existing one. Returns 0
        /// on success and -1 on any error, including more than one matching row, which makes
        /// SingleOrDefault throw.
        /// </summary>
        public int Update(ImageDetails image)
        {
            try
            {
                var record = context.Images.Where(i => i.ImageID == image.ImageId).SingleOrDefault();

                if (record == null)
                {
                    Persistance.Entities.Image newRecord = new Persistance.Entities.Image();
                    // The caller's ImageId is written into the new row, unlike Add, which takes
                    // the id from the database.
                    newRecord.ImageID = image.ImageId;
                    newRecord.ImagePath = image.FilePath;
                    newRecord.VideoPath = image.VideoURL;
                    newRecord.IsVideo = image.IsVideo;
                    newRecord.VisitID = image.VisitId;
                    newRecord.DateCreated = DateTime.Now;
                    newRecord.DateUpdated = DateTime.Now;
                    newRecord.DeviceID = image.DeviceID;
                    newRecord.Laterality = image.Laterality;
                    newRecord.LocationDetails = image.LocationDetails;
                    newRecord.IsImported = false;
                    newRecord.ImageType = image.OperatingMode;
                    newRecord.ImageCaptureMode = image.ImageCaptureMode;

                    // IsEdited is false only when brightness, contrast and sharpness are all 0 and
                    // no arrow, text, ellipse, cup, disc or lesion list has entries and the pupil
                    // ROI has no positive height or width. A null list or ROI makes its ?. test
                    // null, which is not > 0, so it counts as empty. For example, Brightness 5
                    // with nothing else set gives IsEdited true.
                    if (image.Brightness == 0 && image.Contrast == 0 && image.Sharpness == 0 && !(image.ArrowAnnotation?.Count > 0) && !(image.TextAnnotation?.Count > 0) && !(image.EllipseAnnotation?.Count > 0) && !(image.CdrInfo?.CupPoints?.Count > 0) && !(image.CdrInfo?.DiscPoints?.Count > 0) && !(image.LesionInfo?.Count > 0) && !(image.PupilROI?.Height > 0) && !(image.PupilROI?.Width > 0))
                        newRecord.IsEdited = false;
                    else
                        newRecord.IsEdited = true;

                    if(image.Thumbnail != null)
                        newRecord.ThumbNail = ImageUtil.BitmapImageToByteArray(image.Thumbnail);

                    // A newly inserted row always starts with zero adjustments and out of the
                    // report, even when the incoming values differ and IsEdited was just set to
                    // true.
                    newRecord.Brightness = 0;
                    newRecord.Contrast = 0;
                    newRecord.Sharpness = 0;
                    newRecord.IsAddinReport = false;
                    context.Images.Add(newRecord);
                    context.SaveChanges();

                }
                else if (record != null)
                {
                    // On an existing row only these fields change; path, video, device and capture
                    // fields keep their stored values.
                    record.Laterality = image?.Laterality;
                    record.LocationDetails = image.LocationDetails;
                    
                    if (image.Brightness == 0 && image.Contrast == 0 && image.Sharpness == 0 && !(image.ArrowAnnotation?.Count > 0) && !(image.TextAnnotation?.Count > 0) && !(image.EllipseAnnotation?.Count > 0) && !(image.CdrInfo?.CupPoints?.Count > 0) && !(image.CdrInfo?.DiscPoints?.Count > 0) && !(image.LesionInfo?.Count > 0) && !(image.PupilROI?.Height > 0) && !(image.PupilROI?.Width > 0))
                        record.IsEdited = false;
                    else
                        record.IsEdited = true;
                    record.Brightness = image.Brightness;
                    record.Contrast = image.Contrast;
                    record.IsAddinReport = image.AddInReport;
                    record.Sharpness = image.Sharpness;
                    record.IsVideoExtracted = image.IsVideoExtracted;
                    context.SaveChanges();
                }

                return 0;
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while updating image details", ex);
                return -1;
            }
        }

        /// <summary>
        /// Changes only LocationDetails of an existing row. A missing row still returns 0, so 0
        /// does not prove a row was updated.
        /// </summary>
        public int UpdateImageQualityData(ImageDetails image)
        {
            try
            {
                Persistance.Entities.Image record = context.Images.Where(i => i.ImageID == image.ImageId).FirstOrDefault();

                if (record != null)
                {
                    record.LocationDetails = image.LocationDetails;                    
                    context.SaveChanges();
                }

                return 0;
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while updating image QualityDetails", ex);
                return -1;
            }
        }

        /// <summary>
        /// Reads the first imaging settings row. On any failure it logs and still returns a model:
        /// if no row exists the first property read throws, leaving defaults and an empty
        /// GeneralImagerSetting, and fields set before a later failure keep their values.
        /// </summary>
        public ImagerSettings GetImageSettings()
        {
            ImagerSettings model = new ImagerSettings();
            model.GeneralImagerSetting = new GeneralImagerSettings();
            try
            {
                var result = context.ImagingSettings.FirstOrDefault();
                model.ImageingSettingsID = result.ImagingSettingssID;
                model.ImageFormat = result.ImageFormat;
                model.PreviewTime = result.ImagePreview;
                model.AutoLaterality = result.LateralityDetection;
                model.DiscMarking = result.DiscMarking;
                model.PosteriorIR = result.PosteriorIRImages;
                model.AnteriorIR = result.AnteriorIRImages;
                model.PupilMarking = result.PupilMarking;
                model.AutoGain = result.AutoGain;
                model.AiGradingEnabled = result.AiGradingEnabled;
                model.LLIVideoDuration = result.LLIVideoDuration;
                // The General column holds JSON, which fills the nested general settings object
                // and replaces the empty instance created above.
                model.GeneralImagerSetting = JsonConvert.DeserializeObject<GeneralImagerSettings>(result.General);

            }
            catch (Exception ex)
            {
                Logger.LogError("Error while fetching image settings", ex);
            }
            return model;
        }

        /// <summary>
        /// Unlike GetImageSettings, this returns null on failure. Single() throws when the table
        /// has zero rows or more than one, so exactly one row must exist.
        /// </summary>
        public AdvancedSettingsModel GetAdvancedSettings()
        {
            AdvancedSettingsModel model = new AdvancedSettingsModel();
            try
            {
               model = context.AdvancedSettings.Select(c => new AdvancedSettingsModel()
                {
                    AdvancedSettingID = c.AdvancedSettingsID,
                    Glare = c.Glare,
                    Artifact = c.Artifact,
                    SaturatedDisk = c.DiskSaturation,
                    Uniformity = c.Uniformity,
                    Darkness = c.Darkness,
                    Normal = c.Normal,
                    ProductCode=c.ProductCode
                }).Single();

               
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while fetching image settings", ex);
                return null;
            }
            return model;
        }

        /// <summary>
        /// Returns the visit's images in no guaranteed order, including deleted rows and without
        /// thumbnails; the video path is placed in VideoURL, not VideoPath. On error it returns an
        /// empty list, not null.
        /// </summary>
        public List<ImageDetails> GetImageDetails(int visitID)
        {
            List<ImageDetails> lstImageDetails = new List<ImageDetails>();
            try
            {
                return context.Images.Where(item => item.VisitID == visitID)
                                              .Select(item => new ImageDetails
                                              {
                                                  ImageId = item.ImageID,
                                                  Laterality = item.Laterality,
                                                  FilePath = item.ImagePath,
                                                  LocationDetails = item.LocationDetails,
                                                  OperatingMode = item.ImageType,
                                                  Brightness = item.Brightness,
                                                  Contrast = item.Contrast,
                                                  Sharpness = item.Sharpness,
                                                  AddInReport = item.IsAddinReport,
                                                  IsDeleted = item.IsDeleted,
                                                  IsEdited = item.IsEdited,
                                                  IsVideo = item.IsVideo,
                                                  VideoURL = item.VideoPath,
                                                  ImageCaptureMode = item.ImageCaptureMode,
                                                  IsVideoExtracted = item.IsVideoExtracted,
                                                  DeviceID = item.DeviceID,
                                                  VisitId = item.VisitID
                                                  
                                              }).ToList();
                

            }
            catch (Exception ex)
            {
                Logger.LogError("Error while fetching  image details", ex);
            }
            return lstImageDetails;
        }

        public int AddOrUpdateDeviceDetails(DeviceModel DeviceInfo)
        {
            try
            {
                // NUL characters are stripped before matching, so a number read as "AB12\0\0" is
                // looked up as "AB12".
                var deviceNumber = DeviceInfo.DeviceNumber?.Replace("\0", "");
                // Lookup is by cleaned device number; a match only has its versions and update
                // time refreshed.
                var device = context.Device.Where(v => v.DeviceNumber == deviceNumber).FirstOrDefault();
                if (device != null)
                {
                   
                    device.DmrVersion = DeviceInfo.DmrVersion;
                    device.BomVersion = DeviceInfo.BomVersion;
                    device.DateUpdated = DateTime.Now;
                }
                else
                {
                    device = new Device();
                    // A null DeviceNumber reaches this line when no row matches null, throws here,
                    // and ends as -1 from the catch.
                    device.DeviceNumber = DeviceInfo.DeviceNumber.Replace("\0", "");
                    device.DmrVersion = DeviceInfo.DmrVersion;
                    device.BomVersion = DeviceInfo.BomVersion;
                    device.DateCreated = DateTime.Now;
                    device.DateUpdated = DateTime.Now;
                    context.Device.Add(device);
                }
                context.SaveChanges();
                // Read after SaveChanges, which is when the framework fills in the key of a newly
                // added device. Returns -1 on any error.
                return device.DeviceID;
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while updating  device details", ex);
                return -1;
            }
        }

        /// <summary>
        /// Appends a new health row with the model serialized as JSON on every call instead of
        /// replacing an earlier one, so the table keeps a history per device. Errors are only
        /// logged.
        /// </summary>
        public void UpdateDeviceHealth(int deviceID, DeviceHealthModel deviceHealth)
        {
            try
            {
                var deviceHealthEntity = new DeviceHealthEntity();
                deviceHealthEntity.DeviceID = deviceID;
                deviceHealthEntity.Status = JsonConvert.SerializeObject(deviceHealth);
                context.DeviceHealthDetails.Add(deviceHealthEntity);
                context.SaveChanges();
            }
            catch (Exception ex)
            {
                Logger.LogError("Error updating device health", ex);
            }
        }

        
    }
}
