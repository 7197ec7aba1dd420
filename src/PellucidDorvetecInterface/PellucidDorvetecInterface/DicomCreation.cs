/*
 * Converts a list of imported image files into DICOM files, one per image, and records each
 * finished run in an XML index named QueryStudies.xml beside the executable. ToCreateDicomFile
 * checks the form values, copies them into the static _userdicomtags and calls
 * DoDicomCreationWork. That method makes a folder per study date and study UID and, for each
 * image, fills module structures from _userdicomtags, writes them through the DICOM file API, sets
 * the pixel data and saves. Static flags carry the generated study and series UIDs, the duplicate
 * check and the single XML write across loop iterations; they are reset only after a full run. The
 * public clearing delegates must be assigned before a run because the work method invokes them.
 */
namespace PellucidDorvetecInterface
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;
    using Pellucid.Dicom;
    using PellucidDorvetecDicomApi;
    using System.IO;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Xml;
    using System.Reflection;
    using System.Windows.Media.Imaging;
    /// <summary>
    /// Every member is static, so one run's UIDs, flags and image buffers are shared across the
    /// whole process; two runs started from different threads would read and write the same fields.
    /// </summary>
    public class DicomCreation
    {
        /// <summary>
        /// _myguid, _mydimension, _mypagecount and _mybmp are written only by TiffImage; _mybmp
        /// ends each call holding the last frame decoded, and that is the bitmap TiffImage returns.
        /// </summary>
        static Guid _myguid;                                   // variable for guid
        static FrameDimension _mydimension;                    // Framedimentions for tiff
        static int _mypagecount;                               // tiff page count
        static Bitmap _mybmp;                                  // final bitmap
        /// <summary>
        /// Set by CheckIfPatientIdExists to whether QueryStudies.xml already has an entry whose
        /// StudyInstanceUid text equals the value checked; DoDicomCreationWork reads this field,
        /// not the method's return value, to decide whether to stop before saving.
        /// </summary>
        public static bool _checkstatus;                       // Checkstatus of patient id
        /// <summary>
        /// Holds the most recent Studies element that SavePatientDetailsInfromation created and
        /// appended to the XML index.
        /// </summary>
        public static XmlElement _dicomnode;
        public static List<string> _importedimagepath = new List<string>();
        
        /// <summary>
        /// Value type holding the form values of one conversion. sPatientGender keeps only the
        /// first character of the trimmed sex text, and sStudyDate is the only field held as a
        /// DateTime rather than text. Passing it by ref lets DoDicomCreationWork work on
        /// _userdicomtags itself rather than on a copy.
        /// </summary>
        public struct DicomTags
        {
            public string sPatientName;
            public string sPatientId;
            public string sPatientGender;
            public string sPatientDoB;
            public string sAge;
            public DateTime sStudyDate;
            public string sStudyDescription;
            public string sModality;
            public string sReferringDr;
            public string sAccessionNo;
            public string sStudyId;
        }

        /// <summary>
        /// The single source that the Fill methods read. ToCreateDicomFile overwrites all eleven
        /// fields before each run that has images, so no value carries over from an earlier run.
        /// </summary>
        public static DicomTags _userdicomtags = new DicomTags();
        private static string _patientid= string.Empty;
        /// <summary>
        /// Takes the caller's list reference itself, so any later change the caller makes to that
        /// list is visible here.
        /// </summary>
        public static List<string> _importedimagefilepaths = new List<string>();
        /// <summary>
        /// Set when the study UID, series UID and study folder are made on the first image of a
        /// run, so later images reuse them; cleared only after the loop finishes every image.
        /// </summary>
        private static bool _studyinstanceidgenerated = false;
        /// <summary>
        /// Names the study subfolder and is written into every file's general study module and into
        /// the XML index entry of the run.
        /// </summary>
        private static string _studyinstanceuid = string.Empty;
        /// <summary>
        /// Shared by every file of a run and used as the prefix of each file name and SOP instance
        /// UID; with index 3 both become the series UID followed by ".3".
        /// </summary>
        private static string _seriesinstanceuid = string.Empty;
        /// <summary>
        /// The full study folder of the run (save path, date folder, study UID folder); shown in
        /// the success message and stored as ImageFilePath in the XML index.
        /// </summary>
        public static string _location = string.Empty;
        /// <summary>
        /// Has the same parameter list as DoDicomCreationWork, so that method fits the field
        /// _objdelDoDicomCreationWork.
        /// </summary>
        public delegate void delDoDicomCreationWork(ref DicomTags PatientStudy, string DicomImageFileSavePath, List<string> ImageFilePath);
        public static delDoDicomCreationWork _objdelDoDicomCreationWork;

        public delegate void delClearDicomInputValues();
        /// <summary>
        /// Invoked with no null check after every image of a run has been saved, so it must be
        /// assigned before ToCreateDicomFile is called; a null value throws and the catch of
        /// DoDicomCreationWork then reports it.
        /// </summary>
        public static delClearDicomInputValues _objdelClearDicomInputValues;

        public delegate void delClearDicomImagePaths();
        /// <summary>
        /// Invoked from the catch of DoDicomCreationWork whenever a step throws, so it must also be
        /// assigned before a run; an exception raised while invoking it there leaves
        /// DoDicomCreationWork and is reported by the catch in ToCreateDicomFile.
        /// </summary>
        public static delClearDicomImagePaths _objdelClearDicomImagePaths;
        /// <summary>
        /// Cleared at the start of every TiffImage call.
        /// </summary>
        private static ArrayList _myimages = new ArrayList();
        /// <summary>
        /// Rebuilt for each image and copied into both the SOP common module and the media storage
        /// header so the two UIDs match.
        /// </summary>
        private static string _sopinstanceuid = string.Empty;
        /// <summary>
        /// Makes the XML duplicate check run only on the first image of a run; later images read
        /// the _checkstatus value that first check left.
        /// </summary>
        private static bool _checkstatuseverytime = false;
        /// <summary>
        /// Makes SavePatientDetailsInfromation run once per run, after the first file is saved; the
        /// count it records is the whole list length, not the number saved so far.
        /// </summary>
        private static bool _savepatient = false;
        /// <summary>
        /// Set to the executable's folder each time the XML index is written.
        /// </summary>
        public static string _xmlpathquerystudies = string.Empty;
        /// <summary>
        /// True between decoding a 48bpp image through WPF and choosing the final image, so the
        /// TiffImage decode is skipped for that file; both branches that pick the final image reset
        /// it to false.
        /// </summary>
        private static bool _bitmapcheck = false;
        /// <summary>
        /// Holds the re-decoded image for 48bpp and 32bpp inputs; disposed after each file that is
        /// saved.
        /// </summary>
        private static Bitmap _bitmap;
        private static string _studytime = string.Empty;

        /// <summary>
        /// ToCreateDicomFile
        /// This method is used to create Dicom files
        /// </summary>
        public static void ToCreateDicomFile(string StudyId, string PatientId, string PatientName, string Sex, string Dob, string Age, DateTime StudyDate, string StudyDescription, string Modality, string ReferringPhysicianName, string AccessionNumber, string DicomImageFileSavePath, List<string> ImageFilePath)
        {
            // Any exception from validation, from DoDicomCreationWork or from that method's own
            // catch handler ends here as a message box; nothing is rethrown to the caller.
            try
            {
                // Age is optional; when given it must parse as an Int32 from 1 to 150. For example
                // "0" and "151" are rejected with a message and no field is changed, "45" passes,
                // and "abc" makes Convert.ToInt32 throw a FormatException that the outer catch
                // reports.
                if (!string.IsNullOrEmpty(Age))
                {
                    if ((Convert.ToInt32(Age) > 150) || (Convert.ToInt32(Age) <= 0))
                    {
                        MessageBox.Show("Please Enter Valid Patient Age", "Age Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                }

                // Eight-digit year, month, day text used in the check below; DoDicomCreationWork
                // and the XML index format the same date the same way for the date folder and the
                // StudyDate element.
                string StudyDateValue = StudyDate.ToString("yyyyMMdd");
                
                // The run goes on when at least one of these values is non-empty; no single field
                // is required at this point.
                if (!string.IsNullOrEmpty(StudyId) || !string.IsNullOrEmpty(PatientId) || !string.IsNullOrEmpty(PatientName) || !string.IsNullOrEmpty(Sex) || !string.IsNullOrEmpty(Dob) || !string.IsNullOrEmpty(Age) || !string.IsNullOrEmpty(StudyDateValue) || !string.IsNullOrEmpty(StudyDescription) || !string.IsNullOrEmpty(Modality) || !string.IsNullOrEmpty(ReferringPhysicianName) || !string.IsNullOrEmpty(AccessionNumber) || !string.IsNullOrEmpty(DicomImageFileSavePath))
                {
                    // An empty image list stops here with a message, before any field of
                    // _userdicomtags changes or any folder is created.
                    if (ImageFilePath.Count > 0)
                    {
                        _userdicomtags.sStudyId = StudyId;
                        _userdicomtags.sPatientId = PatientId;
                        _userdicomtags.sPatientName = PatientName;
                        // Only the first character of the trimmed sex text is kept, e.g. " Male "
                        // becomes "M"; empty or all-space text becomes an empty string. Trim is
                        // called on Sex directly, so Sex must not be null.
                        _userdicomtags.sPatientGender = (Sex.Trim().Length > 0 ? Sex.Trim().Substring(0, 1) : "");

                        _userdicomtags.sPatientDoB = Dob;                        
                        _userdicomtags.sAge = Age;
                        _userdicomtags.sStudyDate = StudyDate;
                        _userdicomtags.sStudyDescription = StudyDescription;
                        _userdicomtags.sModality = Modality;
                        _userdicomtags.sReferringDr = ReferringPhysicianName;
                        _userdicomtags.sAccessionNo = AccessionNumber;
                        // The caller's list is stored by reference and the same list is passed on
                        // to the work method.
                        _importedimagefilepaths = ImageFilePath;
                        // The static _userdicomtags itself is passed by ref, so DicomStudyTags
                        // inside DoDicomCreationWork is the same storage the Fill methods read.
                        DoDicomCreationWork(ref _userdicomtags, DicomImageFileSavePath, _importedimagefilepaths);
                        // Set after DoDicomCreationWork returns, whether that run finished,
                        // stopped early or failed inside its own catch.
                        _patientid = PatientId;
                    }
                    else
                    {
                        MessageBox.Show("Please import the images to convert into Dicom", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
                else
                {
                    MessageBox.Show("Please fill all necessary details", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(@"To Create Dicom File:" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// DoDicomCreationWork
        /// This method is used to start the dicom creation work.
        /// </summary>
        /// <param name="DicomStudyTags"></param>
        /// <param name="DicomSaveFilePath"></param>
        /// <param name="ImportedImagesFilePath"></param>
        private static void DoDicomCreationWork(ref DicomTags DicomStudyTags, string DicomSaveFilePath, List<string> ImportedImagesFilePath)
        {
            // Per image the order is: start a new file in the API, write patient, study, series,
            // equipment, general image and the remaining modules, set the pixel data, write the
            // ophthalmic, SOP common and media storage modules, run the duplicate check, then
            // save. A false return from any write except media storage shows the API's error text
            // and returns, so that file and every later one stay unsaved.
            try
            {
                // A null list goes to the fatal-error branch; an empty list passes this test and
                // the loop below runs zero times, though ToCreateDicomFile already stops empty
                // lists before this call.
                if (ImportedImagesFilePath != null && ImportedImagesFilePath.Count >= 0)
                {
                    // The save path must be non-empty; it is created if missing and a subfolder
                    // named by the study date is added under it, giving <save path>\<yyyyMMdd>.
                    string MyFileLocation = DicomSaveFilePath;
                    if (MyFileLocation != null && MyFileLocation != string.Empty)
                    {
                        if (!Directory.Exists(MyFileLocation))
                        {
                            Directory.CreateDirectory(MyFileLocation);
                        }

                        string StudyDate = _userdicomtags.sStudyDate.ToString("yyyyMMdd");// for folder name creation upon study date                        
                        MyFileLocation = Path.Combine(MyFileLocation, StudyDate);
                        if (!Directory.Exists(MyFileLocation)) Directory.CreateDirectory(MyFileLocation);

                        // One API instance serves every image of the run; CreateDicomFile starts
                        // each file and SaveDicomFile finishes it with the same path.
                        Ucls_PellucidSelveviaDicomFileApi DicomFileWriter = new Ucls_PellucidSelveviaDicomFileApi();                        
                        // The module structures are created once and reused for every image; each
                        // Fill call overwrites only the fields it sets, so a field a Fill method
                        // leaves alone keeps the value it had for the previous image.
                        PatientModuleInfo PatientModuleInformation = new PatientModuleInfo();
                        GeneralStudyModuleInfo GeneralStudyModuleInformation = new GeneralStudyModuleInfo();
                        PatientStudyModuleInfo PatientStudyInformation = new PatientStudyModuleInfo();
                        GeneralSeriesModuleInfo GeneralSeriesInformation = new GeneralSeriesModuleInfo();
                        OphthalmicPhotographySeriesModuleInfo OphthalmicPhotographySeriesModuleInformation = new OphthalmicPhotographySeriesModuleInfo();
                        SynchronizationModuleInfo SynchronizationModuleInformation = new SynchronizationModuleInfo();
                        GeneralEquipmentModuleInfo GeneralEquipmentInformation = new GeneralEquipmentModuleInfo();
                        GeneralImageModuleInfo GeneralImageModuleInformation = new GeneralImageModuleInfo();
                        ImagePixelModuleInfo ImagePixelModuleInformation = new ImagePixelModuleInfo();
                        EnhancedContrastBolusModuleInfo EnhancedContrastBolusModuleInformation = new EnhancedContrastBolusModuleInfo();
                        CineModuleInfo CineModuleInformation = new CineModuleInfo();
                        MultiFrameModuleInfo MultiFrameModuleInformation = new MultiFrameModuleInfo();
                        DeviceModuleInfo DeviceModuleInformation = new DeviceModuleInfo();
                        AcquisitionContextModuleInfo AcquisitionContextModuleInformation = new AcquisitionContextModuleInfo();
                        OphthalmicPhotographyImageModuleInfo OphthalmicPhotographyImageModuleInformation = new OphthalmicPhotographyImageModuleInfo();
                        OcularRegionImagedModuleInfo OcularRegionImagedModuleInformation = new OcularRegionImagedModuleInfo();
                        OphthalmicPhotographyAcquisitionParametersModuleInfo OphthalmicPhotographyAcquisitionParametersModuleInformation = new OphthalmicPhotographyAcquisitionParametersModuleInfo();
                        OphthalmicPhotographicParametersModuleInfo OphthalmicPhotographicParametersModuleInformation = new OphthalmicPhotographicParametersModuleInfo();
                        ICCProfileModuleInfo ICCPROFILEMODULEINFOModuleInformation = new ICCProfileModuleInfo();
                        OpticalPathModuleInfo OpticalPathModuleInfomodule = new OpticalPathModuleInfo();
                        SOPCommonModuleInfo SOPCommonModuleInformation = new SOPCommonModuleInfo();
                        CommonInstanceReferenceModuleInfo CommonInstanceReferenceModuleInformation = new CommonInstanceReferenceModuleInfo();
                        MediaStorageStructure MediaStorageInformation = new MediaStorageStructure();
                        // UIDs and the study folder are generated only on the first image of a
                        // run. The flag is cleared only after the loop completes, so an early
                        // return leaves it set and the next run reuses the earlier study and
                        // series UIDs.
                        if (!_studyinstanceidgenerated)
                        {
                            _studyinstanceuid = DicomFileWriter.GenerateUID();
                            // Both _location and the local path get the study UID folder, giving
                            // <save path>\<yyyyMMdd>\<study UID> as the folder that holds every
                            // file of the run.
                            _location = MyFileLocation = Path.Combine(MyFileLocation, _studyinstanceuid);
                            if (!Directory.Exists(MyFileLocation)) Directory.CreateDirectory(MyFileLocation);
                            _seriesinstanceuid = DicomFileWriter.GenerateUID();
                            _studyinstanceidgenerated = true;
                        }

                        // The zero-based index drives the file name, the SOP instance UID suffix
                        // and, plus one, the instance numbers: index 0 gives file <series
                        // UID>.0.dcm, SOP instance UID <series UID>.0 and instance number 1.
                        for (int ImportedImagesFilePathIndex = 0; ImportedImagesFilePathIndex < ImportedImagesFilePath.Count; ImportedImagesFilePathIndex++)
                        {
                            string filepath = string.Empty;
                            filepath = Path.Combine(MyFileLocation, _seriesinstanceuid + "." + ImportedImagesFilePathIndex + ".dcm");
                            
                            
                            // Starts a new file in the API for this path; the same path is handed
                            // to SaveDicomFile once every module and the pixel data are written.
                            DicomFileWriter.CreateDicomFile(filepath);

                            //Patient Module Information
                            FillPatientDetails(ref PatientModuleInformation);
                            // Each module write passes its structure by ref with the Write mode;
                            // on false the API's GetErrorType text is shown and the method
                            // returns, leaving this file unsaved and the run flags set.
                            if (!DicomFileWriter.ModuleRWPatientInfoModule(ref PatientModuleInformation, DicomModuleReadWrite.Write))
                            {
                                MessageBox.Show(DicomFileWriter.GetErrorType(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return;
                            }
                                                        
                            FillGeneralStudyModuleInformation(ref GeneralStudyModuleInformation, DicomFileWriter);
                            // The study UID is assigned after the Fill call because that method
                            // does not set it; every file of the run gets the same value, which
                            // groups them into one study.
                            GeneralStudyModuleInformation.StudyInstaneUid = _studyinstanceuid;
                            if (!DicomFileWriter.ModuleRWGeneralStudyModule(ref GeneralStudyModuleInformation, DicomModuleReadWrite.Write))
                            {
                                MessageBox.Show(DicomFileWriter.GetErrorType(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return;
                            }

                            FillPatientStudyDetails(ref PatientStudyInformation, DicomFileWriter);
                            if (!DicomFileWriter.ModuleRWPatientStudyModule(ref PatientStudyInformation, DicomModuleReadWrite.Write))
                            {
                                MessageBox.Show(DicomFileWriter.GetErrorType(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return;
                            }

                            FillGeneralSeriesModuleInformation(ref GeneralSeriesInformation, DicomFileWriter);
                            // Assigned after the Fill call as well, to the series UID shared by
                            // every file of the run.
                            GeneralSeriesInformation.SeriesInstanceUid = _seriesinstanceuid;
                            if (!DicomFileWriter.ModuleRWriteGeneralSeriesModule(ref GeneralSeriesInformation, DicomModuleReadWrite.Write))
                            {
                                MessageBox.Show(DicomFileWriter.GetErrorType(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return;
                            }

                            FillOphthalmicPhotographySeriesModuleInformation(ref OphthalmicPhotographySeriesModuleInformation, DicomFileWriter);
                            if (!DicomFileWriter.ModuleRWriteOphthalmicPhotographySeriesModule(ref OphthalmicPhotographySeriesModuleInformation, DicomModuleReadWrite.Write))
                            {
                                MessageBox.Show(DicomFileWriter.GetErrorType(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return;
                            }

                            FillSynchronizationModuleInformation(ref SynchronizationModuleInformation, DicomFileWriter);
                            if (!DicomFileWriter.ModuleRWriteSynchronizationModuleInformation(ref SynchronizationModuleInformation, DicomModuleReadWrite.Write))
                            {
                                MessageBox.Show(DicomFileWriter.GetErrorType(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return;
                            }

                            FillGeneralEquipmentDetails(ref GeneralEquipmentInformation, DicomFileWriter);
                            if (!DicomFileWriter.ModuleRWGeneralEquipmentModule(ref GeneralEquipmentInformation, DicomModuleReadWrite.Write))
                            {
                                MessageBox.Show(DicomFileWriter.GetErrorType(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return;
                            }

                            // The general image instance number is the one-based position of the
                            // image in the list.
                            FillGeneralImageDetails(ref GeneralImageModuleInformation, ImportedImagesFilePathIndex + 1);
                            if (!DicomFileWriter.ModuleRWGeneralImageModule(ref GeneralImageModuleInformation, DicomModuleReadWrite.Write))
                            {
                                MessageBox.Show(DicomFileWriter.GetErrorType(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return;
                            }

                            FillEnhancedContrastBolusModuleInformation(ref EnhancedContrastBolusModuleInformation, DicomFileWriter);
                            if (!DicomFileWriter.ModuleRWEnhancedContrastBolusModule(ref EnhancedContrastBolusModuleInformation, DicomModuleReadWrite.Write))
                            {
                                MessageBox.Show(DicomFileWriter.GetErrorType(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return;
                            }

                            FillCineModuleInformation(ref CineModuleInformation, DicomFileWriter);
                            if (!DicomFileWriter.ModuleRWCineModuleInformation(ref CineModuleInformation, DicomModuleReadWrite.Write))
                            {
                                MessageBox.Show(DicomFileWriter.GetErrorType(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return;
                            }

                            FillMultiFrameModuleInformation(ref MultiFrameModuleInformation, DicomFileWriter);
                            if (!DicomFileWriter.ModuleRWMultiFrameModuleInformation(ref MultiFrameModuleInformation, DicomModuleReadWrite.Write))
                            {
                                MessageBox.Show(DicomFileWriter.GetErrorType(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return;
                            }

                            FillDeviceModuleInformation(ref DeviceModuleInformation, DicomFileWriter);
                            if (!DicomFileWriter.ModuleRWDeviceModuleInformation(ref DeviceModuleInformation, DicomModuleReadWrite.Write))
                            {
                                MessageBox.Show(DicomFileWriter.GetErrorType(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return;
                            }

                            // The image is opened with embedded colour management, and finalimage
                            // defaults to that bitmap; only 48bpp RGB and the three 32bpp formats
                            // take the re-decode path below, every other format is passed to
                            // SetPixelData as loaded.
                            string ImageFilePath = ImportedImagesFilePath[ImportedImagesFilePathIndex];

                            Bitmap bitmap = new Bitmap(ImageFilePath, true);
                            Image finalimage = bitmap;
                            Bitmap clone = null;
                            // For these formats the file is decoded again into _bitmap: 48bpp
                            // through WPF, the 32bpp formats through TiffImage's GDI+ frame loop.
                            // A 32bppRgb result is then cloned to 24bppRgb, and any other result
                            // becomes finalimage as it is.
                            if (bitmap.PixelFormat == PixelFormat.Format48bppRgb || bitmap.PixelFormat == PixelFormat.Format32bppRgb || bitmap.PixelFormat == PixelFormat.Format32bppPArgb || bitmap.PixelFormat == PixelFormat.Format32bppArgb)
                            {
                                if (bitmap.PixelFormat == PixelFormat.Format48bppRgb)
                                {
                                    // WPF decodes the 48bpp file with OnLoad caching, so all
                                    // pixels are read before the stream closes; _bitmapFromSource
                                    // then turns the result into a GDI+ Bitmap through a BMP
                                    // encode.
                                    using (FileStream fs = new FileStream(ImageFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                                    {
                                        BitmapSource bitmapsource;
                                        bitmapsource = System.Windows.Media.Imaging.BitmapFrame.Create(fs, System.Windows.Media.Imaging.BitmapCreateOptions.None, System.Windows.Media.Imaging.BitmapCacheOption.OnLoad);
                                        _bitmap = _bitmapFromSource(bitmapsource);
                                        _bitmapcheck = true;
                                    }
                                }
                                // Runs only when the WPF path did not; TiffImage returns null on
                                // failure, and reading PixelFormat on the next line then throws
                                // into this method's catch.
                                if (!_bitmapcheck)
                                {
                                    _bitmap = TiffImage(ImageFilePath);
                                }
                                if (_bitmap.PixelFormat == PixelFormat.Format32bppRgb)
                                {
                                    // A copy of _bitmap is cloned into 24bppRgb over its full
                                    // rectangle, and that clone becomes the pixel source.
                                    Bitmap Da = new Bitmap(_bitmap);
                                    if ((Da.PixelFormat != PixelFormat.Format24bppRgb))
                                    {
                                        clone = Da.Clone(new Rectangle(0, 0, Da.Width, Da.Height), PixelFormat.Format24bppRgb);
                                        finalimage = clone;
                                    }
                                    // Reset in both branches so the next image goes through
                                    // TiffImage unless it is 48bpp again.
                                    _bitmapcheck = false;
                                }
                                else
                                {
                                    finalimage = _bitmap;
                                    _bitmapcheck = false;
                                }
                            }
                            // SetPixelData receives whichever image was chosen above: the bitmap
                            // as loaded, the 24bppRgb clone, or _bitmap.
                            if (!DicomFileWriter.SetPixelData(finalimage))
                            {
                                MessageBox.Show(DicomFileWriter.GetErrorType(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return;
                            }

                            FillAcquisitionContextDetails(ref AcquisitionContextModuleInformation, DicomFileWriter);
                            if (!DicomFileWriter.ModuleRWAcquisitionContextModuleInfo(ref AcquisitionContextModuleInformation, DicomModuleReadWrite.Write))
                            {
                                MessageBox.Show(DicomFileWriter.GetErrorType(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return;
                            }

                            // One-based instance number as text, e.g. index 4 gives "5", used for
                            // both the ophthalmic image module and the SOP common module.
                            int instanceInc = ImportedImagesFilePathIndex + 1;
                            FillOphthalmicPhotographyImageModuleInformation(ref OphthalmicPhotographyImageModuleInformation, Convert.ToString(instanceInc));
                            if (!DicomFileWriter.ModuleRWOphthalmicPhotographyImageModuleInformation(ref OphthalmicPhotographyImageModuleInformation, DicomModuleReadWrite.Write))
                            {
                                MessageBox.Show(DicomFileWriter.GetErrorType(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return;
                            }

                            FillOcularRegionImagedModuleInformation(ref OcularRegionImagedModuleInformation, DicomFileWriter);
                            if (!DicomFileWriter.ModuleRWOcularRegionImagedModuleInformation(ref OcularRegionImagedModuleInformation, DicomModuleReadWrite.Write))
                            {
                                MessageBox.Show(DicomFileWriter.GetErrorType(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return;
                            }

                            FillOphthalmicPhotographyAcquisitionParametersModuleInformation(ref OphthalmicPhotographyAcquisitionParametersModuleInformation, DicomFileWriter);
                            if (!DicomFileWriter.ModuleRWOphthalmicPhotographyAcquisitionParametersModuleInformation(ref OphthalmicPhotographyAcquisitionParametersModuleInformation, DicomModuleReadWrite.Write))
                            {
                                MessageBox.Show(DicomFileWriter.GetErrorType(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return;
                            }

                            FillOphthalmicPhotographicParametersModuleInformation(ref OphthalmicPhotographicParametersModuleInformation, DicomFileWriter);
                            if (!DicomFileWriter.ModuleRWOphthalmicPhotographicParametersModuleInformation(ref OphthalmicPhotographicParametersModuleInformation, DicomModuleReadWrite.Write))
                            {
                                MessageBox.Show(DicomFileWriter.GetErrorType(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return;
                            }

                            // The SOP instance UID is rebuilt for each image from the series UID
                            // and the zero-based index, e.g. index 2 gives <series UID>.2, which
                            // matches the file name without its .dcm extension.
                            _sopinstanceuid = string.Empty;

                            // The same fixed SOP class UID string is used again by
                            // FillSOPCommonDetails, FillMediaStorageDetials and the referenced
                            // image sequence.
                            SOPCommonModuleInformation.SopClassUid = "1.2.840.10008.5.1.4.1.1.77.1.5.1";
                            SOPCommonModuleInformation.SopInstanceUid = _sopinstanceuid = _seriesinstanceuid + "." + ImportedImagesFilePathIndex;
                            SOPCommonModuleInformation.SpecificCharacterSet = "ISO_IR 100";
                            SOPCommonModuleInformation.InstanceNumber = Convert.ToString(instanceInc);

                            // FillSOPCommonDetails sets class UID, character set and instance
                            // number again with the same values and does not touch SopInstanceUid,
                            // so the UID assigned above reaches the file.
                            FillSOPCommonDetails(ref SOPCommonModuleInformation, Convert.ToString(instanceInc));

                            if (!DicomFileWriter.ModuleRWSOPCommonModuleInfo(ref SOPCommonModuleInformation, DicomModuleReadWrite.Write))
                            {
                                MessageBox.Show(DicomFileWriter.GetErrorType(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return;
                            }

                            FillCommonInstanceReferenceDetails(ref CommonInstanceReferenceModuleInformation, DicomFileWriter);
                            if (!DicomFileWriter.ModuleRWCommonInstanceReferenceModuleInfo(ref CommonInstanceReferenceModuleInformation, DicomModuleReadWrite.Write))
                            {
                                MessageBox.Show(DicomFileWriter.GetErrorType(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return;
                            }
                                                        
                            // The media storage header carries the same SOP instance UID as the
                            // SOP common module.
                            MediaStorageInformation.MediaStorageSopInstanceUid = _sopinstanceuid;
                            MediaStorageInformation.MediaStorageSopClassUid = "1.2.840.10008.5.1.4.1.1.77.1.5.1";
                            FillMediaStorageDetials(ref MediaStorageInformation, DicomFileWriter);

                            // A failed media storage write only shows the error; unlike every
                            // other write, processing goes on to the duplicate check and the save.
                            if (!DicomFileWriter.ModuleRWMediaStorage(ref MediaStorageInformation, DicomModuleReadWrite.Write))
                            {
                                MessageBox.Show(DicomFileWriter.GetErrorType(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                            // The XML check runs once per run, on the first image, with the run's
                            // study UID; it sets the static _checkstatus that the next statement
                            // reads for this and every later image.
                            if (!_checkstatuseverytime)
                            {
                                CheckIfPatientIdExists(_studyinstanceuid);
                                _checkstatuseverytime = true;
                            }
                            // When an entry with this study UID already exists the run stops
                            // before saving this file; files already saved stay on disk and the
                            // run flags stay set.
                            if (_checkstatus)
                            {
                                MessageBox.Show("Patient Id already exists. Please change the Patient Id", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return;
                            }

                            {
                                // Writes the assembled file to the path chosen at the start of
                                // this iteration.
                                if (!DicomFileWriter.SaveDicomFile(filepath))
                                {
                                    MessageBox.Show(DicomFileWriter.GetErrorType(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    return;
                                }
                                // Bitmaps are disposed only after a successful save; an earlier
                                // return leaves them to the collection forced in finally.
                                if (bitmap != null) bitmap.Dispose();
                                if (finalimage != null) finalimage.Dispose();
                                if (_bitmap != null)_bitmap.Dispose();
                                if (clone != null) clone.Dispose();

                                // The XML index is written once per run, right after the first
                                // file is saved, with the list's total count as the instance
                                // count.
                                if (!_savepatient) SavePatientDetailsInfromation(ref DicomStudyTags,_seriesinstanceuid, _studyinstanceuid, _location, ImportedImagesFilePath.Count());
                                _savepatient = true;
                            }
                        }
                        // Success path only: the message shows the study folder, then the flags
                        // are cleared so the next run makes new UIDs, checks the XML again and
                        // writes a new entry, and finally the input-clearing delegate is invoked.
                        MessageBox.Show("Dicom File Created Successfully " + Environment.NewLine + _location.ToString() + ".", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        _studyinstanceidgenerated = false;
                        _checkstatuseverytime = false;
                        _savepatient = false;
                        _objdelClearDicomInputValues();                        
                    }
                    else
                    {
                        // A null or empty save path ends the run here, before any folder, UID or
                        // file is created.
                        MessageBox.Show("Application unable to locate a temp path, it is mandatory to select a temp path.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                }
                else
                {
                    MessageBox.Show("Essential functions pointers are not assigned, please contact vendor for more information.", "Fatal Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
            catch (Exception ex)
            {
                // Any exception from the steps above, including image decoding, XML work or a null
                // delegate, shows its message and invokes the image-path clearing delegate; the
                // run flags are not reset here.
                MessageBox.Show("Error Do work:" + ex.Message.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                _objdelClearDicomImagePaths();                
            }
            finally
            {
                // Forces a collection after every outcome, success, early return or exception,
                // which finalizes bitmaps and streams that were not disposed on the way out.
                GC.Collect();
            }
        }

        /// <summary>
        /// FillPatientDetails
        /// Patient Module Information
        /// It gives the details of the Patient Module Information fields
        /// </summary>
        /// <param name="PatientModuleInformation"></param>
        private static void FillPatientDetails(ref PatientModuleInfo PatientModuleInformation)
        {
            // The patient name is written as a first name only, with middle and last empty. The
            // date of birth text must parse with DateTime.Parse under the current culture; when it
            // does not, the exception is shown here, the issuer, comments, ethnic group and
            // insurance fields are not set on this call, and the caller still writes the module.
            try
            {
                PatientModuleInformation.PatientName.FirstName = _userdicomtags.sPatientName;
                PatientModuleInformation.PatientName.MiddleName = "";
                PatientModuleInformation.PatientName.LastName = "";
                PatientModuleInformation.PatientID = _userdicomtags.sPatientId;
                PatientModuleInformation.PatientSex = _userdicomtags.sPatientGender;
                PatientModuleInformation.PatientDOB = DateTime.Parse(_userdicomtags.sPatientDoB);
                // Null or empty optional strings become string.Empty, so these three fields are
                // never null when written; a non-empty value left from an earlier image is kept.
                if (string.IsNullOrEmpty(PatientModuleInformation.IssuerofPatientID)) PatientModuleInformation.IssuerofPatientID = string.Empty;
                if (string.IsNullOrEmpty(PatientModuleInformation.PatientComments)) PatientModuleInformation.PatientComments = string.Empty;
                if (string.IsNullOrEmpty(PatientModuleInformation.EthnicGroup)) PatientModuleInformation.EthnicGroup = string.Empty;
                // The same fixed identifier is written into every file.
                PatientModuleInformation.InsurancePlanIdentification = "PEL001234567879";                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "PatientDetailsModule", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// FillGeneralStudyModuleInformation
        /// General Study Module Information
        /// It gives the details of the General Study Module Information fields
        /// </summary>
        /// <param name="GeneralStudyModuleInformation"></param>
        /// <param name="dcmFileInstance"></param>
        private static void FillGeneralStudyModuleInformation(ref GeneralStudyModuleInfo GeneralStudyModuleInformation, Ucls_PellucidSelveviaDicomFileApi dcmFileInstance)
        {
            try
            {
                // Accession number and referring physician come straight from the form; the
                // referring physician text goes entirely into the first-name part.
                GeneralStudyModuleInformation.AccessionNumber = _userdicomtags.sAccessionNo;
                GeneralStudyModuleInformation.ReferingPhyscianName.FirstName = _userdicomtags.sReferringDr;
                GeneralStudyModuleInformation.ReferingPhyscianName.MiddleName = string.Empty;
                GeneralStudyModuleInformation.ReferingPhyscianName.LastName = string.Empty;

                // A null or empty study id falls back to "1", so the study id written is never
                // empty.
                if (string.IsNullOrEmpty(_userdicomtags.sStudyId))
                {
                    GeneralStudyModuleInformation.StudyId = "1";
                }
                else
                {
                    GeneralStudyModuleInformation.StudyId = _userdicomtags.sStudyId;
                }

                GeneralStudyModuleInformation.StudyDate = _userdicomtags.sStudyDate;
                // Study time is the clock time of this call, and the method runs once per image,
                // so files of one run can carry slightly different study times.
                GeneralStudyModuleInformation.StudyTime = DateTime.Now;
                GeneralStudyModuleInformation.StudyDescription = _userdicomtags.sStudyDescription;
                GeneralStudyModuleInformation.NameOfPhysiciansReadingStudy.FirstName = string.Empty;
                GeneralStudyModuleInformation.NameOfPhysiciansReadingStudy.MiddleName = string.Empty;
                GeneralStudyModuleInformation.NameOfPhysiciansReadingStudy.LastName = string.Empty;
                GeneralStudyModuleInformation.Modality = _userdicomtags.sModality;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "GeneralStudyModule", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// FillPatientStudyDetails
        /// Patient Study Module Information
        /// It gives the details of the Patient Study Module Information fields
        /// </summary>
        /// <param name="PatientStudyInformation"></param>
        /// <param name="dcmFileInstance"></param>
        private static void FillPatientStudyDetails(ref PatientStudyModuleInfo PatientStudyInformation, Ucls_PellucidSelveviaDicomFileApi dcmFileInstance)
        {
            try
            {
                // Only the age comes from the form, as the text the user typed; size and weight
                // are written as zero and the text fields as empty.
                PatientStudyInformation.AdmittingDiagnosesDescription = string.Empty;
                PatientStudyInformation.PatientsAge = _userdicomtags.sAge;
                PatientStudyInformation.PatientsSize = 0;
                PatientStudyInformation.PatientsWeight = 0;
                PatientStudyInformation.Occupation = string.Empty;
                PatientStudyInformation.AdditionalPatientHistory = string.Empty;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "PatientStudyModule", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// FillGeneralSeriesModuleInformation
        /// General Series Module Information
        /// It gives the details of the General Series Module Information fields
        /// </summary>
        /// <param name="GeneralSeriesModuleInformation"></param>
        /// <param name="dcmFileInstance"></param>
        private static void FillGeneralSeriesModuleInformation(ref GeneralSeriesModuleInfo GeneralSeriesModuleInformation, Ucls_PellucidSelveviaDicomFileApi dcmFileInstance)
        {
            try
            {
                // Series date and time are read from the clock on each call. Series number and the
                // related instance count are fixed at 1 for every file, whatever the list length.
                GeneralSeriesModuleInformation.SeriesInstanceUid = _seriesinstanceuid;
                GeneralSeriesModuleInformation.Modality = _userdicomtags.sModality;
                GeneralSeriesModuleInformation.SeriesDate = System.DateTime.Now;
                GeneralSeriesModuleInformation.SeriesTime = System.DateTime.Now;
                GeneralSeriesModuleInformation.SeriesDescription = "Ophthalmic Photography Image";
                GeneralSeriesModuleInformation.SeriesNumber = 1;
                GeneralSeriesModuleInformation.NumberOfSeriesRelatedInstances = 1;
                // The performing physician first name is the same fixed text for every file.
                GeneralSeriesModuleInformation.PerformingPhysiciansName.FirstName = "Administrator";
                GeneralSeriesModuleInformation.ProtocolName = string.Empty;
                GeneralSeriesModuleInformation.Laterality = string.Empty;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "GeneralSeriesModuleInformation", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// FillOphthalmicPhotographySeriesModuleInformation
        /// Ophthalmic Photography Series Module Information
        /// It gives the details of the Ophthalmic Photography Series Module Information fields
        /// </summary>
        /// <param name="OphthalmicPhotographySeriesModuleInformation"></param>
        /// <param name="dcmFileInstance"></param>
        private static void FillOphthalmicPhotographySeriesModuleInformation(ref OphthalmicPhotographySeriesModuleInfo OphthalmicPhotographySeriesModuleInformation, Ucls_PellucidSelveviaDicomFileApi dcmFileInstance)
        {
            try
            {
                // Only the modality is set, repeating the form value also used by the study and
                // series modules.
                OphthalmicPhotographySeriesModuleInformation.Modality = _userdicomtags.sModality;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Ophthalmic Photography Series Module Information", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// FillSynchronizationModuleInformation
        /// Synchronization Module Information
        /// It gives the details of the Synchronization Module Information fields
        /// </summary>
        /// <param name="SynchronizationModuleInformation"></param>
        /// <param name="dcmFileInstance"></param>
        private static void FillSynchronizationModuleInformation(ref SynchronizationModuleInfo SynchronizationModuleInformation, Ucls_PellucidSelveviaDicomFileApi dcmFileInstance)
        {
            try
            {
                // A fixed frame of reference UID string is written; the trigger and time source
                // fields are empty and acquisition time is marked synchronised with "Y".
                SynchronizationModuleInformation.SynchronizationFrameOfReferenceUid = "1.2.840.10008.15.1.1";
                SynchronizationModuleInformation.SynchronizationTrigger = string.Empty;
                SynchronizationModuleInformation.TriggerSourceorType = string.Empty;
                SynchronizationModuleInformation.SynchronizationChannel = string.Empty;
                SynchronizationModuleInformation.AcquisitionTimeSynchronized = "Y";
                SynchronizationModuleInformation.TimeSource = string.Empty;
                SynchronizationModuleInformation.TimeDistributionProtocol = string.Empty;
                SynchronizationModuleInformation.NTPSourceAddress = string.Empty;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Synchronization Module Information", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// FillGeneralEquipmentDetails
        /// General Equipment Module Information
        /// It gives the details of the General Equipment Module Information fields
        /// </summary>
        /// <param name="GeneralEquipmentInformation"></param>
        /// <param name="DicomFileWriter"></param>
        private static void FillGeneralEquipmentDetails(ref GeneralEquipmentModuleInfo GeneralEquipmentInformation, Ucls_PellucidSelveviaDicomFileApi DicomFileWriter)
        {
            try
            {
                // Manufacturer, institution and department all get the same fixed text and the
                // software version a fixed string; calibration date and time are taken from the
                // clock on each call.
                GeneralEquipmentInformation.Manufacturer = "DorvetecHealthPvt.Ltd..";
                GeneralEquipmentInformation.InstitutionName = "DorvetecHealthPvt.Ltd..";
                GeneralEquipmentInformation.InstitutionAddress = string.Empty;
                GeneralEquipmentInformation.StationName = string.Empty;
                GeneralEquipmentInformation.InstitutionalDepartmentName = "DorvetecHealthPvt.Ltd..";
                GeneralEquipmentInformation.ManufacturersModelName = string.Empty;
                GeneralEquipmentInformation.DeviceSerialNumber = string.Empty;
                GeneralEquipmentInformation.SoftwareVersion = "1.0.1.0";
                GeneralEquipmentInformation.SpatialResolution = string.Empty;
                GeneralEquipmentInformation.DateofLastCalibration = DateTime.Now;
                GeneralEquipmentInformation.TimeofLastCalibration = DateTime.Now;
                GeneralEquipmentInformation.PixelPaddingValue = string.Empty;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "GeneralEquipment", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// FillGeneralImageDetails
        /// General Image Module Information
        /// It gives the details of the General Image Module Information fields
        /// </summary>
        /// <param name="GeneralImageModuleInformation"></param>
        private static void FillGeneralImageDetails(ref GeneralImageModuleInfo GeneralImageModuleInformation, int instanceNumber)
        {
            try
            {
                // The instance number comes from the caller as the one-based image position.
                // Content, acquisition date, acquisition time and acquisition datetime all use
                // DateTime.Now at this call, and acquisition number and image count are fixed at
                // 1.
                GeneralImageModuleInformation.InstanceNumber = instanceNumber;
                GeneralImageModuleInformation.PatientOrientation = string.Empty;
                GeneralImageModuleInformation.ContentDate = DateTime.Now;
                GeneralImageModuleInformation.ContentTime = DateTime.Now;
                GeneralImageModuleInformation.ImageType = string.Empty;
                GeneralImageModuleInformation.AcquisitionNumber = 1;
                GeneralImageModuleInformation.AcquisitionDate = DateTime.Now;
                GeneralImageModuleInformation.AcquisitionTime = DateTime.Now;
                GeneralImageModuleInformation.AcquisitionDatetime = DateTime.Now;

                // A referenced image sequence item carrying the fixed SOP class UID is attached to
                // the module; no referenced instance UID is set on it.
                Pellucid.Dicom.Iod.Sequences.PellucidSequences.ReferenceImageSequence ReferencedImageSequenceIod = new Pellucid.Dicom.Iod.Sequences.PellucidSequences.ReferenceImageSequence();
                ReferencedImageSequenceIod.ReferencedSopClassUid = "1.2.840.10008.5.1.4.1.1.77.1.5.1";

                GeneralImageModuleInformation.ReferencedImageSequenceIod = ReferencedImageSequenceIod;
                GeneralImageModuleInformation.DerivationDescription = string.Empty;
                GeneralImageModuleInformation.ImagesinAcquisition = 1;
                GeneralImageModuleInformation.ImageComments = string.Empty;
                GeneralImageModuleInformation.QualityControlImage = string.Empty;
                GeneralImageModuleInformation.BurnedInAnnotation = string.Empty;
                GeneralImageModuleInformation.LossyImageCompression = string.Empty;
                GeneralImageModuleInformation.LossyImageCompressionRatio = string.Empty;
                GeneralImageModuleInformation.LossyImageCompressionMethod = string.Empty;
                GeneralImageModuleInformation.PresentationLUTShape = string.Empty;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, @"Image", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// FillEnhancedContrastBolusModuleInformation
        /// No use in ophthalmic Photography
        /// </summary>
        /// <param name="EnhancedContrastBolusModuleInformation"></param>
        /// <param name="DicomFileWriter"></param>
        private static void FillEnhancedContrastBolusModuleInformation(ref EnhancedContrastBolusModuleInfo EnhancedContrastBolusModuleInformation, Ucls_PellucidSelveviaDicomFileApi DicomFileWriter)
        {
            // The try body is empty, so the module is written with the values its structure was
            // created with.
            try
            {

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "FillEnhancedContrastBolusModuleInformation", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// CineModuleInformation
        /// No use in ophthalmic Photography
        /// </summary>
        /// <param name="CineModuleInformation"></param>
        /// <param name="DicomFileWriter"></param>
        private static void FillCineModuleInformation(ref CineModuleInfo CineModuleInformation, Ucls_PellucidSelveviaDicomFileApi DicomFileWriter)
        {
            try
            {
                // Cine fields are set to empty text and playback sequencing to zero; the audio
                // channel sequence object built below is not attached to CineModuleInformation, so
                // only the fields set directly on the module reach the file.
                CineModuleInformation.PreferredPlaybackSequencing = 0;
                CineModuleInformation.FrameTime = string.Empty;
                CineModuleInformation.FrameTimeVector = string.Empty;
                CineModuleInformation.StartTrim = string.Empty;
                CineModuleInformation.StopTrim = string.Empty;
                CineModuleInformation.RecommendedDisplayFrameRate = string.Empty;
                CineModuleInformation.CineRate = string.Empty;
                CineModuleInformation.FrameDelay = string.Empty;
                CineModuleInformation.ImageTriggerDelay = string.Empty;
                CineModuleInformation.EffectiveDuration = string.Empty;
                CineModuleInformation.ActualFrameDuration = string.Empty;
                Pellucid.Dicom.Iod.Sequences.PellucidSequences.MultiplexedAudioChannelsDescriptionCodeSequenceIod MultiplexedAudioChannelsDescriptionCodeSequence = new Pellucid.Dicom.Iod.Sequences.PellucidSequences.MultiplexedAudioChannelsDescriptionCodeSequenceIod();
                MultiplexedAudioChannelsDescriptionCodeSequence.ChannelIdentificationCode = string.Empty;
                MultiplexedAudioChannelsDescriptionCodeSequence.ChannelMode = string.Empty;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "FillCineModuleInformation", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// FillMultiFrameModuleInformation
        /// No use in ophthalmic Photography
        /// </summary>
        /// <param name="MultiFrameModuleInformation"></param>
        /// <param name="DicomFileWriter"></param>
        private static void FillMultiFrameModuleInformation(ref MultiFrameModuleInfo MultiFrameModuleInformation, Ucls_PellucidSelveviaDicomFileApi DicomFileWriter)
        {
            try
            {
                // Number of frames is empty text and the frame increment pointer zero.
                MultiFrameModuleInformation.NumberOfFrames = string.Empty;
                MultiFrameModuleInformation.FrameIncrementPointer = 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "FillMultiFrameModuleInformation", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// FillDeviceModuleInformation
        /// No use in ophthalmic Photography
        /// </summary>
        /// <param name="DeviceModuleInformation"></param>
        /// <param name="DicomFileWriter"></param>
        private static void FillDeviceModuleInformation(ref DeviceModuleInfo DeviceModuleInformation, Ucls_PellucidSelveviaDicomFileApi DicomFileWriter)
        {
            try
            {
                // A device sequence item is built with empty fields but not attached to
                // DeviceModuleInformation, so the module is written with the values its structure
                // was created with.
                Pellucid.Dicom.Iod.Sequences.PellucidSequences.DeviceSequenceIod deviceSequenceIod = new Pellucid.Dicom.Iod.Sequences.PellucidSequences.DeviceSequenceIod();
                deviceSequenceIod.Manufacturer = string.Empty;
                deviceSequenceIod.ManufacturersModelName = string.Empty;
                deviceSequenceIod.DeviceSerialNumber = string.Empty;
                deviceSequenceIod.DeviceId = string.Empty;
                deviceSequenceIod.DeviceLength = string.Empty;
                deviceSequenceIod.DeviceDiameter = string.Empty;
                deviceSequenceIod.DeviceDiameterUnits = string.Empty;
                deviceSequenceIod.DeviceVolume = string.Empty;
                deviceSequenceIod.IntermarkerDistance = string.Empty;
                deviceSequenceIod.DeviceDescription = string.Empty;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "FillDevicemoduleInformation", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }

        /// <summary>
        /// FillImagePixelDetails
        /// No use in ophthalmic Photography
        /// </summary>
        /// <param name="ImagePixelModuleInformation"></param>
        /// <param name="DicomFileWriter"></param>
        private static void FillImagePixelDetails(ref ImagePixelModuleInfo ImagePixelModuleInformation, Ucls_PellucidSelveviaDicomFileApi DicomFileWriter)
        {
            try
            {
                // Sets three samples per pixel with RGB interpretation and zeros for the size, bit
                // depth and pixel value fields, with the palette descriptors and planar
                // configuration as empty text.
                ImagePixelModuleInformation.SamplesPerPixel = 3;
                ImagePixelModuleInformation.PhotometricInterpretation = "RGB";
                ImagePixelModuleInformation.Rows = 0;
                ImagePixelModuleInformation.Coloumns = 0;
                ImagePixelModuleInformation.BitsAllocated = 0;
                ImagePixelModuleInformation.BitsStored = 0;
                ImagePixelModuleInformation.HighBit = 0;
                ImagePixelModuleInformation.PixelRepresentation = 0;
                ImagePixelModuleInformation.PlanarConfiguration = string.Empty;
                ImagePixelModuleInformation.PixelAspectRatio = 0;
                ImagePixelModuleInformation.SmallestImagePixelValue = 0;
                ImagePixelModuleInformation.LargestImagePixelValue = 0;
                ImagePixelModuleInformation.RedPaletteColorLookupTableDescriptor = string.Empty;
                ImagePixelModuleInformation.GreenPaletteColorLookupTableDescriptor = string.Empty;
                ImagePixelModuleInformation.RedPaletteColorLookupTableDescriptor = string.Empty;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "ImagePixelDetails", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// FillAcquisitionContextDetails
        /// No use in ophthalmic Photography
        /// </summary>
        /// <param name="AcquisitionContextModuleInfoInformation"></param>
        /// <param name="DicomFileWriter"></param>
        private static void FillAcquisitionContextDetails(ref AcquisitionContextModuleInfo AcquisitionContextModuleInfoInformation, Ucls_PellucidSelveviaDicomFileApi DicomFileWriter)
        {
            try
            {
                // Only the context description is set, to empty text.
                AcquisitionContextModuleInfoInformation.AcquisitionContextDescription = string.Empty;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "AcquisitionContext", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// FillOphthalmicPhotographyImageModuleInformation
        /// Ophthalmic Photography Image Module Information
        /// It gives the details of the Ophthalmic Photography Image Module Information fields
        /// </summary>
        /// <param name="OphthalmicPhotographyImageModuleInformation"></param>
        /// <param name="instancenumber"></param>
        private static void FillOphthalmicPhotographyImageModuleInformation(ref OphthalmicPhotographyImageModuleInfo OphthalmicPhotographyImageModuleInformation, string instancenumber)
        {
            try
            {
                // Declares three samples per pixel with RGB interpretation, planar configuration 0
                // and two samples used; the instance number is the caller's one-based position as
                // text. Content date, time and acquisition datetime come from the clock, and
                // burned-in annotation is "YES" for every image.
                OphthalmicPhotographyImageModuleInformation.ImageType = string.Empty;
                OphthalmicPhotographyImageModuleInformation.InstanceNumber = instancenumber;
                OphthalmicPhotographyImageModuleInformation.SamplesPerPixel = 3;
                OphthalmicPhotographyImageModuleInformation.SamplesPerPixelUsed = 2;
                OphthalmicPhotographyImageModuleInformation.PhotometricInterpretation = "RGB";
                OphthalmicPhotographyImageModuleInformation.PixelRepresentation = 0;
                OphthalmicPhotographyImageModuleInformation.PlanarConfiguration = 0;
                OphthalmicPhotographyImageModuleInformation.PixelSpacing = string.Empty;
                OphthalmicPhotographyImageModuleInformation.ContentTime = DateTime.Now;
                OphthalmicPhotographyImageModuleInformation.ContentDate = DateTime.Now;
                OphthalmicPhotographyImageModuleInformation.AcquisitionDatetime = DateTime.Now;
                OphthalmicPhotographyImageModuleInformation.LossyImageCompression = string.Empty;
                OphthalmicPhotographyImageModuleInformation.LossyImageCompressionRatio = string.Empty;
                OphthalmicPhotographyImageModuleInformation.LossyImageCompressionMethod = string.Empty;
                OphthalmicPhotographyImageModuleInformation.PresentationLutShape = string.Empty;
                OphthalmicPhotographyImageModuleInformation.CalibrationImage = string.Empty;
                OphthalmicPhotographyImageModuleInformation.BurnedInAnnotation = "YES";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "FillOphthalmicPhotographyImageModuleInformation", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// FillOcularRegionImagedModuleInformation
        /// Right eye or left eye
        /// </summary>
        /// <param name="OcularRegionImagedModuleInformation"></param>
        /// <param name="DicomFileWriter"></param>
        private static void FillOcularRegionImagedModuleInformation(ref OcularRegionImagedModuleInfo OcularRegionImagedModuleInformation, Ucls_PellucidSelveviaDicomFileApi DicomFileWriter)
        {
            try
            {
                // Image laterality is left empty, so no eye side is written.
                OcularRegionImagedModuleInformation.ImageLaterality = string.Empty;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "FillOcularRegionImagedModuleInformation", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// FillOphthalmicPhotographyAcquisitionParametersModuleInformation
        /// It gives the details of the Ophthalmic Photography Acquisition Parameters Module Information fields
        /// </summary>
        /// <param name="OphthalmicPhotographyAcquisitionParametersModuleInformation"></param>
        /// <param name="DicomFileWriter"></param>
        private static void FillOphthalmicPhotographyAcquisitionParametersModuleInformation(ref OphthalmicPhotographyAcquisitionParametersModuleInfo OphthalmicPhotographyAcquisitionParametersModuleInformation, Ucls_PellucidSelveviaDicomFileApi DicomFileWriter)
        {
            try
            {
                // Magnification, pressure and degree of dilation are written as zero and the text
                // fields as empty.
                OphthalmicPhotographyAcquisitionParametersModuleInformation.PatientEyeMovementCommanded = string.Empty;
                OphthalmicPhotographyAcquisitionParametersModuleInformation.EmmetropicMagnification = 0.0;
                OphthalmicPhotographyAcquisitionParametersModuleInformation.IntraOcularPressure = 0.0;
                OphthalmicPhotographyAcquisitionParametersModuleInformation.PupilDilated = string.Empty;
                OphthalmicPhotographyAcquisitionParametersModuleInformation.DegreeOfDilation = 0.0;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "FillOphthalmicPhotographyAcquisitionParametersModuleInformation", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// FillOphthalmicPhotographicParametersModuleInformation
        /// It gives the details of the Ophthalmic Photography Parameters Module Information fields
        /// </summary>
        /// <param name="OphthalmicPhotographicParametersModuleInformation"></param>
        /// <param name="DicomFileWriter"></param>
        private static void FillOphthalmicPhotographicParametersModuleInformation(ref OphthalmicPhotographicParametersModuleInfo OphthalmicPhotographicParametersModuleInformation, Ucls_PellucidSelveviaDicomFileApi DicomFileWriter)
        {
            try
            {
                // Filter wavelengths and pass bands are fixed at 1 and the camera angle of view at
                // 0 for every image.
                OphthalmicPhotographicParametersModuleInformation.LightPathFilterPassThroughWavelength = 1;
                OphthalmicPhotographicParametersModuleInformation.LightPathFilterPassBand = 1;
                OphthalmicPhotographicParametersModuleInformation.ImagePathFilterPassThroughWavelength = 1;
                OphthalmicPhotographicParametersModuleInformation.ImagePathFilterPassBand = 1;
                OphthalmicPhotographicParametersModuleInformation.DetectorType = string.Empty;
                OphthalmicPhotographicParametersModuleInformation.CameraAngleOfView = 0.0;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "FillOphthalmicPhotographicParametersModuleInformation", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// FillSOPCommonDetails
        /// It gives the details of the SOP Common Module Information fields
        /// </summary>
        /// <param name="SOPCommonModuleInformation"></param>
        /// <param name="InstanceNumber"></param>
        private static void FillSOPCommonDetails(ref SOPCommonModuleInfo SOPCommonModuleInformation, string InstanceNumber)
        {
            try
            {
                // Repeats the class UID, character set and instance number the caller already set,
                // takes creation and authorization times from the clock, and empties the remaining
                // optional fields; SopInstanceUid is never set here.
                SOPCommonModuleInformation.SopClassUid = "1.2.840.10008.5.1.4.1.1.77.1.5.1";
                SOPCommonModuleInformation.SpecificCharacterSet = "ISO_IR 100";
                SOPCommonModuleInformation.InstanceCreationDate = DateTime.Now;
                SOPCommonModuleInformation.SopAuthorizationDateAndTime = DateTime.Now;
                SOPCommonModuleInformation.InstanceCreatorUid = string.Empty;
                SOPCommonModuleInformation.RelatedGeneralSopClassUid = string.Empty;
                SOPCommonModuleInformation.OriginalSpecializedSopClassUid = string.Empty;
                SOPCommonModuleInformation.TimezoneOffsetFromUtc = string.Empty;
                SOPCommonModuleInformation.InstanceNumber = InstanceNumber;
                SOPCommonModuleInformation.SopInstanceStatus = string.Empty;
                SOPCommonModuleInformation.SopAuthorizationDateAndTime = DateTime.Now;
                SOPCommonModuleInformation.SopAuthorizationComment = string.Empty;
                SOPCommonModuleInformation.AuthorizationEquipmentCertificationNumber = string.Empty;
                SOPCommonModuleInformation.LongitudinalTemporalInformationModified = string.Empty;
                SOPCommonModuleInformation.ContentQualification = string.Empty;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "FillSOPCommonDetails", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// FillCommonInstanceReferenceDetails
        /// No use in ophthalmic Photography
        /// </summary>
        /// <param name="CommonInstanceReferenceModuleInformation"></param>
        /// <param name="DicomFileWriter"></param>
        private static void FillCommonInstanceReferenceDetails(ref CommonInstanceReferenceModuleInfo CommonInstanceReferenceModuleInformation, Ucls_PellucidSelveviaDicomFileApi DicomFileWriter)
        {
            // The try body is empty, so the module is written with the values its structure was
            // created with.
            try
            {
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "CommonInstance", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// FillMediaStorageDetials
        /// No use in ophthalmic Photography
        /// </summary>
        /// <param name="MediaStorageInformation"></param>
        /// <param name="DicomFileWriter"></param>
        private static void FillMediaStorageDetials(ref MediaStorageStructure MediaStorageInformation, Ucls_PellucidSelveviaDicomFileApi DicomFileWriter)
        {
            try
            {
                // Sets the same class UID the caller assigned just before; the instance UID the
                // caller set is left as it is.
                MediaStorageInformation.MediaStorageSopClassUid = "1.2.840.10008.5.1.4.1.1.77.1.5.1";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "MediaStorage", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Converts a WPF BitmapSource into a GDI+ Bitmap by encoding it as a single-frame BMP into
        /// memory and constructing the Bitmap from that stream inside the using block.
        /// </summary>
        static Bitmap _bitmapFromSource(BitmapSource bitmapsource)
        {
            Bitmap bitmap;
            using (MemoryStream outStream = new MemoryStream())
            {
                // BMP is the intermediate format; the encoder gets one frame built from the
                // source, so only that frame is carried over.
                BitmapEncoder enc = new BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bitmapsource));
                enc.Save(outStream);
                bitmap = new System.Drawing.Bitmap(outStream);
            }
            return bitmap;
        }

        /// <summary>
        /// Decodes every frame of the file through GDI+ and returns a bitmap of the last frame,
        /// rebuilt from an in-memory BMP copy; for a single-frame file that is the only frame. On
        /// any exception it shows a message and returns null, and it writes the static frame fields
        /// as it goes.
        /// </summary>
        static Bitmap TiffImage(string path)
        {            
            _myimages.Clear();
            try
            {
                MemoryStream memoryStreamObj;
                // The file is opened read-only with shared read, an 8-byte buffer and asynchronous
                // mode.
                using (FileStream fileStreamObj = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 8, true))
                {
                    Image originalimage = Image.FromStream(fileStreamObj);
                    // The frame count is taken along the first frame dimension the image reports,
                    // e.g. a three-page TIFF gives 3 and frames 0 to 2 are visited.
                    _myguid = originalimage.FrameDimensionsList[0];
                    _mydimension = new FrameDimension(_myguid);
                    _mypagecount = originalimage.GetFrameCount(_mydimension);
                    for (int m = 0; m < _mypagecount; m++)
                    {
                        using (memoryStreamObj = new MemoryStream())
                        {
                            // Each frame is selected, saved as BMP into a fresh memory stream and
                            // turned into a new Bitmap that replaces _mybmp; bitmaps of earlier
                            // frames are not kept.
                            originalimage.SelectActiveFrame(_mydimension, m);
                            originalimage.Save(memoryStreamObj, ImageFormat.Bmp);
                            _mybmp = new Bitmap(memoryStreamObj);
                        }
                        memoryStreamObj.Close();
                    }

                    fileStreamObj.Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(@"Error Tiff :" + ex.Message.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
            // After the loop _mybmp holds the last frame visited.
            return _mybmp;
        }

        /// <summary>
        /// Looks for a child of the QueryStudies.xml root, in the executable's folder, whose
        /// StudyInstanceUid text equals the argument. The result goes to both _checkstatus and the
        /// return value; a missing file, no match or any exception gives false.
        /// </summary>
        private static bool CheckIfPatientIdExists(string patientid)
        {
            try
            {
                string filepath = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "QueryStudies.xml");

                XmlDocument document = new XmlDocument();
                // With no resolver the document does not fetch external resources such as DTDs
                // while loading.
                document.XmlResolver = null;
                if (File.Exists(filepath))
                {
                    document.Load(filepath);
                    XmlNodeList nodes = document.SelectNodes(@"/StudyDataSet/Studies/StudyInstanceUid");
                    // The loop runs over every child of the root element.
                    nodes = document.DocumentElement.ChildNodes;
                    if (nodes.Count > 0 && nodes != null)
                    {
                        foreach (XmlNode xn in nodes)
                        {
                            // A child without a StudyInstanceUid element makes SelectSingleNode
                            // return null and the InnerText read throw; the catch then shows a
                            // message and returns false.
                            if (xn.SelectSingleNode("StudyInstanceUid").InnerText != null)
                            {
                                if (xn.SelectSingleNode("StudyInstanceUid").InnerText == patientid && xn != null)
                                {
                                    _checkstatus = true;
                                    return true;
                                }
                            }
                        }
                    }
                }
                _checkstatus = false;
                return false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(@"Error Patient Id Check " + ex.Message, @"Error", MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                _checkstatus = false;
                return false;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Records a run in QueryStudies.xml beside the executable: either a new Studies element
        /// with patient and study fields plus one Series child, or, when a Studies element with the
        /// same study UID exists, only a new Series under it. The file is created with an empty
        /// StudyDataSet root when missing and saved at the end; any error shows a message and the
        /// save is skipped.
        /// </summary>
        private static void SavePatientDetailsInfromation(ref DicomTags Study, string _seriesInstanceUid, string _studyInstanceUid, string _location, int count)
        {
            try
            {
                _xmlpathquerystudies = System.IO.Path.GetDirectoryName(Application.ExecutablePath);
                string filepath = Path.Combine(_xmlpathquerystudies, "QueryStudies.xml");

                // Creates the file holding only the StudyDataSet root, so the Load below always
                // finds a document.
                if (!File.Exists(filepath))
                {
                    XmlDocument document = new XmlDocument();
                    XmlElement _root = document.CreateElement("StudyDataSet");
                    document.AppendChild(_root);
                    document.Save(filepath);
                }

                XmlDocument Xdoc = new XmlDocument();
                Xdoc.XmlResolver = null;
                Xdoc.Load(filepath);

                if (Xdoc != null)
                {
                    // Any Studies element with a StudyInstanceUid child sends control into the
                    // merge loop; otherwise the else branch appends the first Studies entry.
                    XmlNodeList nodess = Xdoc.SelectNodes(@"/StudyDataSet/Studies/StudyInstanceUid");
                    if (nodess != null && nodess.Count > 0)
                    {
                        nodess = Xdoc.DocumentElement.ChildNodes;
                        if (nodess.Count > 0 && nodess != null)
                        {
                            // k counts root children that did not match; a new Studies entry is
                            // appended only when the last child is reached with no earlier match.
                            // With children for UIDs A and B and current UID C, A moves k from 1
                            // to 2, then B finds k equal to the count 2, so C is appended. With
                            // current UID B, A moves k to 2, B matches, gets a Series and the loop
                            // breaks.
                            int k = 1;
                            foreach (XmlNode xn in nodess)
                            {
                                if (xn.SelectSingleNode("StudyInstanceUid").InnerText != _studyInstanceUid && xn != null)
                                {
                                    if (k == nodess.Count)
                                    {
                                        // The document is loaded from disk again and the new
                                        // Studies entry is appended to its StudyDataSet root.
                                        Xdoc.Load(filepath);
                                        XmlNode root = Xdoc.SelectSingleNode("/StudyDataSet");
                                        _dicomnode = Xdoc.CreateElement("Studies");
                                        XmlElement casenode1 = Xdoc.CreateElement("Series");
                                        XmlElement patient_id = Xdoc.CreateElement("PatientId");
                                        XmlElement patient_name = Xdoc.CreateElement("PatientsName");
                                        XmlElement patient_sex = Xdoc.CreateElement("PatientSex");
                                        XmlElement patient_birthdate = Xdoc.CreateElement("PatientBirthDate");
                                        XmlElement studydate = Xdoc.CreateElement("StudyDate");
                                        XmlElement study_id = Xdoc.CreateElement("StudyId");
                                        XmlElement study_instanceuid = Xdoc.CreateElement("StudyInstanceUid");
                                        XmlElement modality = Xdoc.CreateElement("Modality");
                                        XmlElement accessionno = Xdoc.CreateElement("AccessionNumber");
                                        XmlElement study_description = Xdoc.CreateElement("StudyDescription");
                                        XmlElement modalities_in_study = Xdoc.CreateElement("ModalitiesInStudy");
                                        XmlElement numberof_study_redtedseries = Xdoc.CreateElement("NumberOfStudyRelatedSeries");
                                        XmlElement requesting_Physician = Xdoc.CreateElement("RequestingPhysician");
                                        XmlElement referring_physician = Xdoc.CreateElement("ReferringPhysiciansName");
                                        XmlElement numberof_study_instances = Xdoc.CreateElement("NumberOfStudyRelatedInstances");
                                        XmlElement numberof_series_instances = Xdoc.CreateElement("NumberOfSeriesRelatedInstances");
                                        XmlElement numberof_patient_instances = Xdoc.CreateElement("NumberOfPatientRelatedInstances");
                                        XmlElement numberof_patient_series = Xdoc.CreateElement("NumberOfPatientRelatedSeries");
                                        XmlElement numberof_patient_studies = Xdoc.CreateElement("NumberOfPatientRelatedStudies");

                                        // Text comes from the tags; the study date uses the same
                                        // yyyyMMdd format as the date folder, both instance counts
                                        // are the run's image count, and the per-patient counts
                                        // are fixed at "1". The related series and requesting
                                        // physician elements get fixed text.
                                        patient_id.InnerText = Study.sPatientId;
                                        patient_name.InnerText = Study.sPatientName;
                                        patient_sex.InnerText = Study.sPatientGender;
                                        patient_birthdate.InnerText = Study.sPatientDoB;
                                        studydate.InnerText = Study.sStudyDate.ToString("yyyyMMdd");
                                        study_id.InnerText = Study.sStudyId;
                                        study_instanceuid.InnerText = _studyInstanceUid;
                                        modality.InnerText = Study.sModality;
                                        accessionno.InnerText = Study.sAccessionNo;
                                        study_description.InnerText = Study.sStudyDescription;
                                        modalities_in_study.InnerText = Study.sModality;
                                        numberof_study_redtedseries.InnerText = "zzzzz";
                                        requesting_Physician.InnerText = "xxxxx";
                                        referring_physician.InnerText = Study.sReferringDr;
                                        numberof_study_instances.InnerText = Convert.ToString(count);
                                        numberof_series_instances.InnerText = Convert.ToString(count);
                                        numberof_patient_instances.InnerText = "1";
                                        numberof_patient_series.InnerText = "1";
                                        numberof_patient_studies.InnerText = "1";

                                        XmlElement modality1 = Xdoc.CreateElement("Modality");
                                        XmlElement seriesdescription1 = Xdoc.CreateElement("SeriesDescription");
                                        XmlElement numberof_patient_studies1 = Xdoc.CreateElement("NumberOfPatientRelatedStudies");
                                        XmlElement numberof_patient_instances1 = Xdoc.CreateElement("NumberOfPatientRelatedInstances");
                                        XmlElement series_instanceuid1 = Xdoc.CreateElement("SeriesInstanceUid");
                                        XmlElement study_instanceuid1 = Xdoc.CreateElement("StudyInstanceUid");
                                        XmlElement ImageFilePah = Xdoc.CreateElement("ImageFilePath");

                                        modality1.InnerText = Study.sModality;
                                        seriesdescription1.InnerText = Study.sStudyDescription;
                                        numberof_patient_studies1.InnerText = "1";
                                        numberof_patient_instances1.InnerText = "";
                                        series_instanceuid1.InnerText = _seriesInstanceUid;
                                        study_instanceuid1.InnerText = _studyInstanceUid;
                                        // The Series child records the study folder that holds the
                                        // run's files.
                                        ImageFilePah.InnerText = _location;

                                        // The Studies element is attached to the root first, then
                                        // its fields and the Series child are appended to it.
                                        root.AppendChild(_dicomnode);

                                        _dicomnode.AppendChild(patient_id);
                                        _dicomnode.AppendChild(patient_name);
                                        _dicomnode.AppendChild(patient_sex);
                                        _dicomnode.AppendChild(patient_birthdate);
                                        _dicomnode.AppendChild(studydate);
                                        _dicomnode.AppendChild(study_id);
                                        _dicomnode.AppendChild(study_instanceuid);
                                        _dicomnode.AppendChild(modality);
                                        _dicomnode.AppendChild(patient_birthdate);
                                        _dicomnode.AppendChild(accessionno);
                                        _dicomnode.AppendChild(study_description);
                                        _dicomnode.AppendChild(modalities_in_study);
                                        _dicomnode.AppendChild(numberof_study_redtedseries);
                                        _dicomnode.AppendChild(requesting_Physician);
                                        _dicomnode.AppendChild(referring_physician);
                                        _dicomnode.AppendChild(numberof_study_instances);
                                        _dicomnode.AppendChild(numberof_series_instances);
                                        _dicomnode.AppendChild(numberof_patient_instances);
                                        _dicomnode.AppendChild(numberof_patient_series);
                                        _dicomnode.AppendChild(numberof_patient_studies);
                                        _dicomnode.AppendChild(casenode1);

                                        casenode1.AppendChild(modality1);
                                        casenode1.AppendChild(seriesdescription1);
                                        casenode1.AppendChild(numberof_patient_studies1);
                                        casenode1.AppendChild(numberof_patient_instances1);
                                        casenode1.AppendChild(series_instanceuid1);
                                        casenode1.AppendChild(study_instanceuid1);
                                        casenode1.AppendChild(ImageFilePah);

                                    }
                                    k++;
                                }

                                else if (xn.SelectSingleNode("StudyInstanceUid").InnerText == _studyInstanceUid && xn != null)
                                {
                                    // Matching study: only a new Series element is built, with
                                    // this run's series UID, modality, description and folder, and
                                    // appended under the existing Studies node.
                                    XmlElement casenode1 = Xdoc.CreateElement("Series");
                                    XmlElement modality1 = Xdoc.CreateElement("Modality");
                                    XmlElement seriesdescription1 = Xdoc.CreateElement("SeriesDescription");
                                    XmlElement numberof_patient_studies1 = Xdoc.CreateElement("NumberOfPatientRelatedStudies");
                                    XmlElement numberof_patient_instances1 = Xdoc.CreateElement("NumberOfPatientRelatedInstances");
                                    XmlElement series_instanceuid1 = Xdoc.CreateElement("SeriesInstanceUid");
                                    XmlElement study_instanceuid1 = Xdoc.CreateElement("StudyInstanceUid");
                                    XmlElement ImageFilePah = Xdoc.CreateElement("ImageFilePath");

                                    modality1.InnerText = Study.sModality;
                                    seriesdescription1.InnerText = Study.sStudyDescription;
                                    numberof_patient_studies1.InnerText = "1";
                                    numberof_patient_instances1.InnerText = "";
                                    series_instanceuid1.InnerText = _seriesInstanceUid;
                                    study_instanceuid1.InnerText = _studyInstanceUid;
                                    ImageFilePah.InnerText = _location;

                                    xn.AppendChild(casenode1);

                                    casenode1.AppendChild(modality1);
                                    casenode1.AppendChild(seriesdescription1);
                                    casenode1.AppendChild(numberof_patient_studies1);
                                    casenode1.AppendChild(numberof_patient_instances1);
                                    casenode1.AppendChild(series_instanceuid1);
                                    casenode1.AppendChild(study_instanceuid1);
                                    casenode1.AppendChild(ImageFilePah);

                                    // Stops the loop once the matching study has its new series.
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // No existing study entries: the same Studies element as in the merge
                        // loop's append case is built and added to the root.
                        Xdoc.Load(filepath);
                        XmlNode root = Xdoc.SelectSingleNode("/StudyDataSet");
                        _dicomnode = Xdoc.CreateElement("Studies");
                        XmlElement casenode1 = Xdoc.CreateElement("Series");
                        XmlElement patient_id = Xdoc.CreateElement("PatientId");
                        XmlElement patient_name = Xdoc.CreateElement("PatientsName");
                        XmlElement patient_sex = Xdoc.CreateElement("PatientSex");
                        XmlElement patient_birthdate = Xdoc.CreateElement("PatientBirthDate");
                        XmlElement studydate = Xdoc.CreateElement("StudyDate");
                        XmlElement study_id = Xdoc.CreateElement("StudyId");
                        XmlElement study_instanceuid = Xdoc.CreateElement("StudyInstanceUid");
                        XmlElement modality = Xdoc.CreateElement("Modality");
                        XmlElement accessionno = Xdoc.CreateElement("AccessionNumber");
                        XmlElement study_description = Xdoc.CreateElement("StudyDescription");
                        XmlElement modalities_in_study = Xdoc.CreateElement("ModalitiesInStudy");
                        XmlElement numberof_study_redtedseries = Xdoc.CreateElement("NumberOfStudyRelatedSeries");
                        XmlElement requesting_Physician = Xdoc.CreateElement("RequestingPhysician");
                        XmlElement referring_physician = Xdoc.CreateElement("ReferringPhysiciansName");
                        XmlElement numberof_study_instances = Xdoc.CreateElement("NumberOfStudyRelatedInstances");
                        XmlElement numberof_series_instances = Xdoc.CreateElement("NumberOfSeriesRelatedInstances");
                        XmlElement numberof_patient_instances = Xdoc.CreateElement("NumberOfPatientRelatedInstances");
                        XmlElement numberof_patient_series = Xdoc.CreateElement("NumberOfPatientRelatedSeries");
                        XmlElement numberof_patient_studies = Xdoc.CreateElement("NumberOfPatientRelatedStudies");

                        patient_id.InnerText = Study.sPatientId;
                        patient_name.InnerText = Study.sPatientName;
                        patient_sex.InnerText = Study.sPatientGender;
                        patient_birthdate.InnerText = Study.sPatientDoB;
                        studydate.InnerText = Study.sStudyDate.ToString("yyyyMMdd");
                        study_id.InnerText = Study.sStudyId;
                        study_instanceuid.InnerText = _studyInstanceUid;
                        modality.InnerText = Study.sModality;
                        accessionno.InnerText = Study.sAccessionNo;
                        study_description.InnerText = Study.sStudyDescription;
                        modalities_in_study.InnerText = Study.sModality;
                        numberof_study_redtedseries.InnerText = "zzzzz";
                        requesting_Physician.InnerText = "xxxxx";
                        referring_physician.InnerText = Study.sReferringDr;
                        numberof_study_instances.InnerText = Convert.ToString(count);
                        numberof_series_instances.InnerText = Convert.ToString(count);
                        numberof_patient_instances.InnerText = "1";
                        numberof_patient_series.InnerText = "1";
                        numberof_patient_studies.InnerText = "1";

                        XmlElement modality1 = Xdoc.CreateElement("Modality");
                        XmlElement seriesdescription1 = Xdoc.CreateElement("SeriesDescription");
                        XmlElement numberof_patient_studies1 = Xdoc.CreateElement("NumberOfPatientRelatedStudies");
                        XmlElement numberof_patient_instances1 = Xdoc.CreateElement("NumberOfPatientRelatedInstances");
                        XmlElement series_instanceuid1 = Xdoc.CreateElement("SeriesInstanceUid");
                        XmlElement study_instanceuid1 = Xdoc.CreateElement("StudyInstanceUid");
                        XmlElement ImageFilePah = Xdoc.CreateElement("ImageFilePath");

                        modality1.InnerText = Study.sModality;
                        seriesdescription1.InnerText = Study.sStudyDescription;
                        numberof_patient_studies1.InnerText = "1";
                        numberof_patient_instances1.InnerText = "";
                        series_instanceuid1.InnerText = _seriesInstanceUid;
                        study_instanceuid1.InnerText = _studyInstanceUid;
                        ImageFilePah.InnerText = _location;

                        root.AppendChild(_dicomnode);

                        _dicomnode.AppendChild(patient_id);
                        _dicomnode.AppendChild(patient_name);
                        _dicomnode.AppendChild(patient_sex);
                        _dicomnode.AppendChild(patient_birthdate);
                        _dicomnode.AppendChild(studydate);
                        _dicomnode.AppendChild(study_id);
                        _dicomnode.AppendChild(study_instanceuid);
                        _dicomnode.AppendChild(modality);
                        _dicomnode.AppendChild(patient_birthdate);
                        _dicomnode.AppendChild(accessionno);
                        _dicomnode.AppendChild(study_description);
                        _dicomnode.AppendChild(modalities_in_study);
                        _dicomnode.AppendChild(numberof_study_redtedseries);
                        _dicomnode.AppendChild(requesting_Physician);
                        _dicomnode.AppendChild(referring_physician);
                        _dicomnode.AppendChild(numberof_study_instances);
                        _dicomnode.AppendChild(numberof_series_instances);
                        _dicomnode.AppendChild(numberof_patient_instances);
                        _dicomnode.AppendChild(numberof_patient_series);
                        _dicomnode.AppendChild(numberof_patient_studies);
                        _dicomnode.AppendChild(casenode1);

                        casenode1.AppendChild(modality1);
                        casenode1.AppendChild(seriesdescription1);
                        casenode1.AppendChild(numberof_patient_studies1);
                        casenode1.AppendChild(numberof_patient_instances1);
                        casenode1.AppendChild(series_instanceuid1);
                        casenode1.AppendChild(study_instanceuid1);
                        casenode1.AppendChild(ImageFilePah);
                    }
                    // Saves the document in every path through the branches above, whether a new
                    // study, a new series or nothing was added.
                    Xdoc.Save(filepath);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(@"Error SavePatientInformationDetails" + ex.Message, @"Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
