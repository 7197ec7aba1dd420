using System;
using Dorvetec.Trinethra.Loging;
using Microsoft.Win32;

namespace Dorvetec.Trinethra.Dicm.Util
{
    public static class RegistryUtil
    {
        private const string PRODUCT_KEY = @"SOFTWARE\AlriVan\Trinethra";
        private const string CONNECTION_STRING = "ConnectionString";

        /// <summary>
        /// The SQL Server connection string of the Trinethra database, as the installer writes it under the product's key.
        /// </summary>
        public static string ConnectionString
        {
            get
            {
                try
                {
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(PRODUCT_KEY))
                    {
                        return key?.GetValue(CONNECTION_STRING) as string;
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError("Error reading the database connection string from the registry", ex);
                    return null;
                }
            }
        }
    }
}
