/*
 * Turns a Frame into an ophthalmic photography DICOM file. Each call generates fresh SOP instance
 * and series UIDs, and the study UID is the frame's when it has one. Each module is filled from
 * the frame and written through a single writer object in a fixed chain that ends with the pixels
 * and the save. The file is written to VisitPath\Dicom\<SOP instance UID>.dcm, so each call makes
 * a new file. The caller gets back the path and the three UIDs to record.
 */
using System;
using System.Globalization;
using System.IO;
using Dorvetec.Trinethra.DICM.Data;
using PellucidDorvetecDicomApi;

namespace Dorvetec.Trinethra.DICM
{
    public static partial class IOD
    {
        /// <summary>
        /// Used both as the SOP class in the SOP common module and as the media storage SOP class,
        /// so the two always agree.
        /// </summary>
        private const string OphthalmicPhotography8BitImageStorage = "1.2.840.10008.5.1.4.1.1.77.1.5.1";

        /// <summary>
        /// Writes the frame's image as an ophthalmic photography (8 bit) DICOM file in the "Dicom" folder of its visit.
        /// The study is the worklist's when it gave one, else a new one.
        /// </summary>
        /// <returns>(file path, SOP instance UID, study instance UID, series instance UID)</returns>
        public static Tuple<string, string, string, string> CreateDicomFile(Frame frame)
        {
            var writer = new Ucls_PellucidSelveviaDicomFileApi();
            string sopInstanceUid = writer.GenerateUID();
            // Without a study UID from the frame, every call starts a study of its own. Images
            // taken together share a study only when the frame carries one.
            string studyUid = string.IsNullOrEmpty(frame.StudyInstanceUID) ? writer.GenerateUID() : frame.StudyInstanceUID;
            string seriesUid = writer.GenerateUID();
            string folder = Path.Combine(frame.VisitPath, "Dicom");
            Directory.CreateDirectory(folder);
            // Naming the file after the new SOP instance UID keeps files in the same visit from
            // overwriting each other.
            string path = Path.Combine(folder, sopInstanceUid + ".dcm");

            writer.CreateDicomFile(path);
            var patient = new PatientModuleInfo
            {
                PatientName = new Name { FirstName = frame.Name },
                PatientID = frame.Mrn,
                PatientSex = frame.Gender
            };
            DateTime birthDate;
            // Eight digits for year, month and day parse. Null, empty or slash-separated text
            // fails to parse, and PatientDOB is then not set.
            if (DateTime.TryParseExact(frame.BirthDate, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out birthDate))
            {
                patient.PatientDOB = birthDate;
            }
            var study = new GeneralStudyModuleInfo
            {
                StudyInstaneUid = studyUid,
                StudyDate = frame.StudyDate,
                StudyTime = frame.StudyTime,
                ReferingPhyscianName = new Name { FirstName = frame.ReferringPhysician },
                AccessionNumber = frame.AccessionNumber,
                StudyDescription = frame.StudyDescription,
                Modality = "OP"
            };
            var patientStudy = new PatientStudyModuleInfo { PatientsAge = frame.Age };
            int seriesNumber;
            // A failed parse leaves seriesNumber at 0, so "" or "S1" writes series number 0.
            int.TryParse(frame.SeriesNumber, out seriesNumber);
            var series = new GeneralSeriesModuleInfo
            {
                Modality = "OP",
                SeriesInstanceUid = seriesUid,
                SeriesNumber = seriesNumber,
                Laterality = frame.Laterality,
                SeriesDate = frame.SeriesDate,
                SeriesTime = frame.SeriesTime
            };
            var equipment = new GeneralEquipmentModuleInfo
            {
                Manufacturer = frame.Manufacturer,
                InstitutionName = frame.Institution,
                ManufacturersModelName = frame.ManufactureModelName,
                DeviceSerialNumber = frame.DeviceId,
                SoftwareVersion = frame.SoftwareVersion
            };
            var image = new GeneralImageModuleInfo
            {
                InstanceNumber = frame.InstanceNumber,
                ContentDate = frame.InstanceCreationDate,
                ContentTime = frame.InstanceCreationTime,
                ImageType = "ORIGINAL\\PRIMARY",
                AcquisitionNumber = frame.AcquisitionNumber,
                AcquisitionDate = frame.AcquisitionDate,
                AcquisitionTime = frame.AcquisitionTime,
                AcquisitionDatetime = frame.AcquisitionDateTime,
                BurnedInAnnotation = "NO"
            };
            var sopCommon = new SOPCommonModuleInfo
            {
                SopClassUid = OphthalmicPhotography8BitImageStorage,
                SopInstanceUid = sopInstanceUid,
                InstanceCreationDate = frame.InstanceCreationDate,
                InstanceCreationTime = frame.InstanceCreationTime,
                InstanceNumber = frame.InstanceNumber.ToString()
            };
            var mediaStorage = new MediaStorageStructure
            {
                MediaStorageSopClassUid = OphthalmicPhotography8BitImageStorage,
                MediaStorageSopInstanceUid = sopInstanceUid
            };
            var write = DicomModuleReadWrite.MODULE_WRITE;
            // The && chain runs left to right and stops at the first step that returns false, so
            // any later modules, the pixels and the save are skipped. The exception then carries
            // the path and the writer's error type.
            if (!(writer.ModuleRWPatientInfoModule(ref patient, write)
                && writer.ModuleRWGeneralStudyModule(ref study, write)
                && writer.ModuleRWPatientStudyModule(ref patientStudy, write)
                && writer.ModuleRWriteGeneralSeriesModule(ref series, write)
                && writer.ModuleRWGeneralEquipmentModule(ref equipment, write)
                && writer.ModuleRWGeneralImageModule(ref image, write)
                && writer.ModuleRWSOPCommonModuleInfo(ref sopCommon, write)
                && writer.ModuleRWMediaStorage(ref mediaStorage, write)
                && writer.SetPixelData(frame.Data)
                && writer.SaveDicomFile(path)))
            {
                throw new InvalidOperationException("DICOM file " + path + " not written: " + writer.GetErrorType());
            }
            return new Tuple<string, string, string, string>(path, sopInstanceUid, studyUid, seriesUid);
        }
    }
}
