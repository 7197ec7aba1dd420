// Replacement for Pellucid.Dicom.Iod (ClearCanvas API shape): the patient and study level query identifiers (C-FIND
// responses) and the referenced instance sequence item.
using System;
using System.Collections.Generic;
using Pellucid.Dicom.Iod.Sequences;

namespace Pellucid.Dicom.Iod
{
    /// <summary>An identifier over an attribute collection.</summary>
    public abstract class QueryIodBase
    {
        protected QueryIodBase()
            : this(new DicomAttributeCollection())
        {
        }

        protected QueryIodBase(IDicomAttributeProvider provider)
        {
            DicomAttributeProvider = provider;
        }

        public IDicomAttributeProvider DicomAttributeProvider { get; }

        /// <summary>Adds the attribute with no value (a return key of the response).</summary>
        public void SetAttributeNull(uint tag)
        {
            DicomAttributeProvider[tag].SetNullValue();
        }

        public void SetAttributeNull(DicomTag tag)
        {
            DicomAttributeProvider[tag].SetNullValue();
        }

        public string PatientId
        {
            get { return DicomAttributeProvider[DicomTags.PatientId].GetString(0, string.Empty); }
            set { DicomAttributeProvider[DicomTags.PatientId].SetStringValue(value); }
        }

        public PersonName PatientsName
        {
            get { return new PersonName(DicomAttributeProvider[DicomTags.PatientsName].ToString()); }
            set { DicomAttributeProvider[DicomTags.PatientsName].SetStringValue(value == null ? null : value.ToString()); }
        }

        public string PatientsSex
        {
            get { return DicomAttributeProvider[DicomTags.PatientsSex].GetString(0, string.Empty); }
            set { DicomAttributeProvider[DicomTags.PatientsSex].SetStringValue(value); }
        }

        public DateTime PatientsBirthDate
        {
            get { return DicomAttributeProvider[DicomTags.PatientsBirthDate].GetDateTime(0, DateTime.MinValue); }
            set { DicomAttributeProvider[DicomTags.PatientsBirthDate].SetDateTime(0, value); }
        }

        protected void SetString(uint tag, string value)
        {
            DicomAttributeProvider[tag].SetStringValue(value);
        }

        protected string GetString(uint tag)
        {
            return DicomAttributeProvider[tag].GetString(0, string.Empty);
        }
    }
}

namespace Pellucid.Dicom.Iod.Iods
{
    public class StudyQueryIod : QueryIodBase
    {
        public string StudyInstanceUid
        {
            get { return GetString(DicomTags.StudyInstanceUid); }
            set { SetString(DicomTags.StudyInstanceUid, value); }
        }

        public string AccessionNumber
        {
            get { return GetString(DicomTags.AccessionNumber); }
            set { SetString(DicomTags.AccessionNumber, value); }
        }

        public string StudyId
        {
            get { return GetString(DicomTags.StudyId); }
            set { SetString(DicomTags.StudyId, value); }
        }

        public string StudyDescription
        {
            get { return GetString(DicomTags.StudyDescription); }
            set { SetString(DicomTags.StudyDescription, value); }
        }

        public string ModalitiesInStudy
        {
            get { return DicomAttributeProvider[DicomTags.ModalitiesInStudy].ToString(); }
            set { SetString(DicomTags.ModalitiesInStudy, value); }
        }

        public string ReferringPhysiciansName
        {
            get { return GetString(DicomTags.ReferringPhysiciansName); }
            set { SetString(DicomTags.ReferringPhysiciansName, value); }
        }

        public DateTime? StudyDate
        {
            get
            {
                DateTime value;
                return DicomAttributeProvider[DicomTags.StudyDate].TryGetDateTime(0, out value) ? value : (DateTime?)null;
            }
            set
            {
                if (value.HasValue)
                {
                    DicomAttributeProvider[DicomTags.StudyDate].SetDateTime(0, value.Value);
                }
                else
                {
                    DicomAttributeProvider[DicomTags.StudyDate].SetNullValue();
                }
            }
        }

        public DateTime StudyTime
        {
            get { return DicomAttributeProvider[DicomTags.StudyTime].GetDateTime(0, DateTime.MinValue); }
            set { DicomAttributeProvider[DicomTags.StudyTime].SetDateTime(0, value); }
        }
    }

    public class PatientQueryIod : QueryIodBase
    {
        public ushort NumberOfPatientRelatedInstances
        {
            get { return DicomAttributeProvider[DicomTags.NumberOfPatientRelatedInstances].GetUInt16(0, 0); }
            set { DicomAttributeProvider[DicomTags.NumberOfPatientRelatedInstances].SetUInt16(0, value); }
        }

        public ushort NumberOfPatientRelatedSeries
        {
            get { return DicomAttributeProvider[DicomTags.NumberOfPatientRelatedSeries].GetUInt16(0, 0); }
            set { DicomAttributeProvider[DicomTags.NumberOfPatientRelatedSeries].SetUInt16(0, value); }
        }

        public ushort NumberOfPatientRelatedStudies
        {
            get { return DicomAttributeProvider[DicomTags.NumberOfPatientRelatedStudies].GetUInt16(0, 0); }
            set { DicomAttributeProvider[DicomTags.NumberOfPatientRelatedStudies].SetUInt16(0, value); }
        }

        public string EthnicGroup
        {
            get { return GetString(DicomTags.EthnicGroup); }
            set { SetString(DicomTags.EthnicGroup, value); }
        }

        public string OtherPatientIds
        {
            get { return GetString(DicomTags.OtherPatientIds); }
            set { SetString(DicomTags.OtherPatientIds, value); }
        }

        public string OtherPatientNames
        {
            get { return GetString(DicomTags.OtherPatientNames); }
            set { SetString(DicomTags.OtherPatientNames, value); }
        }

        public string PatientComments
        {
            get { return GetString(DicomTags.PatientComments); }
            set { SetString(DicomTags.PatientComments, value); }
        }

        public DateTime PatientsBirthTime
        {
            get { return DicomAttributeProvider[DicomTags.PatientsBirthTime].GetDateTime(0, DateTime.MinValue); }
            set { DicomAttributeProvider[DicomTags.PatientsBirthTime].SetDateTime(0, value); }
        }

        /// <summary>Items added here are added to the Referenced SOP Instance sequence (0008,114A).</summary>
        public ICollection<ReferencedInstanceSequenceIod> ReferencedInstanceSequenceList
        {
            get { return new SequenceItemList<ReferencedInstanceSequenceIod>((DicomAttributeSQ)DicomAttributeProvider[DicomTags.ReferencedInstanceSequence], i => i.DicomSequenceItem); }
        }
    }
}
