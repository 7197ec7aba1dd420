// Replacement for Pellucid.Dicom.Iod.Sequences (ClearCanvas API shape): sequence items of the worklist and MPPS IODs.
using System;
using Pellucid.Dicom.Iod.Macros;

namespace Pellucid.Dicom.Iod.Sequences
{
    public enum ScheduledProcedureStepStatus
    {
        None,
        Scheduled,
        Arrived,
        Ready,
        Started,
        Departed
    }

    public enum RadiationMode
    {
        None,
        Cont,
        Pulsed
    }

    /// <summary>
    /// Only one film size is listed in this stub, while DICOM defines many Film Size ID values and
    /// the ClearCanvas enum carries them.
    /// </summary>
    public enum FilmSize
    {
        None,
        _8in10in
    }

    /// <summary>
    /// Only Paper is listed here, while the ClearCanvas enum also has the film medium types DICOM
    /// defines.
    /// </summary>
    public enum MediumType
    {
        None,
        Paper
    }

    /// <summary>Scheduled Procedure Step Sequence item (0040,0100).</summary>
    public class ScheduledProcedureStepSequenceIod : SequenceIodBase
    {
        public ScheduledProcedureStepSequenceIod()
        {
        }

        public ScheduledProcedureStepSequenceIod(DicomSequenceItem dicomSequenceItem)
            : base(dicomSequenceItem)
        {
        }

        public string ScheduledStationAeTitle
        {
            get { return GetText(DicomTags.ScheduledStationAeTitle); }
            set { SetText(DicomTags.ScheduledStationAeTitle, value); }
        }

        public string Modality
        {
            get { return GetText(DicomTags.Modality); }
            set { SetText(DicomTags.Modality, value); }
        }

        public PersonName ScheduledPerformingPhysiciansName
        {
            get { return new PersonName(GetText(DicomTags.ScheduledPerformingPhysicianName)); }
            set { SetText(DicomTags.ScheduledPerformingPhysicianName, value == null ? null : value.ToString()); }
        }

        public string ScheduledProcedureStepDescription
        {
            get { return GetText(DicomTags.ScheduledProcedureStepDescription); }
            set { SetText(DicomTags.ScheduledProcedureStepDescription, value); }
        }

        public string ScheduledProcedureStepId
        {
            get { return GetText(DicomTags.ScheduledProcedureStepId); }
            set { SetText(DicomTags.ScheduledProcedureStepId, value); }
        }

        public string ScheduledStationName
        {
            get { return GetText(DicomTags.ScheduledStationName); }
            set { SetText(DicomTags.ScheduledStationName, value); }
        }

        public string ScheduledProcedureStepLocation
        {
            get { return GetText(DicomTags.ScheduledProcedureStepLocation); }
            set { SetText(DicomTags.ScheduledProcedureStepLocation, value); }
        }

        public string PreMedication
        {
            get { return GetText(DicomTags.PreMedication); }
            set { SetText(DicomTags.PreMedication, value); }
        }

        public string RequestedContrastAgent
        {
            get { return GetText(DicomTags.RequestedContrastAgent); }
            set { SetText(DicomTags.RequestedContrastAgent, value); }
        }

        public ScheduledProcedureStepStatus ScheduledProcedureStepStatus
        {
            get
            {
                ScheduledProcedureStepStatus status;
                return Enum.TryParse(GetText(DicomTags.ScheduledProcedureStepStatus), true, out status) ? status : ScheduledProcedureStepStatus.None;
            }
            set { SetText(DicomTags.ScheduledProcedureStepStatus, Code(value, "None")); }
        }
    }

    /// <summary>Scheduled Step Attributes Sequence item (0040,0270) of an MPPS.</summary>
    public class ScheduledStepAttributesSequenceIod : SequenceIodBase
    {
        public ScheduledStepAttributesSequenceIod()
        {
        }

        public ScheduledStepAttributesSequenceIod(DicomSequenceItem dicomSequenceItem)
            : base(dicomSequenceItem)
        {
        }

        public string StudyInstanceUid
        {
            get { return GetText(DicomTags.StudyInstanceUid); }
            set { SetText(DicomTags.StudyInstanceUid, value); }
        }

        public SequenceIodList<ReferencedInstanceSequenceIod> ReferencedStudySequenceList
        {
            get { return GetList<ReferencedInstanceSequenceIod>(DicomTags.ReferencedStudySequence); }
        }

        public string AccessionNumber
        {
            get { return GetText(DicomTags.AccessionNumber); }
            set { SetText(DicomTags.AccessionNumber, value); }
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

        public string ScheduledProcedureStepId
        {
            get { return GetText(DicomTags.ScheduledProcedureStepId); }
            set { SetText(DicomTags.ScheduledProcedureStepId, value); }
        }

        public string ScheduledProcedureStepDescription
        {
            get { return GetText(DicomTags.ScheduledProcedureStepDescription); }
            set { SetText(DicomTags.ScheduledProcedureStepDescription, value); }
        }

        public SequenceIodList<CodeSequenceMacro> ScheduledProtocolCodeSequence
        {
            get { return GetList<CodeSequenceMacro>(DicomTags.ScheduledProtocolCodeSequence); }
        }
    }

    /// <summary>A reference to a SOP instance (class and instance UID).</summary>
    public class ReferencedInstanceSequenceIod : SequenceIodBase
    {
        public ReferencedInstanceSequenceIod()
        {
        }

        public ReferencedInstanceSequenceIod(DicomSequenceItem dicomSequenceItem)
            : base(dicomSequenceItem)
        {
        }

        public string ReferencedSopClassUid
        {
            get { return GetText(DicomTags.ReferencedSopClassUid); }
            set { SetText(DicomTags.ReferencedSopClassUid, value); }
        }

        public string ReferencedSopInstanceUid
        {
            get { return GetText(DicomTags.ReferencedSopInstanceUid); }
            set { SetText(DicomTags.ReferencedSopInstanceUid, value); }
        }
    }

    /// <summary>Performed Series Sequence item (0040,0340) of an MPPS.</summary>
    public class PerformedSeriesSequenceIod : SequenceIodBase
    {
        public PerformedSeriesSequenceIod()
        {
        }

        public PerformedSeriesSequenceIod(DicomSequenceItem dicomSequenceItem)
            : base(dicomSequenceItem)
        {
        }

        public PersonName PerformingPhysiciansName
        {
            get { return new PersonName(GetText(DicomTags.PerformingPhysiciansName)); }
            set { SetText(DicomTags.PerformingPhysiciansName, value == null ? null : value.ToString()); }
        }

        public PersonName OperatorsName
        {
            get { return new PersonName(GetText(DicomTags.OperatorsName)); }
            set { SetText(DicomTags.OperatorsName, value == null ? null : value.ToString()); }
        }

        public string ProtocolName
        {
            get { return GetText(DicomTags.ProtocolName); }
            set { SetText(DicomTags.ProtocolName, value); }
        }

        public string SeriesInstanceUid
        {
            get { return GetText(DicomTags.SeriesInstanceUid); }
            set { SetText(DicomTags.SeriesInstanceUid, value); }
        }

        public string SeriesDescription
        {
            get { return GetText(DicomTags.SeriesDescription); }
            set { SetText(DicomTags.SeriesDescription, value); }
        }

        public string RetrieveAeTitle
        {
            get { return GetText(DicomTags.RetrieveAeTitle); }
            set { SetText(DicomTags.RetrieveAeTitle, value); }
        }

        public SequenceIodList<ReferencedInstanceSequenceIod> ReferencedImageSequenceList
        {
            get { return GetList<ReferencedInstanceSequenceIod>(DicomTags.ReferencedImageSequence); }
        }

        public SequenceIodList<ReferencedInstanceSequenceIod> ReferencedNonImageCompositeSopInstanceSequenceList
        {
            get { return GetList<ReferencedInstanceSequenceIod>(DicomTags.ReferencedNonImageCompositeSopInstanceSequence); }
        }
    }

    /// <summary>Exposure Dose Sequence item (0040,030E).</summary>
    public class ExposureDoseSequenceIod : SequenceIodBase
    {
        /// <summary>
        /// Unlike the ClearCanvas class, this stub has no constructor taking a DicomSequenceItem,
        /// so an item can only start empty.
        /// </summary>
        public string FilterType
        {
            get { return GetText(0x00181160); }
            set { SetText(0x00181160, value); }
        }

        public string FilterMaterial
        {
            get { return GetText(0x00187050); }
            set { SetText(0x00187050, value); }
        }

        public RadiationMode RadiationMode
        {
            // This always gives None in this stub, whatever the item holds; the ClearCanvas getter
            // reads Radiation Mode (0018,115A) back and parses it.
            get { return RadiationMode.None; }
            set { SetText(0x0018115A, Code(value, "None")); }
        }
    }

    /// <summary>Quantity Sequence item (0040,0293).</summary>
    public class QuantitySequenceIod : SequenceIodBase
    {
    }

    /// <summary>Billing Supplies and Devices Sequence item (0040,0324).</summary>
    public class BillingSuppliesAndDevicesSequenceIod : SequenceIodBase
    {
        public SequenceIodList<QuantitySequenceIod> QuantitySequenceList
        {
            get { return GetList<QuantitySequenceIod>(0x00400293); }
        }
    }

    /// <summary>Film Consumption Sequence item (0040,0321).</summary>
    public class FilmConsumptionSequenceIod : SequenceIodBase
    {
        public FilmSize FilmSizeId
        {
            // This always gives None here, while the ClearCanvas getter parses Film Size ID
            // (2010,0050) back from the item; its setter writes the DICOM code for each size,
            // where this one writes 8INX10IN or an empty value.
            get { return FilmSize.None; }
            set { SetText(0x20100050, value == FilmSize._8in10in ? "8INX10IN" : string.Empty); }
        }

        public MediumType MediumType
        {
            // This always gives None here, while the ClearCanvas getter reads Medium Type
            // (2000,0030) back from the item.
            get { return MediumType.None; }
            set { SetText(0x20000030, Code(value, "None")); }
        }
    }
}
