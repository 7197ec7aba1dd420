/*
 * Builds a PatientDetails view of one patient from several tables: the patient row found by MRN,
 * its personal and contact rows, its latest visit, and that visit's worklist row. Each lookup is a
 * separate query within one context, and a missing row leaves its fields null instead of failing
 * the call.
 */
using System;
using System.Linq;
using Dorvetec.Trinethra.Dicm.Persistance.Data;
using Dorvetec.Trinethra.Loging;

namespace Dorvetec.Trinethra.Dicm.Persistance
{
    public static partial class DbManager
    {
        /// <summary>
        /// The patient with this MRN: personal and contact details, and the details of the latest visit.
        /// </summary>
        public static PatientDetails GetPatientDetails(string mrn)
        {
            try
            {
                using (var context = new Trinethra_Database(connectionString))
                {
                    // Takes the first row whose MRN matches exactly. No patient gives null, the
                    // same value a database error gives, so the two can't be told apart from the
                    // result.
                    Patient patient = context.Patients.Where(p => p.MRN == mrn).FirstOrDefault();
                    if (patient == null)
                    {
                        return null;
                    }

                    PersonalDetail personal = context.PersonalDetails.Where(p => p.PatientID == patient.PatientID).FirstOrDefault();
                    ContactDetail contact = context.ContactDetails.Where(c => c.PatientID == patient.PatientID).FirstOrDefault();
                    // The latest visit is the one with the greatest VisitDate; visit-level fields
                    // such as weight, doctors and notes come only from it, not from earlier
                    // visits.
                    PatientVisit visit = context.PatientVisits.Where(v => v.PatientID == patient.PatientID).OrderByDescending(v => v.VisitDate).FirstOrDefault();
                    // The worklist row is looked up only when a visit exists, and only for that
                    // visit.
                    WorklistDetailsEntity worklist = visit == null ? null : context.WorklistDetailsEntities.Where(w => w.VisitID == visit.VisitID).FirstOrDefault();

                    // With no visit, LatestVisit is DateTime.MinValue rather than null.
                    // GuardianName is filled from ParentName.
                    return new PatientDetails
                    {
                        PatientID = patient.PatientID,
                        MRN = patient.MRN,
                        MrnLocalId = patient.MrnLocalID,
                        Active = patient.Active,
                        DateCreated = patient.DateCreated,
                        DateUpdated = patient.DateUpdated,
                        Salutation = personal?.Salutation,
                        FirstName = personal?.FirstName,
                        LastName = personal?.LastName,
                        GuardianName = personal?.ParentName,
                        Gender = personal?.Gender,
                        Age = personal?.Age,
                        BirthWeight = personal?.BirthWeight,
                        DateOfBirth = personal?.DateOfBirth,
                        Phone = contact?.Phone,
                        Email = contact?.Email,
                        AddressLine1 = contact?.AddressLine1,
                        AddressLine2 = contact?.AddressLine2,
                        City = contact?.City,
                        State = contact?.State,
                        Country = contact?.Country,
                        Zip = contact?.Zip,
                        CurrentWeight = visit?.CurrentWeight,
                        POG = visit?.POG,
                        PMA = visit?.PMA,
                        Notes = visit?.Notes,
                        ReferredDoctor = visit?.ReferredDoctor,
                        ReadingDoctor = visit?.ReadingDoctor,
                        Pathology = visit?.Pathology,
                        Classification = visit?.Classification,
                        Operator = visit?.Operator,
                        Location = visit?.Location,
                        LatestVisit = visit?.VisitDate ?? DateTime.MinValue,
                        AccessionNumber = worklist?.AccessionNumber,
                        StudyID = worklist?.StudyID,
                        StudyDescription = worklist?.StudyDescription,
                    };
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while getting patient details", ex);
                return null;
            }
        }
    }
}
