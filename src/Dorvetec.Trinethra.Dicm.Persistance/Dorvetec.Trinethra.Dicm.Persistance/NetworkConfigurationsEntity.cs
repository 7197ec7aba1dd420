/*
 * Key/value row of network settings. DbManager reads ConfigurationValue by ConfigurationType,
 * using 1 in GetDicomStoreSettings and 3 in GetDhpSettings.
 */
using System;

namespace Dorvetec.Trinethra.Dicm.Persistance
{
    public partial class NetworkConfigurationsEntity
    {
        public int NetworkConfigurationID { get; set; }
        public string ConfigurationValue { get; set; }
        public int ConfigurationType { get; set; }
        public System.DateTime DateCreated { get; set; }
        public System.DateTime DateUpdated { get; set; }
    }
}
