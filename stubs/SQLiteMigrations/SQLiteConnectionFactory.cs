// Stands in for EF6's SQL Server connection factory: contexts built without a named connection get a SQLite connection
// (an in-memory database until the context sets its own connection string).
using System.Data.Common;
using System.Data.Entity.Infrastructure;
using System.Data.SQLite;

namespace Dorvetec.Trinethra.SQLiteMigrations
{
    public class SQLiteConnectionFactory : IDbConnectionFactory
    {
        public DbConnection CreateConnection(string nameOrConnectionString)
        {
            return new SQLiteConnection(nameOrConnectionString.Contains("=") ? nameOrConnectionString : "Data Source=:memory:");
        }
    }
}
