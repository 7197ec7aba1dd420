/*
 * Converts a list of image files into DICOM files, one per image, all grouped under one study and
 * one series. ToCreateDicomFile copies the caller's patient and study values into the static
 * _userdicomtags struct and hands control to DoDicomCreationWork. That method creates a
 * PatientId_StudyId folder, generates the study and series UIDs once, and then loops over the
 * images. For each image it reads laterality and creation time from the database, fills a fixed
 * order of module objects through the Fill helpers, passes each to the writer, sets the pixel data
 * and saves the file. The helpers read shared static fields rather than parameters, so those
 * fields must be set before the helpers run, and concurrent calls would share and overwrite them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.IO;
using Pellucid.Dicom.Iod;
using Pellucid.Dicom.Common;
using Pellucid.Dicom.Iod.Sequences;
using PellucidSequences = Pellucid.Dicom.Iod.Sequences.PellucidSequences;
using PellucidDorvetecDicomApi;


namespace DicomExport
{
   public class DicomCreation
    {

        #region Global Variables

        #region Input Filepaths and Variables

            public static List<string> _importedimagepath = new List<string>();
             #region struct variable by User

            /// <summary>
            /// Holds the patient and study values for the current export. ToCreateDicomFile fills
            /// it, and every Fill helper reads it directly rather than taking it as a parameter, so
            /// it must be populated before DoDicomCreationWork runs.
            /// </summary>
            public static DicomTags _userdicomtags = new DicomTags();
            /// <summary>
            /// Assigned only after DoDicomCreationWork has returned without throwing.
            /// </summary>
            private static string _patientid = string.Empty;
            /// <summary>
            /// Receives the caller's list reference, not a copy, so later changes the caller makes
            /// to that list are visible through this field.
            /// </summary>
            public static List<string> _importedimagefilepaths = new List<string>();
            /// <summary>
            /// Guards the setup that runs once per export: the output folder and the study and
            /// series UIDs. DoDicomCreationWork sets it before its image loop and clears it after
            /// the loop finishes.
            /// </summary>
            private static Boolean _studyinstanceidgenerated = false;
            /// <summary>
            /// Study and series UIDs shared by every file written in one DoDicomCreationWork call.
            /// The series UID is also the stem of each file name and each SOP instance UID.
            /// </summary>
            private static string _studyinstanceuid = string.Empty;
            private static string _seriesinstanceuid = string.Empty;
            /// <summary>
            /// Folder of the most recent export: the save path joined with PatientId_StudyId, for
            /// example exports/P01_S5.
            /// </summary>
            public static string _location = string.Empty;
            public static delDoDicomCreationWork _objdelDoDicomCreationWork;
            public static delClearDicomInputValues _objdelClearDicomInputValues;
            public static delClearDicomImagePaths _objdelClearDicomImagePaths;
            /// <summary>
            /// Read once per image inside the loop. While true, each file's modules are built but
            /// the file is not saved, and a message is printed instead.
            /// </summary>
            public static Boolean _checkstatus;
            /// <summary>
            /// Scratch state for TiffImage. This list is cleared at the start of each TiffImage
            /// call. The fields below hold the frame dimension, the frame count and the bitmap of
            /// the most recently decoded frame.
            /// </summary>
            private static System.Collections.ArrayList _myimages = new System.Collections.ArrayList();
            private static Guid _myguid;
            private static System.Drawing.Imaging.FrameDimension _mydimension;
            private static int _mypagecount;
            private static Bitmap _mybmp;
            /// <summary>
            /// Set for each image to the series UID plus "." plus the zero-based index. It is
            /// copied into the media storage header so that the file meta information names the
            /// same instance as the SOP common module.
            /// </summary>
            private static string _sopinstanceuid = string.Empty;
            private static bool _checkstatuseverytime = false;
            /// <summary>
            /// True once _bitmap has come from the 48-bit decoding path, so the TIFF fallback is
            /// skipped for that image.
            /// </summary>
            private static bool _bitmapcheck = false;
            /// <summary>
            /// Filled from the database row of the image being written and read by
            /// FillOcularRegionImagedModuleInformation. Each image's row overwrites it before the
            /// module is filled.
            /// </summary>
            private static string Laterality = string.Empty;
            /// <summary>
            /// Decoded bitmap used for the 48-bit and 32-bit pixel formats. It is disposed after
            /// each successful save.
            /// </summary>
            private static Bitmap _bitmap;
            /// <summary>
            /// Study and series times both come from sStudyDate, so the time written is the time
            /// part of the DateTime the caller passed in.
            /// </summary>
            private static DateTime _studytime;
            private static DateTime _seriestime;
            /// <summary>
            /// DateCreated from the current image's database row. It is written as the acquisition
            /// date, the acquisition time and the acquisition datetime.
            /// </summary>
            private static DateTime _Acqusitiondatetime;
            /// <summary>
            /// A value type passed by ref to DoDicomCreationWork. Because ToCreateDicomFile passes
            /// _userdicomtags itself, the ref parameter and the static field are the same storage,
            /// and the helpers that read the field see the same values.
            /// </summary>
            public struct DicomTags
            {

                
                public string sPatientName;
                public string sPatientId;
                /// <summary>
                /// Holds only the first character of the trimmed sex text, so "Female" is stored as
                /// "F".
                /// </summary>
                public string sPatientGender;
                /// <summary>
                /// Free text that FillPatientDetails parses with DateTime.Parse. An empty value
                /// leaves the patient module's birth date untouched.
                /// </summary>
                public string sPatientDoB;
                public string sAge;
                /// <summary>
                /// Supplies the study date and the series date, and through _studytime and
                /// _seriestime, the study and series times.
                /// </summary>
                public DateTime sStudyDate;
                public string sStudyDescription;
                public string sModality;
                public string sReferringDr;
                public string sAccessionNo;
                public string sStudyId;
                public string sSoftwareVersion;
            }
            #endregion

            #region dicom delegates

            /// <summary>
            /// Has the same signature as DoDicomCreationWork, so that method can be bound to a
            /// field of this type.
            /// </summary>
            public delegate void delDoDicomCreationWork(ref DicomTags PatientStudy, string DicomImageFileSavePath,List<string>ImageFilePath);
            public delegate void delClearDicomInputValues();
            public delegate void delClearDicomImagePaths();
          

            #endregion

             

        #endregion

        #endregion

        #region Methods

        #region Dicom

        /// <summary>
        /// Public entry point. Copies the arguments into _userdicomtags and runs the export when
        /// the image list has entries; otherwise it prints a prompt. Any exception, including one
        /// rethrown from DoDicomCreationWork, is caught here and only printed, so the caller gets
        /// no error signal beyond console output. A null ImageFilePath throws at the Count check
        /// and ends in the same catch.
        /// </summary>
        public static void ToCreateDicomFile(string StudyId,string PatientId, string PatientName, string Sex, string Dob, string Age, DateTime StudyDate, string StudyDescription,string Modality,string ReferringPhysicianName,string AccessionNumber,string DicomImageFileSavePath,List<string>ImageFilePath)
        {
            
            try
            {
                string DicomStudyDate = StudyDate.ToString("yyyyMMdd");
                if (!string.IsNullOrEmpty(StudyId)
                   | !string.IsNullOrEmpty(PatientId)
                   | !string.IsNullOrEmpty(PatientName)
                   | !string.IsNullOrEmpty(Sex)
                   | !string.IsNullOrEmpty(Dob)
                   | !string.IsNullOrEmpty(Age)
                   | !string.IsNullOrEmpty(DicomStudyDate)
                   | !string.IsNullOrEmpty(StudyDescription)
                   | !string.IsNullOrEmpty(Modality)
                   | !string.IsNullOrEmpty(ReferringPhysicianName)
                   | !string.IsNullOrEmpty(AccessionNumber)
                   | !string.IsNullOrEmpty(DicomImageFileSavePath)
                   )
                {
                    // An empty list prints a prompt and writes nothing. The tags then keep the
                    // values from any earlier call.
                    if (ImageFilePath.Count > 0)
                    {
                        _userdicomtags.sStudyId = StudyId;
                        _userdicomtags.sPatientId = PatientId;
                        _userdicomtags.sPatientName = PatientName;
                        // Trims the text and keeps its first letter; blank text becomes an empty
                        // string. A null Sex throws here, and the catch below prints it before any
                        // file is written.
                        _userdicomtags.sPatientGender = Sex.Trim().Length > 0 ? Sex.Trim().Substring(0, 1) : "";
                        _userdicomtags.sPatientDoB = Dob;
                        _userdicomtags.sAge = Age;
                        _userdicomtags.sStudyDate = StudyDate;
                        _userdicomtags.sStudyDescription = StudyDescription;
                        _userdicomtags.sModality = Modality;
                        _userdicomtags.sReferringDr = ReferringPhysicianName;
                        _userdicomtags.sAccessionNo = AccessionNumber;
                        _userdicomtags.sSoftwareVersion=Assembly.GetExecutingAssembly().GetName().Version.ToString();
                        // Keeps the caller's list object rather than copying it.
                        _importedimagefilepaths=ImageFilePath;
                        // _userdicomtags is passed by ref, so the worker's parameter and the Fill
                        // helpers read the same values.
                        DoDicomCreationWork(ref _userdicomtags, DicomImageFileSavePath,_importedimagefilepaths);
                        // Reached only when the export returns normally. An early return inside
                        // the image loop also counts, because it is not an exception.
                        _patientid = PatientId;
                    }
                    else {
                        Console.WriteLine("Please import the images to convert into Dicom");
                    
                    }
                }
                else {
                    Console.WriteLine("Please fill all necessary details");
                
                }
            }

            catch(Exception err)
            {
                Console.WriteLine("To Create Dicom File:" + err.Message.ToString());
            
            }
        }

        /// <summary>
        /// Writes one DICOM file per path in ImportedImagesFilePath. The module objects are created
        /// once before the loop and refilled for every image, so any field a Fill helper leaves
        /// unset keeps its value from the previous image. Each module write is checked; on the
        /// first failure the writer's error is printed and the method returns, leaving later images
        /// unwritten and files already saved in place. Exceptions are rethrown, and the finally
        /// block runs GC.Collect on every exit.
        /// </summary>
        private static void DoDicomCreationWork(ref DicomTags DicomStudyTags, string DicomSaveFilePath,List<string> ImportedImagesFilePath)
        {
            try
            {
                if (ImportedImagesFilePath != null)
                {
                    int filelength = ImportedImagesFilePath.Count;
                }
                // Starts as the caller's save path. The setup block below extends it with the
                // PatientId_StudyId subfolder.
                string lFolderName = DicomSaveFilePath ;
                _studytime = _userdicomtags.sStudyDate;
                _seriestime = _userdicomtags.sStudyDate;
                // A single writer instance is used for every image in the loop. Each iteration
                // first calls CreateDicomFile with a new destination path and then writes modules
                // into it.
                Ucls_PellucidFourusDicomFileApi DicomFileWriter = new Ucls_PellucidFourusDicomFileApi();
             

                PatientModuleInfo PatientModuleInformation = new PatientModuleInfo();

                GeneralStudyModuleInfo GeneralStudyModuleInformation = new GeneralStudyModuleInfo();

                PatientStudyModuleInfo PatientStudyInformation = new PatientStudyModuleInfo();

                GeneralSeriesModuleInfo GeneralseriesModuleInformation = new GeneralSeriesModuleInfo();

                OphthalmicPhotographySeriesModuleInfo OphthalmicPhotographySeriesModuleInformation = new OphthalmicPhotographySeriesModuleInfo();

                SynchronizationModuleInfo SynchronizationModuleInformation = new SynchronizationModuleInfo();

                GeneralEquipmentModuleInfo GeneralEquipmentInformation = new GeneralEquipmentModuleInfo();

                GeneralImageModuleInfo GeneralImageModuleInformation = new GeneralImageModuleInfo();

                EnhancedContrastBolusModuleInfo EnhancedContrastBolusModuleInformation = new EnhancedContrastBolusModuleInfo();

                CineModuleInfo CineModuleInformation = new CineModuleInfo();

                MultiFrameModuleInfo MultiFrameModuleInformation = new MultiFrameModuleInfo();

                
                DeviceModuleInfo DeviceModuleInformation = new DeviceModuleInfo();

                AcquisitionContextModuleInfo AcquisitionContextModuleInfoInformation = new AcquisitionContextModuleInfo();

                OphthalmicPhotographyImageModuleInfo OphthalmicPhotographyImageModuleInformation = new OphthalmicPhotographyImageModuleInfo();

                OcularRegionImagedModuleInfo OcularRegionImagedModuleInformation = new OcularRegionImagedModuleInfo();

                OphthalmicPhotographyAcquisitionParametersModuleInfo OphthalmicPhotographyAcquisitionParametersModuleInformation = new OphthalmicPhotographyAcquisitionParametersModuleInfo();

                OphthalmicPhotographicParametersModuleInfo OphthalmicPhotographicParametersModuleInformation = new OphthalmicPhotographicParametersModuleInfo();

                SOPCommonModuleInfo SOPCommonModuleInformation = new SOPCommonModuleInfo();

                CommonInstanceReferenceModuleInfo CommonInstanceReferenceModuleInformation = new CommonInstanceReferenceModuleInfo();

                MediaStorageStructure MediaStorageInformation = new MediaStorageStructure();


                // Runs only while the flag is clear. Example: save path "exports", patient "P01"
                // and study "S5" give the folder exports/P01_S5, which is created if absent and
                // stored in _location. Both UIDs are generated here once, so every image in this
                // call shares one study and one series.
                if (!_studyinstanceidgenerated)
                {
                    _studyinstanceuid = DicomFileWriter.GenerateUID();
                    String lDestFilePath = DicomStudyTags.sPatientId + "_" + DicomStudyTags.sStudyId;
                    _location=lFolderName = Path.Combine(lFolderName, lDestFilePath);
                    if (!Directory.Exists(lFolderName))
                    {
                        Directory.CreateDirectory(lFolderName);
                    }
                           _seriesinstanceuid = DicomFileWriter.GenerateUID();
                    _studyinstanceidgenerated = true;
                    
                }

                // count is zero-based. It forms the file name and the SOP instance UID suffix,
                // while the instance number written into the modules is count + 1.
                for (int count = 0; count < ImportedImagesFilePath.Count; count++)
                {
                    string lDicomdestinationfilepath = string.Empty;
                    System.Data.DataSet lDcmdataset;
                    // Looks up this image's row in the Images table by its exact path, passed as a
                    // query parameter. The using block closes the connection before the result is
                    // read.
                    using (System.Data.SqlClient.SqlConnection lLocalConnection = new System.Data.SqlClient.SqlConnection(ConvertToDCM.ConnectionString))
                    {
                        System.Data.SqlClient.SqlDataAdapter lLocaladapter = new System.Data.SqlClient.SqlDataAdapter("select I.Laterality,I.DateCreated from Images I  where I.ImagePath= @ImagePath", lLocalConnection);
                        lLocaladapter.SelectCommand.Parameters.AddWithValue("@ImagePath", ImportedImagesFilePath[count].ToString());
                        lDcmdataset = new System.Data.DataSet();
                        lLocaladapter.Fill(lDcmdataset);
                    }
                    // Only the first row is used. If the path has no row, Rows[0] throws, and a
                    // DBNull DateCreated makes Convert.ToDateTime throw. Either exception is
                    // rethrown by the catch below, and neither this image nor any later one is
                    // written.
                    System.Data.DataTable lDatatable = lDcmdataset.Tables[0];
                    Laterality= lDatatable.Rows[0]["Laterality"].ToString();
                    _Acqusitiondatetime= Convert.ToDateTime(lDatatable.Rows[0]["DateCreated"]);

                    // Example: series UID U and count 2 give U.2.dcm inside the patient-study
                    // folder.
                    lDicomdestinationfilepath = Path.Combine(lFolderName, _seriesinstanceuid + "." + count + ".dcm");

                      DicomFileWriter.CreateDicomFile(lDicomdestinationfilepath);

                    // Logs the destination path before any module is written, so a later failure
                    // can be matched to its file.
                    Console.WriteLine("Dicom file creation " + lDicomdestinationfilepath);
                   
                    // The path is added to ConvertToDCM.DcmFiles before any module is written. It
                    // therefore stays listed even if a later step returns early or saving is
                    // skipped.
                    ConvertToDCM.DcmFiles.Add(lDicomdestinationfilepath);
                       // Every module below follows the same pattern. A Fill helper sets fields
                       // from the shared static values, then the matching ModuleRW call with Write
                       // passes the module to the writer. A false result prints GetErrorType and
                       // ends the whole method.
                       FillPatientDetails(ref PatientModuleInformation);

                      if (!DicomFileWriter.ModuleRWPatientInfoModule(ref PatientModuleInformation, DicomModuleReadWrite.Write))
                      {
                          Console.WriteLine(DicomFileWriter.GetErrorType());
                          return;
                      }

                       FillGeneralStudyModuleInformation(ref GeneralStudyModuleInformation,DicomFileWriter);

                       // Set after the fill so that every file carries the study UID generated
                       // once for this call.
                       GeneralStudyModuleInformation.StudyInstaneUid = _studyinstanceuid;
                       if (!DicomFileWriter.ModuleRWGeneralStudyModule(ref GeneralStudyModuleInformation, DicomModuleReadWrite.Write))
                       {
                           Console.WriteLine(DicomFileWriter.GetErrorType());
                           return;
                       }

                       FillPatientStudyDetails(ref PatientStudyInformation,DicomFileWriter);

                       if (!DicomFileWriter.ModuleRWPatientStudyModule(ref PatientStudyInformation, DicomModuleReadWrite.Write))
                       {
                           Console.WriteLine(DicomFileWriter.GetErrorType());
                           return;
                       }

                       FillGeneralSeriesModuleInformation(ref GeneralseriesModuleInformation,DicomFileWriter);

                       // Same value FillGeneralSeriesModuleInformation already set, so all images
                       // carry the one series UID.
                       GeneralseriesModuleInformation.SeriesInstanceUid = _seriesinstanceuid;
                       if (!DicomFileWriter.ModuleRWriteGeneralSeriesModule(ref GeneralseriesModuleInformation, DicomModuleReadWrite.Write))
                       {
                           Console.WriteLine(DicomFileWriter.GetErrorType());
                           return;
                       }
                  
                       FillOphthalmicPhotographySeriesModuleInformation(ref OphthalmicPhotographySeriesModuleInformation,DicomFileWriter);

                       if (!DicomFileWriter.ModuleRWriteOphthalmicPhotographySeriesModule(ref OphthalmicPhotographySeriesModuleInformation, DicomModuleReadWrite.Write))
                       {
                           Console.WriteLine(DicomFileWriter.GetErrorType());
                           return;
                       }

                       FillSynchronizationModuleInformation(ref SynchronizationModuleInformation,DicomFileWriter);

                       if (!DicomFileWriter.ModuleRWriteSynchronizationModuleInformation(ref SynchronizationModuleInformation, DicomModuleReadWrite.Write))
                       {
                           Console.WriteLine(DicomFileWriter.GetErrorType());
                           return;
                       }

                       FillGeneralEquipmentDetails(ref GeneralEquipmentInformation,DicomFileWriter);

                       if (!DicomFileWriter.ModuleRWGeneralEquipmentModule(ref GeneralEquipmentInformation, DicomModuleReadWrite.Write))
                       {
                           Console.WriteLine(DicomFileWriter.GetErrorType());
                           return;
                       }

                       // Passes the one-based position as the general image module's instance
                       // number, for example 1 for the first image.
                       FillGeneralImageDetails(ref GeneralImageModuleInformation, count + 1);

                       if (!DicomFileWriter.ModuleRWGeneralImageModule(ref GeneralImageModuleInformation, DicomModuleReadWrite.Write))
                       {
                           Console.WriteLine(DicomFileWriter.GetErrorType());
                           return;
                       }

                       FillEnhancedContrastBolusModuleInformation(ref EnhancedContrastBolusModuleInformation,DicomFileWriter);

                       if (!DicomFileWriter.ModuleRWEnhancedContrastBolusModule(ref EnhancedContrastBolusModuleInformation, DicomModuleReadWrite.Write))
                       {
                           Console.WriteLine(DicomFileWriter.GetErrorType());
                           return;
                       }

                       FillCineModuleInformation(ref CineModuleInformation,  DicomFileWriter);

                       if (!DicomFileWriter.ModuleRWCineModuleInformation(ref CineModuleInformation, DicomModuleReadWrite.Write))
                       {
                           Console.WriteLine(DicomFileWriter.GetErrorType());
                           return;
                       }
                       FillMultiFrameModuleInformation(ref MultiFrameModuleInformation,DicomFileWriter);

                       if (!DicomFileWriter.ModuleRWMultiFrameModuleInformation(ref MultiFrameModuleInformation, DicomModuleReadWrite.Write))
                       {
                           Console.WriteLine(DicomFileWriter.GetErrorType());
                           return;
                       }

                       FillDeviceModuleInformation(ref DeviceModuleInformation,  DicomFileWriter);

                       if (!DicomFileWriter.ModuleRWDeviceModuleInformation(ref DeviceModuleInformation, DicomModuleReadWrite.Write))
                       {
                           Console.WriteLine(DicomFileWriter.GetErrorType());
                           return;
                       }

                       string imgpath = ImportedImagesFilePath[count].ToString();
                       // Opens the image with GDI+ and embedded color management enabled. Its
                       // pixel format decides the decoding path below.
                       Bitmap bitmap = new Bitmap(imgpath,true);
                       Image image = bitmap;
                       Bitmap bitmap1 = null;
                       // Only 48-bit RGB and the three 32-bit formats are decoded again. Any other
                       // format, such as 24-bit RGB, is passed to SetPixelData as the Bitmap
                       // opened above.
                       if (bitmap.PixelFormat == System.Drawing.Imaging.PixelFormat.Format48bppRgb
                           || bitmap.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppRgb
                           || bitmap.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppPArgb
                           || bitmap.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppArgb)
                       {

                           _bitmapcheck = false;
                           // 48-bit images go through the WPF decoder with OnLoad caching, which
                           // reads the whole stream before the using block closes it.
                           // _bitmapFromSource then converts the result to a System.Drawing
                           // Bitmap.
                           if (bitmap.PixelFormat == System.Drawing.Imaging.PixelFormat.Format48bppRgb)
                           {

                               using (System.IO.Stream myStream =
                                             new System.IO.FileStream(imgpath,
                                                 System.IO.FileMode.Open,
                                                 System.IO.FileAccess.Read,
                                                 System.IO.FileShare.Read)
                                         )
                               {
                                   _bitmap = _bitmapFromSource(System.Windows.Media.Imaging.BitmapFrame.Create(myStream,
                                       System.Windows.Media.Imaging.BitmapCreateOptions.None,
                                       System.Windows.Media.Imaging.BitmapCacheOption.OnLoad));
                                   _bitmapcheck = true;

                               }

                           }

                           // The 32-bit formats, or any image the 48-bit path did not handle, are
                           // read through TiffImage, which returns the last frame it decoded.
                           if (!_bitmapcheck)
                           {
                               _bitmap = TiffImage(imgpath);

                           }
                           // A 32bppRgb result is copied and cloned into 24bppRgb, and that clone
                           // becomes the pixel source. Any other result is used as decoded.
                           if (_bitmap.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppRgb)
                           {
                               Bitmap bitmap2 = new Bitmap(_bitmap);
                               if (bitmap2.PixelFormat != System.Drawing.Imaging.PixelFormat.Format24bppRgb)
                               {
                                   bitmap1 = bitmap2.Clone(new System.Drawing.Rectangle(0, 0, bitmap2.Width, bitmap2.Height), System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                                   image = bitmap1;
                               }
                               _bitmapcheck = false;
                           }
                           else
                           {
                               image = _bitmap;
                           }
                       }

                       // Pixel data is set after the device module and before the acquisition
                       // context module. A failure ends the method in the same way as a failed
                       // module write.
                       if (!DicomFileWriter.SetPixelData(image))
                       {
                           Console.WriteLine(DicomFileWriter.GetErrorType());
                           return;
                       }

                       FillAcquisitionContextDetails(ref AcquisitionContextModuleInfoInformation,DicomFileWriter);

                       if (!DicomFileWriter.ModuleRWAcquisitionContextModuleInfo(ref AcquisitionContextModuleInfoInformation, DicomModuleReadWrite.Write))
                       {
                           Console.WriteLine(DicomFileWriter.GetErrorType());
                           return;
                       }

                       // One-based instance number, so count 0 becomes 1. It is passed as a string
                       // to the image and SOP common modules.
                       int instancenumber = count + 1;

                       FillOphthalmicPhotographyImageModuleInformation(ref OphthalmicPhotographyImageModuleInformation, Convert.ToString(instancenumber));

                       if (!DicomFileWriter.ModuleRWOphthalmicPhotographyImageModuleInformation(ref OphthalmicPhotographyImageModuleInformation, DicomModuleReadWrite.Write))
                       {
                           Console.WriteLine(DicomFileWriter.GetErrorType());
                           return;
                       }

                       FillOcularRegionImagedModuleInformation(ref OcularRegionImagedModuleInformation,DicomFileWriter);

                       if (!DicomFileWriter.ModuleRWOcularRegionImagedModuleInformation(ref OcularRegionImagedModuleInformation, DicomModuleReadWrite.Write))
                       {
                           Console.WriteLine(DicomFileWriter.GetErrorType());
                           return;
                       }

                       FillOphthalmicPhotographyAcquisitionParametersModuleInformation(ref OphthalmicPhotographyAcquisitionParametersModuleInformation,DicomFileWriter);

                       if (!DicomFileWriter.ModuleRWOphthalmicPhotographyAcquisitionParametersModuleInformation(ref OphthalmicPhotographyAcquisitionParametersModuleInformation, DicomModuleReadWrite.Write))
                       {
                           Console.WriteLine(DicomFileWriter.GetErrorType());
                           return;
                       }

                       FillOphthalmicPhotographicParametersModuleInformation(ref OphthalmicPhotographicParametersModuleInformation,DicomFileWriter);

                       if (!DicomFileWriter.ModuleRWOphthalmicPhotographicParametersModuleInformation(ref OphthalmicPhotographicParametersModuleInformation, DicomModuleReadWrite.Write))
                       {
                           Console.WriteLine(DicomFileWriter.GetErrorType());
                           return;
                       }

                       // The SOP instance UID is the series UID plus the zero-based index, which
                       // matches the file name without its .dcm extension. For example, U with
                       // count 2 gives U.2.
                       _sopinstanceuid = string.Empty;
                       SOPCommonModuleInformation.SopClassUid = "1.2.840.10008.5.1.4.1.1.77.1.5.1";
                       _sopinstanceuid = SOPCommonModuleInformation.SopInstanceUid = _seriesinstanceuid + "." + count;
                       SOPCommonModuleInformation.SpecificCharacterSet = "ISO_IR 100";
                       SOPCommonModuleInformation.InstanceNumber = Convert.ToString(instancenumber);

                       // FillSOPCommonDetails writes the same class UID, character set and
                       // instance number again, but leaves the SOP instance UID assigned above
                       // unchanged.
                       FillSOPCommonDetails(ref SOPCommonModuleInformation, Convert.ToString(instancenumber));

                       if (!DicomFileWriter.ModuleRWSOPCommonModuleInfo(ref SOPCommonModuleInformation, DicomModuleReadWrite.Write))
                       {
                           Console.WriteLine(DicomFileWriter.GetErrorType());
                           return;
                       }

                       FillCommonInstanceReferenceDetails(ref CommonInstanceReferenceModuleInformation,DicomFileWriter);

                       if (!DicomFileWriter.ModuleRWCommonInstanceReferenceModuleInfo(ref CommonInstanceReferenceModuleInformation, DicomModuleReadWrite.Write))
                       {
                           Console.WriteLine(DicomFileWriter.GetErrorType());
                           return;
                       }
                       // Copies the SOP instance and class UIDs into the media storage header so
                       // that the file meta information agrees with the SOP common module.
                       MediaStorageInformation.MediaStorageSopInstanceUid = _sopinstanceuid;
                       MediaStorageInformation.MediaStorageSopClassUid = "1.2.840.10008.5.1.4.1.1.77.1.5.1";

                       FillMediaStorageDetials(ref MediaStorageInformation,DicomFileWriter);

                       // Unlike the other module writes, a failure here is only printed, and the
                       // loop continues to the save step.
                       if (!DicomFileWriter.ModuleRWMediaStorage(ref MediaStorageInformation, DicomModuleReadWrite.Write))
                       {
                           Console.WriteLine(DicomFileWriter.GetErrorType());

                       }
                       if (!_checkstatuseverytime)
                       {
                           _checkstatuseverytime = true;
                       }
                       // While _checkstatus is true, the file is not saved; a message is printed
                       // and the loop moves to the next image.
                       if (_checkstatus)
                       {
                           Console.WriteLine("Patient Id already exists. Please change the Patient Id");
                       }
                       else
                       {
                           if (!DicomFileWriter.SaveDicomFile(lDicomdestinationfilepath))
                           {
                               Console.WriteLine(DicomFileWriter.GetErrorType());
                               return;
                           }
                           // Runs only after SaveDicomFile succeeds. Depending on the branch taken
                           // above, image may refer to the same object as bitmap, _bitmap or
                           // bitmap1.
                           if (bitmap != null)
                           {
                               bitmap.Dispose();
                           }
                           if (image != null)
                           {
                               image.Dispose();
                           }
                           if (_bitmap != null)
                           {
                               _bitmap.Dispose();
                           }
                           if (bitmap1 != null)
                           {
                               bitmap1.Dispose();
                           }
                       }
                   
                }
                // Clears the per-call flag so the next export creates its folder again and
                // generates new study and series UIDs.
                _studyinstanceidgenerated = false;
                _checkstatuseverytime = false;

            }
            catch(Exception)
            {
                 // Rethrows with the original stack trace. ToCreateDicomFile catches the exception
                 // and prints it.
                 throw;

            }
            finally
            {
                // Runs on every exit path, including the early returns after failed writes.
                GC.Collect();

            }
        }

        #region Private Methods


        #region Dicom Tag writing Methods

        /// <summary>
        /// Puts the whole patient name into FirstName with empty middle and last names, and copies
        /// the ID and sex from _userdicomtags. The birth date is parsed with DateTime.Parse under
        /// the current culture. Text that cannot be parsed throws, the catch prints the message,
        /// and the fields after it keep their previous values. Issuer, comments and ethnic group
        /// are only changed from null or empty to empty, so a value already on this reused object
        /// is kept.
        /// </summary>
        private static void FillPatientDetails(ref PatientModuleInfo PatientModuleInformation)
        {
            try
            {
                PatientModuleInformation.PatientName.FirstName = _userdicomtags.sPatientName; ;
                PatientModuleInformation.PatientName.MiddleName = "";
                PatientModuleInformation.PatientName.LastName = "";
                PatientModuleInformation.PatientID = _userdicomtags.sPatientId;
                PatientModuleInformation.PatientSex = _userdicomtags.sPatientGender;
                if (!string.IsNullOrEmpty(_userdicomtags.sPatientDoB))
                {
                    PatientModuleInformation.PatientDOB = DateTime.Parse(_userdicomtags.sPatientDoB);
                }
                if (string.IsNullOrEmpty(PatientModuleInformation.IssuerofPatientID))
                {
                    PatientModuleInformation.IssuerofPatientID = string.Empty;
                }
                if (string.IsNullOrEmpty(PatientModuleInformation.PatientComments))
                {
                    PatientModuleInformation.PatientComments = string.Empty;
                }
                if (string.IsNullOrEmpty(PatientModuleInformation.EthnicGroup))
                {
                    PatientModuleInformation.EthnicGroup = string.Empty;
                }
                PatientModuleInformation.InsurancePlanIdentification = string.Empty;

            }
            catch (Exception err)
            {
                
                Console.WriteLine(err.Message,"PatientDetailsModule");            
            }
        }

        /// <summary>
        /// Copies the accession number, the referring physician (whole name in FirstName), the
        /// study ID, date, time, description and modality. An empty study ID is written as "1":
        /// sStudyId "" gives StudyId "1", while "S5" passes through unchanged.
        /// </summary>
        private static void FillGeneralStudyModuleInformation(ref GeneralStudyModuleInfo GeneralStudyModuleInformation,Ucls_PellucidFourusDicomFileApi dcmFileInstance)
        {
            try
            {

                     GeneralStudyModuleInformation.AccessionNumber = _userdicomtags.sAccessionNo;
                     GeneralStudyModuleInformation.ReferingPhyscianName.FirstName = _userdicomtags.sReferringDr;
                     GeneralStudyModuleInformation.ReferingPhyscianName.MiddleName = string.Empty;
                     GeneralStudyModuleInformation.ReferingPhyscianName.LastName = string.Empty;

                     if (string.IsNullOrEmpty(_userdicomtags.sStudyId))
                     {
                         GeneralStudyModuleInformation.StudyId = "1";
                     }
                     else
                     {
                         GeneralStudyModuleInformation.StudyId = _userdicomtags.sStudyId;
                     }
                     GeneralStudyModuleInformation.StudyDate = _userdicomtags.sStudyDate;
                     GeneralStudyModuleInformation.StudyTime = _studytime; ;
                     GeneralStudyModuleInformation.StudyDescription = _userdicomtags.sStudyDescription;
                     GeneralStudyModuleInformation.NameOfPhysiciansReadingStudy.FirstName = string.Empty;
                     GeneralStudyModuleInformation.NameOfPhysiciansReadingStudy.MiddleName = string.Empty;
                     GeneralStudyModuleInformation.NameOfPhysiciansReadingStudy.LastName = string.Empty;
                     GeneralStudyModuleInformation.Modality = _userdicomtags.sModality;
                

            }
            catch(Exception err)
            {
                Console.WriteLine(err.Message, "GeneralStudyModule");
            }
        }
        /// <summary>
        /// Writes the age text exactly as the caller gave it and sets size and weight to 0. The
        /// diagnosis, occupation and history fields become empty strings.
        /// </summary>
        private static void FillPatientStudyDetails(ref PatientStudyModuleInfo PatientStudyInformation,Ucls_PellucidFourusDicomFileApi dcmFileInstance)
        {
            try
            {
                        PatientStudyInformation.AdmittingDiagnosesDescription = string.Empty;
                        PatientStudyInformation.PatientsAge = _userdicomtags.sAge;
                        PatientStudyInformation.PatientsSize = 0;
                        PatientStudyInformation.PatientsWeight = 0;
                        PatientStudyInformation.Occupation = string.Empty;
                        PatientStudyInformation.AdditionalPatientHistory = string.Empty;
                   


            }
            catch(Exception err)
            {
                Console.WriteLine(err.Message, "PatientStudyModule");
            
            }
        }

        /// <summary>
        /// Fills the series from the shared values: this call's series UID, the modality, the study
        /// date and time, a fixed description, series number 1 and a performing physician of
        /// "Administrator". The related-instance count is written as 1 whatever the number of
        /// images. Series laterality is left empty; per-image laterality goes into the ocular
        /// region module instead.
        /// </summary>
        private static void FillGeneralSeriesModuleInformation(ref GeneralSeriesModuleInfo GeneralSeriesModuleInformation,Ucls_PellucidFourusDicomFileApi dcmFileInstance)
        {
            try
            {
                        GeneralSeriesModuleInformation.SeriesInstanceUid = _seriesinstanceuid;
                        GeneralSeriesModuleInformation.Modality = _userdicomtags.sModality; ;
                        GeneralSeriesModuleInformation.SeriesDate = _userdicomtags.sStudyDate;
                        GeneralSeriesModuleInformation.SeriesTime = _studytime;
                        GeneralSeriesModuleInformation.SeriesDescription = "Ophthalmic Photography Image";
                        GeneralSeriesModuleInformation.SeriesNumber = 1;
                        GeneralSeriesModuleInformation.NumberOfSeriesRelatedInstances = 1;
                        GeneralSeriesModuleInformation.PerformingPhysiciansName.FirstName = "Administrator";
                        GeneralSeriesModuleInformation.ProtocolName = string.Empty;
                        GeneralSeriesModuleInformation.Laterality = string.Empty;
         }
            catch(Exception err)
            
            {
                Console.WriteLine(err.Message, "GeneralSeriesModuleInformation");
            
            
            }
        }

        /// <summary>
        /// Copies only the modality into the ophthalmic photography series module.
        /// </summary>
        private static void FillOphthalmicPhotographySeriesModuleInformation(ref OphthalmicPhotographySeriesModuleInfo OphthalmicPhotographySeriesModuleInformation,Ucls_PellucidFourusDicomFileApi dcmFileInstance)
        {
            try
            {
                OphthalmicPhotographySeriesModuleInformation.Modality = _userdicomtags.sModality;

            }
            catch(Exception err)
            {
                Console.WriteLine(err.Message, "Ophthalmic Photography Series Module Information");

            }
        }

        /// <summary>
        /// Writes a fixed frame-of-reference UID and marks acquisition time as synchronized with
        /// "Y". The trigger, channel, time source, distribution protocol and NTP fields are empty
        /// strings.
        /// </summary>
        private static void FillSynchronizationModuleInformation(ref SynchronizationModuleInfo SynchronizationModuleInformation,Ucls_PellucidFourusDicomFileApi dcmFileInstance)
        {
            try
            {
                        SynchronizationModuleInformation.SynchronizationFrameOfReferenceUid = "1.2.840.10008.15.1.1";
                        SynchronizationModuleInformation.SynchronizationTrigger = string.Empty;
                        SynchronizationModuleInformation.TriggerSourceorType = string.Empty;
                        SynchronizationModuleInformation.SynchronizationChannel = string.Empty;
                        SynchronizationModuleInformation.AcquisitionTimeSynchronized = "Y";
                        SynchronizationModuleInformation.TimeSource = string.Empty;
                        SynchronizationModuleInformation.TimeDistributionProtocol = string.Empty;
                        SynchronizationModuleInformation.NTPSourceAddress = string.Empty;
                    

            }
            catch(Exception err)
            {
                Console.WriteLine(err.Message, "Synchronization Module Information");

            }
        }

        /// <summary>
        /// Writes a fixed organization name as manufacturer, institution and department, and the
        /// assembly version as the software version. The current time is used as both the
        /// calibration date and time, so these values differ from image to image.
        /// </summary>
        private static void FillGeneralEquipmentDetails(ref GeneralEquipmentModuleInfo GeneralEquipmentInformation,Ucls_PellucidFourusDicomFileApi DicomFileWriter)
        {
            try
            {
                                       GeneralEquipmentInformation.Manufacturer = "CalveTroPvt.Ltd..";
                                        GeneralEquipmentInformation.InstitutionName = "CalveTroPvt.Ltd..";
                                        GeneralEquipmentInformation.InstitutionAddress = string.Empty;
                                        GeneralEquipmentInformation.StationName = string.Empty;
                                        GeneralEquipmentInformation.InstitutionalDepartmentName = "CalveTroPvt.Ltd..";
                                        GeneralEquipmentInformation.ManufacturersModelName = string.Empty;
                                        GeneralEquipmentInformation.DeviceSerialNumber = string.Empty;
                                        GeneralEquipmentInformation.SoftwareVersion = _userdicomtags.sSoftwareVersion;
                                        GeneralEquipmentInformation.SpatialResolution = string.Empty;
                                        GeneralEquipmentInformation.DateofLastCalibration = DateTime.Now;
                                        GeneralEquipmentInformation.TimeofLastCalibration = DateTime.Now;
                                        GeneralEquipmentInformation.PixelPaddingValue = string.Empty;
                

            }
            catch(Exception err)
            {
                

                   Console.WriteLine(err.Message, "GeneralEquipment");
            }
        }

        /// <summary>
        /// The instance number is the one-based value from the loop. Content date and time are the
        /// current clock, while acquisition date, time and datetime all come from the DateCreated
        /// read for this image. A referenced image sequence that carries only a SOP class UID is
        /// attached to the module.
        /// </summary>
        private static void FillGeneralImageDetails(ref GeneralImageModuleInfo GeneralImageModuleInformation, int instanceNumber)
        {
            try
            {
                                       GeneralImageModuleInformation.InstanceNumber = instanceNumber;
                                        GeneralImageModuleInformation.PatientOrientation = string.Empty;
                                        GeneralImageModuleInformation.ContentDate = DateTime.Now;
                                        GeneralImageModuleInformation.ContentTime = DateTime.Now;
                                        GeneralImageModuleInformation.ImageType = string.Empty;
                                        GeneralImageModuleInformation.AcquisitionNumber = 1;
                                        GeneralImageModuleInformation.AcquisitionDate = _Acqusitiondatetime;
                                        GeneralImageModuleInformation.AcquisitionTime = _Acqusitiondatetime;
                                        GeneralImageModuleInformation.AcquisitionDatetime = _Acqusitiondatetime;
                                        PellucidSequences.ReferenceImageSequence ImageSequence = new PellucidSequences.ReferenceImageSequence();
                                        ImageSequence.ReferencedSopClassUid = "1.2.840.10008.5.1.4.1.1.77.1.5.1";
                                        GeneralImageModuleInformation.ReferencedImageSequenceIod = ImageSequence;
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
            catch (Exception er)
            {
                Console.WriteLine(er.Message, "Image");

            }
        }

        /// <summary>
        /// Has no body, so the writer receives the contrast bolus module as constructed.
        /// </summary>
        private static void FillEnhancedContrastBolusModuleInformation(ref EnhancedContrastBolusModuleInfo EnhancedContrastBolusModuleInformation,Ucls_PellucidFourusDicomFileApi DicomFileWriter)
        {
     
        }

        /// <summary>
        /// Sets preferred playback sequencing to 0 and every frame timing and trim field to an
        /// empty string.
        /// </summary>
        private static void FillCineModuleInformation(ref CineModuleInfo CineModuleInformation,Ucls_PellucidFourusDicomFileApi DicomFileWriter)
        {
            try
            {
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
                                        PellucidSequences.MultiplexedAudioChannelsDescriptionCodeSequenceIod seq = new PellucidSequences.MultiplexedAudioChannelsDescriptionCodeSequenceIod();
                                        seq.ChannelIdentificationCode = string.Empty;
                                        seq.ChannelMode = string.Empty;
                
                   

            }
            catch(Exception er)
            {
                Console.WriteLine(er.Message, "FillCineModuleInformation");

            
            }
        }

        /// <summary>
        /// Writes an empty frame count and a frame increment pointer of 0.
        /// </summary>
        private static void FillMultiFrameModuleInformation(ref MultiFrameModuleInfo MultiFrameModuleInformation,Ucls_PellucidFourusDicomFileApi DicomFileWriter)
        {
            try
            {
                                        MultiFrameModuleInformation.NumberOfFrames = string.Empty;
                                        MultiFrameModuleInformation.FrameIncrementPointer = 0;
                  

            }
            catch(Exception er)
            {
                Console.WriteLine(er.Message, "FillMultiFrameModuleInformation");
            
            }
        }

        /// <summary>
        /// Builds a device sequence whose text fields are all empty strings.
        /// </summary>
        private static void FillDeviceModuleInformation(ref DeviceModuleInfo DeviceModuleInformation,Ucls_PellucidFourusDicomFileApi DicomFileWriter)
        {
            try
            {
                        PellucidSequences.DeviceSequenceIod DeviceSequenceIod = new PellucidSequences.DeviceSequenceIod();
                        DeviceSequenceIod.Manufacturer = string.Empty;
                        DeviceSequenceIod.ManufacturersModelName = string.Empty;
                        DeviceSequenceIod.DeviceSerialNumber = string.Empty;
                        DeviceSequenceIod.DeviceId = string.Empty;
                        DeviceSequenceIod.DeviceLength =string.Empty;
                        DeviceSequenceIod.DeviceDiameter = string.Empty;
                        DeviceSequenceIod.DeviceDiameterUnits = string.Empty;
                        DeviceSequenceIod.DeviceVolume = string.Empty;
                        DeviceSequenceIod.IntermarkerDistance = string.Empty;
                        DeviceSequenceIod.DeviceDescription = string.Empty;
                    


            }
            catch(Exception er)
            {
                Console.WriteLine(er.Message, "FillDevicemoduleInformation");
            
            }
        }

        private static void FillImagePixelDetails(ref ImagePixelModuleInfo ImagePixelModuleInformation,Ucls_PellucidFourusDicomFileApi DicomFileWriter)
        {
            try
            {
                        
                        
                                        ImagePixelModuleInformation.SamplesPerPixel = 3;
                                        ImagePixelModuleInformation.PhotometricInterpretation = "RGB";
                                        ImagePixelModuleInformation.Rows = 0;
                                        ImagePixelModuleInformation.Coloumns = 0;
                                        ImagePixelModuleInformation.BitsAllocated = 0;
                                        ImagePixelModuleInformation.BitsStored = 0;
                                        ImagePixelModuleInformation.HighBit = 0;
                                        ImagePixelModuleInformation.PixelRepresentation = 0;
                                        ImagePixelModuleInformation.PlanarConfiguration = string.Empty;
                                        ImagePixelModuleInformation.PixelAspectRatio =0;
                                        ImagePixelModuleInformation.SmallestImagePixelValue = 0;
                                        ImagePixelModuleInformation.LargestImagePixelValue = 0;
                                        ImagePixelModuleInformation.RedPaletteColorLookupTableDescriptor = string.Empty;
                                        ImagePixelModuleInformation.GreenPaletteColorLookupTableDescriptor = string.Empty;
                                        ImagePixelModuleInformation.RedPaletteColorLookupTableDescriptor = string.Empty;
                  

            }
            catch(Exception er)
            {
                Console.WriteLine(er.Message, "ImagePixelDetails");
            }
        }

        /// <summary>
        /// Sets only an empty acquisition context description.
        /// </summary>
        private static void FillAcquisitionContextDetails(ref AcquisitionContextModuleInfo AcquisitionContextModuleInfoInformation,Ucls_PellucidFourusDicomFileApi DicomFileWriter)
        {
            try
            {
                                        AcquisitionContextModuleInfoInformation.AcquisitionContextDescription=string.Empty;
                                        

                     
                  

            }
            catch(Exception er)
            {
                Console.WriteLine(er.Message, "AcquisitionContext");

            
            }
        }

        /// <summary>
        /// Describes each image as RGB with 3 samples per pixel, pixel representation and planar
        /// configuration 0, and burned-in annotation "YES". The instance number arrives as a
        /// string, for example "3" for the image at count 2. Content date and time use the current
        /// clock; the acquisition datetime uses the database value.
        /// </summary>
        private static void FillOphthalmicPhotographyImageModuleInformation(ref OphthalmicPhotographyImageModuleInfo OphthalmicPhotographyImageModuleInformation, string instancenumber)
        {
            try
            {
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
                        OphthalmicPhotographyImageModuleInformation.AcquisitionDatetime = _Acqusitiondatetime;
                        OphthalmicPhotographyImageModuleInformation.LossyImageCompression = string.Empty;
                        OphthalmicPhotographyImageModuleInformation.LossyImageCompressionRatio = string.Empty;
                        OphthalmicPhotographyImageModuleInformation.LossyImageCompressionMethod = string.Empty;
                        OphthalmicPhotographyImageModuleInformation.PresentationLutShape = string.Empty;
                        OphthalmicPhotographyImageModuleInformation.CalibrationImage = string.Empty;
                        OphthalmicPhotographyImageModuleInformation.BurnedInAnnotation = "YES";

            }
            catch(Exception er)
            {
                Console.WriteLine(er.Message, "FillOphthalmicPhotographyImageModuleInformation");

            }
        }

        /// <summary>
        /// Writes the Laterality text from the current image's database row exactly as stored, with
        /// no mapping.
        /// </summary>
        private static void FillOcularRegionImagedModuleInformation(ref OcularRegionImagedModuleInfo OcularRegionImagedModuleInformation,Ucls_PellucidFourusDicomFileApi DicomFileWriter)
        {
            try
            {
                        
                        OcularRegionImagedModuleInformation.ImageLaterality = Laterality;

            }
            catch(Exception er)
            {
                Console.WriteLine(er.Message, "FillOcularRegionImagedModuleInformation");
            
            }
        }

        /// <summary>
        /// Sets the eye movement and pupil dilation texts to empty, and the magnification, pressure
        /// and dilation numbers to 0.
        /// </summary>
        private static void FillOphthalmicPhotographyAcquisitionParametersModuleInformation(ref OphthalmicPhotographyAcquisitionParametersModuleInfo OphthalmicPhotographyAcquisitionParametersModuleInformation,Ucls_PellucidFourusDicomFileApi DicomFileWriter)
        {
            try
            {
                        OphthalmicPhotographyAcquisitionParametersModuleInformation.PatientEyeMovementCommanded = string.Empty;
                        OphthalmicPhotographyAcquisitionParametersModuleInformation.EmmetropicMagnification = 0;
                        OphthalmicPhotographyAcquisitionParametersModuleInformation.IntraOcularPressure = 0;
                        OphthalmicPhotographyAcquisitionParametersModuleInformation.PupilDilated = string.Empty;
                        OphthalmicPhotographyAcquisitionParametersModuleInformation.DegreeOfDilation = 0;
                   

            }
            catch(Exception er)
            {
                Console.WriteLine(er.Message, "FillOphthalmicPhotographyAcquisitionParametersModuleInformation");

            }
        }

        /// <summary>
        /// Writes 1 for both filter wavelengths and both pass bands, 0 for the camera angle of
        /// view, and an empty detector type.
        /// </summary>
        private static void FillOphthalmicPhotographicParametersModuleInformation(ref OphthalmicPhotographicParametersModuleInfo OphthalmicPhotographicParametersModuleInformation, Ucls_PellucidFourusDicomFileApi DicomFileWriter)
        {
            try
            {
                        OphthalmicPhotographicParametersModuleInformation.LightPathFilterPassThroughWavelength = 1;
                        OphthalmicPhotographicParametersModuleInformation.LightPathFilterPassBand =1;
                        OphthalmicPhotographicParametersModuleInformation.ImagePathFilterPassThroughWavelength = 1;
                        OphthalmicPhotographicParametersModuleInformation.ImagePathFilterPassBand = 1;
                        OphthalmicPhotographicParametersModuleInformation.DetectorType = string.Empty;
                        OphthalmicPhotographicParametersModuleInformation.CameraAngleOfView = 0;
 
            }
            catch(Exception er)
            {
                Console.WriteLine(er.Message, "FillOphthalmicPhotographicParametersModuleInformation");

            }
        }

        /// <summary>
        /// Writes the fixed SOP class UID and character set plus the given instance number. The
        /// instance creation and authorization times are set to the current clock, and the
        /// remaining text fields become empty. The SOP instance UID is not touched, so the value
        /// the caller assigned just before is kept.
        /// </summary>
        private static void FillSOPCommonDetails(ref SOPCommonModuleInfo SOPCommonModuleInformation,string InstanceNumber)
        {
            try
            {
                        SOPCommonModuleInformation.SopClassUid = "1.2.840.10008.5.1.4.1.1.77.1.5.1";
                        SOPCommonModuleInformation.SpecificCharacterSet = "ISO_IR 100";
                        SOPCommonModuleInformation.InstanceCreationDate = DateTime.Now;
                        SOPCommonModuleInformation.SopAuthorizationDateAndTime=DateTime.Now;
                        SOPCommonModuleInformation.InstanceCreatorUid = string.Empty;
                        SOPCommonModuleInformation.RelatedGeneralSopClassUid = string.Empty;
                        SOPCommonModuleInformation.OriginalSpecializedSopClassUid =string.Empty;
                        SOPCommonModuleInformation.TimezoneOffsetFromUtc = string.Empty;
                        SOPCommonModuleInformation.InstanceNumber = InstanceNumber;
                        SOPCommonModuleInformation.SopInstanceStatus = string.Empty;
                        SOPCommonModuleInformation.SopAuthorizationDateAndTime = DateTime.Now;
                        SOPCommonModuleInformation.SopAuthorizationComment = string.Empty;
                        SOPCommonModuleInformation.AuthorizationEquipmentCertificationNumber = string.Empty;
                        SOPCommonModuleInformation.LongitudinalTemporalInformationModified = string.Empty;
                        SOPCommonModuleInformation.ContentQualification = string.Empty;
                  

            }
            catch(Exception er)
            {
                Console.WriteLine(er.Message, "FillSOPCommonDetails");

            }
        }

        /// <summary>
        /// Has no body, so the common instance reference module is written with its constructed
        /// contents.
        /// </summary>
        private static void FillCommonInstanceReferenceDetails(ref CommonInstanceReferenceModuleInfo CommonInstanceReferenceModuleInformation,Ucls_PellucidFourusDicomFileApi DicomFileWriter)
        {
        }
        /// <summary>
        /// Writes the SOP class UID again with the value the caller already set. The SOP instance
        /// UID the caller assigned is left unchanged.
        /// </summary>
        private static void FillMediaStorageDetials(ref MediaStorageStructure MediaStorageInformation,Ucls_PellucidFourusDicomFileApi DicomFileWriter)
        {
            try
            {
                
                MediaStorageInformation.MediaStorageSopClassUid = "1.2.840.10008.5.1.4.1.1.77.1.5.1";

            }
            catch(Exception er)
            {
                Console.WriteLine(er.Message, "MediaStorage");
            }
        }

                #endregion

                #region Private Functions
        #region Bitmap datatype format image

        /// <summary>
        /// Converts a WPF BitmapSource into a System.Drawing Bitmap. It encodes the source as a
        /// single BMP frame into a memory stream and constructs the Bitmap from that stream.
        /// </summary>
        private static Bitmap _bitmapFromSource(System.Windows.Media.Imaging.BitmapSource bitmapsource)
        {
            System.Drawing.Bitmap bitmap;
            using (System.IO.MemoryStream outStream = new System.IO.MemoryStream())
            {
                System.Windows.Media.Imaging.BitmapEncoder enc = new System.Windows.Media.Imaging.BmpBitmapEncoder();
                enc.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bitmapsource));
                enc.Save(outStream);
                bitmap = new System.Drawing.Bitmap(outStream);

            }
            return bitmap;
        }

        /// <summary>
        /// Opens the file for reading with shared read access, decodes it with GDI+, and walks
        /// every frame along its first frame dimension. Each frame is saved as BMP into memory and
        /// a Bitmap is built from it. Only the last frame's Bitmap is returned, so a three-page
        /// TIFF yields page three and a single-frame file yields its only frame. On any exception
        /// the message is printed and null is returned.
        /// </summary>
        private static System.Drawing.Bitmap TiffImage(string path)
        {
            _myimages.Clear();
            try
            {

                System.IO.MemoryStream inmemStream;
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read,
                                               FileShare.Read, 8, true))
                {
                    Image img = Image.FromStream(fs);

                    // Uses the first entry of FrameDimensionsList. GetFrameCount along that
                    // dimension gives the number of frames or pages.
                    _myguid = img.FrameDimensionsList[0];
                    _mydimension = new FrameDimension(_myguid);
                    //Gets the total number of frames in the .tiff file
                    _mypagecount = img.GetFrameCount(_mydimension);

                    for (int k = 0; k < _mypagecount; k++)
                    {
                        //Save each frame as a separate bitmap
                        using (inmemStream = new System.IO.MemoryStream())
                        {
                            // Selecting the frame before Save makes Save encode that frame.
                            img.SelectActiveFrame(_mydimension, k);
                            img.Save(inmemStream, System.Drawing.Imaging.ImageFormat.Bmp);
                            // _mybmp is overwritten on every pass, so after the loop it holds the
                            // last frame.
                            _mybmp = new Bitmap(inmemStream);
                        }

                        inmemStream.Close();
                    }

                    fs.Close();
                }

            }
            catch (System.Exception ex)
            {
                Console.WriteLine("Error Tiff :" + ex.Message.ToString());

                return null;

            }

            return _mybmp;
        }

        #endregion
                #endregion

        #endregion                           

        #endregion

        #endregion
    }
}
