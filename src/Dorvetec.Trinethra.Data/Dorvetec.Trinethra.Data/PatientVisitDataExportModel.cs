/*
 * Gathers patient, visit, ocular history, systemic history and symptom fields into one flat record
 * of settable properties. Apart from the FullName getter, it performs no computation, and each
 * value is stored exactly as assigned. Several fields repeat data held in other types but differ
 * in nullability. The family-history and present flags here are plain bool, BirthWeight is int,
 * and the prescription is a string, so for those members an absent value cannot be expressed as
 * null.
 */
using Newtonsoft.Json;
using System;
using System.Threading;

namespace Dorvetec.Trinethra.Data
{
    public class PatientVisitDataExportModel
    {
        public int PatientID { get; set; }

        public int VisitID { get; set; }

        public string MRN { get; set; }

        public string Aadhar { get; set; }

        public string Salutation { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        /// <summary>
        /// Joins the names with one space on every read and, unlike PatientDetails.FullName, does
        /// not shorten the result. A null part becomes empty, so FirstName "A" with a null LastName
        /// gives "A " with a trailing space.
        /// </summary>
        public string FullName
        {
            get
            {
                return FirstName + " " + LastName;
            }
        }

        public string Gender { get; set; }

        public int? Age { get; set; }

        /// <summary>
        /// Reads and writes the private dateOfBirth field with no other logic, so it behaves as an
        /// auto-property.
        /// </summary>
        public DateTime? DateOfBirth
        {
            get
            {
                return dateOfBirth;
            }
            set
            {
                dateOfBirth = value;
            }

        }

        public string Email { get; set; }

        /// <summary>
        /// Mobile and Phone below are separate properties; nothing here copies one into the other.
        /// </summary>
        public string Mobile { get; set; }

        /// <summary>
        /// Not nullable, unlike PatientDetails.BirthWeight, so it cannot be null and defaults to 0.
        /// </summary>
        public int BirthWeight { get; set; }

        public int? CurrentWeight { get; set; }

        public string ParentName { get; set; }


        public string POG { get; set; }

        public string PMA { get; set; }

        public string ReferredDoctor { get; set; }

        public string ReadingDoctor { get; set; }

        public string Pathology { get; set; }

        public string Classification { get; set; }

        public string Operator { get; set; }

        public string Location { get; set; }

        public string Phone { get; set; }

        public string AddressLine1 { get; set; }

        public string AddressLine2 { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        public string Country { get; set; }

        public string Zip { get; set; }

        /// <summary>
        /// Not nullable, while LastVisitDate is, so only LastVisitDate can hold no value.
        /// </summary>
        public DateTime VisitDate { get; set; }

        public string Complaint { get; set; }

        public string Medication { get; set; }

        public DateTime? LastVisitDate { get; set; }

        public string OSFindings { get; set; }

        public string ODFindings { get; set; }

        public string Recommendation { get; set; }

        public string VisitLocation { get; set; }

        #region OcularHistory

        /// <summary>
        /// These are plain auto-properties: unlike in OcularHistoryModel, setting a Years string
        /// here derives no status flag.
        /// </summary>
        public string CataractLeftYears { get; set; }

        public string CataractRightYears { get; set; }

        /// <summary>
        /// Plain bool, unlike the bool? family-history flags in MedicalHistoryModel, so it cannot
        /// carry an unknown state and defaults to false.
        /// </summary>
        public bool CataractFMHX { get; set; }

        public string CataractNotes { get; set; }

        public string EyeSurgeryLeftYears { get; set; }

        public string EyeSurgeryRightYears { get; set; }

        public bool EyeSurgeryFMHX { get; set; }

        public string EyeSurgeryNotes { get; set; }

        public string GlaucomaLeftYears { get; set; }

        public string GlaucomaRightYears { get; set; }

        public bool GlaucomaFMHX { get; set; }

        public string GlaucomaNotes { get; set; }

        public string RetinopathyLeftYears { get; set; }

        public string RetinopathyRightYears { get; set; }

        public bool RetinopathyFMHX { get; set; }

        public string RetinopathyNotes { get; set; }

        #endregion OcularHistory

        #region SystemicHistory

        public string DiabetesYears { get; set; }

        public bool DiabetesFMHX { get; set; }

        public string DiabetesNotes { get; set; }

        public string HeartDiseaseYears { get; set; }

        public bool HeartDiseaseFMHX { get; set; }

        public string HeartDiseaseNotes { get; set; }

        public string HyperTensionYears { get; set; }

        public bool HyperTensionFMHX { get; set; }

        public string HyperTensionNotes { get; set; }

        /// <summary>
        /// Decimal values default to 0, so an unset reading cannot be told apart from a stored 0.
        /// </summary>
        public decimal BpSys { get; set; }

        public decimal BpDya { get; set; }

        #endregion SystemicHistory

        #region Symptoms

        /// <summary>
        /// Defective Vison notes
        /// </summary>
        public string DefectiveVisonNotes { get; set; }

        /// <summary>
        /// Defective Vison left eye
        /// </summary>
        public string DefectiveVisonLeft { get; set; }

        /// <summary>
        /// Defective Vison right eye
        /// </summary>
        public string DefectiveVisonRight { get; set; }

        /// <summary>
        /// 0: Siggle 1: Binocular
        /// </summary>
        public bool? HeadacheType { get; set; }

        /// <summary>
        /// Headache notes
        /// </summary>
        public string HeadacheNotes { get; set; }

        /// <summary>
        /// Trauma notes
        /// </summary>
        public string TraumaNotes { get; set; }

        /// <summary>
        /// Trauma left eye
        /// </summary>
        public string TraumaLeft { get; set; }

        /// <summary>
        /// Trauma right eye
        /// </summary>
        public string TraumaRight { get; set; }

        /// <summary>
        /// Loss of Vision notes
        /// </summary>
        public string LossVisionNotes { get; set; }

        /// <summary>
        /// Loss of Vision left eye
        /// </summary>
        public string LossVisionLeft { get; set; }

        /// <summary>
        /// Loss of Vision right eye
        /// </summary>
        public string LossVisionRight { get; set; }

        /// <summary>
        /// Pain notes
        /// </summary>
        public string PainNotes { get; set; }

        /// <summary>
        /// Pain left eye
        /// </summary>
        public string PainLeft { get; set; }

        /// <summary>
        /// Pain right eye
        /// </summary>
        public string PainRight { get; set; }

        /// <summary>
        /// Watering notes
        /// </summary>
        public string WateringNotes { get; set; }

        /// <summary>
        /// Watering left eye
        /// </summary>
        public string WateringLeft { get; set; }

        /// <summary>
        /// Watering right eye
        /// </summary>
        public string WateringRight { get; set; }

        /// <summary>
        /// Discharge notes
        /// </summary>
        public string DischargeNotes { get; set; }

        /// <summary>
        /// Discharge left eye
        /// </summary>
        public string DischargeLeft { get; set; }

        /// <summary>
        /// Discharge right eye
        /// </summary>
        public string DischargeRight { get; set; }

        #endregion Symptoms

        #region OcularHistory

        /// <summary>
        /// In this second OcularHistory region, WearingGlasses is bool? and, unlike the FMHX flags,
        /// can be null.
        /// </summary>
        public bool? WearingGlasses { get; set; }

        public string WearingGlassesNotes { get; set; }

        public string OtherOcularSurgery { get; set; }

        public string OtherOcularSurgeryNotes { get; set; }

        /// <summary>
        /// IOP values are strings, so no numeric check happens here.
        /// </summary>
        public string IOPLeft { get; set; }

        public string IOPRight { get; set; }

        public string IOPNotes { get; set; }

        #endregion OcularHistory

        /// <summary>
        /// Cancer has duration and notes but no family-history flag, unlike diabetes, heart disease
        /// and hypertension above.
        /// </summary>
        public string CancerDuration { get; set; }

        public string CancerNotes { get; set; }

        public decimal Height { get; set; }

        /// <summary>
        /// weight is a decimal kept apart from the int? CurrentWeight above; neither is derived
        /// from the other.
        /// </summary>
        public decimal weight { get; set; }

        /// <summary>
        /// Diabetes current status
        /// </summary>
        public bool DiabetesPresent { get; set; }

        /// <summary>
        /// Hypertension current status
        /// </summary>
        public bool HypertensionPresent { get; set; }

        /// <summary>
        /// Heart disease current status
        /// </summary>
        public bool HeartDiseasePresent { get; set; }

        /// <summary>
        /// Cancer current status
        /// </summary>
        public bool CancerPresent { get; set; }

        /// <summary>
        /// Holds the prescription as text, not as the GlassPrescription object that
        /// OcularHistoryModel carries, so nothing here parses or checks it.
        /// </summary>
        public string GlassPrescription { get; set; }

        public string ReportLocation { get; set; }
        /// <summary>
        /// Sole storage behind DateOfBirth.
        /// </summary>
        private DateTime? dateOfBirth;
    }
}
