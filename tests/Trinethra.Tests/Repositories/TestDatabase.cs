/*
 * SQLiteFactAttribute marks tests that need SQLite's native library and skips them in any process
 * that is not x86-64. TestDatabase.Run gives each job name a folder under the temp directory and
 * writes an app.config there from the Config template. It then runs the job in a new application
 * domain built on that file, passing optional data in under "data" and returning the string the
 * job stored under "result".
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

namespace Trinethra.Tests.Repositories
{
    public sealed class SQLiteFactAttribute : FactAttribute
    {
        public SQLiteFactAttribute()
        {
            if (RuntimeInformation.ProcessArchitecture != Architecture.X64)
            {
                Skip = "needs the native SQLite.Interop library, served for x86-64 only";
            }
        }
    }

    /// <summary>
    /// Runs a job in an application domain of its own whose configuration file, like the program's App.config,
    /// chooses the SQLite stand-in and names the database file of the test.
    /// </summary>
    internal static class TestDatabase
    {
        /// <summary>
        /// {0} is filled with the database file and {1} with the images folder, both inside the
        /// job's folder.
        /// </summary>
        private const string Config = @"<?xml version=""1.0"" encoding=""utf-8""?>
<configuration>
  <configSections>
    <section name=""entityFramework"" type=""System.Data.Entity.Internal.ConfigFile.EntityFrameworkSection, EntityFramework"" />
  </configSections>
  <entityFramework codeConfigurationType=""Dorvetec.Trinethra.SQLiteMigrations.SQLiteDbConfiguration, SQLiteMigrations"" />
  <appSettings>
    <add key=""DB_ConnectionString"" value=""Data Source={0};Foreign Keys=True"" />
    <add key=""ImagePath"" value=""{1}"" />
  </appSettings>
  <connectionStrings>
    <add name=""TrinethraConnectionString"" providerName=""System.Data.SQLite"" connectionString="""" />
  </connectionStrings>
</configuration>";

        public static string Folder(string name)
        {
            return Path.Combine(Path.GetTempPath(), "trinethra-db-" + name);
        }

        public static string Run(string name, CrossAppDomainDelegate job, bool fresh = true, string data = null)
        {
            string folder = Folder(name);
            // With fresh set the folder is removed first, so the job meets an empty database;
            // fresh: false keeps the file so a later job sees an earlier one's rows.
            if (fresh && Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
            Directory.CreateDirectory(folder);
            string config = Path.Combine(folder, "app.config");
            File.WriteAllText(config, string.Format(Config, Path.Combine(folder, "trinethra.db"), Path.Combine(folder, "images")));
            // The domain stays loaded: unloading it with SQLite's native library in use brings Mono down.
            var domain = AppDomain.CreateDomain(name + Guid.NewGuid().ToString("N"), null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            domain.SetData("data", data);
            domain.DoCallBack(job);
            // The cast yields null when the job never called Result.
            return (string)domain.GetData("result");
        }
    }
}
