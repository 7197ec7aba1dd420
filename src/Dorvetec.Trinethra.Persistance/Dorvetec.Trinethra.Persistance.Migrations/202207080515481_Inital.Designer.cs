namespace Dorvetec.Trinethra.Persistance.Migrations
{
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    using System.CodeDom.Compiler;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed partial class Inital : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Inital));
        
        string IMigrationMetadata.Id
        {
            get { return "202207080515481_Inital"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    }
}
