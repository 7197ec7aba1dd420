namespace Dorvetec.Trinethra.Persistance.Migrations
{
    using System.Data.Entity;
    using System.Data.Entity.Migrations;

    internal sealed class Configuration : DbMigrationsConfiguration<Dorvetec.Trinethra.Persistance.TrinethraDbContext>
    {
        public Configuration()
        {
            AutomaticMigrationsEnabled = false;
            MigrationsAssembly = typeof(Dorvetec.Trinethra.Persistance.TrinethraDbContext).Assembly;
        }

        protected override void Seed(Dorvetec.Trinethra.Persistance.TrinethraDbContext context)
        {
            //  This method will be called after migrating to the latest version.

            //  You can use the DbSet<T>.AddOrUpdate() helper extension method 
            //  to avoid creating duplicate seed data.
        }
    }
}
