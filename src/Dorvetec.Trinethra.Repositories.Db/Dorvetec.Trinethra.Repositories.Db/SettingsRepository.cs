/*
 * Reads and writes the application's configuration records through one shared database context,
 * one kind of setting at a time. Writes enter through UpdateSettings, which picks a private
 * updater from a lower-cased string key; reads go straight through the public Get methods. Most
 * updaters look up a row by the model's ID, copy fields onto it or onto a new entity, add the
 * entity only when that ID is zero, then save. The DHP, DICOM store, worklist and print settings
 * instead keep the whole model as JSON in a NetworkConfiguration row picked by its
 * ConfigurationType. Almost every method catches its own exceptions, logs them and returns a
 * default, null or -1 rather than throwing.
 */
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Persistance;
using Dorvetec.Trinethra.Persistance.Entities;
using Dorvetec.Trinethra.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dorvetec.Trinethra.Repositories.Db
{
    public partial class SettingsRepository : ISettingsRepository
    {
        /// <summary>
        /// Shared by every method except AddAuditLogs, so tracked entities stay attached between
        /// calls, and each SaveChanges here also writes any other pending change on this same
        /// context.
        /// </summary>
        TrinethraDbContext context;
        public SettingsRepository()
        {
            // Taken from Repository.DataContext rather than created here, so this repository does
            // not dispose it.
            context = Repository.DataContext;
        }
        /// <summary>
        /// Returns a status only for the imaging and print keys; every other key returns 0, even
        /// when its updater logged and swallowed a failure, and an unknown key does nothing and
        /// also returns 0. A null settingVal throws at ToLower before any branch, and this method
        /// has no catch of its own.
        /// </summary>
        public int UpdateSettings<T>(T TypeObject, string settingVal)
        {
            // Matching on the lower-cased key makes "Tools", "TOOLS" and "tools" pick the same
            // branch.
            switch (settingVal.ToLower())
            {
                case "tools":
                    // When the object's runtime type is T, ChangeType hands it back as is, and the
                    // cast then throws InvalidCastException if the key names a different model
                    // than the object passed; that exception reaches the caller.
                    ToolsSettingsModel ToolsSetingModel = (ToolsSettingsModel)Convert.ChangeType(TypeObject, typeof(T));
                    UpdateToolsSettings(ToolsSetingModel);
                    break;
                case "dicom":
                    DicomConfigurationModel DicomConfigurationMoel = (DicomConfigurationModel)Convert.ChangeType(TypeObject, typeof(T));
                    UpdateDicomConfigurartion(DicomConfigurationMoel);
                    break;
                case "email":
                    EmailSettings EmailConfigurationModel = (EmailSettings)Convert.ChangeType(TypeObject, typeof(T));
                    UpdateEmailSettings(EmailConfigurationModel);
                    break;
                case "reportsetting":
                    ReportTemplate RepostTemplateModel = (ReportTemplate)Convert.ChangeType(TypeObject, typeof(T));
                    UpdateReportTemplate(RepostTemplateModel);
                    break;
                case "imaging":
                // "imaging" and "imagesettings" are two keys for the same updater.
                case "imagesettings":
                    ImagerSettings ImageSettingsModel = (ImagerSettings)Convert.ChangeType(TypeObject, typeof(T));
                    // Passes on the updater's 0 for success or -1 for a logged failure.
                    return UpdateImagingSettings(ImageSettingsModel);
                case "advanced":
                    AdvancedSettingsModel AdvancedSettingsModel = (AdvancedSettingsModel)Convert.ChangeType(TypeObject, typeof(T));
                    // UpdateAdvancedSettings returns 0 or -1 too, but the value is dropped here,
                    // so this branch falls through to return 0.
                    UpdateAdvancedSettings(AdvancedSettingsModel);
                    break;
                case "dhpsettings":
                    DhpConfigurationModel dsm = (DhpConfigurationModel)Convert.ChangeType(TypeObject, typeof(T));
                    UpdateDhpSettings(dsm);
                    break;
                case "dicomstoresettings":
                    DicomStoreModel dsm2 = (DicomStoreModel)Convert.ChangeType(TypeObject, typeof(T));
                    UpdateDicomStoreSettings(dsm2);
                    break;
                case "dicomworklistsettings":
                    DicomWorklistModel dwm = (DicomWorklistModel)Convert.ChangeType(TypeObject, typeof(T));
                    UpdateDicomWorklistSettings(dwm);
                    break;
                case "dicomprintsettings":
                    DicomPrintModel dpm = (DicomPrintModel)Convert.ChangeType(TypeObject, typeof(T));
                    UpdateDicomPrintSettings(dpm);
                    break;
                case "printsettings":
                    // The print updater's result is returned directly, like the imaging branch.
                    return UpdatePrintSettings((PrintSettings)Convert.ChangeType(TypeObject, typeof(T)));
            }
            // Reached by every branch that breaks and by any key matching no case.
            return 0;
        }

        /// <summary>
        /// Returns 0 after a save and -1 after a logged exception. The row is found by ID; when
        /// none matches, a new entity is filled in, but it is added only when the model's ID is 0,
        /// so a non-zero ID with no matching row leaves the entity untracked and SaveChanges writes
        /// nothing for it.
        /// </summary>
        private int UpdateImagingSettings(ImagerSettings settings)
        {
            try
            {
                var imageSettings = context.ImagingSettings.Where(c => c.ImagingSettingssID == settings.ImageingSettingsID).FirstOrDefault();
                // Lets the field copying below run the same way for an existing row and a new one.
                imageSettings = imageSettings != null ? imageSettings : new ImagingSetting();
                imageSettings.ImageFormat = settings.ImageFormat;
                imageSettings.ImagePreview = settings.PreviewTime;
                imageSettings.LateralityDetection = settings.AutoLaterality;
                imageSettings.DiscMarking = settings.DiscMarking;
                imageSettings.PosteriorIRImages = settings.PosteriorIR;
                imageSettings.AnteriorIRImages = settings.AnteriorIR;
                imageSettings.PupilMarking = settings.PupilMarking;
                imageSettings.AutoGain = settings.AutoGain;
                // DateUpdated changes on every save, while DateCreated is set only in the insert
                // branch below.
                imageSettings.DateUpdated = DateTime.Now;
                imageSettings.AiGradingEnabled = settings.AiGradingEnabled;
                imageSettings.LLIVideoDuration = settings.LLIVideoDuration;
                // GeneralImagerSetting is kept as one JSON string column; GetImagingSettings turns
                // it back into an object.
                imageSettings.General = JsonConvert.SerializeObject(settings.GeneralImagerSetting);
                // Insertion depends on the incoming ID, not on whether the lookup found a row.
                if (settings.ImageingSettingsID == 0)
                {
                    imageSettings.DateCreated = DateTime.Now;
                    context.ImagingSettings.Add(imageSettings);
                }
                // Updating a row found by the lookup needs no Add, because the context already
                // tracks it and SaveChanges sends the changed fields.
                context.SaveChanges();
                return 0;
            }
            catch (Exception ex)
            {
                Loging.Logger.LogError("Error while updating image settings", ex);
                return -1;
            }
        }

        /// <summary>
        /// Expects exactly one ImagingSettings row: Single throws on an empty table or on two or
        /// more rows, and the catch then returns the freshly built ImagerSettings with its default
        /// values, not null.
        /// </summary>
        public ImagerSettings GetImagingSettings()
        {
            ImagerSettings imagerSettings = new ImagerSettings();
            try
            {
                // The projection runs in the database and leaves out the General column, which is
                // read by the separate query below.
                imagerSettings = context.ImagingSettings.Select(c => new ImagerSettings()
                {
                    ImageingSettingsID = c.ImagingSettingssID,
                    ImageFormat = c.ImageFormat,
                    PreviewTime = c.ImagePreview,
                    AutoLaterality = c.LateralityDetection,
                    DiscMarking = c.DiscMarking,
                    PosteriorIR = c.PosteriorIRImages,
                    AnteriorIR = c.AnteriorIRImages,
                    PupilMarking = c.PupilMarking,
                    AutoGain = c.AutoGain,
                    AiGradingEnabled = c.AiGradingEnabled,
                    LLIVideoDuration = c.LLIVideoDuration
                }).Single();
                // A second query with its own Single, so a table holding exactly one row is needed
                // for both reads to succeed.
                var general = context.ImagingSettings.Select(c => c.General).Single();
                // A null General column leaves GeneralImagerSetting at the model's default rather
                // than handing null to the deserializer.
                if (general != null)
                    imagerSettings.GeneralImagerSetting = JsonConvert.DeserializeObject<GeneralImagerSettings>(general);
            }
            catch (Exception ex)
            {
                Loging.Logger.LogError("Error while fetching image settings", ex);
            }
            // Holds the projected values on success; after a failure in the General read it holds
            // the projected fields without the general settings.
            return imagerSettings;
        }

        /// <summary>
        /// Upserts the report template found by ReportTemplateID, in the same way as the imaging
        /// updater: a new entity is added only when the ID is 0. Failures are logged and swallowed,
        /// and UpdateSettings still returns 0 for this key.
        /// </summary>
        private void UpdateReportTemplate(ReportTemplate Template)
        {
            try
            {
                // On a match the tracked entity is changed in place; otherwise a new
                // ReportTemplateEntity takes the values.
                var dbTmplate = context.ReportTemplates.Where(c => c.TemplateID == Template.ReportTemplateID).FirstOrDefault();
                dbTmplate = dbTmplate != null ? dbTmplate : new ReportTemplateEntity();
                dbTmplate.HeaderSpace = Template.HeaderSpace;
                dbTmplate.HeaderImageLocation = Template.HeaderImageLocation;
                dbTmplate.HeaderTextLeft = Template.HeaderTextLeft;
                dbTmplate.HeaderTextRight = Template.HeaderTextRight;
                dbTmplate.HeaderTextCenter = Template.HeaderTextCenter;
                dbTmplate.FooterImageLocation = Template.FooterImageLocation;
                dbTmplate.FooterLeftText = Template.FooterLeftText;
                dbTmplate.FooterCenterText = Template.FooterCenterText;
                dbTmplate.FooterRightText = Template.FooterRightText;
                // The model's FileLocation is stored in the FileStoredLocation column;
                // GetSavedReportTemplates maps it back the other way.
                dbTmplate.FileStoredLocation = Template.FileLocation;
                dbTmplate.PageType = Template.PageType;
                dbTmplate.IsPasswordProtection = Template.IsPasswordProtection;
                dbTmplate.ImagesinMultipage = Template.ImagesinMultipage;
                dbTmplate.ImageBackground = Template.ImageBackground;
                dbTmplate.IsHeaderLeft = Template.IsHeaderLeft;
                dbTmplate.IsHeaderCenter = Template.IsHeaderCenter;
                dbTmplate.IsHeaderRight = Template.IsHeaderRight;
                dbTmplate.IsFooterLeft = Template.IsFooterLeft;
                dbTmplate.IsFooterCenter = Template.IsFooterCenter;
                dbTmplate.IsFooterRight = Template.IsFooterRight;
                dbTmplate.CustomReportName = Template.CustomReportName;
                // With ID 0 a new template row is inserted on every call; a non-zero ID is
                // expected to point at a row that already exists.
                if (Template.ReportTemplateID == 0)
                {
                    context.ReportTemplates.Add(dbTmplate);

                }
                context.SaveChanges();
                // The info entry is written only after SaveChanges returns without throwing.
                Loging.Logger.LogInfo("Report settings Updated");
            }
            catch (Exception ex)
            {
                Loging.Logger.LogError("Error while updating report settings", ex);
            }
        }
        /// <summary>
        /// FirstOrDefault yields null when the table is empty, which replaces the instance built
        /// above, so callers get null for no rows and an empty ReportTemplate only when the query
        /// throws.
        /// </summary>
        public ReportTemplate GetSavedReportTemplates()
        {
            ReportTemplate rTemplate = new ReportTemplate();
            try
            {
                // TemplateMode is copied out here, but UpdateReportTemplate writes no
                // TemplateMode, so its value comes from whatever else wrote the row.
                rTemplate = context.ReportTemplates.Select(c => new ReportTemplate()
                {
                    ReportTemplateID = c.TemplateID,
                    HeaderImageLocation = c.HeaderImageLocation,
                    HeaderTextCenter = c.HeaderTextCenter,
                    HeaderTextRight = c.HeaderTextRight,
                    HeaderTextLeft = c.HeaderTextLeft,
                    FooterLeftText = c.FooterLeftText,
                    FooterCenterText = c.FooterCenterText,
                    FooterRightText = c.FooterRightText,
                    FooterImageLocation = c.FooterImageLocation,
                    TemplateMode = c.TemplateMode,
                    IsPasswordProtection = c.IsPasswordProtection,
                    ImagesinMultipage = c.ImagesinMultipage,
                    ImageBackground = c.ImageBackground,
                    CustomReportName = c.CustomReportName,
                    HeaderSpace = c.HeaderSpace,
                    FileLocation = c.FileStoredLocation,
                    PageType = c.PageType,
                    IsHeaderLeft = c.IsHeaderLeft,
                    IsHeaderCenter = c.IsHeaderCenter,
                    IsHeaderRight = c.IsHeaderRight,
                    IsFooterLeft = c.IsFooterLeft,
                    IsFooterCenter = c.IsFooterCenter,
                    IsFooterRight = c.IsFooterRight,

                }).FirstOrDefault();
            }
            catch (Exception ex)
            {
                Loging.Logger.LogError("Error while fetching report settings", ex);
            }
            return rTemplate;
        }
        /// <summary>
        /// Upserts the tools configuration row. Failures are only logged.
        /// </summary>
        private void UpdateToolsSettings(ToolsSettingsModel Config)
        {
            try
            {
                var dbConfig = context.ToolsConfigurations.Where(c => c.ID == Config.ToolsSettingsID).FirstOrDefault();
                dbConfig = dbConfig != null ? dbConfig : new ToolsConfigurations();
                // The ID is copied from the model before the check below, so the insert decision
                // follows the model's ID whether or not a row was found.
                dbConfig.ID = Config.ToolsSettingsID;
                dbConfig.DateUpdated = DateTime.Now;
                dbConfig.IsDICOMServer = Config.IsDicomServer;
                dbConfig.IsDorvetecCare = Config.IsDorvetecCare;
                dbConfig.IsRemoteTransfer = Config.IsRemoteTransfer;
                dbConfig.RemoteTransferLocation = Config.RemoteTransferLocation;
                dbConfig.BackupLocation = Config.BackupLocation;
                dbConfig.RestorePoint = Config.RestorePoint;
                dbConfig.AuditRecordingsLocation = Config.AuditRecordingsLocation;
                // For a new row DateCreated is stamped and the entity added; an existing row gets
                // only the DateUpdated set above.
                if (dbConfig.ID == 0)
                {
                    dbConfig.DateCreated = DateTime.Now;
                    context.ToolsConfigurations.Add(dbConfig);
                }
                context.SaveChanges();
            }
            catch (Exception ex)
            {
                Loging.Logger.LogError("Error while updating tool settings", ex);
            }
        }
        /// <summary>
        /// Returns the first ToolsConfigurations row as a model, null when the table is empty, or
        /// an empty model when the query throws.
        /// </summary>
        public ToolsSettingsModel GetSavedToolsConfigurtion()
        {
            ToolsSettingsModel model = new ToolsSettingsModel();
            try
            {
                if (model != null)
                {
                    // FirstOrDefault takes one row without any ordering, so with several rows
                    // which one comes back is up to the database.
                    model = context.ToolsConfigurations.Select(c => new ToolsSettingsModel
                    {
                        ToolsSettingsID = c.ID,
                        DateCreated = c.DateCreated,
                        DateUpdated = c.DateUpdated,
                        IsDicomServer = c.IsDICOMServer,
                        IsRemoteTransfer = c.IsRemoteTransfer,
                        BackupLocation = c.BackupLocation,
                        RemoteTransferLocation = c.RemoteTransferLocation,
                        RestorePoint = c.RestorePoint,
                        AuditRecordingsLocation = c.AuditRecordingsLocation,
                        IsDorvetecCare = c.IsDorvetecCare,
                    }).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                Loging.Logger.LogError("Error while fetching tool settings", ex);
            }
            return model;
        }
        /// <summary>
        /// Same upsert pattern as the tools updater: the ID is copied from the model, and a row is
        /// added and given DateCreated only when that ID is 0.
        /// </summary>
        private void UpdateDicomConfigurartion(DicomConfigurationModel Dicom)
        {
            try
            {
                // The null-coalescing operator does the same job as the ternary used by the other
                // updaters: take the tracked row or start a new entity.
                var dicomSetting = context.DICOMConfigurations.Where(c => c.ID == Dicom.DicomConfigurationID).FirstOrDefault() ?? new DICOMConfiguration();
                dicomSetting.ID = Dicom.DicomConfigurationID;
                dicomSetting.DICOMServerName = Dicom.DICOMServerName;
                dicomSetting.DICOMAETitle = Dicom.DICOMAETitle;
                dicomSetting.DICOMIPAddress = Dicom.DICOMIPAddress;
                dicomSetting.DICOMPort = Dicom.DICOMPort;
                dicomSetting.IPAddress = Dicom.IPAddress;
                dicomSetting.Port = Dicom.Port;
                dicomSetting.AETitle = Dicom.AETitle;
                // Stamped on both updates and inserts.
                dicomSetting.DateUpdated = DateTime.Now;
                if (Dicom.DicomConfigurationID == 0)
                {
                    dicomSetting.DateCreated = DateTime.Now;
                    context.DICOMConfigurations.Add(dicomSetting);
                }
                context.SaveChanges();
            }
            catch (Exception ex)
            {
                Loging.Logger.LogError("Error while fetching DICOM details", ex);
            }
        }
        /// <summary>
        /// Maps the first DICOMConfigurations row to the model; no row gives null, and an exception
        /// gives the empty model built first.
        /// </summary>
        public DicomConfigurationModel GetSavedDICOMSettings()
        {
            DicomConfigurationModel DICOMSettings = new DicomConfigurationModel();
            try
            {
                if (DICOMSettings != null)
                {
                    DICOMSettings = context.DICOMConfigurations.Select(c => new DicomConfigurationModel()
                    {
                        DICOMAETitle = c.DICOMAETitle,
                        DicomConfigurationID = c.ID,
                        DICOMIPAddress = c.DICOMIPAddress,
                        DICOMPort = c.DICOMPort,
                        DICOMServerName = c.DICOMServerName,
                        AETitle = c.AETitle,
                        IPAddress = c.IPAddress,
                        Port = c.Port,
                        DateCreated = c.DateCreated,
                        DateUpdated = c.DateUpdated,
                    }).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                Loging.Logger.LogError("Error while fetching DICOM settings", ex);
            }
            return DICOMSettings;
        }
        /// <summary>
        /// Returns every audit row, unordered, as models; an empty table or a failed query both
        /// yield an empty list, never null.
        /// </summary>
        public List<AuditTrailModel> GetSavedAuditTrail()
        {
            List<AuditTrailModel> model = new List<AuditTrailModel>();
            try
            {
                if (model != null)
                {
                    // The model's Action is filled from the UpdatedBy column, which AddAuditLogs
                    // sets to the logged-in user.
                    model = context.AuditTrailDetails.Select(c => new AuditTrailModel
                    {
                        Action = c.UpdatedBy,
                        ColumnName = c.ColumnName,
                        Date = c.DateUpdated,
                        NewValue = c.NewValue,
                        OldValue = c.OldValue,
                        PrimaryKey = c.pkValue,
                        TableName = c.DataTableModelName
                    }).ToList();
                }
            }
            catch (Exception ex)
            {
                Loging.Logger.LogError("Error while fetching saved audit trail", ex);
            }
            return model;
        }
        /// <summary>
        /// Writes one audit row through its own short-lived context, so the insert neither waits
        /// for nor includes changes pending on the shared context, and the context is disposed when
        /// done. A null PrimaryKey, OldValue or NewValue throws when its length is read; the catch
        /// logs it and no row is added.
        /// </summary>
        public void AddAuditLogs(AuditTrailModel model)
        {
            try
            {
                // The using block disposes this context even when SaveChanges throws, and the
                // outer catch then logs the failure.
                using (TrinethraDbContext DbContext = new TrinethraDbContext())
                {
                    // Values over the limit are cut to one character below it: a 60-character key
                    // becomes its first 49 characters and a 600-character value its first 499,
                    // while a key of exactly 50 or a value of exactly 500 is kept whole.
                    var AuditModel = new AuditTrailEntity()
                    {
                        DataTableModelName = model.TableName,
                        pkValue = model.PrimaryKey.Length > 50 ? model.PrimaryKey.Substring(0, 49) : model.PrimaryKey,
                        ColumnName = model.ColumnName,
                        OldValue = model.OldValue.Length > 500 ? model.OldValue.Substring(0, 499) : model.OldValue,
                        NewValue = model.NewValue.Length > 500 ? model.NewValue.Substring(0, 499) : model.NewValue,
                        UpdatedBy = UserSecurity.LoggedInUser,
                        DateUpdated = DateTime.Now
                    };
                    // Only this new entity is tracked by the private context, so this SaveChanges
                    // inserts just the audit row.
                    DbContext.AuditTrailDetails.Add(AuditModel);
                    DbContext.SaveChanges();
                }

            }
            catch (Exception ex)
            {
                Loging.Logger.LogError("Error while updating audit logs", ex);
            }
        }

        /// <summary>
        /// Upserts the email settings with the same ID-copy-then-check pattern as the tools
        /// updater; no date fields are set here.
        /// </summary>
        private void UpdateEmailSettings(EmailSettings Config)
        {
            try
            {
                var dbSettings = context.EmailSettings.Where(c => c.EmailSettingsID == Config.EmailSettingsId).FirstOrDefault();
                dbSettings = dbSettings != null ? dbSettings : new EmailSetting();
                dbSettings.EmailSettingsID = Config.EmailSettingsId;
                dbSettings.Provider = Config.Provider;
                dbSettings.PatientMailSubject = Config.PatientMailSubject;
                dbSettings.PatientMailBody = Config.PatientMailBody;
                dbSettings.GmailSecretID = Config.GmailSecretID;
                dbSettings.GmailClientID = Config.GmailClientID;
                // The ID was copied from the model above, so 0 means insert even when a row with
                // ID 0 happened to be found.
                if (dbSettings.EmailSettingsID == 0)
                {
                    context.EmailSettings.Add(dbSettings);

                }
                context.SaveChanges();
            }
            catch (Exception ex)
            {
                Loging.Logger.LogError("Error while updating tool settings", ex);
            }
        }
        /// <summary>
        /// Returns the first email settings row, null for an empty table, or an empty EmailSettings
        /// when the query throws.
        /// </summary>
        public EmailSettings GetEmailSettings()
        {
            EmailSettings emailSetting = new EmailSettings();
            try
            {
                emailSetting = context.EmailSettings.Select(c => new EmailSettings
                {
                    EmailSettingsId = c.EmailSettingsID,
                    Provider = c.Provider,
                    PatientMailBody = c.PatientMailBody,
                    PatientMailSubject = c.PatientMailSubject,
                    GmailSecretID = c.GmailSecretID,
                    GmailClientID = c.GmailClientID,

                }).FirstOrDefault();
            }
            catch (Exception ex)
            {
                Loging.Logger.LogError("Error while fetching email settings", ex);
            }
            return emailSetting;
        }

        /// <summary>
        /// Returns 0 or -1 like the imaging updater, but UpdateSettings drops this result.
        /// </summary>
        private int UpdateAdvancedSettings(AdvancedSettingsModel SettingModel)
        {
            try
            {
                var dbSettings = context.AdvancedSettings.Where(c => c.AdvancedSettingsID == SettingModel.AdvancedSettingID).FirstOrDefault();
                // Missing rows get a fresh AdvancedSettings entity that is tracked only if the
                // insert branch below adds it.
                dbSettings = dbSettings != null ? dbSettings : new AdvancedSettings();
                dbSettings.Glare = SettingModel.Glare;
                dbSettings.Artifact = SettingModel.Artifact;
                // The model's SaturatedDisk is stored as DiskSaturation; GetAdvancedSettings maps
                // it back.
                dbSettings.DiskSaturation = SettingModel.SaturatedDisk;
                dbSettings.Uniformity = SettingModel.Uniformity;
                dbSettings.Darkness = SettingModel.Darkness;
                dbSettings.Normal = SettingModel.Normal;
                dbSettings.ProductCode = SettingModel.ProductCode;
                // Both dates are set only when a row is created, so later updates leave
                // DateUpdated at its creation time.
                if (SettingModel.AdvancedSettingID == 0)
                {
                    dbSettings.DateCreated = DateTime.Now;
                    dbSettings.DateUpdated = DateTime.Now;
                    context.AdvancedSettings.Add(dbSettings);
                }
                context.SaveChanges();
                return 0;
            }
            catch (Exception ex)
            {
                Loging.Logger.LogError("Error while updating image settings", ex);
                return -1;
            }

        }

        /// <summary>
        /// Requires exactly one AdvancedSettings row: Single throws on none or several, and the
        /// catch returns null, unlike GetImagingSettings, which returns a default object on the
        /// same failure.
        /// </summary>
        public AdvancedSettingsModel GetAdvancedSettings()
        {
            AdvancedSettingsModel settingModel = new AdvancedSettingsModel();
            try
            {
                settingModel = context.AdvancedSettings.Select(c => new AdvancedSettingsModel()
                {
                    AdvancedSettingID = c.AdvancedSettingsID,
                    Glare = c.Glare,
                    Artifact = c.Artifact,
                    SaturatedDisk = c.DiskSaturation,
                    Uniformity = c.Uniformity,
                    Darkness = c.Darkness,
                    Normal = c.Normal,
                    ProductCode = c.ProductCode
                }).Single();
            }
            catch (Exception ex)
            {
                Loging.Logger.LogError("Error while fetching image settings", ex);
                return null;
            }
            return settingModel;
        }

        /// <summary>
        /// Keeps the DHP settings as one JSON document in the NetworkConfiguration row whose
        /// ConfigurationType is DhpSettings, creating that row on the first save and overwriting
        /// its value on later saves. The first matching row is the one used, and failures are only
        /// logged.
        /// </summary>
        private void UpdateDhpSettings(DhpConfigurationModel dhpsm)
        {
            try
            {
                var NetConfig = context.NetworkConfiguration.Where(x => x.ConfigurationType == (int)DhpConfigType.DhpSettings).FirstOrDefault();
                // Built on every call but used only in the insert branch when no row of this type
                // exists.
                NetworkConfigurationsEntity newNetConfig = new NetworkConfigurationsEntity();
                if (NetConfig == null)
                {
                    // The whole model goes into one JSON column, so adding or renaming a model
                    // property changes the stored document without a schema change.
                    newNetConfig.ConfigurationValue = JsonConvert.SerializeObject(dhpsm);
                    newNetConfig.ConfigurationType = (int)DhpConfigType.DhpSettings;
                    newNetConfig.DateCreated = DateTime.Now;
                    newNetConfig.DateUpdated = DateTime.Now;
                    context.NetworkConfiguration.Add(newNetConfig);
                    context.SaveChanges();
                }
                else
                {
                    // Setting ConfigurationType again writes the value the row was found by, so
                    // the row stays matched to this type.
                    NetConfig.ConfigurationValue = JsonConvert.SerializeObject(dhpsm);
                    NetConfig.ConfigurationType = (int)DhpConfigType.DhpSettings;
                    NetConfig.DateUpdated = DateTime.Now;
                    context.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                Loging.Logger.LogError("Error while updating dhp settings data", ex);
            }
        }
        /// <summary>
        /// No stored row gives a new default model; a failed query or JSON that cannot be read into
        /// DhpConfigurationModel is logged and gives null.
        /// </summary>
        public DhpConfigurationModel GetDhpSettings()
        {
            try
            {
                // Only the JSON column is selected, so the entity is not loaded and the read does
                // not track anything on the shared context.
                var dhpsm = context.NetworkConfiguration.Where(v => v.ConfigurationType == (int)DhpConfigType.DhpSettings).Select(v => v.ConfigurationValue).FirstOrDefault();
                if (dhpsm == null)
                {
                    return new DhpConfigurationModel();
                }
                else
                {
                    // Properties missing from older stored JSON keep their default values in the
                    // returned model.
                    return JsonConvert.DeserializeObject<DhpConfigurationModel>(dhpsm);
                }
            }
            catch (Exception ex)
            {
                Loging.Logger.LogError("Error while getting dhp settings data", ex);
                return null;
            }
        }
        /// <summary>
        /// Same JSON-in-one-row scheme as UpdateDhpSettings, keyed by the DicomStore configuration
        /// type, with an insert on the first save and an overwrite later.
        /// </summary>
        private void UpdateDicomStoreSettings(DicomStoreModel dsm)
        {
            try
            {
                var netConfig = context.NetworkConfiguration.Where(x => x.ConfigurationType == (int)DhpConfigType.DicomStore).FirstOrDefault();
                NetworkConfigurationsEntity newNetConfig = new NetworkConfigurationsEntity();
                if (netConfig == null)
                {
                    newNetConfig.ConfigurationValue = JsonConvert.SerializeObject(dsm);
                    newNetConfig.ConfigurationType = (int)DhpConfigType.DicomStore;
                    newNetConfig.DateCreated = DateTime.Now;
                    newNetConfig.DateUpdated = DateTime.Now;
                    context.NetworkConfiguration.Add(newNetConfig);
                    context.SaveChanges();
                }
                else
                {
                    netConfig.ConfigurationValue = JsonConvert.SerializeObject(dsm);
                    netConfig.ConfigurationType = (int)DhpConfigType.DicomStore;
                    netConfig.DateUpdated = DateTime.Now;
                    context.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                Loging.Logger.LogError("Error while updating dicom store settings data", ex);
            }
        }
        /// <summary>
        /// A missing row gives a new DicomStoreModel, and any exception, including unreadable JSON,
        /// is logged and gives null.
        /// </summary>
        public DicomStoreModel GetDicomStoreSettings()
        {
            try
            {
                var dsm2 = context.NetworkConfiguration.Where(v => v.ConfigurationType == (int)DhpConfigType.DicomStore).Select(v => v.ConfigurationValue).FirstOrDefault();
                if (dsm2 == null)
                {
                    return new DicomStoreModel();
                }
                else
                {

                    return JsonConvert.DeserializeObject<DicomStoreModel>(dsm2);
                }
            }
            catch (Exception ex)
            {
                Loging.Logger.LogError("Error while getting dicom store settings data", ex);
                return null;
            }
        }
        /// <summary>
        /// Stores the worklist model as JSON in the NetworkConfiguration row of type DicomWorklist,
        /// inserting that row if none exists and otherwise replacing its value and DateUpdated.
        /// </summary>
        private void UpdateDicomWorklistSettings(DicomWorklistModel dwm)
        {
            try
            {
                var netConfig = context.NetworkConfiguration.Where(x => x.ConfigurationType == (int)DhpConfigType.DicomWorklist).FirstOrDefault();
                NetworkConfigurationsEntity newNetConfig = new NetworkConfigurationsEntity();
                if (netConfig == null)
                {
                    newNetConfig.ConfigurationValue = JsonConvert.SerializeObject(dwm);
                    newNetConfig.ConfigurationType = (int)DhpConfigType.DicomWorklist;
                    newNetConfig.DateCreated = DateTime.Now;
                    newNetConfig.DateUpdated = DateTime.Now;
                    context.NetworkConfiguration.Add(newNetConfig);
                    context.SaveChanges();
                }
                else
                {
                    netConfig.ConfigurationValue = JsonConvert.SerializeObject(dwm);
                    netConfig.ConfigurationType = (int)DhpConfigType.DicomWorklist;
                    netConfig.DateUpdated = DateTime.Now;
                    context.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                Loging.Logger.LogError("Error while updating dicom worklist settings data", ex);
            }
        }
        /// <summary>
        /// Returns a new DicomWorklistModel when no row of this type exists, the deserialized model
        /// when one does, or null after a logged failure.
        /// </summary>
        public DicomWorklistModel GetDicomWorklistSettings()
        {
            try
            {
                var dwM = context.NetworkConfiguration.Where(v => v.ConfigurationType == (int)DhpConfigType.DicomWorklist).Select(v => v.ConfigurationValue).FirstOrDefault();
                if (dwM == null)
                {
                    return new DicomWorklistModel();
                }
                else
                {
                    return JsonConvert.DeserializeObject<DicomWorklistModel>(dwM);
                }
            }
            catch (Exception ex)
            {
                Loging.Logger.LogError("Error while getting dicom worklist settings data", ex);
                return null;
            }
        }
        /// <summary>
        /// Stores the DICOM print model as JSON in the row of type DicomPrint; the first save
        /// inserts the row with both dates, and later saves replace the JSON and refresh
        /// DateUpdated.
        /// </summary>
        private void UpdateDicomPrintSettings(DicomPrintModel dpm)
        {
            try
            {
                var netConfig = context.NetworkConfiguration.Where(x => x.ConfigurationType == (int)DhpConfigType.DicomPrint).FirstOrDefault();
                NetworkConfigurationsEntity newNetConfig = new NetworkConfigurationsEntity();
                if (netConfig == null)
                {
                    newNetConfig.ConfigurationValue = JsonConvert.SerializeObject(dpm);
                    newNetConfig.ConfigurationType = (int)DhpConfigType.DicomPrint;
                    newNetConfig.DateCreated = DateTime.Now;
                    newNetConfig.DateUpdated = DateTime.Now;
                    context.NetworkConfiguration.Add(newNetConfig);
                    context.SaveChanges();
                }
                else
                {
                    netConfig.ConfigurationValue = JsonConvert.SerializeObject(dpm);
                    netConfig.ConfigurationType = (int)DhpConfigType.DicomPrint;
                    netConfig.DateUpdated = DateTime.Now;
                    context.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                Loging.Logger.LogError("Error while updating dicom print settings data", ex);
            }
        }
        /// <summary>
        /// Mirrors the other JSON readers: a missing row gives a default DicomPrintModel, a stored
        /// row is deserialized, and an exception is logged and gives null.
        /// </summary>
        public DicomPrintModel GetDicomPrintSettings()
        {
            try
            {
                var dpm = context.NetworkConfiguration.Where(v => v.ConfigurationType == (int)DhpConfigType.DicomPrint).Select(v => v.ConfigurationValue).FirstOrDefault();
                if (dpm == null)
                {
                    return new DicomPrintModel();
                }
                else
                {
                    return JsonConvert.DeserializeObject<DicomPrintModel>(dpm);
                }
            }
            catch (Exception ex)
            {
                Loging.Logger.LogError("Error while getting dicom print settings data", ex);
                return null;
            }
        }
    }
}
