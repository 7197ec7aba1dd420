/*
 * Entity Framework 6 database-first context, created anew by every DbManager call with a plain SQL
 * Server connection string. The constructor wraps that string in an entity connection string that
 * names the TrinethraDB model metadata embedded as resources. The table mapping therefore comes
 * from those resources, not from these classes.
 */
using System.Data.Entity;
using System.Data.Entity.Infrastructure;

namespace Dorvetec.Trinethra.Dicm.Persistance
{
    public partial class Trinethra_Database : DbContext
    {
        public Trinethra_Database(string connStr) : base(string.Format(@"metadata=res://*/TrinethraDB.csdl|res://*/TrinethraDB.ssdl|res://*/TrinethraDB.msl;provider=System.Data.SqlClient;provider connection string='{0}'", connStr))
        {

        }
        /// <summary>
        /// Reached only if the context is built code-first, without that metadata; throwing here
        /// stops EF from inferring a model from the classes.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            throw new UnintentionalCodeFirstException();
        }
    
        public virtual DbSet<ContactDetail> ContactDetails { get; set; }
        public virtual DbSet<Device> Devices { get; set; }
        public virtual DbSet<DICOMConfiguration> DICOMConfigurations { get; set; }
        public virtual DbSet<Image> Images { get; set; }
        public virtual DbSet<NetworkConfigurationsEntity> NetworkConfigurationsEntities { get; set; }
        public virtual DbSet<Patient> Patients { get; set; }
        public virtual DbSet<PatientVisit> PatientVisits { get; set; }
        public virtual DbSet<Spooler> Spoolers { get; set; }
        public virtual DbSet<StatusType> StatusTypes { get; set; }
        public virtual DbSet<WorklistDetailsEntity> WorklistDetailsEntities { get; set; }
        public virtual DbSet<PersonalDetail> PersonalDetails { get; set; }
    }
}
