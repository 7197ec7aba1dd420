/*
 * Provides the application's Entity Framework context, which sets its connection string on
 * construction, exposes the entity sets, and writes per-column audit rows whenever modified
 * entities are saved. The connection string comes from decrypting the TrinethraConnectionString
 * config entry, falling back to ImageUtil.GetDB_ConnectionString for the product code when that
 * yields nothing or fails. SaveChanges compares original and current values of each modified
 * entity, skips timestamp and long text properties, and queues AuditTrailEntity rows that the same
 * base save writes.
 */
using Dorvetec.Trinethra.Com;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Persistance.Entities;
using Dorvetec.Trinethra.Util;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Data.Entity.Infrastructure;
using System.Data;

namespace Dorvetec.Trinethra.Persistance
{
    public class TrinethraDbContext : DbContext
    {
        /// <summary>
        /// The connection string must be set before the context first touches the database; the
        /// null initializer keeps EF from creating or checking the database itself.
        /// </summary>
        public TrinethraDbContext()
        {
            Database.Connection.ConnectionString = GetConnectionString();
            System.Data.Entity.Database.SetInitializer<TrinethraDbContext>(null); //this one,first you need to disable database init
        }


        /// <summary>
        /// An empty decryption result or any exception leads to the product-code fallback; only the
        /// try path trims the result.
        /// </summary>
        private static string GetConnectionString()
        {
            try
            {
                string decryptedString = DecryptConnectionString();
                if (string.IsNullOrEmpty(decryptedString))
                {
                    decryptedString = ImageUtil.GetDB_ConnectionString(ApplicationData.ProductCode);
                }
                return decryptedString.Trim();
            }
            catch (Exception ex)
            {
                Logger.LogError("Error during Decrypting Connection String", ex);
                return ImageUtil.GetDB_ConnectionString(ApplicationData.ProductCode);
            }
        }

        /// <summary>
        /// Returns string.Empty instead of throwing, both when the config entry is missing (the
        /// indexer yields null) and when decryption fails.
        /// </summary>
        private static string DecryptConnectionString()
        {
            try
            {
                return LicenseKeyGenerator.Decrypt(ConfigurationManager.ConnectionStrings["TrinethraConnectionString"].ConnectionString);
            }
            catch (Exception ex)
            {
                Logger.LogError("Error during decrypt connection string", ex);
                return string.Empty;
            }
        }
        /// <summary>
        /// Without this convention, required one-to-many relationships get no cascade delete, so
        /// dependents must be removed before their principal.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Conventions.Remove<System.Data.Entity.ModelConfiguration.Conventions.OneToManyCascadeDeleteConvention>();
            base.OnModelCreating(modelBuilder);
        }

        public DbSet<Patient> Patients { get; set; }

        public DbSet<PersonalDetails> PersonalDetails { get; set; }

        public DbSet<PatientVisit> PatientVisits { get; set; }

        public DbSet<ContactDetails> ContactDetails { get; set; }

        public DbSet<MedicalHistory> MedicalHistory { get; set; }

        public System.Data.Entity.DbSet<ReportTemplateEntity> ReportTemplates { get; set; }

        public System.Data.Entity.DbSet<Image> Images { get; set; }

        public System.Data.Entity.DbSet<Device> Device { get; set; }

        public System.Data.Entity.DbSet<EmailSetting> EmailSettings { get; set; }

        public System.Data.Entity.DbSet<PrintSetting> PrintSettings { get; set; }

        public System.Data.Entity.DbSet<ImagingSetting> ImagingSettings { get; set; }

        public System.Data.Entity.DbSet<DICOMConfiguration> DICOMConfigurations { get; set; }      

        public System.Data.Entity.DbSet<StatusType> StatusType { get; set; }

        public System.Data.Entity.DbSet<Spooler> Spooler { get; set; }

        public System.Data.Entity.DbSet<ToolsConfigurations> ToolsConfigurations { get; set; }

        public System.Data.Entity.DbSet<AnnotationEntity> Annotations { get; set; }

        public System.Data.Entity.DbSet<PupilInformationEntity> PupilInformation { get; set; }

        public System.Data.Entity.DbSet<DiscandCupInformationEntity> DiscandCupInformations { get; set; }

        public System.Data.Entity.DbSet<LesionInformationEntity> LesionInformations { get; set; }

        public System.Data.Entity.DbSet<AuditTrailEntity> AuditTrailDetails { get; set; }

        public System.Data.Entity.DbSet<AnnotationTextEntity> TextAnnotationDetails { get; set; }

        public System.Data.Entity.DbSet<AnnotationEllipseEntity> EllipseAnnotationDetails { get; set; }

        public System.Data.Entity.DbSet<AnnotationArrowEntity> ArrowAnnotationDetails { get; set; }

        public System.Data.Entity.DbSet<AdvancedSettings> AdvancedSettings { get; set; }

        public System.Data.Entity.DbSet<ImageAnalysis> ImageAnalysis { get; set; }

        public System.Data.Entity.DbSet<NetworkConfigurationsEntity> NetworkConfiguration { get; set; }

        public System.Data.Entity.DbSet<WorklistDetailsEntity> WorklistDetails { get; set; }
        public DbSet<DeviceHealthEntity> DeviceHealthDetails { get; set; }
        /// <summary>
        /// To Register EMail
        /// </summary>
        public DbSet<EmailRegistrationEntity> EmailRegistration { get; set; }
        public DbSet<ImageDetailsEntity> ImageDetails { get; set; }
        /// <summary>
        /// Reads the key from the ObjectContext state entry and takes only its first member, so a
        /// composite key is audited by its first part alone.
        /// </summary>
        private object GetPrimaryKeyValue(DbEntityEntry entry)
        {
            var objectStateEntry = ((IObjectContextAdapter)this).ObjectContext.ObjectStateManager.GetObjectStateEntry(entry.Entity);
            return objectStateEntry.EntityKey.EntityKeyValues[0].Value;
        }
        /// <summary>
        /// Only Modified entries are audited; added and deleted entities produce no audit rows.
        /// ToList fixes the set before audit rows join the context.
        /// </summary>
        public override int SaveChanges()
        {
            try
            {
                var editedEntries = ChangeTracker.Entries().Where(p => p.State == System.Data.Entity.EntityState.Modified).ToList();
                // Taken once so all audit rows from one save share the same timestamp.
                DateTime dt = DateTime.UtcNow;
                foreach (var entry in editedEntries)
                {

                    // The CLR type name is stored as the model name and matched against
                    // "PatientVisit" below.
                    string tableName = entry.Entity.GetType().Name;
                    var pk = GetPrimaryKeyValue(entry);


                    // Walks every scalar property, not just those EF marks modified, and finds
                    // changes by comparing values.
                    foreach (string item in entry.OriginalValues.PropertyNames)
                    {
                        if (item.ToString() == "DateUpdated" || item.ToString() == "DateCreated" || item.ToString() == "ReportGenerated"
                            || item.ToString() == "HeaderTextLeft" || item.ToString() == "HeaderTextRight" || item.ToString() == "HeaderTextCenter"
                            || item.ToString() == "HeaderTextLeft" || item.ToString() == "FooterRightText" || item.ToString() == "FooterCenterText"
                            || item.ToString() == "FooterLeftText" || item.ToString() == "PatientMailBody")
                            continue;

                        // Null turns into an empty string, so a change from null to "" is not
                        // audited, and a property that stays null is skipped.
                        if (entry.OriginalValues[item] != null || entry.CurrentValues[item] != null)
                        {
                            string oldValue = entry.OriginalValues[item] != null ? entry.OriginalValues[item].ToString() : string.Empty;
                            string newValue = entry.CurrentValues[item] != null ? entry.CurrentValues[item].ToString() : string.Empty;

                            // Values are compared as ToString text. ProductName on PatientVisit is
                            // logged on every modification, even when unchanged.
                            if (oldValue != newValue || (tableName == "PatientVisit" && item == "ProductName"))  //workaround for audit trail
                            {
                                // Values over 500 characters keep only their first 499: a
                                // 600-character value stores characters 0 to 498, while one of
                                // exactly 500 stays whole.
                                AuditTrailEntity patient = new AuditTrailEntity()
                                {
                                    DataTableModelName = tableName,
                                    pkValue = pk.ToString(),
                                    ColumnName = item,
                                    OldValue = oldValue.Length > 500 ? oldValue.Substring(0, 499) : oldValue,
                                    NewValue = newValue.Length > 500 ? newValue.Substring(0, 499) : newValue,
                                    UpdatedBy = UserSecurity.LoggedInUser,
                                    DateUpdated = dt
                                };

                                AuditTrailDetails.Add(patient);
                            }
                        }

                    }
                }

                // The returned count includes the audit rows, since they were added to the context
                // before this call.
                return base.SaveChanges();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
