/*
 * Holds two static, mutable, process-wide values: an access token and a configured flag.
 */
using Dorvetec.Trinethra.Dicm.Util;

namespace Dorvetec.Trinethra.Dicm.Persistance.Data
{
    public static class DataModel
    {
        public static string accessToken = null;
        public static bool isAppConfigured = false;
    }
}
