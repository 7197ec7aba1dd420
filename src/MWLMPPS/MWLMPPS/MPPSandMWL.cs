using System;
using System.Collections;
using Pellucid.Dicom;
using Pellucid.Dicom.Iod;
using Pellucid.Dicom.Iod.Modules;

namespace MWLMPPS
{
	#region MWL and MPPS Item Collection

	/// <summary>
	/// Collection of MWLItem
	/// </summary>
	public class MWLItemCollection : CollectionBase
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public MWLItemCollection()
		{
		}

		/// <summary>
		/// Indexer
		/// </summary>
		public MWLItem this[int index]
		{
			// Anything added through the IList interface of CollectionBase is not type checked
			// here, so a non-MWLItem entry makes this cast throw InvalidCastException.
			get { return (MWLItem)List[index]; }
			set { List[index] = value; }
		}

		/// <summary>
		/// Returns the index of the queried item
		/// </summary>
		/// <param name="item">queried item</param>
		/// <returns>If found, returns non-negative value; otherwise, returns -1</returns>
		public int IndexOf(MWLItem item)
		{
			return List.IndexOf(item);
		}

		/// <summary>
		/// Add an item into the collection
		/// </summary>
		/// <param name="item">item to be added</param>
		/// <returns>Returns the index where is item is added</returns>
		public int Add(MWLItem item)
		{
			return List.Add(item);
		}

		/// <summary>
		/// Remove an item from the collection
		/// </summary>
		/// <param name="item">item to be removed</param>
		public void Remove(MWLItem item)
		{
			// InnerList.Remove skips the CollectionBase checks that List runs, so removing an item
			// that is not in the collection does nothing instead of throwing ArgumentException.
			InnerList.Remove(item);
		}

		/// <summary>
		/// Copy the items to a System.Array
		/// </summary>
		/// <param name="array">Copies the elements of the Collection to a 
		/// System.Array that is serving as the receipient</param>
		/// <param name="index">the destination index into array where 
		/// collection is to be copied</param>
		/// <returns>void</returns>
		public void CopyTo(Array array, int index)
		{
			List.CopyTo(array, index);
		}

		/// <summary>
		/// Add a collection of MWLItem into this collection
		/// </summary>
		/// <param name="collection">collection to be added</param>
		public void AddRange(MWLItemCollection collection)
		{
			// Items are appended in source order and duplicates are kept. Count is read again on
			// every pass, and a null collection throws NullReferenceException.
			for (int i = 0; i < collection.Count; i++)
			{
				// add the item into this collection
				List.Add(collection[i]);
			}
		}

		/// <summary>
		/// Add an array of MWLItem into this collection
		/// </summary>
		/// <param name="collection">array to be added</param>
		public void AddRange(MWLItem[] collection)
		{
			// Null elements of the array are added as they are. A null array throws
			// NullReferenceException.
			foreach (MWLItem item in collection)
			{
				List.Add(item);
			}
		}

		/// <summary>
		/// Check if the collection contains the queried MWLItem
		/// </summary>
		/// <param name="item">the queried object</param>
		/// <returns>Returns true if found, false otherwise</returns>
		public bool Contains(MWLItem item)
		{
			return List.Contains(item);
		}

		/// <summary>
		/// Insert an item into this collection
		/// </summary>
		/// <param name="index">indicate where to insert</param>
		/// <param name="item">item to be inserted</param>
		public void Insert(int index, MWLItem item)
		{
			List.Insert(index, item);
		}
	}

	#endregion
}

namespace MWLMPPS.Pellucid
{
	#region Pellucid Defined Sequence IOD and Macros

	/// <summary>
	/// Pellucid defined Visit Relationship IOD
	/// </summary>
	public class PellucidVisitRelationshipIod : SequenceIodBase
	{
		#region Constructor

		/// <summary>
		/// Constructor
		/// </summary>
		public PellucidVisitRelationshipIod()
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="dicomSequenceItem">the DicomSequenceItem this IOD is constructed upon</param>
		public PellucidVisitRelationshipIod(DicomSequenceItem dicomSequenceItem)
			: base(dicomSequenceItem)
		{
		}

		#endregion

		#region Attributes

		/// <summary>[(0008,1120)] Referenced Patient Sequence</summary>
		public SequenceIodList<PellucidReferencedPatientSequenceMacro> PellucidReferencedPatientSequenceMacroList
		{
			// Each read builds a new list object. The "as" cast gives null when (0008,1120) is not
			// held as a sequence attribute.
			get { return new SequenceIodList<PellucidReferencedPatientSequenceMacro>(DicomAttributeProvider[0x00081120u] as DicomAttributeSQ); }
		}

		#endregion // End of Attributes
	}

	/// <summary>
	/// Pellucid defined Requested Procedure Study Sequence IOD
	/// </summary>
	public class PellucidRequestedProcedureStudySequence : RequestedProcedureModuleIod
	{
		#region Constructor

		/// <summary>
		/// Constructor
		/// </summary>
		public PellucidRequestedProcedureStudySequence()
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="dicomSequenceItem">the DicomSequenceItem this IOD is constructed upon</param>
		public PellucidRequestedProcedureStudySequence(DicomSequenceItem dicomSequenceItem)
			: base(dicomSequenceItem)
		{
		}

		#endregion

		#region Attributes

		/// <summary>[(0040,1004)] Patient Transport Arrangements Type 2 Attribute</summary>
		public string PatientTransportArrangements
		{
			set { DicomAttributeProvider[0x00401004u].SetString(0, value); }
			// Only value 0 is read or written. An absent value reads back as an empty string.
			get { return DicomAttributeProvider[0x00401004u].GetString(0, string.Empty); }
		}

		/// <summary>[(0040,1010)] Names of Intended Recipients of Results Type 2 Attribute</summary>
		public PersonName NamesOfIntendedRecipientsOfResults
		{
			// A null PersonName throws NullReferenceException here, because ToString is called
			// before anything is stored.
			set { DicomAttributeProvider[0x00401010u].SetString(0, value.ToString()); }
			// When the attribute has no value, a PersonName built from an empty string is
			// returned, never null.
			get { return new PersonName(DicomAttributeProvider[0x00401010u].GetString(0, string.Empty)); }
		}

		/// <summary>[(0040,1400)] Requested Procedure Comments</summary>
		public string RequestedProcedureComments 
		{
			// This setter uses SetStringValue, while the other string setters in this file write
			// value index 0 with SetString.
			set { DicomAttributeProvider[DicomTags.RequestedProcedureComments].SetStringValue(value); }
			get { return DicomAttributeProvider[DicomTags.RequestedProcedureComments].GetString(0, string.Empty); }
		}

		/// <summary>[(0032,1064)] Requested Procedure Code Sequence Type 3 Attribute</summary>
		public SequenceIodList<PellucidCodeSequenceMacros> PellucidRequestedProcedureCodeSequenceList 
		{
			// Each read wraps (0032,1064) in a new list object, giving null for the attribute when
			// it is not a sequence attribute.
			get { return new SequenceIodList<PellucidCodeSequenceMacros>(DicomAttributeProvider[DicomTags.RequestedProcedureCodeSequence] as DicomAttributeSQ); }
		}

		/// <summary>[(0008,1110)] Referenced Study Sequence</summary>
		public SequenceIodList<PellucidReferencedPatientSequenceMacro> PellucidReferencedStudySequenceMacroList
		{
			get { return new SequenceIodList<PellucidReferencedPatientSequenceMacro>(DicomAttributeProvider[0x00081110u] as DicomAttributeSQ); }
		}
		#endregion


		#region Public method

		/// <summary>
		/// Set the common tags for the Requested Procedure 
		/// </summary>
		/// <param name="pellucidRequestedProcedureStudySequence">The object whose tags are to be set.</param>
		public static void SetCommonTags(PellucidRequestedProcedureStudySequence pellucidRequestedProcedureStudySequence)
		{
			//disable empty string
			pellucidRequestedProcedureStudySequence.SetAttributeNull(0x00401004u);
		}

		/// <summary>
		/// Convenience method for setting common tags on this object.
		/// </summary>
		public void SetCommonTags()
		{
			// Both forms share the static body, so they always set the same tags. Calling either
			// one after PatientTransportArrangements has been given a value replaces that value
			// with a null (0040,1004).
			PellucidRequestedProcedureStudySequence.SetCommonTags(this);
		}

		#endregion
	}


	#endregion // End of Pellucid Defined Sequence IOD and Macros

}

namespace MWLMPPS.Pellucid
{
	/// <summary>
	/// Defines the IOD Patient Identification Module.
	/// </summary>
	/// <remarks>
	/// <para>Mostly derived from Code.Pellucid.Dicom.Iod.Modules.Patient.PatientIdentificationModuleIod</para>
	/// <para>
	/// The reason why this IOD has to be included in this assembly has to do with the way
	/// the IOD is defined in the DICOM standard.
	/// </para>
	/// </remarks>
	//
	// Patient Identification Module (PS-3.3 - C.7.1.1 Page:877)
	//
	public class PellucidPatientIdentificationModuleIod : PatientIdentificationModuleIod
	{
		#region Constructors

		/// <summary>
		/// Default constructor
		/// </summary>
		public PellucidPatientIdentificationModuleIod(){
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="dicomAttributeProvider">the IDicomAttributeProvider this
		/// IOD will be constructed upon</param>
		public PellucidPatientIdentificationModuleIod(IDicomAttributeProvider dicomAttributeProvider) :
			base(dicomAttributeProvider){
		}
		#endregion End of Constructors

		#region Attributes

		/// <summary>
		/// [Specific Character Set(0008, 0005) Type 1C Attribute]
		/// </summary>
		public string SpecificCharacterSet
		{
			set{ DicomAttributeProvider[DicomTags.SpecificCharacterSet].SetString(0, value);	}
			get{ return DicomAttributeProvider[DicomTags.SpecificCharacterSet].GetString(0, string.Empty); }
		}

		/// <summary>[(0010 1000)] Other Patient IDs Type 3 Attribute</summary>
		public string OtherPatientIds
		{
			// Only the first value of (0010,1000) is read or written.
			set{ DicomAttributeProvider[0x00101000u].SetString(0, value); }
			get{return DicomAttributeProvider[0x00101000u].GetString(0, string.Empty);}
		}

		/// <summary>[(0010,1010)] Patient's Age Type 3 Attribute</summary>
		public string PatientsAge 
		{
			set{ DicomAttributeProvider[DicomTags.PatientsAge].SetString(0, value); }
			get{return DicomAttributeProvider[DicomTags.PatientsAge].GetString(0, string.Empty);}
		}

		/// <summary>[(0010 4000)] Patient Comments Type 3 Attribute</summary>
		public string PatientComments 
		{
			set{ DicomAttributeProvider[DicomTags.PatientComments].SetStringValue(value); }
			get{return DicomAttributeProvider[DicomTags.PatientComments].GetString(0, string.Empty);}
		}
		#endregion
	}
}
