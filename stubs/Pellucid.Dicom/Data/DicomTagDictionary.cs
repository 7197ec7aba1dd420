// Replacement for Pellucid.Dicom (ClearCanvas API shape): the tag dictionary (VR and name per tag).
// Each partial file adds a private static string field named Table... with lines "GGGGEEEE VR Name".
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Pellucid.Dicom
{
    internal static partial class DicomTagDictionary
    {
        /// <summary>
        /// Only tags written in a Table string field of one of this class's partial files can be
        /// found, and any other tag gives null. ClearCanvas's tag dictionary covers every tag of
        /// the DICOM data dictionary.
        /// </summary>
        private static readonly Lazy<Dictionary<uint, DicomTag>> tags = new Lazy<Dictionary<uint, DicomTag>>(Load);

        private static readonly string TableCommand = @"
00000000 UL CommandGroupLength
00000002 UI AffectedSopClassUid
00000003 UI RequestedSopClassUid
00000100 US CommandField
00000110 US MessageId
00000120 US MessageIdBeingRespondedTo
00000600 AE MoveDestination
00000700 US Priority
00000800 US CommandDataSetType
00000900 US Status
00000901 AT OffendingElement
00000902 LO ErrorComment
00000903 US ErrorId
00001000 UI AffectedSopInstanceUid
00001001 UI RequestedSopInstanceUid
00001002 US EventTypeId
00001005 AT AttributeIdentifierList
00001008 US ActionTypeId
00001020 US NumberOfRemainingSubOperations
00001021 US NumberOfCompletedSubOperations
00001022 US NumberOfFailedSubOperations
00001023 US NumberOfWarningSubOperations
00001030 AE MoveOriginatorApplicationEntityTitle
00001031 US MoveOriginatorMessageId";

        private static readonly string TableCommon = @"
00080005 CS SpecificCharacterSet
00080016 UI SopClassUid
00080018 UI SopInstanceUid
00080020 DA StudyDate
00080021 DA SeriesDate
00080030 TM StudyTime
00080031 TM SeriesTime
00080050 SH AccessionNumber
00080052 CS QueryRetrieveLevel
00080054 AE RetrieveAeTitle
00080060 CS Modality
00080061 CS ModalitiesInStudy
00080090 PN ReferringPhysiciansName
00080100 SH CodeValue
00080102 SH CodingSchemeDesignator
00080103 SH CodingSchemeVersion
00080104 LO CodeMeaning
00081030 LO StudyDescription
0008103E LO SeriesDescription
00081110 SQ ReferencedStudySequence
00081120 SQ ReferencedPatientSequence
00081150 UI ReferencedSopClassUid
00081155 UI ReferencedSopInstanceUid
00100010 PN PatientsName
00100020 LO PatientId
00100030 DA PatientsBirthDate
00100032 TM PatientsBirthTime
00100040 CS PatientsSex
00101000 LO OtherPatientIds
00101001 PN OtherPatientNames
00101010 AS PatientsAge
00101030 DS PatientsWeight
00102000 LO MedicalAlerts
00102110 LO Allergies
00102160 SH EthnicGroup
001021B0 LT AdditionalPatientHistory
001021C0 US PregnancyStatus
00104000 LT PatientComments
00180015 CS BodyPartExamined
00181030 LO ProtocolName
00185100 CS PatientPosition
0020000D UI StudyInstanceUid
0020000E UI SeriesInstanceUid
00200010 SH StudyId
00201206 IS NumberOfStudyRelatedSeries
00321032 PN RequestingPhysician
00321060 LO RequestedProcedureDescription
00321064 SQ RequestedProcedureCodeSequence
00321070 LO RequestedContrastAgent
00380010 LO AdmissionId
00380011 LO IssuerOfAdmissionId
00380050 LO SpecialNeeds
00380060 LO ServiceEpisodeId
00380061 LO IssuerOfServiceEpisodeId
00380062 LO ServiceEpisodeDescription
00380300 LO CurrentPatientLocation
00380500 LO PatientState
00400001 AE ScheduledStationAeTitle
00400002 DA ScheduledProcedureStepStartDate
00400003 TM ScheduledProcedureStepStartTime
00400006 PN ScheduledPerformingPhysicianName
00400007 LO ScheduledProcedureStepDescription
00400009 SH ScheduledProcedureStepId
00400010 SH ScheduledStationName
00400011 SH ScheduledProcedureStepLocation
00400012 LO PreMedication
00400100 SQ ScheduledProcedureStepSequence
00400252 CS PerformedProcedureStepStatus
00400270 SQ ScheduledStepAttributesSequence
00400340 SQ PerformedSeriesSequence
00401001 SH RequestedProcedureId
00401003 SH RequestedProcedurePriority
00401004 LO PatientTransportArrangements
00401400 LT RequestedProcedureComments
00403001 LO ConfidentialityConstraintOnPatientDataDescription";

        public static DicomTag Find(uint tag)
        {
            DicomTag found;
            return tags.Value.TryGetValue(tag, out found) ? found : null;
        }

        private static Dictionary<uint, DicomTag> Load()
        {
            var all = new Dictionary<uint, DicomTag>();
            foreach (FieldInfo field in typeof(DicomTagDictionary).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
            {
                if (field.FieldType != typeof(string) || !field.Name.StartsWith("Table"))
                {
                    continue;
                }
                foreach (string line in ((string)field.GetValue(null)).Split('\n'))
                {
                    string[] parts = line.Trim().Split(' ');
                    if (parts.Length == 3)
                    {
                        uint tag = Convert.ToUInt32(parts[0], 16);
                        all[tag] = new DicomTag(tag, parts[2], DicomVr.GetVR(parts[1]));
                    }
                }
            }
            return all;
        }
    }
}
