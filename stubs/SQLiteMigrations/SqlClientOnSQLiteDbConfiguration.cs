// Stands in for SQL Server's provider (System.Data.SqlClient) in the spooler service's process: the code configuration
// its App.config names. A database-first model fixed on SQL Server (provider=System.Data.SqlClient in its connection
// string, an SSDL of the SQL Server manifest) runs on SQLite: SQLite's factory and provider services are registered
// under that name, with a provider manifest that also knows SQL Server's varchar(max), nvarchar(max), varbinary(max).
// Not for the program's process: its migrations need the generator SQLiteDbConfiguration gives System.Data.SQLite.
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.SQLite;
using System.Data.SQLite.EF6;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Dorvetec.Trinethra.SQLiteMigrations
{
    public class SqlClientOnSQLiteDbConfiguration : SQLiteDbConfiguration
    {
        public SqlClientOnSQLiteDbConfiguration()
        {
            SetProviderFactory("System.Data.SqlClient", SQLiteFactory.Instance);
            SetProviderServices("System.Data.SqlClient", new ProviderServices((DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices))));
        }

        private class ProviderServices : SQLiteStandInProviderServices
        {
            public ProviderServices(DbProviderServices inner) : base(inner)
            {
            }

            protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
            {
                return new Manifest(base.GetDbProviderManifest(manifestToken));
            }

            /// <summary>
            /// System.Data.SQLite builds commands only with its own manifest.
            /// </summary>
            protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
            {
                return base.CreateDbCommandDefinition((providerManifest as Manifest)?.Inner ?? providerManifest, commandTree);
            }
        }

        /// <summary>
        /// SQLite's provider manifest with SQL Server's (max) types added: strings and binaries of any length.
        /// </summary>
        private class Manifest : DbXmlEnabledProviderManifest
        {
            public Manifest(DbProviderManifest inner) : base(Read())
            {
                Inner = inner;
            }

            public DbProviderManifest Inner { get; }

            private static XmlReader Read()
            {
                XDocument xml;
                using (var stream = typeof(SQLiteProviderFactory).Assembly.GetManifestResourceStream("System.Data.SQLite.SQLiteProviderServices.ProviderManifest.xml"))
                {
                    xml = XDocument.Load(stream);
                }
                XElement types = xml.Root.Elements().First(e => e.Name.LocalName == "Types");
                foreach (var max in new[] { "varchar", "nvarchar", "blob" })
                {
                    var type = new XElement(types.Elements().First(t => (string)t.Attribute("Name") == max));
                    type.SetAttributeValue("Name", (max == "blob" ? "varbinary" : max) + "(max)");
                    types.Add(type);
                }
                return xml.CreateReader();
            }

            public override TypeUsage GetEdmType(TypeUsage storeType)
            {
                switch (storeType.EdmType.Name)
                {
                    case "varchar(max)":
                    case "nvarchar(max)":
                        return TypeUsage.CreateStringTypeUsage(PrimitiveType.GetEdmPrimitiveType(PrimitiveTypeKind.String), storeType.EdmType.Name[0] == 'n', false);
                    case "varbinary(max)":
                        return TypeUsage.CreateBinaryTypeUsage(PrimitiveType.GetEdmPrimitiveType(PrimitiveTypeKind.Binary), false);
                    default:
                        return Inner.GetEdmType(storeType);
                }
            }

            public override TypeUsage GetStoreType(TypeUsage edmType)
            {
                return Inner.GetStoreType(edmType);
            }

            protected override XmlReader GetDbInformation(string informationType)
            {
                return Inner.GetInformation(informationType);
            }
        }
    }
}
