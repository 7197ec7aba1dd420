/*
 * Extends the library's scheduled procedure step sequence item and patient medical module with
 * extra worklist attributes. Each property reads or writes straight through DicomAttributeProvider
 * by tag. Date and time getters pass DateTime.MinValue as the default, and string getters pass an
 * empty string. The protocol code sequence is exposed as a typed list of
 * PellucidCodeSeqSchemMacros items.
 */
using Pellucid.Dicom.Iod.Sequences;

using Pellucid.Dicom.Iod.Macros;

using Pellucid.Dicom;

using Pellucid.Dicom.Iod.Modules;

using Pellucid.Dicom.Iod;

namespace MWLMPPS.Pellucid

{

    public class PellucidPatientIdentificationModuleSequenceIod : ScheduledProcedureStepSequenceIod

    {

        public PellucidPatientIdentificationModuleSequenceIod() { }

        /// <summary>
        /// Wraps an existing sequence item, so the properties below read and write that item's
        /// attributes.
        /// </summary>
        public PellucidPatientIdentificationModuleSequenceIod(DicomSequenceItem dicomSequenceItem) : base(dicomSequenceItem) { }



        public System.DateTime ScheduledProcedureStepStartTime
        {
            get { return this.DicomAttributeProvider[DicomTags.ScheduledProcedureStepStartTime].GetDateTime(0, System.DateTime.MinValue); }

            set { this.DicomAttributeProvider[DicomTags.ScheduledProcedureStepStartTime].SetDateTime(0, value); }

        }



        /// <summary>
        /// This property and the two below address their attributes by raw numeric tag rather than
        /// by a DicomTags constant.
        /// </summary>
        public System.DateTime ScheduledProcedureStepEndDate
        {
            get { return this.DicomAttributeProvider[0x00400004].GetDateTime(0, System.DateTime.MinValue); }

            set { this.DicomAttributeProvider[0x00400004].SetDateTime(0, value); }

        }



        public System.DateTime ScheduledProcedureStepEndTime
        {
            get { return this.DicomAttributeProvider[0x00400005].GetDateTime(0, System.DateTime.MinValue); }

            set { this.DicomAttributeProvider[0x00400005].SetDateTime(0, value); }

        }

        public string CommentsOnTheScheduledProcedureStep
        {
            get { return this.DicomAttributeProvider[0x00400400].GetString(0,string.Empty); }

            set { this.DicomAttributeProvider[0x00400400].SetStringValue(value); }

        }
        public SequenceIodList<PellucidCodeSeqSchemMacros> PellucidScheduledProtocolCodeSequenceMacrosList

        {

            // A new list is built on every read, and the as cast gives null when the attribute is
            // not a DicomAttributeSQ.
            get { return new SequenceIodList<PellucidCodeSeqSchemMacros>(this.DicomAttributeProvider[DicomTags.ScheduledProtocolCodeSequence] as DicomAttributeSQ); }

        }



        static public void SetCommonTags(PellucidPatientIdentificationModuleSequenceIod pellucidPatientIdentificationModuleIod)
        {
            // Marks the start time attribute null; it is the only tag this method touches.
            pellucidPatientIdentificationModuleIod.SetAttributeNull(DicomTags.ScheduledProcedureStepStartTime);
        }



        public void SetCommonTags()

        {

            // Delegates to the static overload, so both entry points set the same tags.
            SetCommonTags(this);

        }
    }

    public class PellucidPatientMedicalModule : PatientMedicalModule
    {

        public PellucidPatientMedicalModule() { }



        public PellucidPatientMedicalModule(DicomAttributeCollection dicomAttributeCollection) : base(dicomAttributeCollection) { }



        public string AdditionalPatientHistory
        {

            get { return this.DicomAttributeProvider[DicomTags.AdditionalPatientHistory].GetString(0,string.Empty); }

            set { this.DicomAttributeProvider[DicomTags.AdditionalPatientHistory].SetStringValue(value); }

        }
    }
}
