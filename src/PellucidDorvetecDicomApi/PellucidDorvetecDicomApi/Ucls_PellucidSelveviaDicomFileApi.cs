/*
 * Keeps one DicomFile in a field and fills it one module at a time. Each ModuleRW method passes
 * Write a block of Put, PutDate and PutItem calls on the shared data set; Write accepts only
 * MODULE_WRITE and turns any exception into a false result with a message that GetErrorType
 * returns. Several modules write the same tags, including Modality, InstanceNumber, ImageType,
 * content date and time, and the pixel description. Because of that, the order of the calls
 * decides which values remain in the saved file.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Runtime.InteropServices;
using Pellucid.Dicom;
using Pellucid.Dicom.Iod.Sequences;

namespace PellucidDorvetecDicomApi
{
    /// <summary>
    /// Writes an ophthalmic photography image (8 bit) as a DICOM Part-10 file: CreateDicomFile starts a file, each
    /// ModuleRW... call writes the module its structure holds, SetPixelData the image, SaveDicomFile the file.
    /// Empty strings and unset dates leave type 3 attributes out and type 2 attributes empty.
    /// </summary>
    public class Ucls_PellucidSelveviaDicomFileApi
    {
        /// <summary>
        /// Each CreateDicomFile call replaces this instance, so anything written before that call
        /// goes into an object that is never saved.
        /// </summary>
        private DicomFile dicomFile = new DicomFile();
        /// <summary>
        /// Holds the last failure message. Successful calls leave it unchanged and only
        /// CreateDicomFile clears it, so read it right after a call returns false.
        /// </summary>
        private string errorType = string.Empty;

        public string GenerateUID()
        {
            return DicomUid.GenerateUid().UID;
        }

        public void CreateDicomFile(string path)
        {
            dicomFile = new DicomFile(path);
            // Every new file uses explicit VR little endian, and the error message is reset so
            // that text from a previous file does not carry over.
            dicomFile.TransferSyntax = TransferSyntax.ExplicitVrLittleEndian;
            errorType = string.Empty;
        }

        public string GetErrorType()
        {
            return errorType;
        }

        public bool ModuleRWPatientInfoModule(ref PatientModuleInfo info, DicomModuleReadWrite mode)
        {
            // The argument is copied to a local because the lambda cannot capture a ref parameter;
            // nothing is written back to info, so the ref is only read.
            PatientModuleInfo module = info;
            return Write(mode, "Patient module", () =>
            {
                // ToPersonName joins the parts: last "A", first "B" and middle null give "A^B"; if
                // every part is empty, this type 2 tag is written empty.
                Put(DicomTags.PatientsName, ToPersonName(module.PatientName), true);
                Put(DicomTags.PatientId, module.PatientID, true);
                Put(DicomTags.IssuerOfPatientId, module.IssuerofPatientID, false);
                // An unset DateTime writes an empty birth date because the tag is type 2, whereas
                // the type 3 birth time below is then left out.
                PutDate(DicomTags.PatientsBirthDate, module.PatientDOB, true);
                Put(DicomTags.PatientsSex, module.PatientSex, true);
                PutDate(DicomTags.PatientsBirthTime, module.PatientBirthTime, false);
                Put(DicomTags.OtherPatientNames, ToPersonName(module.OtherPatientNames), false);
                Put(DicomTags.EthnicGroup, module.EthnicGroup, false);
                Put(DicomTags.PatientComments, module.PatientComments, false);
                Put(DicomTags.InsurancePlanIdentification, module.InsurancePlanIdentification, false);
            });
        }

        public bool ModuleRWGeneralStudyModule(ref GeneralStudyModuleInfo info, DicomModuleReadWrite mode)
        {
            GeneralStudyModuleInfo module = info;
            return Write(mode, "General study module", () =>
            {
                Put(DicomTags.StudyInstanceUid, module.StudyInstaneUid, true);
                PutDate(DicomTags.StudyDate, module.StudyDate, true);
                PutDate(DicomTags.StudyTime, module.StudyTime, true);
                Put(DicomTags.ReferringPhysiciansName, ToPersonName(module.ReferingPhyscianName), true);
                Put(DicomTags.StudyId, module.StudyId, true);
                Put(DicomTags.AccessionNumber, module.AccessionNumber, true);
                Put(DicomTags.StudyDescription, module.StudyDescription, false);
                Put(DicomTags.PhysiciansOfRecord, module.PhysiciansOfRecord, false);
                Put(DicomTags.NameOfPhysiciansReadingStudy, ToPersonName(module.NameOfPhysiciansReadingStudy), false);
            });
        }

        public bool ModuleRWPatientStudyModule(ref PatientStudyModuleInfo info, DicomModuleReadWrite mode)
        {
            PatientStudyModuleInfo module = info;
            return Write(mode, "Patient study module", () =>
            {
                Put(DicomTags.AdmittingDiagnosesDescription, module.AdmittingDiagnosesDescription, false);
                // ToAge writes "7" as "007Y"; a value such as "006M" fails the digits-only parse
                // and is written exactly as given.
                Put(DicomTags.PatientsAge, ToAge(module.PatientsAge), false);
                // A zero size or weight becomes an empty string, so these type 3 tags are left
                // out; 1.75 is written as "1.75".
                Put(DicomTags.PatientsSize, ToDecimal(module.PatientsSize), false);
                Put(DicomTags.PatientsWeight, ToDecimal(module.PatientsWeight), false);
                Put(DicomTags.Occupation, module.Occupation, false);
                Put(DicomTags.AdditionalPatientHistory, module.AdditionalPatientHistory, false);
            });
        }

        public bool ModuleRWriteGeneralSeriesModule(ref GeneralSeriesModuleInfo info, DicomModuleReadWrite mode)
        {
            GeneralSeriesModuleInfo module = info;
            return Write(mode, "General series module", () =>
            {
                Put(DicomTags.Modality, module.Modality, true);
                Put(DicomTags.SeriesInstanceUid, module.SeriesInstanceUid, true);
                // Converting a number always gives a non-empty string, so this type 2 tag is never
                // written empty; a series number of zero is written as "0".
                Put(DicomTags.SeriesNumber, module.SeriesNumber.ToString(CultureInfo.InvariantCulture), true);
                Put(DicomTags.Laterality, module.Laterality, false);
                PutDate(DicomTags.SeriesDate, module.SeriesDate, false);
                PutDate(DicomTags.SeriesTime, module.SeriesTime, false);
                Put(DicomTags.PerformingPhysiciansName, ToPersonName(module.PerformingPhysiciansName), false);
                Put(DicomTags.ProtocolName, module.ProtocolName, false);
                Put(DicomTags.SeriesDescription, module.SeriesDescription, false);
                Put(DicomTags.OperatorsName, ToPersonName(module.OperatorsName), false);
                Put(DicomTags.BodyPartExamined, module.BodyPartExamined, false);
                Put(DicomTags.PatientPosition, module.PatientPostion, false);
            });
        }

        public bool ModuleRWriteOphthalmicPhotographySeriesModule(ref OphthalmicPhotographySeriesModuleInfo info, DicomModuleReadWrite mode)
        {
            OphthalmicPhotographySeriesModuleInfo module = info;
            // Writes the same Modality tag as the general series module, so whichever of the two
            // modules runs last sets the value.
            return Write(mode, "Ophthalmic photography series module", () => Put(DicomTags.Modality, module.Modality, true));
        }

        public bool ModuleRWriteSynchronizationModuleInformation(ref SynchronizationModuleInfo info, DicomModuleReadWrite mode)
        {
            SynchronizationModuleInfo module = info;
            return Write(mode, "Synchronization module", () =>
            {
                Put(DicomTags.SynchronizationFrameOfReferenceUid, module.SynchronizationFrameOfReferenceUid, true);
                Put(DicomTags.SynchronizationTrigger, module.SynchronizationTrigger, false);
                Put(DicomTags.TriggerSourceOrType, module.TriggerSourceorType, false);
                Put(DicomTags.AcquisitionTimeSynchronized, module.AcquisitionTimeSynchronized, true);
                Put(DicomTags.TimeSource, module.TimeSource, false);
                Put(DicomTags.TimeDistributionProtocol, module.TimeDistributionProtocol, false);
                Put(DicomTags.NtpSourceAddress, module.NTPSourceAddress, false);
            });
        }

        public bool ModuleRWGeneralEquipmentModule(ref GeneralEquipmentModuleInfo info, DicomModuleReadWrite mode)
        {
            GeneralEquipmentModuleInfo module = info;
            return Write(mode, "General equipment module", () =>
            {
                Put(DicomTags.Manufacturer, module.Manufacturer, true);
                Put(DicomTags.InstitutionName, module.InstitutionName, false);
                Put(DicomTags.InstitutionAddress, module.InstitutionAddress, false);
                Put(DicomTags.StationName, module.StationName, false);
                Put(DicomTags.InstitutionalDepartmentName, module.InstitutionalDepartmentName, false);
                Put(DicomTags.ManufacturersModelName, module.ManufacturersModelName, false);
                Put(DicomTags.DeviceSerialNumber, module.DeviceSerialNumber, false);
                Put(DicomTags.SoftwareVersions, module.SoftwareVersion, false);
                Put(DicomTags.SpatialResolution, module.SpatialResolution, false);
                PutDate(DicomTags.DateOfLastCalibration, module.DateofLastCalibration, false);
                PutDate(DicomTags.TimeOfLastCalibration, module.TimeofLastCalibration, false);
            });
        }

        public bool ModuleRWGeneralImageModule(ref GeneralImageModuleInfo info, DicomModuleReadWrite mode)
        {
            GeneralImageModuleInfo module = info;
            return Write(mode, "General image module", () =>
            {
                // InstanceNumber is written here, again as a string of type 2 by the photography
                // image module, and as type 3 by the SOP common module. An empty string in the SOP
                // common module writes nothing, but in the image module it writes an empty value,
                // so the call order decides what remains.
                Put(DicomTags.InstanceNumber, module.InstanceNumber.ToString(CultureInfo.InvariantCulture), true);
                Put(DicomTags.PatientOrientation, module.PatientOrientation, true);
                // The photography image module writes ContentDate and ContentTime again as type 2,
                // so an unset DateTime in a later call of that module empties them.
                PutDate(DicomTags.ContentDate, module.ContentDate, true);
                PutDate(DicomTags.ContentTime, module.ContentTime, true);
                Put(DicomTags.ImageType, module.ImageType, false);
                // The acquisition number and the images-in-acquisition count come from numbers, so
                // even zero is written as "0", although both tags are type 3.
                Put(DicomTags.AcquisitionNumber, module.AcquisitionNumber.ToString(CultureInfo.InvariantCulture), false);
                PutDate(DicomTags.AcquisitionDate, module.AcquisitionDate, false);
                PutDate(DicomTags.AcquisitionTime, module.AcquisitionTime, false);
                // This tag is type 3 here but type 2 in the photography image module, where an
                // unset value writes an empty tag.
                PutDate(DicomTags.AcquisitionDatetime, module.AcquisitionDatetime, false);
                // A null reference sequence writes nothing and leaves the sequence absent.
                PutItem(DicomTags.ReferencedImageSequence, module.ReferencedImageSequenceIod);
                Put(DicomTags.DerivationDescription, module.DerivationDescription, false);
                Put(DicomTags.ImagesInAcquisition, module.ImagesinAcquisition.ToString(CultureInfo.InvariantCulture), false);
                Put(DicomTags.ImageComments, module.ImageComments, false);
                Put(DicomTags.QualityControlImage, module.QualityControlImage, false);
                Put(DicomTags.BurnedInAnnotation, module.BurnedInAnnotation, false);
                Put(DicomTags.LossyImageCompression, module.LossyImageCompression, false);
                Put(DicomTags.LossyImageCompressionRatio, module.LossyImageCompressionRatio, false);
                Put(DicomTags.LossyImageCompressionMethod, module.LossyImageCompressionMethod, false);
                Put(DicomTags.PresentationLutShape, module.PresentationLUTShape, false);
            });
        }

        public bool ModuleRWEnhancedContrastBolusModule(ref EnhancedContrastBolusModuleInfo info, DicomModuleReadWrite mode)
        {
            EnhancedContrastBolusModuleInfo module = info;
            return Write(mode, "Enhanced contrast/bolus module", () => PutItem(DicomTags.ContrastBolusAgentSequence, module.EnhancedContrastBolusSequence));
        }

        public bool ModuleRWCineModuleInformation(ref CineModuleInfo info, DicomModuleReadWrite mode)
        {
            CineModuleInfo module = info;
            return Write(mode, "Cine module", () =>
            {
                // When both the frame time and the frame time vector are empty, the whole module
                // is skipped, including the playback sequencing value that is otherwise always
                // written.
                if (string.IsNullOrEmpty(module.FrameTime) && string.IsNullOrEmpty(module.FrameTimeVector))
                {
                    return;
                }
                Put(DicomTags.PreferredPlaybackSequencing, module.PreferredPlaybackSequencing.ToString(CultureInfo.InvariantCulture), false);
                Put(DicomTags.FrameTime, module.FrameTime, false);
                Put(DicomTags.FrameTimeVector, module.FrameTimeVector, false);
                Put(DicomTags.StartTrim, module.StartTrim, false);
                Put(DicomTags.StopTrim, module.StopTrim, false);
                Put(DicomTags.RecommendedDisplayFrameRate, module.RecommendedDisplayFrameRate, false);
                Put(DicomTags.CineRate, module.CineRate, false);
                Put(DicomTags.FrameDelay, module.FrameDelay, false);
                Put(DicomTags.ImageTriggerDelay, module.ImageTriggerDelay, false);
                Put(DicomTags.EffectiveDuration, module.EffectiveDuration, false);
                Put(DicomTags.ActualFrameDuration, module.ActualFrameDuration, false);
            });
        }

        public bool ModuleRWMultiFrameModuleInformation(ref MultiFrameModuleInfo info, DicomModuleReadWrite mode)
        {
            MultiFrameModuleInfo module = info;
            return Write(mode, "Multi-frame module", () =>
            {
                // Without a frame count neither tag is written; with one, the frame increment
                // pointer is stored beside it as an unsigned 32-bit value.
                if (!string.IsNullOrEmpty(module.NumberOfFrames))
                {
                    Put(DicomTags.NumberOfFrames, module.NumberOfFrames, true);
                    dicomFile.DataSet[DicomTags.FrameIncrementPointer].SetUInt32(0, (uint)module.FrameIncrementPointer);
                }
            });
        }

        public bool ModuleRWDeviceModuleInformation(ref DeviceModuleInfo info, DicomModuleReadWrite mode)
        {
            DeviceModuleInfo module = info;
            return Write(mode, "Device module", () => PutItem(DicomTags.DeviceSequence, module.DeviceSequence));
        }

        public bool ModuleRWAcquisitionContextModuleInfo(ref AcquisitionContextModuleInfo info, DicomModuleReadWrite mode)
        {
            AcquisitionContextModuleInfo module = info;
            return Write(mode, "Acquisition context module", () =>
            {
                // Setting the sequence to empty first makes it present even when no item follows,
                // as a type 2 sequence requires; any given item is then added to it.
                dicomFile.DataSet[DicomTags.AcquisitionContextSequence].SetNullValue();
                PutItem(DicomTags.AcquisitionContextSequence, module.AcquisitionContextSequence);
                Put(DicomTags.AcquisitionContextDescription, module.AcquisitionContextDescription, false);
            });
        }

        public bool ModuleRWOphthalmicPhotographyImageModuleInformation(ref OphthalmicPhotographyImageModuleInfo info, DicomModuleReadWrite mode)
        {
            OphthalmicPhotographyImageModuleInfo module = info;
            return Write(mode, "Ophthalmic photography image module", () =>
            {
                Put(DicomTags.ImageType, module.ImageType, false);
                Put(DicomTags.InstanceNumber, module.InstanceNumber, true);
                // These values are written as given. SetPixelData later sets samples per pixel,
                // photometric interpretation, pixel representation and planar configuration to
                // match its buffer (3, "RGB", 0, 0), so if it runs after this module its values
                // win.
                dicomFile.DataSet[DicomTags.SamplesPerPixel].SetUInt16(0, module.SamplesPerPixel);
                dicomFile.DataSet[DicomTags.SamplesPerPixelUsed].SetUInt16(0, module.SamplesPerPixelUsed);
                Put(DicomTags.PhotometricInterpretation, module.PhotometricInterpretation, true);
                dicomFile.DataSet[DicomTags.PixelRepresentation].SetUInt16(0, module.PixelRepresentation);
                dicomFile.DataSet[DicomTags.PlanarConfiguration].SetUInt16(0, module.PlanarConfiguration);
                Put(DicomTags.PixelSpacing, module.PixelSpacing, false);
                PutDate(DicomTags.ContentTime, module.ContentTime, true);
                PutDate(DicomTags.ContentDate, module.ContentDate, true);
                PutDate(DicomTags.AcquisitionDatetime, module.AcquisitionDatetime, true);
                Put(DicomTags.LossyImageCompression, module.LossyImageCompression, false);
                Put(DicomTags.LossyImageCompressionRatio, module.LossyImageCompressionRatio, false);
                Put(DicomTags.LossyImageCompressionMethod, module.LossyImageCompressionMethod, false);
                Put(DicomTags.PresentationLutShape, module.PresentationLutShape, false);
                Put(DicomTags.CalibrationImage, module.CalibrationImage, false);
                Put(DicomTags.BurnedInAnnotation, module.BurnedInAnnotation, false);
                Put(DicomTags.RecognizableVisualFeatures, module.RecognizableVisualFeatures, false);
            });
        }

        public bool ModuleRWOcularRegionImagedModuleInformation(ref OcularRegionImagedModuleInfo info, DicomModuleReadWrite mode)
        {
            OcularRegionImagedModuleInfo module = info;
            return Write(mode, "Ocular region imaged module", () =>
            {
                Put(DicomTags.ImageLaterality, module.ImageLaterality, true);
                PutItem(DicomTags.AnatomicRegionSequence, module.AnatomicRegionSequence);
            });
        }

        public bool ModuleRWOphthalmicPhotographyAcquisitionParametersModuleInformation(ref OphthalmicPhotographyAcquisitionParametersModuleInfo info, DicomModuleReadWrite mode)
        {
            OphthalmicPhotographyAcquisitionParametersModuleInfo module = info;
            return Write(mode, "Ophthalmic photography acquisition parameters module", () =>
            {
                Put(DicomTags.PatientEyeMovementCommanded, module.PatientEyeMovementCommanded, false);
                // Magnification and intraocular pressure are type 2, so a zero value is written as
                // an empty tag; the type 3 degree of dilation is left out.
                Put(DicomTags.EmmetropicMagnification, ToDecimal(module.EmmetropicMagnification), true);
                Put(DicomTags.IntraOcularPressure, ToDecimal(module.IntraOcularPressure), true);
                Put(DicomTags.PupilDilated, module.PupilDilated, true);
                Put(DicomTags.DegreeOfDilation, ToDecimal(module.DegreeOfDilation), false);
            });
        }

        public bool ModuleRWOphthalmicPhotographicParametersModuleInformation(ref OphthalmicPhotographicParametersModuleInfo info, DicomModuleReadWrite mode)
        {
            OphthalmicPhotographicParametersModuleInfo module = info;
            return Write(mode, "Ophthalmic photographic parameters module", () =>
            {
                // The wavelengths are stored as binary 16-bit values, so zero is written as 0
                // instead of being left out.
                dicomFile.DataSet[DicomTags.LightPathFilterPassThroughWavelength].SetUInt16(0, module.LightPathFilterPassThroughWavelength);
                dicomFile.DataSet[DicomTags.ImagePathFilterPassThroughWavelength].SetUInt16(0, module.ImagePathFilterPassThroughWavelength);
                Put(DicomTags.DetectorType, module.DetectorType, true);
                // The camera angle of view goes into the horizontal field of view tag; zero leaves
                // that tag out.
                Put(DicomTags.HorizontalFieldOfView, ToDecimal(module.CameraAngleOfView), false);
            });
        }

        public bool ModuleRWSOPCommonModuleInfo(ref SOPCommonModuleInfo info, DicomModuleReadWrite mode)
        {
            SOPCommonModuleInfo module = info;
            return Write(mode, "SOP common module", () =>
            {
                Put(DicomTags.SopClassUid, module.SopClassUid, true);
                Put(DicomTags.SopInstanceUid, module.SopInstanceUid, true);
                Put(DicomTags.SpecificCharacterSet, module.SpecificCharacterSet, false);
                PutDate(DicomTags.InstanceCreationDate, module.InstanceCreationDate, false);
                PutDate(DicomTags.InstanceCreationTime, module.InstanceCreationTime, false);
                Put(DicomTags.InstanceCreatorUid, module.InstanceCreatorUid, false);
                Put(DicomTags.RelatedGeneralSopClassUid, module.RelatedGeneralSopClassUid, false);
                Put(DicomTags.OriginalSpecializedSopClassUid, module.OriginalSpecializedSopClassUid, false);
                Put(DicomTags.TimezoneOffsetFromUtc, module.TimezoneOffsetFromUtc, false);
                Put(DicomTags.InstanceNumber, module.InstanceNumber, false);
                Put(DicomTags.SopInstanceStatus, module.SopInstanceStatus, false);
                // The authorization date and time is written only together with a status; without
                // a status it is not written, even when it is set.
                if (!string.IsNullOrEmpty(module.SopInstanceStatus))
                {
                    PutDate(DicomTags.SopAuthorizationDateAndTime, module.SopAuthorizationDateAndTime, false);
                }
                Put(DicomTags.SopAuthorizationComment, module.SopAuthorizationComment, false);
                Put(DicomTags.AuthorizationEquipmentCertificationNumber, module.AuthorizationEquipmentCertificationNumber, false);
                Put(DicomTags.LongitudinalTemporalInformationModified, module.LongitudinalTemporalInformationModified, false);
                Put(DicomTags.ContentQualification, module.ContentQualification, false);
            });
        }

        public bool ModuleRWCommonInstanceReferenceModuleInfo(ref CommonInstanceReferenceModuleInfo info, DicomModuleReadWrite mode)
        {
            CommonInstanceReferenceModuleInfo module = info;
            return Write(mode, "Common instance reference module", () => PutItem(DicomTags.ReferencedSeriesSequence, module.ReferencedSeriesSequence));
        }

        public bool ModuleRWMediaStorage(ref MediaStorageStructure info, DicomModuleReadWrite mode)
        {
            MediaStorageStructure module = info;
            return Write(mode, "Media storage", () =>
            {
                // These belong to the file meta information, not the data set, which is why they
                // are set on the DicomFile itself.
                dicomFile.MediaStorageSopClassUid = module.MediaStorageSopClassUid;
                dicomFile.MediaStorageSopInstanceUid = module.MediaStorageSopInstanceUid;
            });
        }

        /// <summary>Writes the image pixel module of an image: 8 bits per sample, RGB, interleaved.</summary>
        public bool SetPixelData(Image image)
        {
            try
            {
                // Drawing into a 24-bit bitmap converts any source pixel format to one known byte
                // layout before the copy.
                using (var rgb = new Bitmap(image.Width, image.Height, PixelFormat.Format24bppRgb))
                {
                    using (Graphics graphics = Graphics.FromImage(rgb))
                    {
                        graphics.DrawImage(image, 0, 0, image.Width, image.Height);
                    }
                    BitmapData bits = rgb.LockBits(new Rectangle(0, 0, rgb.Width, rgb.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                    // The stride can be wider than width × 3 because rows are padded to a multiple
                    // of four bytes; each row is copied whole, but only its pixel bytes are read.
                    var row = new byte[bits.Stride];
                    // The output buffer has no padding: a 3-pixel-wide image has a 12-byte stride
                    // (9 pixel bytes plus 3 padding) but contributes only 9 bytes per row here.
                    var pixels = new byte[rgb.Width * rgb.Height * 3];
                    for (int y = 0; y < rgb.Height; y++)
                    {
                        Marshal.Copy(bits.Scan0 + y * bits.Stride, row, 0, bits.Stride);
                        for (int x = 0; x < rgb.Width; x++)
                        {
                            // Pixel (x, y) starts at byte (y × width + x) × 3; with x = 2 and y =
                            // 1 on a width of 3, that is byte 15.
                            int target = (y * rgb.Width + x) * 3;
                            // 24bpp bitmaps store each pixel as blue, green, red, so the bytes are
                            // reversed into the red, green, blue order that the RGB interpretation
                            // expects.
                            pixels[target] = row[x * 3 + 2];
                            pixels[target + 1] = row[x * 3 + 1];
                            pixels[target + 2] = row[x * 3];
                        }
                    }
                    // Unlocked before the data set is filled, since the needed bytes are already
                    // in pixels.
                    rgb.UnlockBits(bits);
                    DicomAttributeCollection dataSet = dicomFile.DataSet;
                    // These values describe the buffer built above: three unsigned 8-bit samples
                    // per pixel, interleaved (planar configuration 0), with high bit 7.
                    dataSet[DicomTags.SamplesPerPixel].SetUInt16(0, 3);
                    dataSet[DicomTags.PhotometricInterpretation].SetStringValue("RGB");
                    dataSet[DicomTags.Rows].SetUInt16(0, (ushort)rgb.Height);
                    dataSet[DicomTags.Columns].SetUInt16(0, (ushort)rgb.Width);
                    dataSet[DicomTags.BitsAllocated].SetUInt16(0, 8);
                    dataSet[DicomTags.BitsStored].SetUInt16(0, 8);
                    dataSet[DicomTags.HighBit].SetUInt16(0, 7);
                    dataSet[DicomTags.PixelRepresentation].SetUInt16(0, 0);
                    dataSet[DicomTags.PlanarConfiguration].SetUInt16(0, 0);
                    dataSet[DicomTags.PixelData].SetRawData(pixels);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any failure, from drawing through the data set writes, returns false and puts
                // its message in errorType.
                errorType = "Pixel data: " + ex.Message;
                return false;
            }
        }

        public bool SaveDicomFile(string path)
        {
            try
            {
                // Saves everything written since the last CreateDicomFile call to the path given
                // here.
                dicomFile.Save(path);
                return true;
            }
            catch (Exception ex)
            {
                errorType = "Save DICOM file: " + ex.Message;
                return false;
            }
        }

        private bool Write(DicomModuleReadWrite mode, string module, Action write)
        {
            // Any mode other than MODULE_WRITE fails at once without touching the data set.
            if (mode != DicomModuleReadWrite.MODULE_WRITE)
            {
                errorType = module + ": only writing is supported";
                return false;
            }
            try
            {
                // If a tag write throws, the tags already put by the same module stay in the data
                // set.
                write();
                return true;
            }
            catch (Exception ex)
            {
                errorType = module + ": " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// type2 decides what an empty value does: a type 2 tag is written empty, and any other tag
        /// is left out. Non-empty values are trimmed first, so " 12 " becomes "12" and a value of
        /// only spaces is written as an empty string.
        /// </summary>
        private void Put(uint tag, string value, bool type2)
        {
            if (!string.IsNullOrEmpty(value))
            {
                dicomFile.DataSet[tag].SetStringValue(value.Trim());
            }
            else if (type2)
            {
                dicomFile.DataSet[tag].SetNullValue();
            }
        }

        private void PutDate(uint tag, DateTime value, bool type2)
        {
            // default(DateTime) means not set; any other value is written, including a date whose
            // time part is midnight.
            if (value != default(DateTime))
            {
                dicomFile.DataSet[tag].SetDateTime(0, value);
            }
            else if (type2)
            {
                dicomFile.DataSet[tag].SetNullValue();
            }
        }

        private void PutItem(uint tag, ModuleSequenceItem item)
        {
            // A null item writes nothing, so the sequence stays absent unless something else
            // creates it, as the acquisition context module does.
            if (item != null)
            {
                ((DicomAttributeSQ)dicomFile.DataSet[tag]).AddSequenceItem(item.DicomSequenceItem);
            }
        }

        private static string ToPersonName(Name name)
        {
            // Parts are joined as last^first^middle, with null parts as empty strings, and only
            // trailing separators are trimmed: last "A", first null and middle "C" give "A^^C".
            return string.Join("^", name.LastName ?? string.Empty, name.FirstName ?? string.Empty, name.MiddleName ?? string.Empty).TrimEnd('^');
        }

        /// <summary>An age string of whole years ("45") as DICOM AS ("045Y"); other forms as given.</summary>
        private static string ToAge(string age)
        {
            int years;
            // NumberStyles.None accepts digits only, so " 45", "-1" and "45Y" pass through
            // unchanged; the "000" format pads to at least three digits, so 120 becomes "120Y".
            return int.TryParse(age, NumberStyles.None, CultureInfo.InvariantCulture, out years) ? years.ToString("000", CultureInfo.InvariantCulture) + "Y" : age;
        }

        /// <summary>A measured value; zero stands for not measured.</summary>
        private static string ToDecimal(double value)
        {
            // Writes up to six decimals and drops trailing zeros: 2.0 gives "2", 1.50 gives "1.5",
            // and 0.1234567 rounds to "0.123457".
            return value == 0 ? string.Empty : value.ToString("0.######", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>The same file writer under its other product name.</summary>
    public class Ucls_PellucidFourusDicomFileApi : Ucls_PellucidSelveviaDicomFileApi
    {
    }
}
