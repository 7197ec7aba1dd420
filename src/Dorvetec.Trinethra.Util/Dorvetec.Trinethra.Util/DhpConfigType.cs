namespace Dorvetec.Trinethra.Util
{
    /// <summary>
    /// Kind of a network configuration row, under the names the settings repository uses: the same values as
    /// <see cref="NetworkConfigurationType"/>.
    /// </summary>
    public enum DhpConfigType
    {
        DicomWorklist = NetworkConfigurationType.WORKLIST_SCU,
        DicomStore = NetworkConfigurationType.STORAGE_SCU,
        DicomPrint = NetworkConfigurationType.PRINT_SCU,
        DhpSettings = NetworkConfigurationType.DHP
    }
}
