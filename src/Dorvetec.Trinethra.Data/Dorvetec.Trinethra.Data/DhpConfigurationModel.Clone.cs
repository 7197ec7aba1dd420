namespace Dorvetec.Trinethra.Data
{
    public partial class DhpConfigurationModel
    {
        /// <summary>
        /// A copy of the settings, kept to restore them when an edit is cancelled.
        /// </summary>
        public DhpConfigurationModel Clone()
        {
            return (DhpConfigurationModel)MemberwiseClone();
        }
    }
}
