// Stands in for SQL Server under EF6: the code-based configuration that App.config names
// (<entityFramework codeConfigurationType="...">) to run the product's EF6 code on SQLite through System.Data.SQLite.
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Core.Common;
using System.Data.SQLite;
using System.Data.SQLite.EF6;

namespace Dorvetec.Trinethra.SQLiteMigrations
{
    public class SQLiteDbConfiguration : DbConfiguration
    {
        public const string InvariantName = "System.Data.SQLite";

        public SQLiteDbConfiguration()
        {
            var services = new SQLiteStandInProviderServices((DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
            SetProviderFactory(InvariantName, SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            SetProviderServices(InvariantName, services);
            SetProviderServices("System.Data.SQLite.EF6", services);
            SetMigrationSqlGenerator(InvariantName, () => new SQLiteMigrationSqlGenerator(services));
            SetDefaultConnectionFactory(new SQLiteConnectionFactory());
            SetProviderFactoryResolver(new FactoryResolver());
        }

        /// <summary>
        /// Names the factory of a SQLite connection, which the connection itself does not hand out.
        /// </summary>
        private class FactoryResolver : IDbProviderFactoryResolver
        {
            public DbProviderFactory ResolveProviderFactory(DbConnection connection)
            {
                if (connection is SQLiteConnection)
                {
                    return SQLiteFactory.Instance;
                }
                return DbProviderFactories.GetFactory(connection);
            }
        }
    }
}
