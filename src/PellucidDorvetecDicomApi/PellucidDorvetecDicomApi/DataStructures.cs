/*
 * Plain value containers that group DICOM attribute values module by module, plus two small enums
 * for a data width and a read or write direction. No type here has methods, so nothing fills,
 * parses or checks these values. Because every type other than the enums is a struct, assigning
 * one copies its fields, but the strings, arrays and sequence objects inside are references and
 * stay shared between copies. A default instance has null references, zero numbers and
 * DateTime.MinValue dates, so an unset field looks the same as a real zero or a real date.
 */
using System;
using Pellucid.Dicom.Common;
using Pellucid.Dicom.Iod;
using Pellucid.Dicom.Iod.Modules;
using Pellucid.Dicom.Iod.Sequences;
using Pellucid.Dicom.Iod.Sequences.PellucidSequences;

namespace PellucidDorvetecDicomApi
{
    /// <summary>
    /// Its two members take the values 0 and 1 in declaration order, so a default or
    /// zero-initialised field of this type reads as DATA_BYTE.
    /// </summary>
    public enum DicomModuleDataType
    {
        DATA_BYTE,
        DATA_USHORT
    }

    /// <summary>
    /// Read and Write are aliases, not new values: Read equals MODULE_READ (0) and Write equals
    /// MODULE_WRITE (1). Either spelling compares equal, a switch may label only one of each pair,
    /// and ToString on such a value may return either name.
    /// </summary>
    public enum DicomModuleReadWrite
    {
        MODULE_READ,
        MODULE_WRITE,
        Read = MODULE_READ,
        Write = MODULE_WRITE
    }

    /// <summary>
    /// Holds the two UIDs as raw strings with no format or length check, and a default instance has
    /// both as null.
    /// </summary>
    public struct MediaStorageStructure
    {
        public string MediaStorageSopClassUid;
        public string MediaStorageSopInstanceUid;
    }

    /// <summary>
    /// A person name is split into three separate strings. Structs such as PatientModuleInfo and
    /// GeneralSeriesModuleInfo embed it by value, so copying the outer struct copies these three
    /// references as well.
    /// </summary>
    public struct Name
    {
        public string FirstName;
        public string MiddleName;
        public string LastName;
    }

    public struct AcquisitionContextModuleInfo
    {
        public AcquisitionContextSequenceIod AcquisitionContextSequence;
        public string AcquisitionContextDescription;
    }

    /// <summary>
    /// Most timing values are kept as strings, so whatever text is stored passes through without
    /// being parsed into numbers. Only the playback sequencing is numeric, and its default of 0
    /// can't be told apart from an explicit 0.
    /// </summary>
    public struct CineModuleInfo
    {
        public ushort PreferredPlaybackSequencing;
        public string FrameTime;
        public string FrameTimeVector;
        public string StartTrim;
        public string StopTrim;
        public string RecommendedDisplayFrameRate;
        public string CineRate;
        public string FrameDelay;
        public string ImageTriggerDelay;
        public string EffectiveDuration;
        public string ActualFrameDuration;
        public MultiplexedAudioChannelsDescriptionCodeSequenceIod
            MultiplexedAudioChannelsDescriptionCodeSequence;
    }

    public struct CommonInstanceReferenceModuleInfo
    {
        public StudiesContainingOtherReferencedInstancesSequenceIod
            StudiesContainingOtherReferencedInstancesSequence;
        public ReferencedSeriesSequenceIod ReferencedSeriesSequence;
    }

    public struct DeviceModuleInfo
    {
        public DeviceSequenceIod DeviceSequence;
    }

    public struct EnhancedContrastBolusModuleInfo
    {
        public EnhancedContrastBolusSequenceIod EnhancedContrastBolusSequence;
    }

    public struct GeneralEquipmentModuleInfo
    {
        public string Manufacturer;
        public string InstitutionName;
        public string InstitutionAddress;
        public string StationName;
        public string InstitutionalDepartmentName;
        public string ManufacturersModelName;
        public string DeviceSerialNumber;
        public string SoftwareVersion;
        public string SpatialResolution;
        /// <summary>
        /// Date and time of the last calibration sit in two separate DateTime fields, and each
        /// DateTime carries both a date and a time part. Nothing here keeps the two fields in step.
        /// </summary>
        public DateTime DateofLastCalibration;
        public DateTime TimeofLastCalibration;
        public string PixelPaddingValue;
    }

    public struct GeneralImageModuleInfo
    {
        /// <summary>
        /// InstanceNumber is an int here, while OphthalmicPhotographyImageModuleInfo and
        /// SOPCommonModuleInfo hold an InstanceNumber as a string, so moving the value between
        /// these structs needs a conversion.
        /// </summary>
        public int InstanceNumber;
        public string PatientOrientation;
        public DateTime ContentDate;
        public DateTime ContentTime;
        public string ImageType;
        public int AcquisitionNumber;
        public DateTime AcquisitionDate;
        public DateTime AcquisitionTime;
        /// <summary>
        /// This combined value is a third field beside the separate AcquisitionDate and
        /// AcquisitionTime. The three are independent and may disagree.
        /// </summary>
        public DateTime AcquisitionDatetime;
        public ReferenceImageSequence ReferencedImageSequenceIod;
        public string DerivationDescription;
        public DerivationCodeSequence DerivationCodeSequenceIod;
        public SourceImageSequence SourceImageSequenceIod;
        public ReferenceWaveformSequence ReferenceWaveformSequenceIod;
        public int ImagesinAcquisition;
        public string ImageComments;
        public string QualityControlImage;
        public string BurnedInAnnotation;
        public string LossyImageCompression;
        public string LossyImageCompressionRatio;
        public string LossyImageCompressionMethod;
        /// <summary>
        /// The icon image reuses the pixel macro type as a single nested object; being a reference,
        /// it is null in a default instance.
        /// </summary>
        public ImagePixelMacroIod IconImageSequence;
        public string PresentationLUTShape;
    }

    public struct GeneralSeriesModuleInfo
    {
        /// <summary>
        /// Modality also appears in GeneralStudyModuleInfo; the two fields are independent, and
        /// nothing here copies one to the other.
        /// </summary>
        public string Modality;
        public string SeriesInstanceUid;
        public int SeriesNumber;
        public string Laterality;
        public DateTime SeriesDate;
        public DateTime SeriesTime;
        public Name PerformingPhysiciansName;
        public PerformingPhysicianIdentificationSequenceIod PerformingPhysicianIdentificationSequence;
        public string ProtocolName;
        public string SeriesDescription;
        public Name OperatorsName;
        public OperatorIdentificationSequenceIod OperatorIdentificationSequence;
        public RelatedSeriesSequence RelatedSeriesSequenceIod;
        public string BodyPartExamined;
        public string PatientPostion;
        /// <summary>
        /// Pixel extremes are ushort, so only values from 0 to 65535 fit.
        /// </summary>
        public ushort SmallestPixelValueInSeries;
        public ushort LargestPixelValueInSeries;
        public ushort NumberOfSeriesRelatedInstances;
    }

    public struct GeneralStudyModuleInfo
    {
        public string StudyInstaneUid;
        public DateTime StudyDate;
        public DateTime StudyTime;
        /// <summary>
        /// Physician names here use the three-part Name struct, while PhysiciansOfRecord is one
        /// plain string.
        /// </summary>
        public Name ReferingPhyscianName;
        public ReferringPhysicianIdentificationSequenceIod ReferringPhysicianIdentificationSequence;
        public string StudyId;
        public string AccessionNumber;
        public string StudyDescription;
        public string PhysiciansOfRecord;
        public PhysicianofRecordIdentificationSequenceIod PhysicianofRecordIdentificationSequence;
        public Name NameOfPhysiciansReadingStudy;
        public PhysicianReadingStudyIdentificationSequenceIod PhysicianReadingStudyIdentificationSequence;
        public ReferencedStudySequenceIod ReferencedStudySequence;
        public ProcedureCodeSequenceIod ProcedureCodeSequence;
        public string Modality;
    }

    public struct ICCProfileModuleInfo
    {
        public string IccProfile;
    }

    /// <summary>
    /// Nothing in the struct ties Rows, Coloumns, SamplesPerPixel, BitsAllocated, BitsStored,
    /// HighBit and the length of PixelData together. Any consistency between them is left to the
    /// code that fills it.
    /// </summary>
    public struct ImagePixelModuleInfo
    {
        public ushort SamplesPerPixel;
        public string PhotometricInterpretation;
        public ushort Rows;
        public ushort Coloumns;
        public ushort BitsAllocated;
        public ushort BitsStored;
        public ushort HighBit;
        public ushort PixelRepresentation;   // unsigned-0, signed-1
        /// <summary>
        /// The array is a reference: copying an ImagePixelModuleInfo shares the same buffer, so
        /// bytes written through one copy show up in every other copy.
        /// </summary>
        public Byte[] PixelData;
        public string PlanarConfiguration;
        public ushort PixelAspectRatio;
        public ushort SmallestImagePixelValue;
        public ushort LargestImagePixelValue;
        public string RedPaletteColorLookupTableDescriptor;
        public string GreenPaletteColorLookupTableDescriptor;
        public string BluePaletteColorLookupTableDescriptor;
    }

    public struct MulitFrmaFunctionGroupModuleInfo
    {

        public SharedFunctionalGroupsSequence SharedFunctionalGroupsSequence;
        public PerframeFunctionalGroupsSequence PerframeFunctionalGroupsSequence;
        public int InstanceNumber;
        public DateTime ContentDate;// DA-DA
        public DateTime ContentTime;// TM-TM
        /// <summary>
        /// NumberofFrames is a ushort, which caps the count at 65535, while MultiFrameModuleInfo
        /// keeps its NumberOfFrames as a string.
        /// </summary>
        public ushort NumberofFrames;
        public ushort ConcatenationFrameOffsetNumber;
        public int RepresentativeFrameNumber;
        public string ConcatenationUid;
        public string InConcatenationNumber;

    }

    public struct MultiFrameModuleInfo
    {
        public string NumberOfFrames;
        /// <summary>
        /// A long is wide enough for any 32-bit value, and nothing checks what is stored here.
        /// </summary>
        public long FrameIncrementPointer;
    }

    public struct OcularRegionImagedModuleInfo
    {
        public string ImageLaterality;
        public RelativeImagePositionCodeSequenceIod RelativeImagePositionCodeSequence;
        public AnatomicRegionSequenceIod AnatomicRegionSequence;
    }

    public struct OphthalmicPhotographicParametersModuleInfo
    {
        public AcquisitionDeviceTypeCodeSequenceIod AcquisitionDeviceTypeCodeSequence;
        public IlluminationTypeCodeSequenceIod IlluminationTypeCodeSequence;
        public LightPathFilterTypeStackCodeSequenceIod LightPathFilterTypeStackCodeSequence;
        /// <summary>
        /// Filter wavelengths and pass bands are whole ushort numbers, while CameraAngleOfView is a
        /// double, so only the angle keeps fractional values.
        /// </summary>
        public ushort LightPathFilterPassThroughWavelength;
        public ushort LightPathFilterPassBand;
        public ImagePathFilterTypeStackCodeSequenceIod ImagePathFilterTypeStackCodeSequence;
        public ushort ImagePathFilterPassThroughWavelength;
        public ushort ImagePathFilterPassBand;
        public LensesCodeSequenceIod LensesCodeSequence;
        public string DetectorType;
        public ChannelDescriptionCodeSequenceIod ChannelDescriptionCodeSequence;
        public double CameraAngleOfView;
    }

    public struct OphthalmicPhotographyAcquisitionParametersModuleInfo
    {
        public string PatientEyeMovementCommanded;
        public PatientEyeMovementCommandCodeSequenceIod PatientEyeMovementCommandCodeSequence;
        public RefractiveStateSequenceIod RefractiveStateSequence;
        /// <summary>
        /// These doubles default to 0, so an unrecorded magnification, pressure or dilation degree
        /// reads as 0 rather than as missing.
        /// </summary>
        public double EmmetropicMagnification;
        public double IntraOcularPressure;   // ST-double
        public string PupilDilated;
        public MydriaticAgentSequenceIod MydriaticAgentSequence;
        public double DegreeOfDilation;      // FL-Double
    }

    public struct OphthalmicPhotographyImageModuleInfo
    {
        public string ImageType;
        public string InstanceNumber;
        public ushort SamplesPerPixel;
        public ushort SamplesPerPixelUsed;
        public string PhotometricInterpretation;
        public ushort PixelRepresentation;
        /// <summary>
        /// PlanarConfiguration is a ushort here but a string in ImagePixelModuleInfo, so values
        /// passed between the two structs need converting.
        /// </summary>
        public ushort PlanarConfiguration;
        public string PixelSpacing;
        public DateTime ContentTime;
        public DateTime ContentDate;
        public DateTime AcquisitionDatetime;
        public SourceImageSequence SourceImageSequence;
        public string LossyImageCompression;
        public string LossyImageCompressionRatio;
        public string LossyImageCompressionMethod;
        public string PresentationLutShape;
        public string CalibrationImage;
        public string BurnedInAnnotation;
        public string RecognizableVisualFeatures;
    }

    public struct OphthalmicPhotographySeriesModuleInfo
    {
        public string Modality;
    }

    public struct OpticalPathModuleInfo
    {
        public OpticalPathSequenceIod OpticalPathSequence;
    }

    public struct PatientModuleInfo
    {
        public Name PatientName;
        public string PatientID;
        public string IssuerofPatientID;
        /// <summary>
        /// Birth date and birth time are two separate DateTime fields. A default instance holds
        /// DateTime.MinValue in both, which is a valid date, so an unknown birth date is never
        /// null.
        /// </summary>
        public DateTime PatientDOB;
        public string PatientSex;
        public ReferencedPatientSequence ReferPatientSequence;
        public DateTime PatientBirthTime;
        /// <summary>
        /// OtherPatientNames is a single Name, so only one alternative name fits.
        /// </summary>
        public Name OtherPatientNames;
        public string EthnicGroup;
        public string PatientComments;
        public string InsurancePlanIdentification;
    }


    public struct PatientStudyModuleInfo
    {
        public string AdmittingDiagnosesDescription;
        public AdmittingDiagnosesCodeSequence AdmittingDiagnosesCodeSequence;
        public string PatientsAge;
        /// <summary>
        /// Size and weight are doubles that default to 0, so an unrecorded value reads as 0.
        /// </summary>
        public double PatientsSize;
        public double PatientsWeight;
        public string Occupation;
        public string AdditionalPatientHistory;
    }

    public struct SOPCommonModuleInfo
    {

        public string SopClassUid;
        public string SopInstanceUid;
        public string SpecificCharacterSet;
        /// <summary>
        /// Creation date and time are split into two fields, whereas SopAuthorizationDateAndTime
        /// keeps date and time in one.
        /// </summary>
        public DateTime InstanceCreationDate;
        public DateTime InstanceCreationTime;
        public string InstanceCreatorUid;
        public string RelatedGeneralSopClassUid;
        public string OriginalSpecializedSopClassUid;
        public CodingSchemeIdentificationSequenceIod CodingSchemeIdentificationSequence;
        /// <summary>
        /// The UTC offset is kept as text, and nothing in this struct converts it or applies it to
        /// the DateTime fields.
        /// </summary>
        public string TimezoneOffsetFromUtc;
        public ContributingEquipmentSequenceIod ContributingEquipmentSequence;
        public string InstanceNumber;
        public string SopInstanceStatus;
        public DateTime SopAuthorizationDateAndTime;
        public string SopAuthorizationComment;
        public string AuthorizationEquipmentCertificationNumber;
        public EncryptedAttributesSequenceIod EncryptedAttributesSequence;
        public Hl7StructuredDocumentReferenceSequenceIod Hl7StructuredDocumentReferenceSequence;
        public string LongitudinalTemporalInformationModified;
        public string ContentQualification;

    }

    /// <summary>
    /// Every field except AcquisitionDatetime is a string, so identifiers, trigger kinds and the
    /// NTP source address are stored as given, without parsing.
    /// </summary>
    public struct SynchronizationModuleInfo
    {
        public string SynchronizationFrameOfReferenceUid;
        public string SynchronizationTrigger;
        public string TriggerSourceorType;
        public string SynchronizationChannel;
        public DateTime AcquisitionDatetime;
        public string TimeSource;
        public string TimeDistributionProtocol;
        public string NTPSourceAddress;
        public string AcquisitionTimeSynchronized;
    }
}
