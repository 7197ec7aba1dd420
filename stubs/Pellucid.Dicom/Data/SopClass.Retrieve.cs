// Replacement for Pellucid.Dicom (ClearCanvas API shape): the storage and query/retrieve SOP classes.
namespace Pellucid.Dicom
{
    public partial class SopClass
    {
        /// <summary>
        /// The stub registers only these storage and query/retrieve classes in this file.
        /// ClearCanvas's SopClass defines every SOP class of the standard, each as a static field.
        /// </summary>
        public static readonly SopClass OphthalmicPhotography8BitImageStorage = Register("Ophthalmic Photography 8 Bit Image Storage", "1.2.840.10008.5.1.4.1.1.77.1.5.1");
        public static readonly SopClass PatientRootQueryRetrieveInformationModelFind = Register("Patient Root Query/Retrieve Information Model - FIND", "1.2.840.10008.5.1.4.1.2.1.1");
        public static readonly SopClass PatientRootQueryRetrieveInformationModelMove = Register("Patient Root Query/Retrieve Information Model - MOVE", "1.2.840.10008.5.1.4.1.2.1.2");
        public static readonly SopClass StudyRootQueryRetrieveInformationModelFind = Register("Study Root Query/Retrieve Information Model - FIND", "1.2.840.10008.5.1.4.1.2.2.1");
        public static readonly SopClass StudyRootQueryRetrieveInformationModelMove = Register("Study Root Query/Retrieve Information Model - MOVE", "1.2.840.10008.5.1.4.1.2.2.2");
        public static readonly SopClass ModalityWorklistInformationModelFind = Register("Modality Worklist Information Model - FIND", "1.2.840.10008.5.1.4.31");
    }
}
