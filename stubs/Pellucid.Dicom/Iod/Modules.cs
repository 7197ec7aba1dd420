// Replacement for Pellucid.Dicom.Iod.Modules (ClearCanvas API shape): modules of the modality worklist and MPPS IODs.
using System;
using Pellucid.Dicom.Iod.Macros;
using Pellucid.Dicom.Iod.Sequences;

namespace Pellucid.Dicom.Iod.Modules
{
    public class PatientIdentificationModuleIod : IodBase
    {
        public PatientIdentificationModuleIod()
        {
        }

        public PatientIdentificationModuleIod(IDicomAttributeProvider dicomAttributeProvider)
            : base(dicomAttributeProvider)
        {
        }

        public PersonName PatientsName
        {
            get { return new PersonName(GetText(DicomTags.PatientsName)); }
            set { SetText(DicomTags.PatientsName, value == null ? null : value.ToString()); }
        }

        public string PatientId
        {
            get { return GetText(DicomTags.PatientId); }
            set { SetText(DicomTags.PatientId, value); }
        }

        public DateTime? PatientsBirthDate
        {
            get { return GetDate(DicomTags.PatientsBirthDate); }
            set { SetDate(DicomTags.PatientsBirthDate, value); }
        }

        public PatientsSex PatientsSex
        {
            get
            {
                PatientsSex sex;
                return Enum.TryParse(GetText(DicomTags.PatientsSex), out sex) ? sex : PatientsSex.None;
            }
            set { SetText(DicomTags.PatientsSex, Code(value, "None")); }
        }

        public float PatientsWeight
        {
            get { return (float)DicomAttributeProvider[DicomTags.PatientsWeight].GetInt32(0, 0); }
            set { SetText(DicomTags.PatientsWeight, value.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
        }

        public string EthnicGroup
        {
            get { return GetText(DicomTags.EthnicGroup); }
            set { SetText(DicomTags.EthnicGroup, value); }
        }

        public string ConfidentialityConstraintOnPatientDataDescription
        {
            get { return GetText(DicomTags.ConfidentialityConstraintOnPatientDataDescription); }
            set { SetText(DicomTags.ConfidentialityConstraintOnPatientDataDescription, value); }
        }
    }

    public class PatientMedicalModule : IodBase
    {
        public PatientMedicalModule()
        {
        }

        public PatientMedicalModule(IDicomAttributeProvider dicomAttributeProvider)
            : base(dicomAttributeProvider)
        {
        }

        public string MedicalAlerts
        {
            get { return GetText(DicomTags.MedicalAlerts); }
            set { SetText(DicomTags.MedicalAlerts, value); }
        }

        public string Allergies
        {
            get { return GetText(DicomTags.Allergies); }
            set { SetText(DicomTags.Allergies, value); }
        }

        public string SpecialNeeds
        {
            get { return GetText(DicomTags.SpecialNeeds); }
            set { SetText(DicomTags.SpecialNeeds, value); }
        }

        public string PatientState
        {
            get { return GetText(DicomTags.PatientState); }
            set { SetText(DicomTags.PatientState, value); }
        }

        public PregnancyStatus PregnancyStatus
        {
            get { return (PregnancyStatus)DicomAttributeProvider[DicomTags.PregnancyStatus].GetInt32(0, 0); }
            set { SetText(DicomTags.PregnancyStatus, value == PregnancyStatus.None ? string.Empty : ((int)value).ToString()); }
        }
    }

    public class ImagingServiceRequestModule : IodBase
    {
        public ImagingServiceRequestModule()
        {
        }

        public ImagingServiceRequestModule(IDicomAttributeProvider dicomAttributeProvider)
            : base(dicomAttributeProvider)
        {
        }

        public string AccessionNumber
        {
            get { return GetText(DicomTags.AccessionNumber); }
            set { SetText(DicomTags.AccessionNumber, value); }
        }

        public string AdmissionId
        {
            get { return GetText(DicomTags.AdmissionId); }
            set { SetText(DicomTags.AdmissionId, value); }
        }

        public PersonName ReferringPhysiciansName
        {
            get { return new PersonName(GetText(DicomTags.ReferringPhysiciansName)); }
            set { SetText(DicomTags.ReferringPhysiciansName, value == null ? null : value.ToString()); }
        }

        public PersonName RequestingPhysician
        {
            get { return new PersonName(GetText(DicomTags.RequestingPhysician)); }
            set { SetText(DicomTags.RequestingPhysician, value == null ? null : value.ToString()); }
        }

        public string RequestingService
        {
            get { return GetText(DicomTags.RequestingService); }
            set { SetText(DicomTags.RequestingService, value); }
        }

        public string ImagingServiceRequestComments
        {
            get { return GetText(DicomTags.ImagingServiceRequestComments); }
            set { SetText(DicomTags.ImagingServiceRequestComments, value); }
        }
    }

    public class RequestedProcedureModuleIod : IodBase
    {
        public RequestedProcedureModuleIod()
        {
        }

        public RequestedProcedureModuleIod(IDicomAttributeProvider dicomAttributeProvider)
            : base(dicomAttributeProvider)
        {
        }

        public string RequestedProcedureId
        {
            get { return GetText(DicomTags.RequestedProcedureId); }
            set { SetText(DicomTags.RequestedProcedureId, value); }
        }

        public string RequestedProcedureDescription
        {
            get { return GetText(DicomTags.RequestedProcedureDescription); }
            set { SetText(DicomTags.RequestedProcedureDescription, value); }
        }

        public RequestedProcedurePriority RequestedProcedurePriority
        {
            get
            {
                RequestedProcedurePriority priority;
                return Enum.TryParse(GetText(DicomTags.RequestedProcedurePriority), true, out priority) ? priority : RequestedProcedurePriority.None;
            }
            set { SetText(DicomTags.RequestedProcedurePriority, Code(value, "None")); }
        }
    }

    public class ScheduledProcedureStepModuleIod : IodBase
    {
        public ScheduledProcedureStepModuleIod()
        {
        }

        public ScheduledProcedureStepModuleIod(IDicomAttributeProvider dicomAttributeProvider)
            : base(dicomAttributeProvider)
        {
        }

        public SequenceIodList<ScheduledProcedureStepSequenceIod> ScheduledProcedureStepSequenceList
        {
            get { return GetList<ScheduledProcedureStepSequenceIod>(DicomTags.ScheduledProcedureStepSequence); }
        }
    }

    /// <summary>
    /// This stub declares no attribute properties, unlike ClearCanvas, whose SopCommonModuleIod
    /// exposes attributes such as the SOP class UID and SOP instance UID.
    /// </summary>
    public class SopCommonModuleIod : IodBase
    {
        public SopCommonModuleIod()
        {
        }

        public SopCommonModuleIod(IDicomAttributeProvider dicomAttributeProvider)
            : base(dicomAttributeProvider)
        {
        }
    }

    /// <summary>Performed Procedure Step Relationship module of an MPPS.</summary>
    public class PerformedProcedureStepRelationshipModuleIod : IodBase
    {
        public PerformedProcedureStepRelationshipModuleIod()
        {
        }

        public PerformedProcedureStepRelationshipModuleIod(IDicomAttributeProvider dicomAttributeProvider)
            : base(dicomAttributeProvider)
        {
        }

        public PersonName PatientsName
        {
            get { return new PersonName(GetText(DicomTags.PatientsName)); }
            set { SetText(DicomTags.PatientsName, value == null ? null : value.ToString()); }
        }

        public string PatientId
        {
            get { return GetText(DicomTags.PatientId); }
            set { SetText(DicomTags.PatientId, value); }
        }

        public DateTime? PatientsBirthDate
        {
            get { return GetDate(DicomTags.PatientsBirthDate); }
            set { SetDate(DicomTags.PatientsBirthDate, value); }
        }

        public string PatientsSex
        {
            get { return GetText(DicomTags.PatientsSex); }
            set { SetText(DicomTags.PatientsSex, value); }
        }

        public SequenceIodList<ReferencedInstanceSequenceIod> ReferencedPatientSequenceList
        {
            get { return GetList<ReferencedInstanceSequenceIod>(DicomTags.ReferencedPatientSequence); }
        }
    }

    /// <summary>Performed Procedure Step Information module of an MPPS.</summary>
    public class PerformedProcedureStepInformationModuleIod : IodBase
    {
        public PerformedProcedureStepInformationModuleIod()
        {
        }

        public PerformedProcedureStepInformationModuleIod(IDicomAttributeProvider dicomAttributeProvider)
            : base(dicomAttributeProvider)
        {
        }

        public string PerformedProcedureStepId
        {
            get { return GetText(DicomTags.PerformedProcedureStepId); }
            set { SetText(DicomTags.PerformedProcedureStepId, value); }
        }

        public string PerformedStationAeTitle
        {
            get { return GetText(DicomTags.PerformedStationAeTitle); }
            set { SetText(DicomTags.PerformedStationAeTitle, value); }
        }

        public string PerformedStationName
        {
            get { return GetText(DicomTags.PerformedStationName); }
            set { SetText(DicomTags.PerformedStationName, value); }
        }

        public string PerformedLocation
        {
            get { return GetText(DicomTags.PerformedLocation); }
            set { SetText(DicomTags.PerformedLocation, value); }
        }

        public DateTime? PerformedProcedureStepStartDate
        {
            get { return GetDate(DicomTags.PerformedProcedureStepStartDate); }
            set { SetDate(DicomTags.PerformedProcedureStepStartDate, value); }
        }

        public DateTime? PerformedProcedureStepStartTime
        {
            get { return GetDate(DicomTags.PerformedProcedureStepStartTime); }
            set { SetDate(DicomTags.PerformedProcedureStepStartTime, value); }
        }

        public string PerformedProcedureStepDescription
        {
            get { return GetText(DicomTags.PerformedProcedureStepDescription); }
            set { SetText(DicomTags.PerformedProcedureStepDescription, value); }
        }

        public string PerformedProcedureTypeDescription
        {
            get { return GetText(DicomTags.PerformedProcedureTypeDescription); }
            set { SetText(DicomTags.PerformedProcedureTypeDescription, value); }
        }

        public SequenceIodList<CodeSequenceMacro> ProcedureCodeSequenceList
        {
            get { return GetList<CodeSequenceMacro>(DicomTags.ProcedureCodeSequence); }
        }
    }

    /// <summary>Image Acquisition Results module of an MPPS.</summary>
    public class ImageAcquisitionResultsModuleIod : IodBase
    {
        public ImageAcquisitionResultsModuleIod()
        {
        }

        public ImageAcquisitionResultsModuleIod(IDicomAttributeProvider dicomAttributeProvider)
            : base(dicomAttributeProvider)
        {
        }

        public string Modality
        {
            get { return GetText(DicomTags.Modality); }
            set { SetText(DicomTags.Modality, value); }
        }

        public string StudyId
        {
            get { return GetText(DicomTags.StudyId); }
            set { SetText(DicomTags.StudyId, value); }
        }

        public string ReferringPhysicianName
        {
            get { return GetText(DicomTags.ReferringPhysiciansName); }
            set { SetText(DicomTags.ReferringPhysiciansName, value); }
        }

        public SequenceIodList<CodeSequenceMacro> PerformedProtocolCodeSequenceList
        {
            get { return GetList<CodeSequenceMacro>(DicomTags.PerformedProtocolCodeSequence); }
        }
    }

    /// <summary>Radiation Dose module of an MPPS.</summary>
    public class RadiationDoseModuleIod : IodBase
    {
        public RadiationDoseModuleIod()
        {
        }

        public RadiationDoseModuleIod(IDicomAttributeProvider dicomAttributeProvider)
            : base(dicomAttributeProvider)
        {
        }
    }
}
