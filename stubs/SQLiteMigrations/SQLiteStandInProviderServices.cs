// Stands in for SQL Server's database-level provider services on SQLite: System.Data.SQLite's EF6 provider answers
// queries and commands, this adds whether the database exists (a non-empty file), creating it and deleting it.
using System;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.SQLite;
using System.IO;

namespace Dorvetec.Trinethra.SQLiteMigrations
{
    public class SQLiteStandInProviderServices : DbProviderServices
    {
        private readonly DbProviderServices inner;

        public SQLiteStandInProviderServices(DbProviderServices inner)
        {
            this.inner = inner;
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            return inner.CreateCommandDefinition(providerManifest, commandTree);
        }

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            return inner.GetProviderManifestToken(connection);
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return inner.GetProviderManifest(manifestToken);
        }

        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            return DbDatabaseExists(connection, commandTimeout, (Lazy<StoreItemCollection>)null);
        }

        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, Lazy<StoreItemCollection> storeItemCollection)
        {
            // Exists means a file with content, so a zero-length file, as CreateFile leaves it,
            // counts as no database.
            var file = FileOf(connection);
            return File.Exists(file) && new FileInfo(file).Length > 0;
        }

        protected override void DbCreateDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            // Only an empty file is made here and the store model is ignored, while SQL Server's
            // provider services also create the tables that model describes.
            var file = FileOf(connection);
            var folder = Path.GetDirectoryName(Path.GetFullPath(file));
            Directory.CreateDirectory(folder);
            if (!File.Exists(file))
            {
                SQLiteConnection.CreateFile(file);
            }
        }

        protected override void DbDeleteDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            SQLiteConnection.ClearAllPools();
            File.Delete(FileOf(connection));
        }

        private static string FileOf(DbConnection connection)
        {
            var builder = new SQLiteConnectionStringBuilder(connection.ConnectionString);
            return builder.DataSource;
        }
    }
}
