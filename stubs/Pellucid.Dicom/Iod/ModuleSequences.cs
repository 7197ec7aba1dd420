// Replacement for Pellucid.Dicom.Iod (ClearCanvas API shape): the sequence item types the image module structures
// name. Each wraps one sequence item; the file writer adds the items of the ones it is given.
namespace Pellucid.Dicom.Iod.Sequences
{
    public abstract class ModuleSequenceItem : SequenceIodBase
    {
        protected string Get(uint tag)
        {
            return DicomSequenceItem[tag].GetString(0, string.Empty);
        }

        protected void Set(uint tag, string value)
        {
            DicomSequenceItem[tag].SetStringValue(value);
        }
    }

    /// <summary>
    /// The item types from here to the end of this namespace have empty bodies with no attribute
    /// properties, so their items can only be read or filled through DicomSequenceItem; in the
    /// library, sequence item classes of these names offer typed properties for their attributes.
    /// </summary>
    public class AcquisitionContextSequenceIod : ModuleSequenceItem
    {
    }

    public class StudiesContainingOtherReferencedInstancesSequenceIod : ModuleSequenceItem
    {
    }

    public class ReferencedSeriesSequenceIod : ModuleSequenceItem
    {
    }

    public class EnhancedContrastBolusSequenceIod : ModuleSequenceItem
    {
    }

    public class DerivationCodeSequence : ModuleSequenceItem
    {
    }

    public class SourceImageSequence : ModuleSequenceItem
    {
    }

    public class ReferenceWaveformSequence : ModuleSequenceItem
    {
    }

    public class PerformingPhysicianIdentificationSequenceIod : ModuleSequenceItem
    {
    }

    public class OperatorIdentificationSequenceIod : ModuleSequenceItem
    {
    }

    public class RelatedSeriesSequence : ModuleSequenceItem
    {
    }

    public class ReferringPhysicianIdentificationSequenceIod : ModuleSequenceItem
    {
    }

    public class PhysicianofRecordIdentificationSequenceIod : ModuleSequenceItem
    {
    }

    public class PhysicianReadingStudyIdentificationSequenceIod : ModuleSequenceItem
    {
    }

    public class ReferencedStudySequenceIod : ModuleSequenceItem
    {
    }

    public class ProcedureCodeSequenceIod : ModuleSequenceItem
    {
    }

    public class SharedFunctionalGroupsSequence : ModuleSequenceItem
    {
    }

    public class PerframeFunctionalGroupsSequence : ModuleSequenceItem
    {
    }

    public class RelativeImagePositionCodeSequenceIod : ModuleSequenceItem
    {
    }

    public class AnatomicRegionSequenceIod : ModuleSequenceItem
    {
    }

    public class AcquisitionDeviceTypeCodeSequenceIod : ModuleSequenceItem
    {
    }

    public class IlluminationTypeCodeSequenceIod : ModuleSequenceItem
    {
    }

    public class LightPathFilterTypeStackCodeSequenceIod : ModuleSequenceItem
    {
    }

    public class ImagePathFilterTypeStackCodeSequenceIod : ModuleSequenceItem
    {
    }

    public class LensesCodeSequenceIod : ModuleSequenceItem
    {
    }

    public class ChannelDescriptionCodeSequenceIod : ModuleSequenceItem
    {
    }

    public class PatientEyeMovementCommandCodeSequenceIod : ModuleSequenceItem
    {
    }

    public class RefractiveStateSequenceIod : ModuleSequenceItem
    {
    }

    public class MydriaticAgentSequenceIod : ModuleSequenceItem
    {
    }

    public class OpticalPathSequenceIod : ModuleSequenceItem
    {
    }

    public class ReferencedPatientSequence : ModuleSequenceItem
    {
    }

    public class AdmittingDiagnosesCodeSequence : ModuleSequenceItem
    {
    }

    public class CodingSchemeIdentificationSequenceIod : ModuleSequenceItem
    {
    }

    public class ContributingEquipmentSequenceIod : ModuleSequenceItem
    {
    }

    public class EncryptedAttributesSequenceIod : ModuleSequenceItem
    {
    }

    public class Hl7StructuredDocumentReferenceSequenceIod : ModuleSequenceItem
    {
    }

}

namespace Pellucid.Dicom.Iod.Modules
{
    /// <summary>The image pixel macro (an icon image).</summary>
    public class ImagePixelMacroIod : Sequences.ModuleSequenceItem
    {
    }
}

namespace Pellucid.Dicom.Iod.Sequences.PellucidSequences
{
    public class ReferenceImageSequence : ModuleSequenceItem
    {
        public string ReferencedSopClassUid
        {
            get { return Get(DicomTags.ReferencedSopClassUid); }
            set { Set(DicomTags.ReferencedSopClassUid, value); }
        }
    }

    public class MultiplexedAudioChannelsDescriptionCodeSequenceIod : ModuleSequenceItem
    {
        /// <summary>
        /// In this stub these two are plain auto-properties, so their values stay in the object and
        /// never reach the sequence item or any file written from it, unlike the library, whose IOD
        /// properties read and write the item's attributes.
        /// </summary>
        public string ChannelIdentificationCode { get; set; }

        public string ChannelMode { get; set; }
    }

    public class DeviceSequenceIod : ModuleSequenceItem
    {
        public string Manufacturer
        {
            get { return Get(DicomTags.Manufacturer); }
            set { Set(DicomTags.Manufacturer, value); }
        }

        public string ManufacturersModelName
        {
            get { return Get(DicomTags.ManufacturersModelName); }
            set { Set(DicomTags.ManufacturersModelName, value); }
        }

        public string DeviceSerialNumber
        {
            get { return Get(DicomTags.DeviceSerialNumber); }
            set { Set(DicomTags.DeviceSerialNumber, value); }
        }

        public string DeviceId
        {
            get { return Get(DicomTags.DeviceId); }
            set { Set(DicomTags.DeviceId, value); }
        }

        public string DeviceLength
        {
            get { return Get(DicomTags.DeviceLength); }
            set { Set(DicomTags.DeviceLength, value); }
        }

        public string DeviceDiameter
        {
            get { return Get(DicomTags.DeviceDiameter); }
            set { Set(DicomTags.DeviceDiameter, value); }
        }

        public string DeviceDiameterUnits
        {
            get { return Get(DicomTags.DeviceDiameterUnits); }
            set { Set(DicomTags.DeviceDiameterUnits, value); }
        }

        public string DeviceVolume
        {
            get { return Get(DicomTags.DeviceVolume); }
            set { Set(DicomTags.DeviceVolume, value); }
        }

        public string IntermarkerDistance
        {
            get { return Get(DicomTags.IntermarkerDistance); }
            set { Set(DicomTags.IntermarkerDistance, value); }
        }

        public string DeviceDescription
        {
            get { return Get(DicomTags.DeviceDescription); }
            set { Set(DicomTags.DeviceDescription, value); }
        }
    }
}
