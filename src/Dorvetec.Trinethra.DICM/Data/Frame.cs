/*
 * A plain settable carrier for one image and the patient, study, series, equipment and acquisition
 * values that CreateDicomFile copies into a DICOM file. Nothing is checked when a value is set.
 */
using System;
using System.Drawing;

namespace Dorvetec.Trinethra.DICM.Data
{
    /// <summary>
    /// One image with the patient, study, series and device details it is written to a DICOM file with.
    /// </summary>
    public class Frame
    {
        public int Id { get; set; }
        public int ImageID { get; set; }
        public string File { get; set; }
        /// <summary>
        /// The file is written to a "Dicom" subfolder of this folder, which is created if it is
        /// missing.
        /// </summary>
        public string VisitPath { get; set; }
        public Bitmap Data { get; set; }
        public string Mrn { get; set; }
        public string Name { get; set; }
        public string Gender { get; set; }
        public string Age { get; set; }
        /// <summary>
        /// Read as yyyyMMdd text. Any other form, or null, leaves the date of birth out of the
        /// file.
        /// </summary>
        public string BirthDate { get; set; }
        public string BirthTime { get; set; }
        public DateTime InstanceCreationDate { get; set; }
        public DateTime InstanceCreationTime { get; set; }
        public DateTime StudyDate { get; set; }
        public DateTime SeriesDate { get; set; }
        public DateTime StudyTime { get; set; }
        public DateTime SeriesTime { get; set; }
        public DateTime AcquisitionDate { get; set; }
        public DateTime AcquisitionDateTime { get; set; }
        public DateTime AcquisitionTime { get; set; }
        public string StudyDescription { get; set; }
        public string ReferringPhysician { get; set; }
        public string Manufacturer { get; set; }
        public string ManufactureModelName { get; set; }
        public string DeviceId { get; set; }
        public string SoftwareVersion { get; set; }
        /// <summary>
        /// Parsed to an integer when the file is written. Text that doesn't parse, such as an empty
        /// string, becomes 0.
        /// </summary>
        public string SeriesNumber { get; set; }
        public int AcquisitionNumber { get; set; }
        public int InstanceNumber { get; set; }
        public string Fov { get; set; }
        public string AccessionNumber { get; set; }
        /// <summary>
        /// If this is null or empty, the writer generates a new study UID, so set it to keep the
        /// image in an existing study.
        /// </summary>
        public string StudyInstanceUID { get; set; }
        public string Institution { get; set; }
        public string Laterality { get; set; }
        public string AnatomicRegionSequence { get; set; }
        public string SynchronizationTrigger { get; set; }
        public string PupilDilated { get; set; }
        public string AnatomicalOrientationType { get; set; }
    }
}
