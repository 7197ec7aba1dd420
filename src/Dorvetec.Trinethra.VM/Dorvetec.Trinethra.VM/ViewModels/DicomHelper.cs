/*
 * Each call to the one method reads the visit's worklist entry and builds the patient, study,
 * series, SOP common and media storage modules. It writes them and the pixels through the DICOM
 * file writer in a fixed order, then records the file with matching UIDs through the review
 * repository. The repository is resolved once per instance and shared by all calls. A failed write
 * step or any exception yields -1; otherwise the repository's result is returned.
 */
using System;
using System.Drawing;
using System.IO;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Repositories;
using Dorvetec.Trinethra.Util;
using PellucidDorvetecDicomApi;

namespace Dorvetec.Trinethra.VM.ViewModels
{
    /// <summary>
    /// Writes a captured or edited image as a DICOM ophthalmic photography file in the visit's Dicom folder and
    /// queues it in the spooler for the tele server and the DICOM store.
    /// </summary>
    public class DicomHelper
    {
        /// <summary>
        /// Used as both the SOP class UID and the media storage SOP class UID, so the two modules
        /// agree.
        /// </summary>
        private const string OphthalmicPhotography8Bit = "1.2.840.10008.5.1.4.1.1.77.1.5.1";

        private readonly IReviewRepository reviewRepo;

        public DicomHelper()
        {
            reviewRepo = Resolver.Resolve<IReviewRepository>();
        }

        public int CreateDcmAndAddImagesToSpooler(PatientDetails patient, ImageDetails img, UploadStatusType dorvetecCareStatus, UploadStatusType dicomStatus)
        {
            try
            {
                var writer = new Ucls_PellucidSelveviaDicomFileApi();
                WorklistDetailsModel worklist = reviewRepo.GetWorklistDetails(img.VisitId);
                // Images of a worklist order share its study UID; without one, a fresh study UID
                // is generated on every call.
                string studyUid = string.IsNullOrEmpty(worklist.StudyID) ? writer.GenerateUID() : worklist.StudyID;
                // Series and SOP UIDs are new for each image, so each image forms its own series,
                // numbered 1.
                string seriesUid = writer.GenerateUID();
                string sopUid = writer.GenerateUID();
                string folder = Path.Combine(patient.LatestVisitPath, "Dicom");
                Directory.CreateDirectory(folder);
                // E.g. an img.FilePath ending in img_3.jpg gives Dicom/img_3.dcm under the latest
                // visit folder; equal file names map to the same path.
                string dcmPath = Path.Combine(folder, Path.GetFileNameWithoutExtension(img.FilePath) + ".dcm");

                var patientModule = new PatientModuleInfo { PatientID = patient.MRN, PatientSex = ImageUtil.GetGenderCode(patient.Gender) };
                patientModule.PatientName.FirstName = patient.FirstName;
                patientModule.PatientName.LastName = patient.LastName;
                // The birth date is written only when it is known; otherwise the module keeps its
                // default.
                if (patient.DateOfBirth.HasValue)
                {
                    patientModule.PatientDOB = patient.DateOfBirth.Value;
                }
                // Study date and time both come from the latest visit; the worklist description is
                // used unless it is null.
                var study = new GeneralStudyModuleInfo
                {
                    StudyInstaneUid = studyUid,
                    StudyDate = patient.LatestVisit,
                    StudyTime = patient.LatestVisit,
                    StudyId = "1",
                    AccessionNumber = worklist.AccessionNumber ?? string.Empty,
                    StudyDescription = worklist.StudyDescription ?? patient.StudyDescription,
                    Modality = "OP",
                };
                study.ReferingPhyscianName.FirstName = patient.ReferredDoctor;
                // Laterality "OD", "RE" or "R" maps to "R"; any other value, including null, maps
                // to "L".
                var series = new GeneralSeriesModuleInfo
                {
                    Modality = "OP",
                    SeriesInstanceUid = seriesUid,
                    SeriesNumber = 1,
                    Laterality = img.Laterality == "OD" || img.Laterality == "RE" || img.Laterality == "R" ? "R" : "L",
                    SeriesDate = DateTime.Now,
                    SeriesTime = DateTime.Now,
                };
                var sop = new SOPCommonModuleInfo
                {
                    SopClassUid = OphthalmicPhotography8Bit,
                    SopInstanceUid = sopUid,
                    SpecificCharacterSet = "ISO_IR 100",
                    InstanceCreationDate = DateTime.Now,
                    InstanceCreationTime = DateTime.Now,
                    InstanceNumber = img.ImageId.ToString(),
                };
                var media = new MediaStorageStructure { MediaStorageSopClassUid = OphthalmicPhotography8Bit, MediaStorageSopInstanceUid = sopUid };

                writer.CreateDicomFile(dcmPath);
                bool written;
                using (Bitmap bitmap = ImageUtil.GetBitmapFromLocation(img.FilePath))
                {
                    // The && chain stops at the first step that returns false, so SaveDicomFile
                    // runs only after every module and the pixel data have been written.
                    written = writer.ModuleRWPatientInfoModule(ref patientModule, DicomModuleReadWrite.Write)
                        && writer.ModuleRWGeneralStudyModule(ref study, DicomModuleReadWrite.Write)
                        && writer.ModuleRWriteGeneralSeriesModule(ref series, DicomModuleReadWrite.Write)
                        && writer.SetPixelData(bitmap)
                        && writer.ModuleRWSOPCommonModuleInfo(ref sop, DicomModuleReadWrite.Write)
                        && writer.ModuleRWMediaStorage(ref media, DicomModuleReadWrite.Write)
                        && writer.SaveDicomFile(dcmPath);
                }
                if (!written)
                {
                    Logger.LogError("DICOM file not written: " + writer.GetErrorType());
                    return -1;
                }

                // The spooler row carries the same study, series and SOP UIDs as the file.
                // VisitDateTime is a 14-digit yyyyMMddHHmmss text, and FhTeleVisitDate is the
                // visit's Unix seconds, converted through the local offset unless the DateTime is
                // UTC.
                var spoolerImageDetails = new SpoolerImageDetails
                {
                    MRN = patient.MRN,
                    PatientID = patient.PatientID.ToString(),
                    FullName = patient.FullName,
                    VisitDateTime = patient.LatestVisit.ToString("yyyyMMddHHmmss"),
                    DCMFilePath = dcmPath,
                    AccessionNumber = worklist.AccessionNumber,
                    StudyID = studyUid,
                    StudyDescription = study.StudyDescription,
                    SeriesID = seriesUid,
                    SopInstanceID = sopUid,
                    VisitLocation = patient.LatestVisitPath,
                    ImageType = ImageUtil.SetCaptureModeText(img.OperatingMode, img.ImageCaptureMode, img.Imagefocus),
                    Laterality = img.Laterality,
                    FhTeleVisitDate = ((DateTimeOffset)patient.LatestVisit).ToUnixTimeSeconds().ToString(),
                };
                // The repository's return value is passed back to the caller unchanged.
                int result = reviewRepo.AddImagesToSpooler(img, spoolerImageDetails, dorvetecCareStatus, dicomStatus);
                Logger.LogInfo($"AddImagesToSpooler: DCMFilePath: {dcmPath}  ||||  Image {img.FilePath} Save status: {result}");
                return result;
            }
            catch (Exception ex)
            {
                // Any exception, whether from the worklist read, file I/O or the writer, is logged
                // and reported as -1, like a failed write.
                Logger.LogError("error while Create dcm and add images to spooler", ex);
                return -1;
            }
        }
    }
}
