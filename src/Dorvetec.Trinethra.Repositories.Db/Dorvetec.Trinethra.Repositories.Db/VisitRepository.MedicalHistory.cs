/*
 * Copies a visit's medical history between the flat MedicalHistory row and the grouped models of
 * PatientVisitDetails (ocular history, symptoms and systemic illness), together with the blood
 * sugar values and weight type. SaveMedicalHistory only stages changes on the shared context;
 * AddPatientHistory calls it and then saves once, so the visit and its history are committed
 * together. ReadMedicalHistory runs on the object GetVisit projects and fills its models from the
 * row. Columns and properties are paired by meaning rather than by identical names, for example
 * CataractLeftYears with CataractLeft.
 */
using System.Linq;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Persistance.Entities;
using Dorvetec.Trinethra.Util;

namespace Dorvetec.Trinethra.Repositories.Db
{
    /// <summary>
    /// Ocular history (refraction and glass power as JSON), symptoms and systemic illness of a visit: its MedicalHistory row.
    /// </summary>
    public partial class VisitRepository
    {
        /// <summary>
        /// Finds the row by VisitID alone and creates one when none exists, setting PatientID only
        /// at creation; the new row is inserted by the caller's SaveChanges.
        /// </summary>
        private void SaveMedicalHistory(int patientID, PatientVisitDetails visit)
        {
            var row = context.MedicalHistory.Where(m => m.VisitID == visit.VisitID).FirstOrDefault();
            if (row == null)
            {
                // Add returns the tracked entity, so the assignments below apply to the row that
                // will be inserted.
                row = context.MedicalHistory.Add(new MedicalHistory { PatientID = patientID, VisitID = visit.VisitID });
            }
            // These four values are written even when every section below is null.
            row.HemoglobinA = visit.HemoglobinA;
            row.FBS = visit.FBS;
            row.PPBS = visit.PPBS;
            row.weightType = visit.weightType;
            var ocular = visit.OcularHistory;
            // A null section leaves its columns as they were, so a caller can send symptoms
            // without ocular history and keep the stored ocular values.
            if (ocular != null)
            {
                row.CataractLeft = ocular.CataractLeftYears;
                row.CataractRight = ocular.CataractRightYears;
                row.CataractFMHX = ocular.CataractFMHX;
                row.CataractNotes = ocular.CataractNotes;
                row.GlaucomaLeft = ocular.GlaucomaLeftYears;
                row.GlaucomaRight = ocular.GlaucomaRightYears;
                row.GlaucomaFMHX = ocular.GlaucomaFMHX;
                row.GlaucomaNotes = ocular.GlaucomaNotes;
                row.RetinopathyLeft = ocular.RetinopathyLeftYears;
                row.RetinopathyRight = ocular.RetinopathyRightYears;
                row.RetinopathyFMHX = ocular.RetinopathyFMHX;
                row.RetinopathyNotes = ocular.RetinopathyNotes;
                row.IOPLeft = ocular.IOPLeft;
                row.IOPRight = ocular.IOPRight;
                row.IOPNotes = ocular.IOPNotes;
                row.WearingGlasses = ocular.WearingGlassesStatus;
                row.WearingGlassesNotes = ocular.WearingGlassesNotes;
                // The prescriptions are stored as the JSON strings given, not rebuilt from the
                // Power and RefractionReadings objects; GlassPrescription holds the glasses power
                // and EyePrescription the refraction readings, the same pairing ReadMedicalHistory
                // reads back.
                row.GlassPrescription = ocular.PowerJson;
                row.EyePrescription = ocular.RefractionReadingsJson;
                row.EyePrescriptionNotes = ocular.RefractionReadingsNotes;
                row.OtherOcularSurgery = ocular.OtherOcularSurgery;
                row.OtherOcularSurgeryNotes = ocular.OtherOcularSurgeryNotes;
            }
            var symptoms = visit.Symptoms;
            if (symptoms != null)
            {
                row.DefectiveVisonLeft = symptoms.DefectiveVisonLeftYears;
                row.DefectiveVisonRight = symptoms.DefectiveVisonRightYears;
                row.DefectiveVisonNotes = symptoms.DefectiveVisonNotes;
                row.HeadacheType = symptoms.HeadacheType;
                row.HeadacheNotes = symptoms.HeadacheNotes;
                row.TraumaLeft = symptoms.TraumaLeftYears;
                row.TraumaRight = symptoms.TraumaRightYears;
                row.TraumaNotes = symptoms.TraumaNotes;
                row.LossVisionLeft = symptoms.LossVisionLeftYears;
                row.LossVisionRight = symptoms.LossVisionRightYears;
                row.LossVisionNotes = symptoms.LossVisionNotes;
                row.PainLeft = symptoms.PainLeftYears;
                row.PainRight = symptoms.PainRightYears;
                row.PainNotes = symptoms.PainNotes;
                row.WateringLeft = symptoms.WateringLeftYears;
                row.WateringRight = symptoms.WateringRightYears;
                row.WateringNotes = symptoms.WateringNotes;
                row.DischargeLeft = symptoms.DischargeLeftYears;
                row.DischargeRight = symptoms.DischargeRightYears;
                row.DischargeNotes = symptoms.DischargeNotes;
            }
            var illness = visit.SystemicIllness;
            if (illness != null)
            {
                row.DiabetesDuration = illness.DiabetesDuration;
                row.DiabetesFMHX = illness.DiabetesFMHX;
                row.DiabetesNotes = illness.DiabetesNotes;
                row.HypertentionDuration = illness.HypertentionDuration;
                row.HypertentionNotes = illness.HypertentionNotes;
                row.HeartdieseaseDuration = illness.HeartDiseaseYears;
                row.HeartDiseaseFMHX = illness.HeartDiseaseFMHX;
                row.HeartDiseaseNotes = illness.HeartDiseaseNotes;
                row.CancerDuration = illness.CancerDuration;
                row.CancerNotes = illness.CancerNotes;
                row.Height = illness.Height;
                row.weight = illness.Weight;
                row.BpSys = illness.BpSys;
                row.BpDya = illness.BpDya;
            }
        }

        /// <summary>
        /// Returns null for a null visit; otherwise fills the same object in place and returns it,
        /// so it can wrap a projection that found nothing.
        /// </summary>
        private PatientVisitDetails ReadMedicalHistory(PatientVisitDetails visit)
        {
            if (visit == null)
            {
                return null;
            }
            // Fresh ocular and illness models are set before the lookup, so a visit with no
            // history row still comes back with empty, non-null sections, and any values the
            // caller had put there are discarded.
            visit.OcularHistory = new OcularHistoryModel();
            visit.SystemicIllness = new SystemicIllnessModel();
            var row = context.MedicalHistory.Where(m => m.VisitID == visit.VisitID).FirstOrDefault();
            if (row == null)
            {
                // With no row, HistoryID and the blood values keep whatever the projection gave
                // them.
                return visit;
            }
            visit.HistoryID = row.HistoryID;
            visit.HemoglobinA = row.HemoglobinA;
            visit.FBS = row.FBS;
            visit.PPBS = row.PPBS;
            visit.weightType = row.weightType;
            var ocular = visit.OcularHistory;
            ocular.CataractLeftYears = row.CataractLeft;
            ocular.CataractRightYears = row.CataractRight;
            ocular.CataractFMHX = row.CataractFMHX;
            ocular.CataractNotes = row.CataractNotes;
            ocular.GlaucomaLeftYears = row.GlaucomaLeft;
            ocular.GlaucomaRightYears = row.GlaucomaRight;
            ocular.GlaucomaFMHX = row.GlaucomaFMHX;
            ocular.GlaucomaNotes = row.GlaucomaNotes;
            ocular.RetinopathyLeftYears = row.RetinopathyLeft;
            ocular.RetinopathyRightYears = row.RetinopathyRight;
            ocular.RetinopathyFMHX = row.RetinopathyFMHX;
            ocular.RetinopathyNotes = row.RetinopathyNotes;
            ocular.IOPLeft = row.IOPLeft;
            ocular.IOPRight = row.IOPRight;
            ocular.IOPNotes = row.IOPNotes;
            ocular.WearingGlassesStatus = row.WearingGlasses;
            ocular.WearingGlassesNotes = row.WearingGlassesNotes;
            // Both the JSON text and the parsed object are kept; when Objectify yields null, the
            // Power already on the fresh model stays.
            ocular.PowerJson = row.GlassPrescription;
            ocular.Power = Conversions.Objectify<GlassPrescription>(row.GlassPrescription) ?? ocular.Power;
            ocular.RefractionReadingsJson = row.EyePrescription;
            ocular.RefractionReadings = Conversions.Objectify<GlassPrescription>(row.EyePrescription) ?? ocular.RefractionReadings;
            ocular.RefractionReadingsNotes = row.EyePrescriptionNotes;
            ocular.OtherOcularSurgery = row.OtherOcularSurgery;
            ocular.OtherOcularSurgeryNotes = row.OtherOcularSurgeryNotes;
            // Symptoms is not recreated here, so it must already be set, as GetVisit does; the
            // complaint it carries survives while the other symptom fields are overwritten.
            var symptoms = visit.Symptoms;
            symptoms.DefectiveVisonLeftYears = row.DefectiveVisonLeft;
            symptoms.DefectiveVisonRightYears = row.DefectiveVisonRight;
            symptoms.DefectiveVisonNotes = row.DefectiveVisonNotes;
            symptoms.HeadacheType = row.HeadacheType;
            symptoms.HeadacheNotes = row.HeadacheNotes;
            symptoms.TraumaLeftYears = row.TraumaLeft;
            symptoms.TraumaRightYears = row.TraumaRight;
            symptoms.TraumaNotes = row.TraumaNotes;
            symptoms.LossVisionLeftYears = row.LossVisionLeft;
            symptoms.LossVisionRightYears = row.LossVisionRight;
            symptoms.LossVisionNotes = row.LossVisionNotes;
            symptoms.PainLeftYears = row.PainLeft;
            symptoms.PainRightYears = row.PainRight;
            symptoms.PainNotes = row.PainNotes;
            symptoms.WateringLeftYears = row.WateringLeft;
            symptoms.WateringRightYears = row.WateringRight;
            symptoms.WateringNotes = row.WateringNotes;
            symptoms.DischargeLeftYears = row.DischargeLeft;
            symptoms.DischargeRightYears = row.DischargeRight;
            symptoms.DischargeNotes = row.DischargeNotes;
            var illness = visit.SystemicIllness;
            illness.DiabetesDuration = row.DiabetesDuration;
            illness.DiabetesFMHX = row.DiabetesFMHX;
            illness.DiabetesNotes = row.DiabetesNotes;
            illness.HypertentionDuration = row.HypertentionDuration;
            illness.HypertentionNotes = row.HypertentionNotes;
            // Names differ here: HeartDiseaseYears reads the column HeartdieseaseDuration, and
            // Weight below reads the column weight.
            illness.HeartDiseaseYears = row.HeartdieseaseDuration;
            illness.HeartDiseaseFMHX = row.HeartDiseaseFMHX;
            illness.HeartDiseaseNotes = row.HeartDiseaseNotes;
            illness.CancerDuration = row.CancerDuration;
            illness.CancerNotes = row.CancerNotes;
            illness.Height = row.Height;
            illness.Weight = row.weight;
            illness.BpSys = row.BpSys;
            illness.BpDya = row.BpDya;
            return visit;
        }
    }
}
