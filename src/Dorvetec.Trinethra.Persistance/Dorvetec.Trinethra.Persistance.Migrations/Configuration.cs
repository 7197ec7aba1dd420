/*
 * Configures Entity Framework migrations for the Trinethra context with automatic migrations off,
 * and seeds the status type table from the upload status enum only when that table is empty.
 */
namespace Dorvetec.Trinethra.Persistance.Migrations
{
    using System.Data.Entity;
    using System.Data.Entity.Migrations;
    using System.Linq;

    internal sealed class Configuration : DbMigrationsConfiguration<Dorvetec.Trinethra.Persistance.TrinethraDbContext>
    {
        public Configuration()
        {
            // Schema changes must come from explicit migration classes.
            AutomaticMigrationsEnabled = false;
            MigrationsAssembly = typeof(Dorvetec.Trinethra.Persistance.TrinethraDbContext).Assembly;
        }

        protected override void Seed(Dorvetec.Trinethra.Persistance.TrinethraDbContext context)
        {
            //  This method will be called after migrating to the latest version.

            //  You can use the DbSet<T>.AddOrUpdate() helper extension method 
            //  to avoid creating duplicate seed data.
            if (!context.StatusType.Any())
            {
                // Casting to int and taking Distinct gives enum members that share a value one
                // row, and sorting adds rows in ascending numeric order.
                foreach (int status in System.Enum.GetValues(typeof(Dorvetec.Trinethra.Util.UploadStatusType)).Cast<int>().Distinct().OrderBy(v => v))
                {
                    // GetName returns one name per value, used as both KEY and DESC.
                    string key = System.Enum.GetName(typeof(Dorvetec.Trinethra.Util.UploadStatusType), status);
                    context.StatusType.Add(new Entities.StatusType { KEY = key, DESC = key, DateCreated = System.DateTime.Now, DateUpdated = System.DateTime.Now });
                }
                context.SaveChanges();
            }
        }
    }
}
