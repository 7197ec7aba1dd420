/*
 * Builds C-FIND identifiers for two queries: a study-level query and a modality worklist query.
 * Under DICOM query rules, an empty value is a return key, which the peer sends back without
 * filtering on it. A non-empty value restricts which records match.
 */
using System.Globalization;

using Dicom;

using Dorvetec.Trinethra.DICM.Data;

namespace Dorvetec.Trinethra.DICM
{
    /// <summary>
    /// The identifiers of the C-FIND queries: matching keys with a value, return keys left empty.
    /// </summary>
    public static partial class IOD
    {
        #region -> Study Query

        /// <summary>
        /// Every key is left empty, so as built the query matches any study the peer holds at STUDY
        /// level. Filtering needs a value set on a key before the query is sent.
        /// </summary>
        public static DicomDataset createCFindIod()
        {
            DicomDataset iod = new DicomDataset();
            iod.AddOrUpdate(DicomTag.QueryRetrieveLevel, "STUDY");
            iod.AddOrUpdate(DicomTag.PatientID, string.Empty);
            iod.AddOrUpdate(DicomTag.PatientName, string.Empty);
            iod.AddOrUpdate(DicomTag.StudyInstanceUID, string.Empty);
            iod.AddOrUpdate(DicomTag.StudyID, string.Empty);
            iod.AddOrUpdate(DicomTag.StudyDate, string.Empty);
            iod.AddOrUpdate(DicomTag.StudyTime, string.Empty);
            iod.AddOrUpdate(DicomTag.StudyDescription, string.Empty);
            iod.AddOrUpdate(DicomTag.AccessionNumber, string.Empty);
            iod.AddOrUpdate(DicomTag.ReferringPhysicianName, string.Empty);
            return iod;
        }
        #endregion

        #region -> Modality Worklist Query

        /// <summary>
        /// Works on the caller's dataset: AddOrUpdate replaces any value already there for these
        /// tags, and the same object is returned.
        /// </summary>
        public static DicomDataset CreateWorkListIod(DicomDataset iod, DicmServiceClass me, SearchList sl)
        {
            iod.AddOrUpdate(DicomTag.PatientID, sl.PatientId);
            iod.AddOrUpdate(DicomTag.PatientName, sl.PatientName);
            iod.AddOrUpdate(DicomTag.AccessionNumber, sl.AccessionNumber);
            iod.AddOrUpdate(DicomTag.PatientSex, string.Empty);
            iod.AddOrUpdate(DicomTag.PatientBirthDate, string.Empty);
            iod.AddOrUpdate(DicomTag.PatientWeight, string.Empty);
            iod.AddOrUpdate(DicomTag.StudyInstanceUID, string.Empty);
            iod.AddOrUpdate(DicomTag.StudyDate, string.Empty);
            iod.AddOrUpdate(DicomTag.StudyDescription, string.Empty);
            iod.AddOrUpdate(DicomTag.ReferringPhysicianName, string.Empty);
            iod.AddOrUpdate(DicomTag.RequestedProcedureID, string.Empty);
            iod.AddOrUpdate(DicomTag.RequestedProcedureDescription, string.Empty);

            // With a range, both ends are written as yyyyMMdd and joined by a hyphen, forming a
            // DICOM date range that includes both days. Without a range, the empty value matches
            // any date.
            string scheduledDate = string.Empty;
            if (sl.ScheduledDateTime != null)
            {
                scheduledDate = sl.ScheduledDateTime.Minimum.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + "-" + sl.ScheduledDateTime.Maximum.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            }

            DicomDataset sps = new DicomDataset();
            // Uses this node's own AE title as the scheduled station, so only steps scheduled for
            // this station match.
            sps.AddOrUpdate(DicomTag.ScheduledStationAETitle, me.AET);
            sps.AddOrUpdate(DicomTag.Modality, sl.Modality);
            sps.AddOrUpdate(DicomTag.ScheduledProcedureStepStartDate, scheduledDate);
            sps.AddOrUpdate(DicomTag.ScheduledProcedureStepStartTime, string.Empty);
            sps.AddOrUpdate(DicomTag.ScheduledPerformingPhysicianName, string.Empty);
            sps.AddOrUpdate(DicomTag.ScheduledProcedureStepDescription, string.Empty);
            sps.AddOrUpdate(DicomTag.ScheduledProcedureStepID, string.Empty);
            // The step's keys are nested as a single item in the scheduled procedure step
            // sequence.
            iod.Add(DicomTag.ScheduledProcedureStepSequence, sps);
            return iod;
        }
        #endregion
    }
}
