// Replacement for Pellucid.Dicom.Iod.Iods (ClearCanvas API shape): the modality worklist query IOD and the modality
// performed procedure step IOD.
using Pellucid.Dicom.Iod.Modules;

namespace Pellucid.Dicom.Iod.Iods
{
    public class ModalityWorklistIod : IodBase
    {
        public ModalityWorklistIod()
        {
        }

        public ModalityWorklistIod(IDicomAttributeProvider dicomAttributeProvider)
            : base(dicomAttributeProvider)
        {
        }
    }

    public class ModalityPerformedProcedureStepIod : IodBase
    {
        public ModalityPerformedProcedureStepIod()
        {
        }

        public ModalityPerformedProcedureStepIod(IDicomAttributeProvider dicomAttributeProvider)
            : base(dicomAttributeProvider)
        {
        }

        public RadiationDoseModuleIod RadiationDose
        {
            get { return GetModuleIod<RadiationDoseModuleIod>(); }
        }

        /// <summary>Adds the character set as an empty (default repertoire) value.</summary>
        public static void SetCommonTags(IDicomAttributeProvider dicomAttributeProvider)
        {
            dicomAttributeProvider[DicomTags.SpecificCharacterSet].SetEmptyValue();
        }
    }
}
