using Pellucid.Dicom.Iod.Iods;

namespace Pellucid.Query_Retrieve.Pellucid
{
    /// <summary>A study level C-FIND response filled from the study list file.</summary>
    public class Pellucid_StudyQueryIod : StudyQueryIod
    {
    }

    /// <summary>A patient level C-FIND response filled from the study list file.</summary>
    public class Pellucid_PatientQueryIod : PatientQueryIod
    {
    }
}
