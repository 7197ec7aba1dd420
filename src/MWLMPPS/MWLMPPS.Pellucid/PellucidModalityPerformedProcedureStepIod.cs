using Pellucid.Dicom;
using Pellucid.Dicom.Iod.Iods;
using Pellucid.Dicom.Iod.Modules;


namespace MWLMPPS.Pellucid
{
	/// <summary>
	/// Represents a  <see cref="ModalityPerformedProcedureStepIod" />.
	/// </summary>
	public class PellucidModalityPerformedProcedureStepIod : ModalityPerformedProcedureStepIod
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PellucidModalityPerformedProcedureStepIod" /> class.
		/// </summary>
		public PellucidModalityPerformedProcedureStepIod()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PellucidModalityPerformedProcedureStepIod" /> class.
		/// </summary>
		/// <param name="dicomAttributeProvider">The underlying <see cref="IDicomAttributeProvider" />. This parameter can be null.</param>
		public PellucidModalityPerformedProcedureStepIod(IDicomAttributeProvider dicomAttributeProvider)
			: base(dicomAttributeProvider)
		{
		}

		/// <summary>
		/// Gets the value of the Sop Common Module Iod.
		/// </summary>
		public SopCommonModuleIod SopCommon
		{
			// Returns the SOP Common module read through this IOD's attribute provider.
			get { return base.GetModuleIod<SopCommonModuleIod>(); }
		}
        /// <summary>
        /// Gets the value of the Performed Procedure Step Relationship   Module IOD.
        /// </summary>
        public PellucidPerformedProcedureStepRelationshipModuleIod PellucidPerformedProcedureStepRelationship
        {
            // Requests the Pellucid-derived module type so that the admission, service-episode and
            // scheduled-step accessors it adds are available.
            get { return base.GetModuleIod<PellucidPerformedProcedureStepRelationshipModuleIod>(); }
        }
        /// <summary>
        /// Gets the value of the Performed Procedure Step Information Module IOD.
        /// </summary>
        public PellucidPerformedProcedureStepInformationModuleIod PellucidPerformedProcedureStepInformation
        {
            // Requests the Pellucid-derived information module rather than the base module type.
            get { return base.GetModuleIod<PellucidPerformedProcedureStepInformationModuleIod>(); }
        }
         /// <summary>
        /// Gets the value of the Image Acquisition Results IOD.
        /// </summary>
        public PellucidImageAcquisitionResultsModuleIod PellucidImageAcquisitionResults
        {
            // Requests the Pellucid-derived acquisition results module rather than the base module
            // type.
            get { return base.GetModuleIod<PellucidImageAcquisitionResultsModuleIod>(); }
        }
        /// <summary>
        /// Assign series common tags to the underlying collection.
        /// </summary>
        public void SetCommonTags()
        {
            // Writes through the same provider the module properties read, so their values reflect
            // the tags set here.
            ModalityPerformedProcedureStepIod.SetCommonTags(base.DicomAttributeProvider);
        }
	}
}
