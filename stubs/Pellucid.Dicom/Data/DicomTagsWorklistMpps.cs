// Replacement for Pellucid.Dicom (ClearCanvas API shape): tags of the modality worklist and modality performed
// procedure step (MPPS) IODs.
namespace Pellucid.Dicom
{
    public static partial class DicomTags
    {
        public const uint ConfidentialityConstraintOnPatientDataDescription = 0x00403001;
        public const uint ScheduledProtocolCodeSequence = 0x00400008;
        public const uint ScheduledProcedureStepStatus = 0x00400020;
        public const uint PerformedStationAeTitle = 0x00400241;
        public const uint PerformedStationName = 0x00400242;
        public const uint PerformedLocation = 0x00400243;
        public const uint PerformedProcedureStepStartDate = 0x00400244;
        public const uint PerformedProcedureStepStartTime = 0x00400245;
        public const uint PerformedProcedureStepEndDate = 0x00400250;
        public const uint PerformedProcedureStepEndTime = 0x00400251;
        public const uint PerformedProcedureStepId = 0x00400253;
        public const uint PerformedProcedureStepDescription = 0x00400254;
        public const uint PerformedProcedureTypeDescription = 0x00400255;
        public const uint PerformedProtocolCodeSequence = 0x00400260;
        public const uint ProcedureCodeSequence = 0x00081032;
        public const uint ReferencedNonImageCompositeSopInstanceSequence = 0x00400220;
        public const uint ArchiveRequested = 0x0040A16A;
        public const uint RequestingService = 0x00321033;
        public const uint ImagingServiceRequestComments = 0x00402400;
    }

    internal static partial class DicomTagDictionary
    {
        private static readonly string TableWorklistMpps = @"
00081032 SQ ProcedureCodeSequence
00081050 PN PerformingPhysiciansName
00081070 PN OperatorsName
00081140 SQ ReferencedImageSequence
0008010B CS ContextGroupExtensionFlag
0008010D UI ContextGroupExtensionCreatorUid
00181150 IS ExposureTime
00400004 DA ScheduledProcedureStepEndDate
00400005 TM ScheduledProcedureStepEndTime
00400008 SQ ScheduledProtocolCodeSequence
00400020 CS ScheduledProcedureStepStatus
00400220 SQ ReferencedNonImageCompositeSopInstanceSequence
00400241 AE PerformedStationAeTitle
00400242 SH PerformedStationName
00400243 SH PerformedLocation
00400244 DA PerformedProcedureStepStartDate
00400245 TM PerformedProcedureStepStartTime
00400250 DA PerformedProcedureStepEndDate
00400251 TM PerformedProcedureStepEndTime
00400253 SH PerformedProcedureStepId
00400254 LO PerformedProcedureStepDescription
00400255 LO PerformedProcedureTypeDescription
00400260 SQ PerformedProtocolCodeSequence
00400280 ST CommentsOnThePerformedProcedureStep
00400300 US TotalTimeOfFluoroscopy
00400301 US TotalNumberOfExposures
00400302 US EntranceDose
00400303 US ExposedArea
00400306 DS DistanceSourceToEntrance
00400310 ST CommentsOnRadiationDose
00401010 PN NamesOfIntendedRecipientsOfResults
00402400 LT ImagingServiceRequestComments
0040A16A ST ArchiveRequested
00321033 LO RequestingService
00181110 DS DistanceSourceToDetector
0018115E DS ImageAndFluoroscopyAreaDoseProduct
00408302 DS EntranceDoseInmGy
00400293 SQ QuantitySequence
00400294 DS Quantity
00181160 SH FilterType
00187050 CS FilterMaterial
0018115A CS RadiationMode
20100050 CS FilmSizeId
20000030 CS MediumType
21000170 IS NumberOfFilms";
    }
}
