namespace Dorvetec.Trinethra.Persistance.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class EyePrescription : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(EyePrescription));
        
        string IMigrationMetadata.Id
        {
            get { return "202210121257050_EyePrescription"; }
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
