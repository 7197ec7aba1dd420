/*
 * Turns a modality worklist item into DICOM request objects. GetRequestParameters flattens an
 * MWLItem into a QueryParameters map of named string values. It writes a short set of keys for the
 * UGWLM source and a much larger set for the AFTNMWLM and SopInstanceUID sources. GetRequestIod,
 * GetRequestSetMPPSIod and GetRequestMPPSIod then look up those same key strings to fill a
 * worklist query IOD, an MPPS N-SET IOD and an MPPS N-CREATE IOD, and each returns null if any
 * step throws. GetdateMethod turns a named period into the date range used as the worklist's
 * scheduled start date.
 */
using System;
using System.Data.SqlClient;
using Pellucid.ImageViewer.StudyManagement;
using Pellucid.ImageViewer.StudyManagement.Dicom;
using MWLMPPS.Pellucid;
using Pellucid.Dicom.Iod;
using Pellucid.Dicom.Iod.Modules;
using Pellucid.Dicom.Iod.Macros;
using Pellucid.Dicom.Iod.Sequences;
using Pellucid.Dicom;
using MWLMPPS.Pellucid.Extensions;

namespace MWLMPPS
{
    /// <summary>
    /// Holds no fields, so its methods share no state and can be called in any order. The three IOD
    /// builders still depend on GetRequestParameters, because they read back the exact key strings
    /// it writes, such as "PatientId", "Req_CodeValue" and "ScheduledProcedureStepID". A key
    /// renamed on one side silently stops the value reaching the IOD.
    /// </summary>
    public static class GetSetDicomTags
    {
        #region Set Request Dicom Tags
        /// <summary>
        /// Builds the key/value map for one worklist item, and fetchDataUsing chooses the branch.
        /// UGWLM reads GenericQueryStructProp plus the scheduled start time and adds six keys.
        /// AFTNMWLM and SopInstanceUID read the scheduled step, requested procedure, service
        /// request, visit and patient properties and add many more. Any other fetchDataUsing value
        /// returns an empty map. Most null strings become empty strings, so the key is still
        /// present with a blank value. ScuName only decides whether the scheduled start date key is
        /// added. There is no try/catch, so a null nested object throws to the caller.
        /// </summary>
        public static QueryParameters GetRequestParameters(MWLItem mwlItem, GenericClass.FetchDataUsing fetchDataUsing, GenericClass.NameofScu ScuName)
        {
            // Holds the date range string built for the start date or birth date; each use
            // overwrites it before it is added.
            string dateFormat = string.Empty;
            QueryParameters queryParams = new QueryParameters();            
            // UGWLM branch. Keys such as StudyId, ScheduledStationName,
            // ScheduledProcedureStepDescription and ReferringPhysiciansName are not added here.
            // This matters for the MPPS builders, which read those keys without a ContainsKey
            // check.
            if (fetchDataUsing == GenericClass.FetchDataUsing.UGWLM)
            {

                # region Set to QueryParams ScheduledStationAeTitle 

                // A null AE title still adds the key, with an empty string. GetRequestIod
                // therefore always finds the key and assigns a blank value rather than skipping
                // it.
                if (mwlItem.GenericQueryStructProp.ScheduledStationAeTitle != null)
                    queryParams.Add("ScheduledStationAeTitle", mwlItem.GenericQueryStructProp.ScheduledStationAeTitle);
                else
                    queryParams.Add("ScheduledStationAeTitle", string.Empty);

                # endregion Set to QueryParams ScheduledStationAeTitle 

                # region Set to QueryParams ScheduledProcedureStepStartTime 

                // Even in the UGWLM branch, the start time is taken from the scheduled step
                // sequence, not from the query struct.
                DateTime time = mwlItem.SchProcStepProp.schProcStepSeq.ScheduledProcedureStepStartTime;
                // A DateTime equal to 01/01/0001, which is the default DateTime value, is treated
                // as unset and sent as an empty string.
                if (time != System.Convert.ToDateTime("01/01/0001"))
                {

                    // Uses a 24-hour HHmmss format, so 14:05:09 becomes "140509" and fractions of
                    // a second are dropped. GetRequestIod converts this string back with
                    // GenericClass.ConvertTime.
                    queryParams.Add("ScheduledProcedureStepStartTime", time.ToString("HHmmss"));
                }
                else
                    queryParams.Add("ScheduledProcedureStepStartTime", string.Empty);

                # endregion Set to QueryParams ScheduledProcedureStepStartTime 

                # region Set to QueryParams Modality 

                // Modality is upper-cased only in this branch, so "ct" becomes "CT". The
                // scheduled-step branch passes Modality through unchanged.
                if (mwlItem.GenericQueryStructProp.Modality != null)
                    queryParams.Add("Modality", mwlItem.GenericQueryStructProp.Modality.ToUpper());
                else
                    queryParams.Add("Modality", string.Empty);

                # endregion Set to QueryParams Modality 

                # region Set to QueryParams ScheduledPerformingPhysicianName 

                // Physician and patient names go into the map as raw strings. GetRequestIod wraps
                // them in PersonName when it fills the IOD.
                if (mwlItem.GenericQueryStructProp.ScheduledPerformingPhysicianName != null)
                    queryParams.Add("ScheduledPerformingPhysicianName", mwlItem.GenericQueryStructProp.ScheduledPerformingPhysicianName);
                else
                    queryParams.Add("ScheduledPerformingPhysicianName", string.Empty);

                # endregion Set to QueryParams ScheduledPerformingPhysicianName 

                # region Set to QueryParams PatientsName 

                if (mwlItem.GenericQueryStructProp.PatientsName != null)
                    queryParams.Add("PatientsName", mwlItem.GenericQueryStructProp.PatientsName);
                else
                    queryParams.Add("PatientsName", string.Empty);

                # endregion Set to QueryParams PatientsName 

                # region Set to QueryParams PatientID 

                // Stored under "PatientId" with a lower-case d, which is the key every builder
                // looks up, even though the property is spelled PatientID.
                if (mwlItem.GenericQueryStructProp.PatientID != null)
                    queryParams.Add("PatientId", mwlItem.GenericQueryStructProp.PatientID);
                else
                    queryParams.Add("PatientId", string.Empty);

                # endregion Set to QueryParams PatientID 
            }
            else if (fetchDataUsing == GenericClass.FetchDataUsing.AFTNMWLM || fetchDataUsing == GenericClass.FetchDataUsing.SopInstanceUID)
            {

                # region Set to QueryParams ScheduledStationAeTitle 

                // AFTNMWLM and SopInstanceUID share this branch. Values are read through nested
                // objects: schProcStepSeq, schProtoCodeSeq, requProcSeq, refStudySeq and
                // refPatSequence. Each of these must be non-null, or the property access throws
                // out of this method.
                if (mwlItem.SchProcStepProp.schProcStepSeq.ScheduledStationAeTitle != null)
                    queryParams.Add("ScheduledStationAeTitle", mwlItem.SchProcStepProp.schProcStepSeq.ScheduledStationAeTitle);
                else
                    queryParams.Add("ScheduledStationAeTitle", string.Empty);

                # endregion Set to QueryParams ScheduledStationAeTitle 

                # region Set to QueryParams ScheduledProcedureStepStartDate 

                // The start date key is added only when ScuName is Server; for any other SCU the
                // key is missing rather than empty. GetRequestIod does not read this key at all.
                // It takes the start date from the node's StudyDate through GetdateMethod instead.
                if (ScuName == GenericClass.NameofScu.Server)
                {
                    DateTime dt = mwlItem.SchProcStepProp.schProcStepSeq.ScheduledProcedureStepStartDate;
                    if (dt != System.Convert.ToDateTime("01/01/0001"))
                    {
                        // Passing the same date as both the start and end of the range limits the
                        // query to that single day.
                        dateFormat = GenericClass.GetDicomDateRangeQueryString(dt, dt);
                        queryParams.Add("ScheduledProcedureStepStartDate", dateFormat);

                    }
                    else
                        queryParams.Add("ScheduledProcedureStepStartDate", string.Empty);
                }
                # endregion Set to QueryParams ScheduledProcedureStepStartDate 

                # region Set to QueryParams ScheduledProcedureStepStartTime 

                // Uses the same HHmmss format and the same unset check as the UGWLM branch, so
                // both branches produce start times in the same shape.
                DateTime time = mwlItem.SchProcStepProp.schProcStepSeq.ScheduledProcedureStepStartTime;
                if (time != System.Convert.ToDateTime("01/01/0001"))
                {

                    queryParams.Add("ScheduledProcedureStepStartTime", time.ToString("HHmmss"));
                }
                else
                    queryParams.Add("ScheduledProcedureStepStartTime", string.Empty);

                # endregion Set to QueryParams ScheduledProcedureStepStartTime 

                #region Set to QueryParams Modality 

                // Unlike the UGWLM branch, Modality is copied here exactly as stored, with no
                // upper-casing.
                if (mwlItem.SchProcStepProp.schProcStepSeq.Modality != null)
                    queryParams.Add("Modality", mwlItem.SchProcStepProp.schProcStepSeq.Modality);
                else
                    queryParams.Add("Modality", string.Empty);

                #endregion Set to QueryParams Modality 

                #region Set to QueryParams ScheduledProcedureStepDescription 

                // The scheduled step description is read by all three builders. In both MPPS
                // builders it also becomes the performed procedure step description, and those
                // reads have no key check.
                if (mwlItem.SchProcStepProp.schProcStepSeq.ScheduledProcedureStepDescription != null)
                    queryParams.Add("ScheduledProcedureStepDescription", mwlItem.SchProcStepProp.schProcStepSeq.ScheduledProcedureStepDescription);
                else
                    queryParams.Add("ScheduledProcedureStepDescription", string.Empty);

                #endregion Set to QueryParams ScheduledProcedureStepDescription 

                #region Set to QueryParams ScheduledStationName 

                // ScheduledStationName is added only in this branch. The N-CREATE builder reads it
                // without a check to fill the performed station name.
                if (mwlItem.SchProcStepProp.schProcStepSeq.ScheduledStationName != null)
                    queryParams.Add("ScheduledStationName", mwlItem.SchProcStepProp.schProcStepSeq.ScheduledStationName);
                else
                    queryParams.Add("ScheduledStationName", string.Empty);

                #endregion Set to QueryParams ScheduledStationName 

                #region Set to QueryParams ScheduledProcedureStepLocation 

                if (mwlItem.SchProcStepProp.schProcStepSeq.ScheduledProcedureStepLocation != null)
                    queryParams.Add("ScheduledProcedureStepLocation", mwlItem.SchProcStepProp.schProcStepSeq.ScheduledProcedureStepLocation);
                else
                    queryParams.Add("ScheduledProcedureStepLocation", string.Empty);

                #endregion Set to QueryParams ScheduledProcedureStepLocation 

                #region Set to QueryParams PreMedication 

                if (mwlItem.SchProcStepProp.schProcStepSeq.PreMedication != null)
                    queryParams.Add("PreMedication", mwlItem.SchProcStepProp.schProcStepSeq.PreMedication);
                else
                    queryParams.Add("PreMedication", string.Empty);

                #endregion Set to QueryParams PreMedication 

                #region Set to QueryParams ScheduledProcedureStepID 

                // The scheduled step ID fills the worklist step ID and the MPPS scheduled step
                // attributes. The N-CREATE builder also reuses it as the performed procedure step
                // ID.
                if (mwlItem.SchProcStepProp.schProcStepSeq.ScheduledProcedureStepID != null)
                    queryParams.Add("ScheduledProcedureStepID", mwlItem.SchProcStepProp.schProcStepSeq.ScheduledProcedureStepID);
                else
                    queryParams.Add("ScheduledProcedureStepID", string.Empty);

                #endregion Set to QueryParams ScheduledProcedureStepID 

                #region Set to QueryParams RequestedContrastAgent 

                if (mwlItem.SchProcStepProp.schProcStepSeq.RequestedContrastAgent != null)
                    queryParams.Add("RequestedContrastAgent", mwlItem.SchProcStepProp.schProcStepSeq.RequestedContrastAgent);
                else
                    queryParams.Add("RequestedContrastAgent", string.Empty);

                #endregion Set to QueryParams RequestedContrastAgent

                #region Set to QueryParams ContainerIdentifier

                if (mwlItem.SchProcStepProp.schProcStepSeq.ContainerIdentifier != null)
                    queryParams.Add("ContainerIdentifier", mwlItem.SchProcStepProp.schProcStepSeq.ContainerIdentifier);
                else
                    queryParams.Add("ContainerIdentifier", string.Empty);

                #endregion Set to QueryParams ContainerIdentifier 

                #region Set to QueryParams CodeValue

                // CodeValue and CodingSchemeDesignator come from the scheduled protocol code
                // sequence. GetRequestIod puts them in the scheduled step's protocol code item,
                // while the requested procedure code uses the separate Req_ keys.
                if (mwlItem.SchProcStepProp.schProcStepSeq.schProtoCodeSeq.CodeValue != null)
                    queryParams.Add("CodeValue", mwlItem.SchProcStepProp.schProcStepSeq.schProtoCodeSeq.CodeValue);
                else
                    queryParams.Add("CodeValue", string.Empty);

                #endregion Set to QueryParams CodeValue 

                #region Set to QueryParams CodingSchemeDesignator

                if (mwlItem.SchProcStepProp.schProcStepSeq.schProtoCodeSeq.CodingSchemeDesignator != null)
                    queryParams.Add("CodingSchemeDesignator", mwlItem.SchProcStepProp.schProcStepSeq.schProtoCodeSeq.CodingSchemeDesignator);
                else
                    queryParams.Add("CodingSchemeDesignator", string.Empty);

                #endregion Set to QueryParams CodingSchemeDesignator

                #region Set to QueryParams ScheduledPerformingPhysicianName

                // Has the same key as the UGWLM branch but reads the scheduled step, not the query
                // struct. GetRequestIod turns it into the scheduled performing physician's
                // PersonName.
                if (mwlItem.SchProcStepProp.schProcStepSeq.ScheduledPerformingPhysicianName != null)
                    queryParams.Add("ScheduledPerformingPhysicianName", mwlItem.SchProcStepProp.schProcStepSeq.ScheduledPerformingPhysicianName);
                else
                    queryParams.Add("ScheduledPerformingPhysicianName", string.Empty);

                #endregion Set to QueryParams ScheduledPerformingPhysicianName 

                #region Set to QueryParams RequestedProcedureID

                if (mwlItem.ReqPorcProp.RequestedProcedureID != null)
                    queryParams.Add("RequestedProcedureID", mwlItem.ReqPorcProp.RequestedProcedureID);
                else
                    queryParams.Add("RequestedProcedureID", string.Empty);

                #endregion Set to QueryParams RequestedProcedureID 

                #region Set to QueryParams RequestedProcedureDescription

                if (mwlItem.ReqPorcProp.RequestedProcedureDescription != null)
                    queryParams.Add("RequestedProcedureDescription", mwlItem.ReqPorcProp.RequestedProcedureDescription);
                else
                    queryParams.Add("RequestedProcedureDescription", string.Empty);

                #endregion Set to QueryParams RequestedProcedureDescription

                #region Set to QueryParams StudyInstanceUID

                // StudyInstanceUID feeds the requested procedure study sequence in GetRequestIod
                // and the scheduled step attributes in the N-CREATE builder. StudyId is also read
                // unchecked by both MPPS builders.
                if (mwlItem.ReqPorcProp.StudyInstanceUID != null)
                    queryParams.Add("StudyInstanceUID", mwlItem.ReqPorcProp.StudyInstanceUID);
                else
                    queryParams.Add("StudyInstanceUID", string.Empty);

                #endregion Set to QueryParams StudyInstanceUID 

                #region Set to QueryParams StudyId

                if (mwlItem.ReqPorcProp.StudyId != null)
                    queryParams.Add("StudyId", mwlItem.ReqPorcProp.StudyId);
                else
                    queryParams.Add("StudyId", string.Empty);

                #endregion Set to QueryParams StudyId    

                #region Set to QueryParams Req_CodeValue

                // The Req_ prefix keeps the requested procedure code and referenced study values
                // apart from the same-named scheduled protocol and referenced patient keys. This
                // is needed because the map holds only one value per key.
                if (mwlItem.ReqPorcProp.requProcSeq.CodeValue != null)
                    queryParams.Add("Req_CodeValue", mwlItem.ReqPorcProp.requProcSeq.CodeValue);
                else
                    queryParams.Add("Req_CodeValue", string.Empty);

                #endregion Set to QueryParams Req_CodeValue 

                #region Set to QueryParams Req_CodingSchemeDesignator

                if (mwlItem.ReqPorcProp.requProcSeq.CodingSchemeDesignator != null)
                    queryParams.Add("Req_CodingSchemeDesignator", mwlItem.ReqPorcProp.requProcSeq.CodingSchemeDesignator);
                else
                    queryParams.Add("Req_CodingSchemeDesignator", string.Empty);

                #endregion Set to QueryParams Req_CodingSchemeDesignator

                #region Set to QueryParams Req_ReferencedSOPClassUID

                if (mwlItem.ReqPorcProp.refStudySeq.ReferencedSOPClassUID != null)
                    queryParams.Add("Req_ReferencedSOPClassUID", mwlItem.ReqPorcProp.refStudySeq.ReferencedSOPClassUID);
                else
                    queryParams.Add("Req_ReferencedSOPClassUID", string.Empty);

                #endregion Set to QueryParams Req_ReferencedSOPClassUID

                #region Set to QueryParams Req_ReferencedSOPInstanceUID

                if (mwlItem.ReqPorcProp.refStudySeq.ReferencedSOPInstanceUID != null)
                    queryParams.Add("Req_ReferencedSOPInstanceUID", mwlItem.ReqPorcProp.refStudySeq.ReferencedSOPInstanceUID);
                else
                    queryParams.Add("Req_ReferencedSOPInstanceUID", string.Empty);

                #endregion Set to QueryParams Req_ReferencedSOPInstanceUID

                #region Set to QueryParams RequestedProcedurePriority

                // Priority and transport arrangements are read from refStudySeq, not from
                // ReqPorcProp directly. GetRequestIod later parses the priority text into an enum,
                // accepting only 1 to 6.
                if (mwlItem.ReqPorcProp.refStudySeq.RequestedProcedurePriority != null)
                    queryParams.Add("RequestedProcedurePriority", mwlItem.ReqPorcProp.refStudySeq.RequestedProcedurePriority);
                else
                    queryParams.Add("RequestedProcedurePriority", string.Empty);

                #endregion Set to QueryParams RequestedProcedurePriority 

                #region Set to QueryParams PatientTransportArrangements

                if (mwlItem.ReqPorcProp.refStudySeq.PatientTransportArrangements != null)
                    queryParams.Add("PatientTransportArrangements", mwlItem.ReqPorcProp.refStudySeq.PatientTransportArrangements);
                else
                    queryParams.Add("PatientTransportArrangements", string.Empty);

                #endregion Set to QueryParams PatientTransportArrangements 

                #region Set to QueryParams AccessionNumber

                // Besides filling the service request module, the presence of AccessionNumber
                // decides whether the N-SET builder attaches its scheduled step attributes item at
                // all.
                if (mwlItem.ImageServiceRequestProp.AccessionNumber != null)
                    queryParams.Add("AccessionNumber", mwlItem.ImageServiceRequestProp.AccessionNumber);
                else
                    queryParams.Add("AccessionNumber", string.Empty);

                #endregion Set to QueryParams AccessionNumber 

                #region Set to QueryParams RequestingPhysician

                if (mwlItem.ImageServiceRequestProp.RequestingPhysician != null)
                    queryParams.Add("RequestingPhysician", mwlItem.ImageServiceRequestProp.RequestingPhysician);
                else
                    queryParams.Add("RequestingPhysician", mwlItem.ImageServiceRequestProp.RequestingPhysician);

                #endregion Set to QueryParams RequestingPhysician

                #region Set to QueryParams ReferringPhysiciansName

                if (mwlItem.ImageServiceRequestProp.ReferringPhysiciansName != null)
                    queryParams.Add("ReferringPhysiciansName", mwlItem.ImageServiceRequestProp.ReferringPhysiciansName);
                else
                    queryParams.Add("ReferringPhysiciansName", string.Empty);

                #endregion Set to QueryParams ReferringPhysiciansName

                #region Set to QueryParams AdmissionID

                // Admission ID comes from visit identification. GetRequestIod places it in the
                // imaging service request module.
                if (mwlItem.VisitIdenProp.AdmissionID != null)
                    queryParams.Add("AdmissionID", mwlItem.VisitIdenProp.AdmissionID);
                else
                    queryParams.Add("AdmissionID", string.Empty);

                #endregion Set to QueryParams AdmissionID

                #region Set to QueryParams CurrentPatientLocation

                // GetRequestIod stores the current patient location on the visit relationship's
                // referenced patient item, not in a patient module.
                if (mwlItem.VisitStatusProp.CurrentPatientLocation != null)
                    queryParams.Add("CurrentPatientLocation", mwlItem.VisitStatusProp.CurrentPatientLocation);
                else
                    queryParams.Add("CurrentPatientLocation", string.Empty);

                #endregion Set to QueryParams CurrentPatientLocation 

                #region Set to QueryParams ReferencedSOPClassUID

                // The unprefixed ReferencedSOP keys hold the visit's referenced patient sequence
                // values. This separates them from the Req_ keys used for the referenced study.
                if (mwlItem.VisitRelationshipProp.refPatSequence.ReferencedSOPClassUID != null)
                    queryParams.Add("ReferencedSOPClassUID", mwlItem.VisitRelationshipProp.refPatSequence.ReferencedSOPClassUID);
                else
                    queryParams.Add("ReferencedSOPClassUID", string.Empty);

                #endregion Set to QueryParams ReferencedSOPClassUID

                #region Set to QueryParams ReferencedSOPInstanceUID

                if (mwlItem.VisitRelationshipProp.refPatSequence.ReferencedSOPInstanceUID != null)
                    queryParams.Add("ReferencedSOPInstanceUID", mwlItem.VisitRelationshipProp.refPatSequence.ReferencedSOPInstanceUID);
                else
                    queryParams.Add("ReferencedSOPInstanceUID", string.Empty);

                #endregion Set to QueryParams ReferencedSOPInstanceUID

                #region Set to QueryParams PatientsName

                if (mwlItem.PatientIdentificationProp.PatientsName != null)
                    queryParams.Add("PatientsName", mwlItem.PatientIdentificationProp.PatientsName);
                else
                    queryParams.Add("PatientsName", mwlItem.PatientIdentificationProp.PatientsName);

                #endregion Set to QueryParams PatientsName

                #region Set to QueryParams PatientId

                if (mwlItem.PatientIdentificationProp.PatientID != null)
                    queryParams.Add("PatientId", mwlItem.PatientIdentificationProp.PatientID);
                else
                    queryParams.Add("PatientId", string.Empty);

                #endregion Set to QueryParams PatientId

                #region Set to QueryParams PatientsBirthDate

                // Reuses the time variable for the birth date and applies the same unset check. It
                // then builds a single-day range string, which ConvertDateTime parses back in each
                // IOD builder.
                time = mwlItem.PatientDemographicProp.PatientsBirthDate;
                if (time != Convert.ToDateTime("01/01/0001"))
                {
                    dateFormat = GenericClass.GetDicomDateRangeQueryString(time, time);
                    queryParams.Add("PatientsBirthDate", dateFormat);

                }
                else
                    queryParams.Add("PatientsBirthDate", string.Empty);

                #endregion Set to QueryParams PatientsBirthDate

                #region Set to QueryParams PatientsAge

                // Age, sex and weight are copied as strings. GetRequestIod reads sex as an integer
                // and weight with float.Parse, so their text form decides what reaches the IOD.
                if (mwlItem.PatientDemographicProp.PatientsAge != null)
                    queryParams.Add("PatientsAge", mwlItem.PatientDemographicProp.PatientsAge);
                else
                    queryParams.Add("PatientsAge", string.Empty);

                #endregion Set to QueryParams PatientsAge

                #region Set to QueryParams PatientsSex

                if (mwlItem.PatientDemographicProp.PatientsSex != null)
                    queryParams.Add("PatientsSex", mwlItem.PatientDemographicProp.PatientsSex);
                else
                    queryParams.Add("PatientsSex", string.Empty);

                #endregion Set to QueryParams PatientsSex

                #region Set to QueryParams PatientsWeight

                if (mwlItem.PatientDemographicProp.PatientsWeight != null)
                    queryParams.Add("PatientsWeight", mwlItem.PatientDemographicProp.PatientsWeight);
                else
                    queryParams.Add("PatientsWeight", string.Empty);

                #endregion Set to QueryParams PatientsWeight

                #region Set to QueryParams Confidentialityconstraintonpatientdata

                if (mwlItem.PatientDemographicProp.Confidentialityconstraintonpatientdata != null)
                    queryParams.Add("Confidentialityconstraintonpatientdata", mwlItem.PatientDemographicProp.Confidentialityconstraintonpatientdata);
                else
                    queryParams.Add("Confidentialityconstraintonpatientdata", string.Empty);

                #endregion Set to QueryParams Confidentialityconstraintonpatientdata

                #region Set to QueryParams PatientState

                if (mwlItem.PatientMedicalProp.PatientState != null)
                    queryParams.Add("PatientState", mwlItem.PatientMedicalProp.PatientState);
                else
                    queryParams.Add("PatientState", string.Empty);

                #endregion Set to QueryParams PatientState

                #region Set to QueryParams PregnancyStatus

                // PregnancyStatus is an int, so it is always added without a null check. For
                // example, 0 becomes "0", which GetRequestIod maps to Unknown because only 1 to 4
                // are cast to the enum.
                int pregnancyStatus = mwlItem.PatientMedicalProp.PregnancyStatus;
                queryParams.Add("PregnancyStatus", pregnancyStatus.ToString());

                #endregion Set to QueryParams PregnancyStatus

                #region Set to QueryParams MedicalAlerts

                if (mwlItem.PatientMedicalProp.MedicalAlerts != null)
                    queryParams.Add("MedicalAlerts", mwlItem.PatientMedicalProp.MedicalAlerts);
                else
                    queryParams.Add("MedicalAlerts", string.Empty);

                #endregion Set to QueryParams MedicalAlerts

                #region Set to QueryParams Allergies

                if (mwlItem.PatientMedicalProp.Allergies != null)
                    queryParams.Add("Allergies", mwlItem.PatientMedicalProp.Allergies);
                else
                    queryParams.Add("Allergies", string.Empty);

                #endregion Set to QueryParams Allergies

                #region Set to QueryParams SpecialNeeds

                if (mwlItem.PatientMedicalProp.SpecialNeeds != null)
                    queryParams.Add("SpecialNeeds", mwlItem.PatientMedicalProp.SpecialNeeds);
                else
                    queryParams.Add("SpecialNeeds", string.Empty);

                #endregion Set to QueryParams SpecialNeeds

                #region Set to QueryParams AdditionalPatientHistory

                // This is the last key of the scheduled-step branch. GetRequestIod copies it into
                // the patient medical module as given.
                if (mwlItem.PatientMedicalProp.AdditionalPatientHistory != null)
                    queryParams.Add("AdditionalPatientHistory", mwlItem.PatientMedicalProp.AdditionalPatientHistory);
                else
                    queryParams.Add("AdditionalPatientHistory", string.Empty);

                #endregion Set to QueryParams AdditionalPatientHistory                
            }
            // Returns the map. For a fetchDataUsing value outside the handled ones the map is
            // empty, and GetRequestIod then writes only its fixed defaults.
            return queryParams;
        }
        #endregion Set Request Dicom Tags

        #region MWL Echo Dicom Tags for Iod
        /// <summary>
        /// Builds the worklist query IOD from the map. Each known key is copied into its module
        /// only when it is present, while a set of attributes is always given empty values. The
        /// scheduled start date comes from mwlNodeStruct.StudyDate, so mwlNodeStruct must be
        /// non-null; ScuName is not read. Any exception, such as an unparsable weight, makes the
        /// method return null, so callers must check the result before sending it.
        /// </summary>
        public static PellucidModalityWorkListIod GetRequestIod(QueryParameters queryParams, MWLNode.MWLNodeStruct mwlNodeStruct, GenericClass.NameofScu ScuName)
        {
            PellucidModalityWorkListIod echoIod = new PellucidModalityWorkListIod();
            try
            {
                #region ImagingServiceRequestModule

                // Within the imaging service request module, each key is assigned only if present,
                // so a key missing from the map leaves that attribute as the new IOD created it.
                if (queryParams.ContainsKey("AccessionNumber"))
                {
                    echoIod.ImagingServiceRequestModule.AccessionNumber = queryParams["AccessionNumber"];
                }
                if (queryParams.ContainsKey("AdmissionID"))
                {
                    echoIod.ImagingServiceRequestModule.AdmissionId = queryParams["AdmissionID"];
                }

                if (queryParams.ContainsKey("ReferringPhysiciansName"))
                {
                    echoIod.ImagingServiceRequestModule.ReferringPhysiciansName = new PersonName(queryParams["ReferringPhysiciansName"]);
                }
                if (queryParams.ContainsKey("RequestingPhysician"))
                {
                    echoIod.ImagingServiceRequestModule.RequestingPhysician = new PersonName(queryParams["RequestingPhysician"]);
                }
                // Requesting service and comments are always written empty, whatever the map
                // holds.
                echoIod.ImagingServiceRequestModule.RequestingService = string.Empty;
                echoIod.ImagingServiceRequestModule.ImagingServiceRequestComments = string.Empty;

                #endregion ImagingServiceRequestModule

                #region PellucidPatientMedicalModule

                if (queryParams.ContainsKey("Allergies"))
                {
                    echoIod.PellucidPatientMedicalModule.Allergies = queryParams["Allergies"];
                }
                if (queryParams.ContainsKey("MedicalAlerts"))
                {
                    echoIod.PellucidPatientMedicalModule.MedicalAlerts = queryParams["MedicalAlerts"];
                }
                if (queryParams.ContainsKey("PatientState"))
                {
                    echoIod.PellucidPatientMedicalModule.PatientState = queryParams["PatientState"];
                }
                // PregnancyStatus is mapped as follows. An empty string gives Unknown. A number
                // from 1 to 4 is cast directly, so "2" becomes (PregnancyStatus)2. Anything else
                // also gives Unknown, including 0, 5, or text that TryParse rejects, because a
                // failed parse leaves value at 0.
                if (queryParams.ContainsKey("PregnancyStatus"))
                {
                    if (queryParams["PregnancyStatus"] != string.Empty)
                    {
                        int value;
                        Int32.TryParse(queryParams["PregnancyStatus"], out value);
                        if (value > 0 && value < 5)
                        {
                            echoIod.PellucidPatientMedicalModule.PregnancyStatus = (PregnancyStatus)value;
                        }
                        else
                        {
                            echoIod.PellucidPatientMedicalModule.PregnancyStatus = PregnancyStatus.Unknown;
                        }
                    }
                    else
                    {
                        echoIod.PellucidPatientMedicalModule.PregnancyStatus = PregnancyStatus.Unknown;
                    }
                }
                if (queryParams.ContainsKey("SpecialNeeds"))
                {
                    echoIod.PellucidPatientMedicalModule.SpecialNeeds = queryParams["SpecialNeeds"];
                }
                if (queryParams.ContainsKey("AdditionalPatientHistory"))
                {
                    echoIod.PellucidPatientMedicalModule.AdditionalPatientHistory = queryParams["AdditionalPatientHistory"];
                }

                #endregion PellucidPatientMedicalModule

                #region PellucidScheduledProcedureStepModule

                // Builds the single scheduled procedure step item for the query. Its protocol code
                // item is attached further down, after the step has been added to the module's
                // sequence list.
                PellucidPatientIdentificationModuleSequenceIod scheduledQueryTag = new PellucidPatientIdentificationModuleSequenceIod();

                if (queryParams.ContainsKey("Modality"))
                {
                    scheduledQueryTag.Modality = queryParams["Modality"];
                }
                if (queryParams.ContainsKey("PreMedication"))
                {
                    scheduledQueryTag.PreMedication = queryParams["PreMedication"];
                }
                if (queryParams.ContainsKey("RequestedContrastAgent"))
                {
                    scheduledQueryTag.RequestedContrastAgent = queryParams["RequestedContrastAgent"];
                }
                if (queryParams.ContainsKey("ScheduledPerformingPhysicianName"))
                {
                    // The performing physician name is wrapped as a PersonName, built from the
                    // map's raw string.
                    scheduledQueryTag.ScheduledPerformingPhysiciansName = new PersonName(queryParams["ScheduledPerformingPhysicianName"].ToString());
                }
                if (queryParams.ContainsKey("ScheduledProcedureStepDescription"))
                {
                    scheduledQueryTag.ScheduledProcedureStepDescription = queryParams["ScheduledProcedureStepDescription"];
                }
                if (queryParams.ContainsKey("ScheduledProcedureStepID"))
                {
                    scheduledQueryTag.ScheduledProcedureStepId = queryParams["ScheduledProcedureStepID"];
                }
                if (queryParams.ContainsKey("ScheduledProcedureStepLocation"))
                {
                    scheduledQueryTag.ScheduledProcedureStepLocation = queryParams["ScheduledProcedureStepLocation"];
                }

                // The start date is always set, whether or not the map has a date key.
                // GetdateMethod maps "TODAY" to a one-day range, and any unrecognized StudyDate to
                // an empty string.
                scheduledQueryTag.DicomAttributeProvider[DicomTags.ScheduledProcedureStepStartDate].SetStringValue(GetdateMethod(mwlNodeStruct.StudyDate));
                if (queryParams.ContainsKey("ScheduledProcedureStepStartTime"))
                {
                    // A non-empty HHmmss string is converted through GenericClass.ConvertTime. An
                    // empty string is written directly as an empty value, so ConvertTime never
                    // receives empty input.
                    if (queryParams["ScheduledProcedureStepStartTime"] != string.Empty)
                    {

                        scheduledQueryTag.ScheduledProcedureStepStartTime = GenericClass.ConvertTime(queryParams["ScheduledProcedureStepStartTime"]);
                    }
                    else
                    {
                        scheduledQueryTag.DicomAttributeProvider[DicomTags.ScheduledProcedureStepStartTime].SetStringValue(string.Empty);
                    }
                }
                if (queryParams.ContainsKey("ScheduledStationAeTitle"))
                {
                    scheduledQueryTag.ScheduledStationAeTitle = queryParams["ScheduledStationAeTitle"];
                }
                if (queryParams.ContainsKey("ScheduledStationName"))
                {
                    scheduledQueryTag.ScheduledStationName = queryParams["ScheduledStationName"];
                }
                // These two scheduled step attributes are always written as empty strings,
                // independent of the map.
                scheduledQueryTag.DicomAttributeProvider[new DicomTag(0x0040, 0x0004)].SetStringValue(string.Empty);
                scheduledQueryTag.DicomAttributeProvider[new DicomTag(0x0040, 0x0005)].SetStringValue(string.Empty);
                // The step status is fixed at Scheduled for every query, and the comments are
                // always empty.
                scheduledQueryTag.ScheduledProcedureStepStatus = global::Pellucid.Dicom.Iod.Sequences.ScheduledProcedureStepStatus.Scheduled;
                scheduledQueryTag.CommentsOnTheScheduledProcedureStep = string.Empty;

                echoIod.PellucidScheduledProcedureStepModule.ScheduledProcedureStepSequenceList.Add(scheduledQueryTag);
                // Builds the scheduled protocol code item. Value and designator come from the
                // unprefixed keys, while meaning and version are always empty.
                PellucidCodeSeqSchemMacros reqProceSeq = new PellucidCodeSeqSchemMacros();
                if (queryParams.ContainsKey("CodeValue"))
                {
                    reqProceSeq.CodeValue = queryParams["CodeValue"];
                }
                if (queryParams.ContainsKey("CodingSchemeDesignator"))
                {
                    reqProceSeq.CodingSchemeDesignator = queryParams["CodingSchemeDesignator"];
                }
                reqProceSeq.CodeMeaning = string.Empty;
                reqProceSeq.CodingSchemeVersion = string.Empty;

                scheduledQueryTag.PellucidScheduledProtocolCodeSequenceMacrosList.Add(reqProceSeq);

                #endregion PellucidScheduledProcedureStepModule

                #region PatientIdentificationModule

                if (queryParams.ContainsKey("Confidentialityconstraintonpatientdata"))
                {
                    echoIod.PatientIdentificationModule.ConfidentialityConstraintOnPatientDataDescription = queryParams["Confidentialityconstraintonpatientdata"];
                }
                // The patient name is wrapped in PersonName. Confidentiality, name and ID are set
                // on the patient identification module only when their keys exist.
                if (queryParams.ContainsKey("PatientsName"))
                {
                    echoIod.PatientIdentificationModule.PatientsName = new PersonName(queryParams["PatientsName"]);
                }
                // PatientsSex is mapped as follows. An empty string gives None. An integer from 1
                // to 4 is cast, so "1" becomes (PatientsSex)1. Anything else gives Other,
                // including a letter such as "M", which TryParse rejects and so leaves value at 0.
                if (queryParams.ContainsKey("PatientsSex"))
                {
                    if (queryParams["PatientsSex"] != string.Empty)
                    {
                        int value;
                        Int32.TryParse(queryParams["PatientsSex"], out value);
                        if (value > 0 && value < 5)
                        {
                            echoIod.PatientIdentificationModule.PatientsSex = (PatientsSex)value;
                        }
                        else
                        {
                            echoIod.PatientIdentificationModule.PatientsSex = PatientsSex.Other;
                        }
                    }
                    else
                    {
                        echoIod.PatientIdentificationModule.PatientsSex = PatientsSex.None;
                    }
                }
                if (queryParams.ContainsKey("PatientsWeight"))
                {
                    // float.Parse throws on text such as "70 kg" and uses the current culture's
                    // decimal separator. The exception reaches the outer catch and the whole
                    // method returns null. An empty weight is written through the IOD's own
                    // attribute provider.
                    if (queryParams["PatientsWeight"] != string.Empty)
                    {
                        float value;
                        value = float.Parse(queryParams["PatientsWeight"]);
                        echoIod.PatientIdentificationModule.PatientsWeight = value;
                    }
                    else
                    {
                        echoIod.DicomAttributeProvider[DicomTags.PatientsWeight].SetStringValue(string.Empty);
                    }
                }
                if (queryParams.ContainsKey("PatientId"))
                {
                    echoIod.PatientIdentificationModule.PatientId = queryParams["PatientId"];
                }
                if (queryParams.ContainsKey("PatientsBirthDate"))
                {
                    if (queryParams["PatientsBirthDate"] != string.Empty)
                    {

                        // ConvertDateTime parses the single-day range string built by
                        // GetRequestParameters. Its expected format must match what
                        // GetDicomDateRangeQueryString produces. An empty value skips parsing and
                        // is written as an empty string.
                        echoIod.PatientIdentificationModule.PatientsBirthDate = GenericClass.ConvertDateTime(queryParams["PatientsBirthDate"]);
                    }
                    else
                    {
                        echoIod.PatientIdentificationModule.DicomAttributeProvider[DicomTags.PatientsBirthDate].SetStringValue(string.Empty);
                    }
                }
                // Patient age is copied as free text, with no parsing or range check.
                if (queryParams.ContainsKey("PatientsAge"))
                {
                    echoIod.PatientIdentificationModule.PatientsAge = queryParams["PatientsAge"];
                }
                // Ethnic group, comments, other IDs and specific character set are always written
                // empty.
                echoIod.PatientIdentificationModule.EthnicGroup = string.Empty;
                echoIod.PatientIdentificationModule.PatientComments = string.Empty;
                echoIod.PatientIdentificationModule.OtherPatientIds = string.Empty;
                echoIod.PatientIdentificationModule.SpecificCharacterSet = string.Empty;

                #endregion PatientIdentificationModule

                #region PellucidRequestedProcedureStudySequence

                if (queryParams.ContainsKey("PatientTransportArrangements"))
                {
                    echoIod.PellucidRequestedProcedureStudySequence.PatientTransportArrangements = queryParams["PatientTransportArrangements"];
                }
                if (queryParams.ContainsKey("RequestedProcedureID"))
                {
                    echoIod.PellucidRequestedProcedureStudySequence.RequestedProcedureId = queryParams["RequestedProcedureID"];
                }
                // Priority is mapped as follows. An empty string gives None. A number from 1 to 6
                // is cast, so "3" becomes (RequestedProcedurePriority)3. Any other number, such as
                // "9", or unparsable text (which TryParse leaves at 0) gives Low.
                if (queryParams.ContainsKey("RequestedProcedurePriority"))
                {
                    if (queryParams["RequestedProcedurePriority"] != string.Empty)
                    {
                        int value;
                        Int32.TryParse(queryParams["RequestedProcedurePriority"], out value);
                        if (value > 0 && value < 7)
                        {
                            echoIod.PellucidRequestedProcedureStudySequence.RequestedProcedurePriority = (RequestedProcedurePriority)value;
                        }
                        else
                        {
                            echoIod.PellucidRequestedProcedureStudySequence.RequestedProcedurePriority = RequestedProcedurePriority.Low;
                        }
                    }
                    else
                    {
                        echoIod.PellucidRequestedProcedureStudySequence.RequestedProcedurePriority = RequestedProcedurePriority.None;
                    }
                }
                if (queryParams.ContainsKey("RequestedProcedureDescription"))
                {
                    echoIod.PellucidRequestedProcedureStudySequence.RequestedProcedureDescription = queryParams["RequestedProcedureDescription"];
                }
                if (queryParams.ContainsKey("StudyInstanceUID"))
                {
                    // Study instance UID and study ID are written through the attribute provider
                    // as raw strings.
                    echoIod.PellucidRequestedProcedureStudySequence.DicomAttributeProvider[DicomTags.StudyInstanceUid].SetStringValue(queryParams["StudyInstanceUID"]);
                }
                if (queryParams.ContainsKey("StudyId"))
                {
                    echoIod.PellucidRequestedProcedureStudySequence.DicomAttributeProvider[DicomTags.StudyId].SetStringValue(queryParams["StudyId"]);
                }

                // Intended recipients and procedure comments are always empty, whatever the map
                // holds.
                echoIod.PellucidRequestedProcedureStudySequence.NamesOfIntendedRecipientsOfResults = new PersonName(string.Empty);
                echoIod.PellucidRequestedProcedureStudySequence.RequestedProcedureComments = string.Empty;
                // The requested procedure code item takes the Req_ prefixed values, which keeps it
                // separate from the scheduled protocol code built earlier.
                PellucidCodeSeqSchemMacros requestedProceSeq = new PellucidCodeSeqSchemMacros();
                if (queryParams.ContainsKey("Req_CodeValue"))
                {
                    requestedProceSeq.CodeValue = queryParams["Req_CodeValue"];
                }
                if (queryParams.ContainsKey("Req_CodingSchemeDesignator"))
                {
                    requestedProceSeq.CodingSchemeDesignator = queryParams["Req_CodingSchemeDesignator"];
                }
                requestedProceSeq.CodeMeaning = string.Empty;
                requestedProceSeq.CodingSchemeVersion = string.Empty;

                echoIod.PellucidRequestedProcedureStudySequence.PellucidRequestedProcedureCodeSequenceList.Add(requestedProceSeq);

                // The referenced study item uses the referenced patient macro type but holds the
                // Req_ SOP class and instance UIDs.
                PellucidReferencedPatientSequenceMacro refStudySeq = new PellucidReferencedPatientSequenceMacro();

                if (queryParams.ContainsKey("Req_ReferencedSOPClassUID"))
                {
                    refStudySeq.DicomAttributeProvider[DicomTags.ReferencedSopClassUid].SetStringValue(queryParams["Req_ReferencedSOPClassUID"]);
                }
                if (queryParams.ContainsKey("Req_ReferencedSOPInstanceUID"))
                {
                    refStudySeq.DicomAttributeProvider[DicomTags.ReferencedSopInstanceUid].SetStringValue(queryParams["Req_ReferencedSOPInstanceUID"]);
                }
                echoIod.PellucidRequestedProcedureStudySequence.PellucidReferencedStudySequenceMacroList.Add(refStudySeq);

                #endregion PellucidRequestedProcedureStudySequence

                #region VisitRelationship

                // The visit relationship item takes the unprefixed referenced SOP UIDs plus the
                // current patient location. It is added as one entry to the visit relationship
                // list.
                PellucidReferencedPatientSequenceMacro refPatSeq = new PellucidReferencedPatientSequenceMacro();

                if (queryParams.ContainsKey("ReferencedSOPClassUID"))
                {
                    refPatSeq.DicomAttributeProvider[DicomTags.ReferencedSopClassUid].SetStringValue(queryParams["ReferencedSOPClassUID"]);
                }

                if (queryParams.ContainsKey("ReferencedSOPInstanceUID"))
                {
                    refPatSeq.DicomAttributeProvider[DicomTags.ReferencedSopInstanceUid].SetStringValue(queryParams["ReferencedSOPInstanceUID"]);
                }
                if (queryParams.ContainsKey("CurrentPatientLocation"))
                {
                    refPatSeq.CurrentPatientLocation = queryParams["CurrentPatientLocation"];
                }
                echoIod.VisitRelationshipIod.PellucidReferencedPatientSequenceMacroList.Add(refPatSeq);
                #endregion VisitRelationship

                return echoIod;
            }
            catch (Exception)
            {
                // Any exception while filling the IOD throws away the partial result, and the
                // caller gets null instead.
                return null;
            }
        }
        #endregion MWL Echo Dicom Tags for Iod        

        #region MPPS Set and N_Set Iod
        /// <summary>
        /// Builds the MPPS N-SET IOD. Patient and scheduled step values come from the map, the end
        /// date and time are set to now, and the code and series sequences get fixed literal
        /// values. Modality, StudyId, ReferringPhysiciansName and ScheduledProcedureStepDescription
        /// are read without a key check. Only the AFTNMWLM/SopInstanceUID branch of
        /// GetRequestParameters adds all four. mwlNodeStruct and ScuName are not read. The method
        /// returns null if anything throws.
        /// </summary>
        public static PellucidMPPSNSetIod GetRequestSetMPPSIod(QueryParameters queryParams, MWLNode.MWLNodeStruct mwlNodeStruct, GenericClass.NameofScu ScuName)
        {
            PellucidMPPSNSetIod setMPPSIod = new PellucidMPPSNSetIod();
            try
            {

                #region Set to PellucidPerformedProcedureStepRelationship 

                // This scheduled step attributes item is added to the relationship list further
                // down, and only when the map has AccessionNumber.
                PellucidScheduledStepAttributesSequenceIod schStepAttributesSequence = new PellucidScheduledStepAttributesSequenceIod();

                if (queryParams.ContainsKey("RequestedProcedureID"))
                {
                    schStepAttributesSequence.RequestedProcedureId = queryParams["RequestedProcedureID"];
                }
                if (queryParams.ContainsKey("ScheduledProcedureStepID"))
                {
                    schStepAttributesSequence.ScheduledProcedureStepId = queryParams["ScheduledProcedureStepID"];
                }
                if (queryParams.ContainsKey("ScheduledProcedureStepDescription"))
                {
                    schStepAttributesSequence.ScheduledProcedureStepDescription = queryParams["ScheduledProcedureStepDescription"];
                }
                // Patient name, ID, birth date and sex go on the performed procedure step
                // relationship, each one only if its key exists.
                if (queryParams.ContainsKey("PatientsName"))
                {
                    setMPPSIod.PellucidPerformedProcedureStepRelationship.PatientsName = new PersonName(queryParams["PatientsName"]);
                }
                if (queryParams.ContainsKey("PatientId"))
                {
                    setMPPSIod.PellucidPerformedProcedureStepRelationship.PatientId = queryParams["PatientId"];
                }
                // The birth date follows the same rule as in GetRequestIod: a non-empty value is
                // parsed with ConvertDateTime, and an empty value is written as an empty string.
                if (queryParams.ContainsKey("PatientsBirthDate"))
                {
                    if (queryParams["PatientsBirthDate"] != string.Empty)
                    {

                        setMPPSIod.PellucidPerformedProcedureStepRelationship.PatientsBirthDate = GenericClass.ConvertDateTime(queryParams["PatientsBirthDate"]);
                    }
                    else
                    {
                        setMPPSIod.PellucidPerformedProcedureStepRelationship.DicomAttributeProvider[DicomTags.PatientsBirthDate].SetStringValue(string.Empty);
                    }
                }
                // Unlike GetRequestIod, sex is copied as the raw string. An empty value leaves the
                // attribute untouched instead of setting None.
                if (queryParams.ContainsKey("PatientsSex"))
                {
                    if (queryParams["PatientsSex"] != string.Empty)
                    {
                        setMPPSIod.PellucidPerformedProcedureStepRelationship.PatientsSex = queryParams["PatientsSex"];
                    }
                }
                #endregion Set to PellucidPerformedProcedureStepRelationship 

                #region Set to PellucidImageAcquisitionResults 

                // Mandatory
                setMPPSIod.PellucidImageAcquisitionResults.Modality = queryParams["Modality"].ToString();
                // Study ID and referring physician are read by indexer without ContainsKey, like
                // the Modality line above. The referring physician is assigned as a string, not
                // wrapped in PersonName.
                setMPPSIod.PellucidImageAcquisitionResults.StudyId = queryParams["StudyId"];
                setMPPSIod.PellucidImageAcquisitionResults.ReferringPhysicianName = queryParams["ReferringPhysiciansName"];

                #endregion Set to PellucidImageAcquisitionResults 

                #region Set to PellucidPerformedProcedureStepInformation 

                // Mandatory
                setMPPSIod.PellucidPerformedProcedureStepInformation.DicomAttributeProvider[DicomTags.PerformedProcedureStepEndDate].SetDateTime(0, DateTime.Now); // Performed Procedure Step End Date              
                setMPPSIod.PellucidPerformedProcedureStepInformation.DicomAttributeProvider[DicomTags.PerformedProcedureStepEndTime].SetDateTime(0, DateTime.Now); // Performed Procedure Step End Time
                // The performed description reuses the scheduled step description from the map,
                // and the performed type description is always empty.
                setMPPSIod.PellucidPerformedProcedureStepInformation.PerformedProcedureStepDescription = queryParams["ScheduledProcedureStepDescription"];
                setMPPSIod.PellucidPerformedProcedureStepInformation.PerformedProcedureTypeDescription = string.Empty;

                // Mandatory
                if (queryParams.ContainsKey("AccessionNumber"))
                {
                    schStepAttributesSequence.AccessionNumber = queryParams["AccessionNumber"];
                    // The scheduled step item is attached only here. Without an AccessionNumber
                    // key, the N-SET has no scheduled step attributes, including the procedure and
                    // step IDs set above.
                    setMPPSIod.PellucidPerformedProcedureStepRelationship.ScheduledStepAttributesSequenceList.Add(schStepAttributesSequence);
                }

                setMPPSIod.PellucidPerformedProcedureStepInformation.DicomAttributeProvider[new DicomTag(0x0040, 0x0280)].SetEmptyValue(); // Comments on the Performed Procedure Step

                // The procedure code item is filled with fixed literal strings, not with values
                // from the map.
                CodeSequenceMacro procedureCodeSequence = new CodeSequenceMacro();
                procedureCodeSequence.CodeValue = "Sample";
                procedureCodeSequence.CodingSchemeDesignator = "Sample";
                procedureCodeSequence.CodeMeaning = "Sample";
                procedureCodeSequence.CodingSchemeVersion = "Sample";

                setMPPSIod.PellucidPerformedProcedureStepInformation.ProcedureCodeSequenceList.Add(procedureCodeSequence);

                CodeSequenceMacro performedActionItem = new CodeSequenceMacro();
                performedActionItem.DicomAttributeProvider[DicomTags.CodeValue].SetStringValue("PAI-1");
                performedActionItem.DicomAttributeProvider[DicomTags.CodingSchemeDesignator].SetStringValue("DVT");
                performedActionItem.DicomAttributeProvider[DicomTags.CodeMeaning].SetStringValue("Performed Action Item 1");
                performedActionItem.DicomAttributeProvider[DicomTags.CodingSchemeVersion].SetStringValue(string.Empty);

                #endregion Set to PellucidPerformedProcedureStepInformation 

                #region Set to ImageAcquisitionResults 

                // The performed protocol code item also uses fixed literals, including its context
                // group extension fields.
                CodeSequenceMacro performedProtocolCodeSequence = new CodeSequenceMacro();
                performedProtocolCodeSequence.CodeValue = "Sample1";
                performedProtocolCodeSequence.CodingSchemeDesignator = "Sample1";
                performedProtocolCodeSequence.CodeMeaning = "Sample1";
                performedProtocolCodeSequence.CodingSchemeVersion = "Sample1";
                performedProtocolCodeSequence.ContextGroupExtensionCreatorUid = "23456";
                performedProtocolCodeSequence.ContextGroupExtensionFlag = "SSSS";

                setMPPSIod.PellucidImageAcquisitionResults.PerformedProtocolCodeSequenceList.Add(performedProtocolCodeSequence);

                // Builds one performed series item with a fixed protocol name and series instance
                // UID and empty names and fields. It holds one referenced image and one referenced
                // non-image instance, each using the same fixed UID string for both class and
                // instance.
                PellucidPerformedSeriesSequenceIod performedSeriesSequece = new PellucidPerformedSeriesSequenceIod();

                performedSeriesSequece.PerformingPhysiciansName = new PersonName(string.Empty);
                performedSeriesSequece.ProtocolName = "Demo3";
                // Mandatory
                performedSeriesSequece.SeriesInstanceUid = "123789";
                performedSeriesSequece.SeriesDescription = string.Empty;
                performedSeriesSequece.RetrieveAeTitle = string.Empty;
                performedSeriesSequece.ArchiveRequested = string.Empty;
                performedSeriesSequece.OperatorsName = new PersonName(string.Empty);

                ReferencedInstanceSequenceIod referenceImageSequence = new ReferencedInstanceSequenceIod();
                // Mandatory
                referenceImageSequence.ReferencedSopClassUid = "1.2.840.10008.3.1.2.3.3";
                referenceImageSequence.ReferencedSopInstanceUid = "1.2.840.10008.3.1.2.3.3";

                performedSeriesSequece.ReferencedImageSequenceList.Add(referenceImageSequence);

                ReferencedInstanceSequenceIod RefNonImageCompSopIns = new ReferencedInstanceSequenceIod();
                // Mandatory
                RefNonImageCompSopIns.ReferencedSopClassUid = "1.2.840.10008.3.1.2.3.3";
                RefNonImageCompSopIns.ReferencedSopInstanceUid = "1.2.840.10008.3.1.2.3.3";

                performedSeriesSequece.ReferencedNonImageCompositeSopInstanceSequenceList.Add(RefNonImageCompSopIns);
                setMPPSIod.PellucidImageAcquisitionResults.PerformedSeriesSequenceList.Add(performedSeriesSequece);

                #endregion Set to ImageAcquisitionResults 

                #region Set to RadiationDose 

                CodeSequenceMacro doseCheckAlertDetail = new CodeSequenceMacro();
                doseCheckAlertDetail.CodingSchemeVersion = "Demo1";
                doseCheckAlertDetail.CodeMeaning = "Demo1";
                doseCheckAlertDetail.CodeValue = "Demo1";
                doseCheckAlertDetail.CodingSchemeDesignator = "Demo1";

                // Set Null values to the following attributes
                setMPPSIod.RadiationDose.DicomAttributeProvider[new DicomTag(0x0040, 0x0310)].SetEmptyValue();// Comments on Radiation Dose
                // Like the line above it, each dose attribute here on the RadiationDose module is
                // cleared with SetEmptyValue, nine attributes in all.
                setMPPSIod.RadiationDose.DicomAttributeProvider[new DicomTag(0x0018, 0x1110)].SetEmptyValue();// Distance Source to Detector
                setMPPSIod.RadiationDose.DicomAttributeProvider[new DicomTag(0x0040, 0x0306)].SetEmptyValue();// Distance Source to Entrance
                setMPPSIod.RadiationDose.DicomAttributeProvider[new DicomTag(0x0040, 0x0302)].SetEmptyValue();// Entrance Dose
                setMPPSIod.RadiationDose.DicomAttributeProvider[new DicomTag(0x0040, 0x8302)].SetEmptyValue();// Entrance Dose in Milli
                setMPPSIod.RadiationDose.DicomAttributeProvider[new DicomTag(0x0040, 0x0303)].SetEmptyValue();// Exposed Area
                setMPPSIod.RadiationDose.DicomAttributeProvider[new DicomTag(0x0018, 0x115E)].SetEmptyValue();// Image Area Dose Product
                setMPPSIod.RadiationDose.DicomAttributeProvider[new DicomTag(0x0040, 0x0301)].SetEmptyValue();// Total Number of Exposures
                setMPPSIod.RadiationDose.DicomAttributeProvider[new DicomTag(0x0040, 0x0300)].SetEmptyValue();// Total Time of Fluoroscopy

                ExposureDoseSequenceIod exposureDoseSequence = new ExposureDoseSequenceIod();
                exposureDoseSequence.DicomAttributeProvider[new DicomTag(0x0040, 0x0310)].SetStringValue(string.Empty);
                exposureDoseSequence.DicomAttributeProvider[new DicomTag(0x0018, 0x1150)].SetStringValue(string.Empty);
                exposureDoseSequence.FilterMaterial = string.Empty;
                exposureDoseSequence.FilterType = string.Empty;
                exposureDoseSequence.DicomAttributeProvider[new DicomTag(0x0018, 0x0060)].SetStringValue(string.Empty);
                exposureDoseSequence.RadiationMode = RadiationMode.Cont;
                exposureDoseSequence.DicomAttributeProvider[new DicomTag(0x0018, 0x8151)].SetStringValue(string.Empty);

                CodeSequenceMacro discontinuationReason = new CodeSequenceMacro();

                //// Mandatory
                discontinuationReason.CodingSchemeVersion = "Demo89";
                discontinuationReason.CodeMeaning = "Demo98";
                discontinuationReason.CodeValue = "Demo98";
                discontinuationReason.CodingSchemeDesignator = "Demo98";

                BillingSuppliesAndDevicesSequenceIod billSuppliesDevicesTagSeq = new BillingSuppliesAndDevicesSequenceIod();

                CodeSequenceMacro billingItemSeq = new CodeSequenceMacro();
                //Mandatory
                billingItemSeq.CodingSchemeVersion = "ffDemo89";
                billingItemSeq.CodeMeaning = "ffDemo98";
                billingItemSeq.CodeValue = "ffDemo98";
                billingItemSeq.CodingSchemeDesignator = "ffDemo98";

                QuantitySequenceIod quanitySeq = new QuantitySequenceIod();

                // Mandatory
                quanitySeq.DicomAttributeProvider[DicomTags.CodingSchemeVersion].SetStringValue(string.Empty);
                quanitySeq.DicomAttributeProvider[DicomTags.CodeMeaning].SetStringValue(string.Empty);
                quanitySeq.DicomAttributeProvider[DicomTags.CodeValue].SetStringValue(string.Empty);
                quanitySeq.DicomAttributeProvider[DicomTags.CodingSchemeDesignator].SetStringValue(string.Empty);

                quanitySeq.DicomAttributeProvider[new DicomTag(0x0040, 0x0294)].SetStringValue(string.Empty);
                //Mandatory
                billSuppliesDevicesTagSeq.QuantitySequenceList.Add(quanitySeq);

                FilmConsumptionSequenceIod filmCoSeq = new FilmConsumptionSequenceIod();

                // Mandatory
                filmCoSeq.FilmSizeId = FilmSize._8in10in;
                filmCoSeq.MediumType = MediumType.Paper;
                filmCoSeq.DicomAttributeProvider[new DicomTag(0x2100, 0x0170)].SetStringValue(string.Empty);

                #endregion Set to RadiationDose 
                // Returned only if every step above completed without throwing.
                return setMPPSIod;
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion MPPS Set and N_Set Iod

        #region MPPS Create Iod
        /// <summary>
        /// Builds the MPPS N-CREATE IOD. A scheduled step attributes item is always added, with
        /// UIDs, accession number and IDs where their keys exist. The start date and time are set
        /// to now, and the end date and time are written empty. The performed step ID and station
        /// values are copied from the scheduled keys without a check. Code and series sequences get
        /// fixed literal values. mwlNodeStruct and ScuName are not read, and the method returns
        /// null if anything throws.
        /// </summary>
        public static PellucidModalityPerformedProcedureStepIod GetRequestMPPSIod(QueryParameters queryParams, MWLNode.MWLNodeStruct mwlNodeStruct, GenericClass.NameofScu ScuName)
        {
            PellucidModalityPerformedProcedureStepIod createMPPSIod = new PellucidModalityPerformedProcedureStepIod();
            try
            {
                // An empty Specific Character Set is written on the IOD itself before any module
                // is filled.
                createMPPSIod.DicomAttributeProvider[DicomTags.SpecificCharacterSet].SetStringValue(string.Empty);
                #region Set to PellucidPerformedProcedureStepRelationship 

                PellucidScheduledStepAttributesSequenceIod schStepAttributesSequence = new PellucidScheduledStepAttributesSequenceIod();

                // The study instance UID is the first field on this scheduled step item. Unlike in
                // the N-SET builder, the item is always added to the relationship list.
                if (queryParams.ContainsKey("StudyInstanceUID"))
                {
                    schStepAttributesSequence.StudyInstanceUid = queryParams["StudyInstanceUID"];
                }
                ReferencedInstanceSequenceIod reqRefeStudySeqSchPro = new ReferencedInstanceSequenceIod();

                // Mandatory
                if (queryParams.ContainsKey("Req_ReferencedSOPClassUID"))
                {
                    // The key only decides whether the field is set. The value written is a fixed
                    // UID literal, not the map's Req_ReferencedSOPClassUID. The same rule holds
                    // for the instance UID below and for the referenced patient UIDs further down.
                    reqRefeStudySeqSchPro.ReferencedSopClassUid = "1.2.840.10008.3.1.2.3.3";
                }
                // Mandatory
                if (queryParams.ContainsKey("Req_ReferencedSOPInstanceUID"))
                {
                    reqRefeStudySeqSchPro.ReferencedSopInstanceUid = "1.2.840.10008.3.1.2.3.3";
                }

                schStepAttributesSequence.ReferencedStudySequenceList.Add(reqRefeStudySeqSchPro);
                // Accession number, requested procedure ID and description, and scheduled step ID
                // and description are each copied only when present.
                if (queryParams.ContainsKey("AccessionNumber"))
                {
                    schStepAttributesSequence.AccessionNumber = queryParams["AccessionNumber"];
                }
                if (queryParams.ContainsKey("RequestedProcedureID"))
                {
                    schStepAttributesSequence.RequestedProcedureId = queryParams["RequestedProcedureID"];
                }
                if (queryParams.ContainsKey("RequestedProcedureDescription"))
                {
                    schStepAttributesSequence.RequestedProcedureDescription = queryParams["RequestedProcedureDescription"];
                }
                if (queryParams.ContainsKey("ScheduledProcedureStepID"))
                {
                    schStepAttributesSequence.ScheduledProcedureStepId = queryParams["ScheduledProcedureStepID"];
                }
                if (queryParams.ContainsKey("ScheduledProcedureStepDescription"))
                {
                    schStepAttributesSequence.ScheduledProcedureStepDescription = queryParams["ScheduledProcedureStepDescription"];
                }
                CodeSequenceMacro schProtoCodeSeqSchPro = new CodeSequenceMacro();
                if (queryParams.ContainsKey("CodeValue"))
                {
                    // As with the UIDs, having CodeValue or CodingSchemeDesignator in the map only
                    // triggers the assignment. The values written are fixed literal strings.
                    schProtoCodeSeqSchPro.CodeValue = "sfdsfsdfsd";
                }
                if (queryParams.ContainsKey("CodingSchemeDesignator"))
                {
                    schProtoCodeSeqSchPro.CodingSchemeDesignator = "sfdsfsdfsd";
                }
                schStepAttributesSequence.ScheduledProtocolCodeSequence.Add(schProtoCodeSeqSchPro);

                createMPPSIod.PellucidPerformedProcedureStepRelationship.ScheduledStepAttributesSequenceList.Add(schStepAttributesSequence);

                if (queryParams.ContainsKey("PatientsName"))
                {
                    createMPPSIod.PellucidPerformedProcedureStepRelationship.PatientsName = new PersonName(queryParams["PatientsName"]);
                }
                if (queryParams.ContainsKey("PatientId"))
                {
                    createMPPSIod.PellucidPerformedProcedureStepRelationship.PatientId = queryParams["PatientId"];
                }

                // Birth date uses the same rule as the other builders: parse when non-empty,
                // otherwise write an empty string.
                if (queryParams.ContainsKey("PatientsBirthDate"))
                {
                    if (queryParams["PatientsBirthDate"] != string.Empty)
                    {

                        createMPPSIod.PellucidPerformedProcedureStepRelationship.PatientsBirthDate = GenericClass.ConvertDateTime(queryParams["PatientsBirthDate"]);
                    }
                    else
                    {
                        createMPPSIod.PellucidPerformedProcedureStepRelationship.DicomAttributeProvider[DicomTags.PatientsBirthDate].SetStringValue(string.Empty);
                    }
                }

                // Sex is copied as the raw string. An empty value leaves it unset.
                if (queryParams.ContainsKey("PatientsSex"))
                {
                    if (queryParams["PatientsSex"] != string.Empty)
                    {

                        createMPPSIod.PellucidPerformedProcedureStepRelationship.PatientsSex = queryParams["PatientsSex"];
                    }
                }

                // The referenced patient item gets the fixed UID only when the unprefixed
                // ReferencedSOP keys exist. It is added to the list even if neither key is
                // present.
                ReferencedInstanceSequenceIod referencedPatientSequence = new ReferencedInstanceSequenceIod();

                // Mandatory
                if (queryParams.ContainsKey("ReferencedSOPClassUID"))
                {
                    referencedPatientSequence.ReferencedSopClassUid = "1.2.840.10008.3.1.2.3.3";
                }
                // Mandatory
                if (queryParams.ContainsKey("ReferencedSOPInstanceUID"))
                {
                    referencedPatientSequence.ReferencedSopInstanceUid = "1.2.840.10008.3.1.2.3.3";
                }
                createMPPSIod.PellucidPerformedProcedureStepRelationship.ReferencedPatientSequenceList.Add(referencedPatientSequence);

                #endregion Set to PellucidPerformedProcedureStepRelationship 

                #region Set to PellucidPerformedProcedureStepInformation 

                // Mandatory
                createMPPSIod.PellucidPerformedProcedureStepInformation.PerformedProcedureStepId = queryParams["ScheduledProcedureStepID"];
                // The station AE title and name are copied from the scheduled station keys, as the
                // step ID just above reuses ScheduledProcedureStepID, and none of these lookups
                // check for the key first. The map has ScheduledStationName only from the
                // AFTNMWLM/SopInstanceUID branch.
                createMPPSIod.PellucidPerformedProcedureStepInformation.PerformedStationAeTitle = queryParams["ScheduledStationAeTitle"];
                createMPPSIod.PellucidPerformedProcedureStepInformation.PerformedStationName = queryParams["ScheduledStationName"];
                createMPPSIod.PellucidPerformedProcedureStepInformation.PerformedLocation = string.Empty;
                // Start date and time come from two separate DateTime.Now calls. The end date and
                // end time below are written as empty strings.
                createMPPSIod.PellucidPerformedProcedureStepInformation.PerformedProcedureStepStartDate = DateTime.Now;
                createMPPSIod.PellucidPerformedProcedureStepInformation.PerformedProcedureStepStartTime = DateTime.Now;

                // Mandatory
                createMPPSIod.PellucidPerformedProcedureStepInformation.DicomAttributeProvider[DicomTags.PerformedProcedureStepEndDate].SetStringValue(string.Empty);
                // Mandatory
                createMPPSIod.PellucidPerformedProcedureStepInformation.DicomAttributeProvider[DicomTags.PerformedProcedureStepEndTime].SetStringValue(string.Empty);

                // The performed description again reuses the scheduled step description without a
                // key check.
                createMPPSIod.PellucidPerformedProcedureStepInformation.PerformedProcedureStepDescription = queryParams["ScheduledProcedureStepDescription"];
                createMPPSIod.PellucidPerformedProcedureStepInformation.PerformedProcedureTypeDescription = string.Empty;

                // The procedure code and performed protocol code items get only a fixed value and
                // designator. Meaning and version are not set here.
                CodeSequenceMacro procedureCodeSequence = new CodeSequenceMacro();
                procedureCodeSequence.CodeValue = "sfdsfsdfsd";
                procedureCodeSequence.CodingSchemeDesignator = "sfdsfsdfsd";

                createMPPSIod.PellucidPerformedProcedureStepInformation.ProcedureCodeSequenceList.Add(procedureCodeSequence);

                #endregion Set to PellucidPerformedProcedureStepInformation 

                #region Set to PellucidImageAcquisitionResults 

                // Mandatory
                createMPPSIod.PellucidImageAcquisitionResults.Modality = queryParams["Modality"].ToString();
                // Mandatory
                createMPPSIod.PellucidImageAcquisitionResults.StudyId = queryParams["StudyId"];
                // Mandatory
                createMPPSIod.PellucidImageAcquisitionResults.ReferringPhysicianName = queryParams["ReferringPhysiciansName"];

                CodeSequenceMacro performedProtocolCode = new CodeSequenceMacro();
                performedProtocolCode.CodeValue = "sfdsfsdfsd";
                performedProtocolCode.CodingSchemeDesignator = "sfdsfsdfsd";

                createMPPSIod.PellucidImageAcquisitionResults.PerformedProtocolCodeSequenceList.Add(performedProtocolCode);

                // Builds the performed series: a fixed protocol name and series instance UID, and
                // an empty description, AE title and names. Unlike in the N-SET builder,
                // ArchiveRequested is not set.
                PellucidPerformedSeriesSequenceIod performSeries = new PellucidPerformedSeriesSequenceIod();

                performSeries.PerformingPhysiciansName = new PersonName(string.Empty);
                performSeries.ProtocolName = "Sample";
                // Mandatory
                performSeries.SeriesInstanceUid = "123.34.343.4";
                performSeries.SeriesDescription = string.Empty;
                performSeries.RetrieveAeTitle = string.Empty;
                performSeries.OperatorsName = new PersonName(string.Empty);

                // The referenced image and the referenced non-image items each carry the same
                // fixed UID as both class and instance UID.
                ReferencedInstanceSequenceIod referenceImageSequence = new ReferencedInstanceSequenceIod();
                // Mandatory
                referenceImageSequence.ReferencedSopClassUid = "1.2.840.10008.3.1.2.3.3";
                // Mandatory
                referenceImageSequence.ReferencedSopInstanceUid = "1.2.840.10008.3.1.2.3.3";

                performSeries.ReferencedImageSequenceList.Add(referenceImageSequence);
                ReferencedInstanceSequenceIod RefNonImageCompSopIns = new ReferencedInstanceSequenceIod();
                // Mandatory
                RefNonImageCompSopIns.ReferencedSopClassUid = "1.2.840.10008.3.1.2.3.3";
                // Mandatory
                RefNonImageCompSopIns.ReferencedSopInstanceUid = "1.2.840.10008.3.1.2.3.3";

                performSeries.ReferencedNonImageCompositeSopInstanceSequenceList.Add(RefNonImageCompSopIns);
                createMPPSIod.PellucidImageAcquisitionResults.PerformedSeriesSequenceList.Add(performSeries);

                #endregion Set to PellucidImageAcquisitionResults 
                return createMPPSIod;
            }
            catch (Exception)
            {
                // Any exception discards the partially built IOD and returns null to the caller.
                return null;
            }
        }
        #endregion MPPS Create Iod

        #region Method to Generate Date Format
        /// <summary>
        /// Maps a named period to a date range string ending now, using
        /// GenericClass.GetDicomDateRangeQueryString. Matching is exact and case-sensitive, so
        /// "today" does not match "TODAY". An unknown name, null or empty input returns an empty
        /// string, which GetRequestIod writes as the scheduled start date.
        /// </summary>
        public static string GetdateMethod(string StudyDate)
        {
            string dateFormat = string.Empty;
            // Read once, so both ends of every range share the same instant.
            DateTime fromDate = DateTime.Now;
            if (StudyDate == "TODAY")
            {
                dateFormat = GenericClass.GetDicomDateRangeQueryString(fromDate, fromDate);
            }
            else if (StudyDate == "LAST TWO DAYS")
            {
                // Counts back from now. If run on the 10th of a month, the range runs from the 8th
                // to the 10th.
                dateFormat = GenericClass.GetDicomDateRangeQueryString(fromDate.AddDays(-2), fromDate);
            }
            else if (StudyDate == "LAST THREE DAYS")
            {
                dateFormat = GenericClass.GetDicomDateRangeQueryString(fromDate.AddDays(-3), fromDate);
            }
            else if (StudyDate == "CURRENT WEEK")
            {
                // CURRENT WEEK means the seven days back from now, not a calendar week. On the
                // 10th the range starts on the 3rd.
                dateFormat = GenericClass.GetDicomDateRangeQueryString(fromDate.AddDays(-7), fromDate);
            }
            else if (StudyDate == "CURRENT MONTH")
            {
                // CURRENT MONTH goes back one calendar month with AddMonths, which clamps the day.
                // From the 31st of a month whose previous month has 30 days, the range starts on
                // the 30th.
                dateFormat = GenericClass.GetDicomDateRangeQueryString(fromDate.AddMonths(-1), fromDate);
            }
            // Stays empty when no named period matched.
            return dateFormat;
        }
        #endregion Method to Generate Date Format
    }
}
