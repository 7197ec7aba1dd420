using System;
using System.Collections.Generic;
using System.Linq;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Persistance.Entities;

namespace Dorvetec.Trinethra.Repositories.Db
{
    /// <summary>
    /// Patient list, search and export reads of the patient repository.
    /// </summary>
    public partial class PatientRepository
    {
        private const int SearchPageSize = 10;

        public List<PatientDetails> GetAllPatients(int pageIndex, int patientPerPage)
        {
            return GetPatientPage(context.Patients.Where(p => p.Active == true), pageIndex, patientPerPage);
        }

        public List<PatientDetails> GetPatientsByKey(string key, int pageIndex, int patientPerPage)
        {
            return GetPatientPage(SearchPatients(key), pageIndex, patientPerPage);
        }

        public int GetSearchPatientListCount(string key)
        {
            int count = SearchPatients(key).Count();
            return count / SearchPageSize + (count % SearchPageSize != 0 ? 1 : 0);
        }

        public PatientDetails GetPatientDetailsForVisitID(int visitID)
        {
            var visit = context.PatientVisits.Where(v => v.VisitID == visitID).FirstOrDefault();
            if (visit == null)
            {
                return null;
            }
            return GetPatientPage(context.Patients.Where(p => p.PatientID == visit.PatientID), 1, 1).FirstOrDefault();
        }

        public List<PatientVisitDataExportModel> GetPatientAndVisitDetailsByDateFilter(DateTime startDate, DateTime endDate)
        {
            DateTime end = endDate.Date.AddDays(1);
            return GetExportRows(context.PatientVisits.Where(v => v.VisitDate >= startDate.Date && v.VisitDate < end && v.PatientIDFK.Active == true));
        }

        public PatientVisitDataExportModel GetPatientAndVisitDetailsByVisitID(int visitID)
        {
            return GetExportRows(context.PatientVisits.Where(v => v.VisitID == visitID)).FirstOrDefault();
        }

        private IQueryable<Patient> SearchPatients(string key)
        {
            var personal = context.PersonalDetails.Where(d => d.FirstName.Contains(key) || d.LastName.Contains(key)).Select(d => d.PatientID);
            return context.Patients.Where(p => p.Active == true && (p.MRN.Contains(key) || personal.Contains(p.PatientID)));
        }

        private List<PatientDetails> GetPatientPage(IQueryable<Patient> patients, int pageIndex, int patientPerPage)
        {
            var list = new List<PatientDetails>();
            try
            {
                var rows = patients.OrderByDescending(p => p.DateUpdated).ThenByDescending(p => p.PatientID)
                    .Skip((Math.Max(pageIndex, 1) - 1) * patientPerPage).Take(patientPerPage)
                    .Select(p => new
                    {
                        Patient = p,
                        Personal = context.PersonalDetails.Where(d => d.PatientID == p.PatientID).FirstOrDefault(),
                        Contact = context.ContactDetails.Where(c => c.PatientID == p.PatientID).FirstOrDefault(),
                        Visit = context.PatientVisits.Where(v => v.PatientID == p.PatientID).OrderByDescending(v => v.VisitDate).FirstOrDefault()
                    }).ToList();
                foreach (var row in rows)
                {
                    var model = new PatientDetails
                    {
                        PatientID = row.Patient.PatientID,
                        MRN = row.Patient.MRN,
                        MrnLocalId = row.Patient.MrnLocalID,
                        Active = row.Patient.Active,
                        DateCreated = row.Patient.DateCreated,
                        DateUpdated = row.Patient.DateUpdated
                    };
                    if (row.Personal != null)
                    {
                        model.Salutation = row.Personal.Salutation;
                        model.FirstName = row.Personal.FirstName;
                        model.LastName = row.Personal.LastName;
                        model.GuardianName = row.Personal.ParentName;
                        model.Gender = row.Personal.Gender;
                        model.Age = row.Personal.Age;
                        model.BirthWeight = row.Personal.BirthWeight;
                        model.DateOfBirth = row.Personal.DateOfBirth;
                    }
                    if (row.Contact != null)
                    {
                        model.Phone = row.Contact.Phone;
                        model.Email = row.Contact.Email;
                        model.AddressLine1 = row.Contact.AddressLine1;
                        model.AddressLine2 = row.Contact.AddressLine2;
                        model.City = row.Contact.City;
                        model.State = row.Contact.State;
                        model.Country = row.Contact.Country;
                        model.Zip = row.Contact.Zip;
                    }
                    if (row.Visit != null)
                    {
                        model.LatestVisitId = row.Visit.VisitID;
                        model.LatestVisit = row.Visit.VisitDate;
                        model.LatestVisitPath = row.Visit.VisitLocation;
                        model.CurrentWeight = row.Visit.CurrentWeight;
                        model.POG = row.Visit.POG;
                        model.PMA = row.Visit.PMA;
                        model.ReferredDoctor = row.Visit.ReferredDoctor;
                        model.ReadingDoctor = row.Visit.ReadingDoctor;
                        model.Pathology = row.Visit.Pathology;
                        model.Classification = row.Visit.Classification;
                        model.Operator = row.Visit.Operator;
                        model.Location = row.Visit.Location;
                    }
                    list.Add(model);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while reading the patient list", ex);
            }
            return list;
        }

        private List<PatientVisitDataExportModel> GetExportRows(IQueryable<PatientVisit> visits)
        {
            var list = new List<PatientVisitDataExportModel>();
            try
            {
                var rows = visits.Select(v => new
                {
                    Visit = v,
                    Patient = v.PatientIDFK,
                    Personal = context.PersonalDetails.Where(d => d.PatientID == v.PatientID).FirstOrDefault(),
                    Contact = context.ContactDetails.Where(c => c.PatientID == v.PatientID).FirstOrDefault(),
                    History = context.MedicalHistory.Where(m => m.VisitID == v.VisitID).FirstOrDefault()
                }).ToList();
                foreach (var row in rows)
                {
                    var model = new PatientVisitDataExportModel
                    {
                        PatientID = row.Patient.PatientID,
                        VisitID = row.Visit.VisitID,
                        MRN = row.Patient.MRN,
                        VisitDate = row.Visit.VisitDate,
                        Complaint = row.Visit.Complaint,
                        Medication = row.Visit.Medication,
                        OSFindings = row.Visit.OSFindings,
                        ODFindings = row.Visit.ODFindings,
                        Recommendation = row.Visit.Recommondation,
                        VisitLocation = row.Visit.VisitLocation,
                        CurrentWeight = row.Visit.CurrentWeight,
                        POG = row.Visit.POG,
                        PMA = row.Visit.PMA,
                        ReferredDoctor = row.Visit.ReferredDoctor,
                        ReadingDoctor = row.Visit.ReadingDoctor,
                        Pathology = row.Visit.Pathology,
                        Classification = row.Visit.Classification,
                        Operator = row.Visit.Operator,
                        Location = row.Visit.Location
                    };
                    if (row.Personal != null)
                    {
                        model.Salutation = row.Personal.Salutation;
                        model.FirstName = row.Personal.FirstName;
                        model.LastName = row.Personal.LastName;
                        model.Gender = row.Personal.Gender;
                        model.Age = row.Personal.Age;
                        model.DateOfBirth = row.Personal.DateOfBirth;
                        model.BirthWeight = row.Personal.BirthWeight ?? 0;
                        model.ParentName = row.Personal.ParentName;
                        model.Aadhar = row.Personal.IdProffNumber;
                    }
                    if (row.Contact != null)
                    {
                        model.Email = row.Contact.Email;
                        model.Mobile = row.Contact.Mobile;
                        model.Phone = row.Contact.Phone;
                        model.AddressLine1 = row.Contact.AddressLine1;
                        model.AddressLine2 = row.Contact.AddressLine2;
                        model.City = row.Contact.City;
                        model.State = row.Contact.State;
                        model.Country = row.Contact.Country;
                        model.Zip = row.Contact.Zip;
                    }
                    if (row.History != null)
                    {
                        model.GlassPrescription = row.History.GlassPrescription;
                    }
                    list.Add(model);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while reading patient and visit details for export", ex);
            }
            return list;
        }
    }
}
