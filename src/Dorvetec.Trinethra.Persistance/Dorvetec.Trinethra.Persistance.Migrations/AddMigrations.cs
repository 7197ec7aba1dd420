/*
 * Applies Entity Framework code-first migrations to the Trinethra database and rewrites the
 * "TrinethraConnectionString" entry in the executable's config file around that work.
 * ApplyDatabaseMigrations points a migrations configuration at the context's own connection, then
 * takes one of three paths: create a missing database, migrate an existing one to the latest
 * migration, or migrate it to a named migration. On any failure it stores the
 * LicenseKeyGenerator.Encrypt value, scripts the pending update and rethrows with that script
 * appended. ProviderName and UpdateCS_InConfigFile both read the same connection string entry.
 */
using Dorvetec.Trinethra.Com;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Util;
using System;
using System.Configuration;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Data.SqlClient;

namespace Dorvetec.Trinethra.Persistance.Migrations
{
    public static class AddMigrations
    {
        /// <summary>
        /// An empty migrationName means migrate to the latest migration, otherwise it names the
        /// target migration; it is ignored when the database does not exist yet.
        /// </summary>
        public static void ApplyDatabaseMigrations(string migrationName = "")
        {
            Persistance.Migrations.Configuration configuration = new Persistance.Migrations.Configuration();
            configuration.ContextType = typeof(TrinethraDbContext);
            DbMigrationsConfiguration dbMigrationsConfiguration = configuration;

            using (TrinethraDbContext con = new TrinethraDbContext())
            {
                try
                {
                    var database = con.Database;
                    // DbConnectionInfo needs an explicit provider invariant name alongside the
                    // connection string, supplied by ProviderName.
                    dbMigrationsConfiguration.TargetDatabase = new DbConnectionInfo(database.Connection.ConnectionString, ProviderName());
                    var migrator = new DbMigrator(dbMigrationsConfiguration);

                    // For a new database the config entry is first set to the plain ImageUtil
                    // value, the migrations run in two steps, and the entry is then overwritten
                    // with the Encrypt result of that same value.
                    if (!database.Exists())
                    {
                        
                        UpdateCS_InConfigFile(ImageUtil.GetDB_ConnectionString(ApplicationData.ProductCode));
                        
                        migrator.Update("Inital");
                        // This is set between the two Update calls, so the first call runs with
                        // whatever SkipInitial already held; the other branches set it before
                        // their only call.
                        Inital.SkipInitial = true;
                        migrator.Update();

                        UpdateCS_InConfigFile(LicenseKeyGenerator.Encrypt(ImageUtil.GetDB_ConnectionString(ApplicationData.ProductCode)));
                    }
                    else if (string.IsNullOrEmpty(migrationName))
                    {
                        Inital.SkipInitial = true;
                        migrator.Update();
                    }
                    else
                    {
                        Inital.SkipInitial = true;
                        migrator.Update(migrationName);
                    }
                }
                catch (AutomaticDataLossException automaticDataLossException)
                {
                    Logger.LogInfo("AutomaticDataLossException execption: " + automaticDataLossException.Message.ToString());
                    UpdateCS_InConfigFile(LicenseKeyGenerator.Encrypt(ImageUtil.GetDB_ConnectionString(ApplicationData.ProductCode)));
                    // Allowing data loss on the same configuration lets the scripting decorator
                    // build the script instead of failing on the same check again.
                    dbMigrationsConfiguration.AutomaticMigrationDataLossAllowed = true;
                    MigratorScriptingDecorator migratorScriptingDecorator = new MigratorScriptingDecorator(new DbMigrator(dbMigrationsConfiguration));
                    // With null source and target, ScriptUpdate scripts from the database's
                    // current state to the latest migration, and that SQL becomes part of the new
                    // exception's message.
                    string script = migratorScriptingDecorator.ScriptUpdate(null, null);
                    throw new Exception(automaticDataLossException.Message + " : " + script);
                }
                catch (System.Exception ex)
                {
                    Logger.LogInfo("Execption: " + ex.Message.ToString());
                    UpdateCS_InConfigFile(LicenseKeyGenerator.Encrypt(ImageUtil.GetDB_ConnectionString(ApplicationData.ProductCode)));
                    // AutomaticMigrationDataLossAllowed is left unchanged here, so the scripting
                    // call can throw, and that exception then replaces the original one.
                    MigratorScriptingDecorator migratorScriptingDecorator = new MigratorScriptingDecorator(new DbMigrator(dbMigrationsConfiguration));
                    string script = migratorScriptingDecorator.ScriptUpdate(null, null);
                    throw new Exception(ex.Message + " : " + script);
                }
            }
        }

        private static string ProviderName()
        {
            // The null-conditional covers a missing entry; a missing or empty provider falls back
            // to "System.Data.SqlClient".
            string provider = ConfigurationManager.ConnectionStrings["TrinethraConnectionString"]?.ProviderName;
            return string.IsNullOrEmpty(provider) ? "System.Data.SqlClient" : provider;
        }

        /// <summary>
        /// Writes only when the entry already exists; any failure is logged and swallowed, so the
        /// caller carries on with the old value.
        /// </summary>
        private static void UpdateCS_InConfigFile(string newCS)
        {
            try
            {
                string newConnectionString = newCS;
                System.Configuration.Configuration configurationFile = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var connectionStringsSection = configurationFile.ConnectionStrings.ConnectionStrings;

                if (connectionStringsSection["TrinethraConnectionString"] != null)
                {
                    connectionStringsSection["TrinethraConnectionString"].ConnectionString = newConnectionString;
                    configurationFile.Save(ConfigurationSaveMode.Modified);
                    // Refreshing the section makes later ConfigurationManager reads in this
                    // process return the saved value instead of the cached one.
                    ConfigurationManager.RefreshSection("connectionStrings");
                }
            }
            catch (Exception exe)
            {
                Logger.LogError("Modifying DB connection string while creating new DB", exe);
            }
        }
    }
}
