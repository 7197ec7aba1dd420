/*
 * Queries a Modality Worklist provider and turns each response into an MWLItem.
 * FetchModalityWorklist replaces the item's query properties with modality and station values from
 * _mwlNodeStruct, then builds query parameters and a request IOD through GetSetDicomTags. It reads
 * the remote node's AE titles, host and port, applies the three transfer-syntax flags and runs
 * PellucidModalityWorklistSCU.Find. InsertRecordToDatabase maps each returned attribute collection
 * into patient, visit, request and scheduled-step structures and appends it to
 * objMWLItemCollection, which each fetch starts afresh. Set MWLNodeStruct, the transfer-syntax
 * flags and _deldgvloadMWLItemsCollection before fetching; the last receives any exception
 * message.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Pellucid.Dicom;
using Pellucid.Dicom.Network;
using Pellucid.Dicom.Iod;
using Pellucid.Dicom.Iod.Modules;
using Pellucid.Dicom.Iod.Macros;
using Pellucid.Dicom.Iod.Sequences;
using Pellucid.ImageViewer.StudyManagement;
using Pellucid.Dicom.Network.Scu;
using MWLMPPS.Pellucid;
using System.Text.RegularExpressions;
using System.Data;
using System.Collections;
using System.Windows.Forms;
namespace MWLMPPS
{
    public class ModalityWorklistSCU
    {
        public delegate void WriteToLog(String Message);
        private WriteToLog _writeToLog = null;
        public WriteToLog WriteDataToLog
        {
            get 
            {
                return this._writeToLog;
            }
            set
            {
                this._writeToLog = value;
            }
        }
        public MWLItem _mwlItem;
        /// <summary>
        /// Supplies the remote DICOM node, modality type and station name for every fetch;
        /// MWLNodeStruct replaces it wholesale.
        /// </summary>
        public MWLNode.MWLNodeStruct _mwlNodeStruct = new MWLNode.MWLNodeStruct();
        public MWLNode.MWLNodeStruct MWLNodeStruct
        {
            set
            {
                this._mwlNodeStruct = value;
            }
        }
        private ICollection<MWLItem> _mwlItems = null;
        /// <summary>
        /// Transfer-syntax flags, false by default, copied onto each PellucidModalityWorklistSCU
        /// before Find.
        /// </summary>
        public bool _implictVrLittleEndian =false;
        public bool ImplicitVrLittleEndian
        {
            set
            {
                this._implictVrLittleEndian = value;
            }
        }
        public bool _explictVrLittleEndian = false;
        public bool ExplictVrLittleEndian
        {
              set
            {
                this._explictVrLittleEndian = value;
            }
        }
        public bool _explictVrBigEndian = false;
        public bool ExplictVrBigEndian
        {
               set
            {
                this._explictVrBigEndian = value;
            }
        }
        public event EventHandler<MWLItemsEvents> OnComplete;
        public event EventHandler<MWLEventArgs> OnError;
        public dgvload _deldgvload;
        /// <summary>
        /// Error callback. FetchModalityWorklist invokes it with a null collection and the
        /// exception message without a null check, so it must be set before any fetch that can
        /// fail.
        /// </summary>
        public dgvloadMWLItemsCollection _deldgvloadMWLItemsCollection;
        public delegate void dgvload(MWLItem mm, int i);
        public delegate void dgvloadMWLItemsCollection(MWLItemCollection mwlitemCollection, ref String Error);
        /// <summary>
        /// Result list. Each FetchModalityWorklist call points it at a new collection first, so a
        /// collection returned earlier is not changed by later fetches.
        /// </summary>
        private MWLItemCollection objMWLItemCollection = new MWLItemCollection();
        public ModalityWorklistSCU()
        {
        }
        public ModalityWorklistSCU(MWLItem mwlItem)
        {
            this._mwlItem = mwlItem;
        }
        public void FetchModalityWorklist()
        {
        }
        /// <summary>
        /// Returns the items built from the worklist responses. For any dataFrom other than
        /// FetchDataFrom.MWL nothing is queried and an empty collection comes back. On an exception
        /// the callback gets the message, and the method still returns the collection with whatever
        /// responses were converted before the failure.
        /// </summary>
        public MWLItemCollection FetchModalityWorklist(MWLItem mwlItem, GenericClass.FetchDataFrom dataFrom, GenericClass.FetchDataUsing fetchDataUsing)
        {
            String error = String.Empty;
            objMWLItemCollection = new MWLItemCollection();
            try
            {
                if (dataFrom == GenericClass.FetchDataFrom.MWL)
                {
                    DicomNode node = new DicomNode();
                    DicomNode.DicomNodeStruct node_DicomNode = new DicomNode.DicomNodeStruct();
                    // Overwrites the passed item's GenericQueryStructProp and SchProcStepProp, so
                    // query values the caller put there are replaced by node settings. For
                    // example, ModalityType "MR" and StationName "MR2" give Modality "MR", and
                    // "MR2" as both the station name and the station AE title.
                    mwlItem = this.MWLItemsStrutFillMethod(mwlItem, this._mwlNodeStruct);
                    GenericClass.NameofScu scu = GenericClass.NameofScu.ModalityWorklistScu;
                    QueryParameters qps = GetSetDicomTags.GetRequestParameters(mwlItem, fetchDataUsing, scu);
                    PellucidModalityWorkListIod info = GetSetDicomTags.GetRequestIod(qps, this._mwlNodeStruct, scu);
                    node = _mwlNodeStruct.dicomNode;
                    // node_DicomNode is passed by ref, and its CallingAETitle, AETitle,
                    // HostAddress and PortNumber are then used for Find.
                    node.ModuleReadWriteDicomNodeStruct(ref node_DicomNode, GenericClass.DicomModuleReadWrite.Read);
                    PellucidModalityWorklistSCU find = new PellucidModalityWorklistSCU();
                    find.ImplicitVrLittleEndian = this._implictVrLittleEndian;
                    find.ExplictVrLittleEndian = this._explictVrLittleEndian;
                    find.ExplictVrBigEndian = this._explictVrBigEndian;
                    IList<DicomAttributeCollection> msgs = find.Find(node_DicomNode.CallingAETitle, node_DicomNode.AETitle, node_DicomNode.HostAddress, node_DicomNode.PortNumber, info);
                    // Dispose runs as soon as Find returns, before msgs is walked; the loop only
                    // reads the returned list.
                    find.Dispose();
                    foreach (DicomAttributeCollection msg in msgs)
                    {
                        // Each response is appended to the same collection, so n responses yield n
                        // items in the order Find returned them.
                        objMWLItemCollection = InsertRecordToDatabase(msg, objMWLItemCollection);
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                _deldgvloadMWLItemsCollection.Invoke(null, ref error);
            }
            return objMWLItemCollection;
        }
        protected void RaiseMWLErrorEvent(MWLItemsEvents e)
        {
        }
        protected void RaiseMWLCompleteEvent(MWLEventArgs e)
        {
        }
        /// <summary>
        /// Builds one MWLItem from a single response, adds it to the passed collection and returns
        /// that same collection. Each value is read at index 0 with a default, so a missing string
        /// gives an empty string and a missing pregnancy status gives 0.
        /// </summary>
        private MWLItemCollection InsertRecordToDatabase(DicomAttributeCollection msg, MWLItemCollection objMWLItemCollection)
        {
            MWLItem mwlIitem = new MWLItem();
             GenericQueryStruct genericQueryStruct = new GenericQueryStruct();
             ScheduledProcedureStep schProcStepSeq = new ScheduledProcedureStep();
             RequestedProcedure requProceSeq = new RequestedProcedure();
             ImagingServiceRequest ImageSerReq = new ImagingServiceRequest();
             VisitIdentification visitIden = new VisitIdentification();
             VisitStatus visitStat = new VisitStatus();
             VisitRelationship visiReltion = new VisitRelationship();
            PatientIdentification patientIden= new PatientIdentification();
            PatientDemographic patientDem = new PatientDemographic();
            PatientMedical patientMedi = new PatientMedical();
            
            // Root-level Modality; the sequence block below may replace the scheduled-step copy
            // but not this one.
            genericQueryStruct.Modality = msg[DicomTags.Modality].GetString(0, string.Empty);
            String[] splitName;
           
            // A name holding "~" is treated as name and patient ID joined together, and only
            // genericQueryStruct gets the split values.
            if (msg[DicomTags.PatientsName].GetString(0, string.Empty).Contains("~"))
            {
                // "~" has no special meaning in a regular expression, so this splits on the
                // literal tilde.
                splitName = Regex.Split(msg[DicomTags.PatientsName].GetString(0, string.Empty), "~");
                if (splitName != null && splitName.Length > 0)
                {
                    if (splitName[0] != null)
                    {
                        genericQueryStruct.PatientsName = splitName[0];
                    }
                    // Regex.Split on a string containing "~" yields at least two elements, so
                    // index 1 exists. For example, "A^B~123" gives name "A^B" and ID "123";
                    // "A~B~C" keeps "A" and "B" and drops "C"; "A^B~" gives an empty ID.
                    if (splitName[1] != null)
                    {
                        genericQueryStruct.PatientID = splitName[1];
                    }
                }
            }
            else
            {
                // Without a tilde, the name and the ID come straight from their own tags.
                genericQueryStruct.PatientID = msg[DicomTags.PatientId].GetString(0, string.Empty);
                genericQueryStruct.PatientsName = msg[DicomTags.PatientsName].GetString(0, string.Empty);
            }
            genericQueryStruct.ScheduledPerformingPhysicianName = msg[DicomTags.ScheduledPerformingPhysicianName].GetString(0, string.Empty);
                  
            // Dates and times are converted only when present, so an empty tag leaves the field's
            // prior value in place.
            if (msg[DicomTags.ScheduledProcedureStepStartDate].GetString(0, string.Empty) != string.Empty)
            {
                DateTime dtScheduledProcedureStepStartDate = GenericClass.ConvertDateTime(msg[DicomTags.ScheduledProcedureStepStartDate].GetString(0, string.Empty));
                genericQueryStruct.ScheduledProcedureStepStartDate = dtScheduledProcedureStepStartDate;

            }
            if (msg[DicomTags.ScheduledProcedureStepStartTime].GetString(0, string.Empty) != string.Empty)
            {
                DateTime dtScheduledProcedureStepStartDate = GenericClass.ConvertTime(msg[DicomTags.ScheduledProcedureStepStartTime].GetString(0, string.Empty));
                genericQueryStruct.ScheduledProcedureStepStartTime = dtScheduledProcedureStepStartDate;

            }
            genericQueryStruct.ScheduledStationAeTitle = msg[DicomTags.ScheduledStationAeTitle].GetString(0, string.Empty);


            // Root-level scheduled-step values. When a Scheduled Procedure Step Sequence is found
            // below, several of these are overwritten from a sequence item.
            schProcStepSeq.schProcStepSeq.Modality = msg[DicomTags.Modality].GetString(0, string.Empty);
            schProcStepSeq.schProcStepSeq.PreMedication = msg[DicomTags.PreMedication].GetString(0, string.Empty);
            schProcStepSeq.schProcStepSeq.RequestedContrastAgent = msg[DicomTags.RequestedContrastAgent].GetString(0, string.Empty);
            schProcStepSeq.schProcStepSeq.ScheduledPerformingPhysicianName = msg[DicomTags.ScheduledPerformingPhysicianName].GetString(0, string.Empty);
            schProcStepSeq.schProcStepSeq.ScheduledProcedureStepDescription = msg[DicomTags.ScheduledProcedureStepDescription].GetString(0, string.Empty);
            schProcStepSeq.schProcStepSeq.ScheduledProcedureStepID = msg[DicomTags.ScheduledProcedureStepId].GetString(0, string.Empty);
            schProcStepSeq.schProcStepSeq.ScheduledProcedureStepLocation = msg[DicomTags.ScheduledProcedureStepLocation].GetString(0, string.Empty);
            if (msg[DicomTags.ScheduledProcedureStepStartDate].GetString(0, string.Empty) != string.Empty)
            {
                DateTime dtScheduledProcedureStepStartDate = GenericClass.ConvertDateTime(msg[DicomTags.ScheduledProcedureStepStartDate].GetString(0, string.Empty));
                schProcStepSeq.schProcStepSeq.ScheduledProcedureStepStartDate = dtScheduledProcedureStepStartDate;

            }
            if (msg[DicomTags.ScheduledProcedureStepStartTime].GetString(0, string.Empty) != string.Empty)
            {
                DateTime dtScheduledProcedureStepStartDate = GenericClass.ConvertTime(msg[DicomTags.ScheduledProcedureStepStartTime].GetString(0, string.Empty));
                schProcStepSeq.schProcStepSeq.ScheduledProcedureStepStartTime = dtScheduledProcedureStepStartDate;

            }
            schProcStepSeq.schProcStepSeq.ScheduledStationAeTitle = msg[DicomTags.ScheduledStationAeTitle].GetString(0, string.Empty);
            schProcStepSeq.schProcStepSeq.ScheduledStationName = msg[DicomTags.ScheduledStationName].GetString(0, string.Empty);
            // The same root-level CodeValue and CodingSchemeDesignator also fill the requested
            // procedure code below, so the two codes always match.
            schProcStepSeq.schProcStepSeq.schProtoCodeSeq.CodeValue = msg[DicomTags.CodeValue].GetString(0, string.Empty);
            schProcStepSeq.schProcStepSeq.schProtoCodeSeq.CodingSchemeDesignator = msg[DicomTags.CodingSchemeDesignator].GetString(0, string.Empty);
                                                  
            requProceSeq.RequestedProcedureDescription = msg[DicomTags.RequestedProcedureDescription].GetString(0, string.Empty);
            requProceSeq.RequestedProcedureID = msg[DicomTags.RequestedProcedureId].GetString(0, string.Empty);
            requProceSeq.StudyInstanceUID = msg[DicomTags.StudyInstanceUid].GetString(0, string.Empty);
            requProceSeq.StudyId = msg[DicomTags.StudyId].GetString(0, string.Empty);
            requProceSeq.refStudySeq.PatientTransportArrangements = msg[DicomTags.PatientTransportArrangements].GetString(0, string.Empty);
            // ReferencedSopClassUid and ReferencedSopInstanceUid are read again below for the
            // patient reference, so the study and patient references hold identical UIDs.
            requProceSeq.refStudySeq.ReferencedSOPClassUID = msg[DicomTags.ReferencedSopClassUid].GetString(0, string.Empty);
            requProceSeq.refStudySeq.ReferencedSOPInstanceUID = msg[DicomTags.ReferencedSopInstanceUid].GetString(0, string.Empty);
            requProceSeq.refStudySeq.RequestedProcedurePriority = msg[DicomTags.RequestedProcedurePriority].GetString(0, string.Empty);
            requProceSeq.requProcSeq.CodeValue = msg[DicomTags.CodeValue].GetString(0, string.Empty);
            requProceSeq.requProcSeq.CodingSchemeDesignator = msg[DicomTags.CodingSchemeDesignator].GetString(0, string.Empty);

            ImageSerReq.AccessionNumber = msg[DicomTags.AccessionNumber].GetString(0, string.Empty);
            ImageSerReq.ReferringPhysiciansName = msg[DicomTags.ReferringPhysiciansName].GetString(0, string.Empty);
            ImageSerReq.RequestingPhysician = msg[DicomTags.RequestingPhysician].GetString(0, string.Empty);

            visitIden.AdmissionID = msg[DicomTags.AdmissionId].GetString(0, string.Empty);

            visitStat.CurrentPatientLocation = msg[DicomTags.CurrentPatientLocation].GetString(0, string.Empty);

            visiReltion.refPatSequence.ReferencedSOPClassUID = msg[DicomTags.ReferencedSopClassUid].GetString(0, string.Empty);
            visiReltion.refPatSequence.ReferencedSOPInstanceUID =  msg[DicomTags.ReferencedSopInstanceUid].GetString(0, string.Empty);
            // patientIden keeps the raw PatientsName and PatientId tags even when the name carried
            // a tilde-joined ID, so it can differ from genericQueryStruct.
            patientIden.PatientID = msg[DicomTags.PatientId].GetString(0, string.Empty);
            patientIden.PatientsName = msg[DicomTags.PatientsName].GetString(0, string.Empty);
            patientDem.Confidentialityconstraintonpatientdata = msg[DicomTags.ConfidentialityConstraintOnPatientDataDescription].GetString(0, string.Empty);

            if (msg[DicomTags.PatientsBirthDate].GetString(0, string.Empty) != string.Empty)
            {
                // Birth date is converted only when the tag is non-empty; otherwise
                // PatientsBirthDate keeps its default.
                DateTime dtPatientsBirthDate = GenericClass.ConvertDateTime(msg[DicomTags.PatientsBirthDate].GetString(0, string.Empty));
                patientDem.PatientsBirthDate = dtPatientsBirthDate;
            }
           
            // Detects a Scheduled Procedure Step Sequence by searching the dump text. When it is
            // found, the loop below replaces root-level scheduled-step fields with values from a
            // sequence item.
            if (msg.DumpString.Contains("SQ Scheduled Procedure Step Sequence"))
            {
                // Every SQ attribute in msg is visited, not only the scheduled-step one; other
                // attribute types are skipped by the cast check.
                foreach (DicomAttribute item in msg)
                {
                    DicomAttributeSQ dicomAttributeSQ = item as DicomAttributeSQ;
                    if (dicomAttributeSQ != null)
                    {
                        String temp = dicomAttributeSQ.Values.ToString();
                        // Only the first non-null item of each SQ attribute is used. The break
                        // ends this item loop, not the foreach, so each later SQ attribute again
                        // sets the fields below from its own first item.
                        for (int i = 0; i < dicomAttributeSQ.Count; i++)
                        {
                            DicomSequenceItem scheduledProcedureSq = dicomAttributeSQ[i];
                            if (scheduledProcedureSq != null)
                            {

                                schProcStepSeq.schProcStepSeq.Modality = scheduledProcedureSq[DicomTags.Modality].GetString(0, string.Empty);
                                // An empty date or time inside the item leaves the earlier value.
                                // A present one updates both genericQueryStruct and
                                // schProcStepSeq, keeping the two in step.
                                if (scheduledProcedureSq[DicomTags.ScheduledProcedureStepStartDate].GetString(0, string.Empty) != string.Empty)
                                {
                                    DateTime dtScheduledProcedureStepStartDate = GenericClass.ConvertDateTime(scheduledProcedureSq[DicomTags.ScheduledProcedureStepStartDate].GetString(0, string.Empty));
                                    genericQueryStruct.ScheduledProcedureStepStartDate = dtScheduledProcedureStepStartDate;
                                    schProcStepSeq.schProcStepSeq.ScheduledProcedureStepStartDate = dtScheduledProcedureStepStartDate;

                                }
                                if (scheduledProcedureSq[DicomTags.ScheduledProcedureStepStartTime].GetString(0, string.Empty) != string.Empty)
                                {
                                    DateTime dtScheduledProcedureStepStartDate = GenericClass.ConvertTime(scheduledProcedureSq[DicomTags.ScheduledProcedureStepStartTime].GetString(0, string.Empty));
                                    genericQueryStruct.ScheduledProcedureStepStartTime = dtScheduledProcedureStepStartDate;
                                    schProcStepSeq.schProcStepSeq.ScheduledProcedureStepStartTime = dtScheduledProcedureStepStartDate;

                                }
                                // These five fields are overwritten whatever the item holds, so an
                                // empty value in the item clears the root-level value.
                                schProcStepSeq.schProcStepSeq.ScheduledProcedureStepDescription = scheduledProcedureSq[DicomTags.ScheduledProcedureStepDescription].GetString(0, string.Empty);
                                schProcStepSeq.schProcStepSeq.ScheduledProcedureStepID = scheduledProcedureSq[DicomTags.ScheduledProcedureStepId].GetString(0, string.Empty);
                                schProcStepSeq.schProcStepSeq.ScheduledStationAeTitle = scheduledProcedureSq[DicomTags.ScheduledStationAeTitle].GetString(0, string.Empty);
                                schProcStepSeq.schProcStepSeq.ScheduledPerformingPhysicianName = scheduledProcedureSq[DicomTags.ScheduledPerformingPhysicianName].GetString(0, string.Empty);
                                schProcStepSeq.schProcStepSeq.ScheduledStationName = scheduledProcedureSq[DicomTags.ScheduledStationName].GetString(0, string.Empty);

                                break;
                            }
                        }
                    }
                }
            }

            patientDem.PatientsSex = msg[DicomTags.PatientsSex].GetString(0, string.Empty);
            patientDem.PatientsAge = msg[DicomTags.PatientsAge].GetString(0, string.Empty);
            patientDem.PatientsWeight = msg[DicomTags.PatientsWeight].GetString(0, string.Empty);
            patientMedi.Allergies = msg[DicomTags.Allergies].GetString(0, string.Empty);
            patientMedi.MedicalAlerts = msg[DicomTags.MedicalAlerts].GetString(0, string.Empty);
            patientMedi.PatientState = msg[DicomTags.PatientState].GetString(0, string.Empty);
            // Read as an int with default 0 and narrowed to ushort, so a missing pregnancy status
            // becomes 0.
            patientMedi.PregnancyStatus = (ushort)msg[DicomTags.PregnancyStatus].GetInt32(0, 0);
            patientMedi.SpecialNeeds = msg[DicomTags.SpecialNeeds].GetString(0, string.Empty);
            patientMedi.AdditionalPatientHistory = msg[DicomTags.AdditionalPatientHistory].GetString(0, string.Empty);

            // Attaches all ten built structures to the new item before it is added to the
            // collection.
            mwlIitem.GenericQueryStructProp = genericQueryStruct;
            mwlIitem.SchProcStepProp = schProcStepSeq;
            mwlIitem.ReqPorcProp = requProceSeq;
            mwlIitem.ImageServiceRequestProp = ImageSerReq;
            mwlIitem.VisitIdenProp = visitIden;
            mwlIitem.VisitStatusProp = visitStat;
            mwlIitem.VisitRelationshipProp = visiReltion;
            mwlIitem.PatientDemographicProp = patientDem;
            mwlIitem.PatientIdentificationProp = patientIden;
            mwlIitem.PatientMedicalProp = patientMedi;

            objMWLItemCollection.Add(mwlIitem);
            return objMWLItemCollection;
        }
        /// <summary>
        /// Replaces the item's query struct and scheduled-step struct with fresh ones carrying only
        /// node settings. ModalityType fills both Modality fields, and StationName fills both the
        /// station name and the station AE title. The item's other properties are left as they
        /// were, and the same item is returned.
        /// </summary>
        public MWLItem MWLItemsStrutFillMethod(MWLItem mwlItem, MWLNode.MWLNodeStruct mwlNodeStruct)
        {
            GenericQueryStruct genericQueryStruct = new GenericQueryStruct();

            genericQueryStruct.Modality = mwlNodeStruct.ModalityType;

            mwlItem.GenericQueryStructProp = genericQueryStruct;

            ScheduledProcedureStep schProcStepSeq = new ScheduledProcedureStep();

            schProcStepSeq.schProcStepSeq.ScheduledStationName = mwlNodeStruct.StationName;
            schProcStepSeq.schProcStepSeq.ScheduledStationAeTitle = mwlNodeStruct.StationName;
            schProcStepSeq.schProcStepSeq.Modality = mwlNodeStruct.ModalityType;

            mwlItem.SchProcStepProp = schProcStepSeq;
            return mwlItem;
        }
    }
}
