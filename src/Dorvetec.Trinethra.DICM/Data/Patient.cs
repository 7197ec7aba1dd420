namespace Dorvetec.Trinethra.DICM.Data
{
    /// <summary>
    /// The patient a DICOM repository reads and saves.
    /// </summary>
    public class Patient
    {
    }
}
