/*
 * Plain settings holder for one network configuration: an enable switch, an address with user name
 * and password, and two boolean options.
 */
namespace Dorvetec.Trinethra.Dicm.Persistance.Data
{
    public class DhpConfigurationModel
    {
        public int NetworkConfigurationID { get; set; }
        public bool EnableDHP { get; set; }
        public string Address { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool LinkDicomeStoreUpload { get; set; }
        public bool PurgeData { get; set; }
    }
}
