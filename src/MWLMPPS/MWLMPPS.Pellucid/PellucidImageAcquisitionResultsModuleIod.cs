using System;
using Pellucid.Dicom;
using Pellucid.Dicom.Iod;
using Pellucid.Dicom.Iod.Modules;

namespace MWLMPPS.Pellucid
{
	#region MPPS Image Performed Procedure Step Module IOD
	
	/// <summary>
	/// Pellucid IOD of Image Acquisition Results Module
	/// </summary>
	/// <remarks>
	/// <para>Mostly derived from Code.Pellucid.Dicom.Iod.Modules.ImageAcquisitionResultsModuleIod</para>
	/// <para>
	/// The reason why this IOD has to be included in this assembly has to do with the way
	/// the IOD is defined in the DICOM standard.
	/// The image acquisition results module is defined in the Performed Procedure Step IOD,
	/// and is only used inside that IOD.
	/// </para>
	/// </remarks>
	//
	// Image Acquisition Results Module (PS-3.3 - C.7.10.1 Page:1002)
	//
	public class PellucidImageAcquisitionResultsModuleIod : ImageAcquisitionResultsModuleIod
	{
		#region Constructors

		/// <summary>
		/// Default constructor.
		/// </summary>
		public PellucidImageAcquisitionResultsModuleIod()
			: base()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="dicomAttributeProvider">the IDicomAttributeProvider this
		/// Pellucid IOD will be constructed upon</param>
		public PellucidImageAcquisitionResultsModuleIod(IDicomAttributeProvider dicomAttributeProvider)
			: base(dicomAttributeProvider)
		{
		}
		#endregion End of Constructors

		#region Attributes

		/// <summary>
		/// [(0040,0340)]] Performed Series Sequence Macros Type 1 Attribute
		/// </summary>
		public SequenceIodList<PellucidPerformedSeriesSequenceIod> PerformedSeriesSequenceList
		{
			// Every access builds a new wrapper over the provider's (0040,0340) attribute. If that
			// attribute is not a DicomAttributeSQ, the "as" cast passes null to the
			// SequenceIodList constructor.
			get { return new SequenceIodList<PellucidPerformedSeriesSequenceIod>(DicomAttributeProvider[DicomTags.PerformedSeriesSequence] as DicomAttributeSQ); }
		}
	#endregion	
}
	#endregion End of MPPS Image Performed Procedure Step Module IOD
}
