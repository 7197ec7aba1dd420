/*
 * GetConfigValue returns an empty string for any key, and SetConfigValue returns true for any key
 * and value.
 */
using System;

namespace MWLMPPS
{
    public class DicomConfigRW
    {
        public DicomConfigRW()
        {
        }
        public string GetConfigValue(string configKeyname)
        {
            return string.Empty;
        }
        public Boolean SetConfigValue(string configKeyName, string configKeyValue)
        {
            return true;
        }


    }


}
