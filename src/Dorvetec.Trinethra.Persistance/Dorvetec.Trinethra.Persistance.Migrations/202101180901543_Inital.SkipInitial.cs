namespace Dorvetec.Trinethra.Persistance.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;

    [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed partial class Inital : DbMigration, IMigrationMetadata
    {
        static bool skipInital;

        public static bool SkipInitial { get => skipInital; set => skipInital = value; }
    }
}
