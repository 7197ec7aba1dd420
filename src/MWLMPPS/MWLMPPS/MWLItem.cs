/*
 * Plain value-type containers for the fields of one modality worklist item, grouped by worklist
 * module. MWLItem bundles one of each container with a flattened set of query keys and an optional
 * logging callback. Nested structs model each sequence as a single item, so only one protocol
 * code, one procedure code, one referenced study and one referenced patient can be held. No code
 * here reads or writes DICOM data; callers fill and read the structs.
 */
using System;




using Pellucid.Configuration;

using Pellucid.Common.Dicom;

using Pellucid.Dicom;

using Pellucid.Dicom.Network;

using Pellucid.Dicom.Iod;

using Pellucid.Dicom.Iod.Modules;

using Pellucid.Dicom.Iod.Sequences;

using Pellucid.Dicom.Iod.Macros;

namespace MWLMPPS

{  
    #region Structue Declarations

    /// <summary>
    /// Holds one scheduled procedure step with start date and start time in separate DateTime
    /// fields; unset DateTime fields equal DateTime.MinValue and unset strings are null.
    /// </summary>
    public struct ScheduledProcStepSeqStruct

    {

        public String ScheduledStationAeTitle;

        public DateTime ScheduledProcedureStepStartDate;

        public DateTime ScheduledProcedureStepStartTime;

        public String Modality;

        public String ScheduledPerformingPhysicianName;

        public String ScheduledProcedureStepDescription;

        public String ScheduledStationName;

        public String ScheduledProcedureStepLocation;

        public String PreMedication;

        public String ScheduledProcedureStepID;

        public String RequestedContrastAgent;

        public String ContainerIdentifier;

        public ScheduledProtocolCodeSequence schProtoCodeSeq;

    }



    public struct ScheduledProtocolCodeSequence

    {

        public String CodeValue;

        public String CodingSchemeDesignator;

    }



    /// <summary>
    /// Carries the study instance UID and study ID together with one requested procedure code and
    /// one referenced study item.
    /// </summary>
    public struct RequestedProcedure

    {

        public String RequestedProcedureID;

        public String RequestedProcedureDescription;

        public String StudyInstanceUID;

        public String StudyId;

        public RequestedProcedureCodeSequence requProcSeq;

        public ReferencedStudySequence refStudySeq;



    }



    public struct ReferencedStudySequence

    {

        public String ReferencedSOPClassUID;

        public String ReferencedSOPInstanceUID;

        /// <summary>
        /// Priority and transport arrangements live in the referenced study struct rather than in
        /// RequestedProcedure, so they are reached through refStudySeq.
        /// </summary>
        public String RequestedProcedurePriority;

        public String PatientTransportArrangements;

    }



    public struct RequestedProcedureCodeSequence

    {

        public String CodeValue;

        public String CodingSchemeDesignator;

    }



    public struct ImagingServiceRequest

    {

        public String AccessionNumber;

        public String RequestingPhysician;

        public String ReferringPhysiciansName;

    }



    public struct VisitIdentification

    {

        public String AdmissionID;

    }



    public struct VisitStatus

    {

        public String CurrentPatientLocation;

    }



    public struct VisitRelationship

    {

        public ReferencedPatientSequence refPatSequence;

    }



    public struct ReferencedPatientSequence

    {

        public String ReferencedSOPClassUID;

        public String ReferencedSOPInstanceUID;

    }



    public struct PatientIdentification

    {

        public String PatientsName;

        public String PatientID;

    }



    public struct PatientDemographic

    {

        public DateTime PatientsBirthDate;

        public String PatientsSex;

        /// <summary>
        /// Age and weight are kept as strings, with no parsing or unit handling here.
        /// </summary>
        public String PatientsAge;

        public String PatientsWeight;

        public String Confidentialityconstraintonpatientdata;

    }



    public struct PatientMedical

    {

        public String PatientState;

        /// <summary>
        /// Stored as a number rather than a string, so an unset value is 0.
        /// </summary>
        public UInt16 PregnancyStatus;

        public String  MedicalAlerts;

        public String Allergies;

        public String SpecialNeeds;

        public String AdditionalPatientHistory;

    }



    /// <summary>
    /// Wraps the step sequence struct in one more level, so a step's fields are reached as
    /// SchProcStepProp.schProcStep.
    /// </summary>
    public struct ScheduledProcedureStep

    {

        public ScheduledProcStepSeqStruct schProcStepSeq;

    }

    /// <summary>
    /// Gathers query keys from several modules into one flat struct; its fields share names with
    /// fields in ScheduledProcStepSeqStruct, PatientIdentification and RequestedProcedure but are
    /// stored separately from them.
    /// </summary>
    public struct GenericQueryStruct
    {
        public String ScheduledStationAeTitle;
        public DateTime ScheduledProcedureStepStartDate;
        public DateTime ScheduledProcedureStepStartTime;
        public String Modality;
        public String ScheduledPerformingPhysicianName;
        public String PatientsName;
        public String PatientID;
        public String StudyId;
    }

    #endregion
    public class MWLItem
    {

        public delegate void WriteToLog(String Message);



        /// <summary>
        /// Starts null, so invoking WriteDataToLog before a handler is assigned throws a
        /// NullReferenceException.
        /// </summary>
        private WriteToLog _writeToLog = null;

        public WriteToLog WriteDataToLog

        {

            get { return _writeToLog; }

            set { _writeToLog = value; }

        }

        private ScheduledProcedureStep _schProcStep;


        /// <summary>
        /// Each property below returns a copy of a struct value. To change a field, read the struct
        /// into a local, edit it and assign it back. Assigning through the getter, such as
        /// SchProcStepProp.schProcStep.Modality, does not compile.
        /// </summary>
        public ScheduledProcedureStep SchProcStepProp
        {
            get { return _schProcStep; }

            set { _schProcStep = value; }

        }



        private RequestedProcedure _reqProc;

        public RequestedProcedure ReqPorcProp

        {

            get { return _reqProc; }

            set { _reqProc = value; }

        }



        private ImagingServiceRequest _imageServiceRequest;

        public ImagingServiceRequest ImageServiceRequestProp
        {
            get { return _imageServiceRequest; }

            set { _imageServiceRequest = value; }

        }



        private VisitIdentification _visitIden;

        public VisitIdentification VisitIdenProp
        {
            get { return _visitIden; }

            set { _visitIden = value; }

        }



        private VisitStatus _visitStatus;

        public VisitStatus VisitStatusProp
        {
            get { return _visitStatus; }

            set { _visitStatus = value; }

        }



        private VisitRelationship _visitRelationship;

        public VisitRelationship VisitRelationshipProp
        {
            get { return _visitRelationship; }

            set { _visitRelationship = value; }

        }



        private PatientIdentification _patientIdentification;

        public PatientIdentification PatientIdentificationProp
        {

            get { return _patientIdentification; }

            set { _patientIdentification = value; }

        }



        private PatientDemographic _patientDemographic;

        public PatientDemographic PatientDemographicProp
        {

            get { return _patientDemographic; }

            set { _patientDemographic = value; }

        }



        private PatientMedical _patientMedical;

        public PatientMedical PatientMedicalProp
        {
            get { return _patientMedical; }

            set { _patientMedical = value; }

        }



        private GenericQueryStruct _genericQueryStruct;

        public GenericQueryStruct GenericQueryStructProp
        {
            get { return _genericQueryStruct; }

            set { _genericQueryStruct = value; }

        }
    }
}
