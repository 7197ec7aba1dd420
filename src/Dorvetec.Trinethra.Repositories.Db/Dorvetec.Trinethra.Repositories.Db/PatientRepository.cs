/*
 * Stores and reads patient records through one Entity Framework context that is taken at
 * construction. It covers patient rows with linked personal and contact rows, visits, worklist
 * entries, device rows, images and spooler entries. Existence checks match on MRN, while edits and
 * visit lookups match on PatientID. Add and ImportPatientDetails write the linked rows inside a
 * TransactionScope and put the new PatientID back on the model, which AddVisit and
 * AddWorklistDetails then need before they can write their rows. Deleting a patient only clears
 * Active, and the counts and page numbers consider active patients only.
 */
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Persistance;
using Dorvetec.Trinethra.Persistance.Entities;
using Dorvetec.Trinethra.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Transactions;
using System.Windows;
namespace Dorvetec.Trinethra.Repositories.Db
{
    public partial class PatientRepository : IPatientRepository, IRepository<PatientDetails>
    {
        /// <summary>
        /// Taken from Repository.DataContext rather than created here, and every method of this
        /// class tracks and saves through it. Entities that are added but not saved stay pending
        /// for the next SaveChanges on it, so the failure paths call DetachAddedEntries to drop
        /// them.
        /// </summary>
        private TrinethraDbContext context;
        public PatientRepository()
        {
            this.context = Repository.DataContext;
        }

        public IEnumerable<PatientDetails> GetAll(int id)
        {
            throw new NotImplementedException();
        }
        public IEnumerable<PatientDetails> Find(Expression<Func<PatientDetails, bool>> predicate)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// This method is used to get the patient id by passing MRNnumber use when update contact details
        /// uccina adding or sourcing or updating
        /// </summary>
        /// <param name="patient"></param>
        /// <returns></returns>
        public int GetPatientExistId(PatientDetails patient)
        {
            // Matches on MRN alone and uses the first row returned; the result is that row's
            // PatientID, or 0 when no row has this MRN.
            var patientExists = this.context.Patients.Where(p => p.MRN == patient.MRN).FirstOrDefault();
            if (patientExists != null)
            {
                return patientExists.PatientID;
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// This method is used to check the given Accession number and studyid are exists
        /// when importing study details from uccina for update contact details
        /// </summary>
        /// <param name="patient"></param>
        /// <returns> true or false </returns>

        public bool CheckAccessionNumberStudyIdExist(PatientDetails patient)
        {
            // The patient is found by MRN, not by patient.PatientID, so the model only needs MRN,
            // AccessionNumber and StudyID filled in.
            var patientExists = this.context.Patients.Where(p => p.MRN == patient.MRN).FirstOrDefault();
            if (patientExists != null)
            {
                // Loads every worklist row for the patient and compares in memory. The result is
                // true only when a single row matches both values: with rows (A1,S1) and (A2,S2),
                // a model carrying A1 and S2 gives false.
                var WorklistDetails = this.context.WorklistDetails.Where(p => p.PatientID == patientExists.PatientID).ToList();
                if (WorklistDetails.Count == 0)
                {
                    return false;
                }
                foreach (var w in WorklistDetails)
                {
                    if (w.AccessionNumber == patient.AccessionNumber && w.StudyID == patient.StudyID)
                    {
                        return true;
                    }
                }
                return false;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// This method is used to add patient  details both personalDetails and contactDetails in Veera
        /// if patient details are available in uccina which are include in patientDetails model 2nd page and this method will call 1st time
        /// and it will update the patient id 
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public PatientDetails Add(PatientDetails model)
        {
            // Creates rows only for a model without an id; a model that already carries a
            // PatientID falls through to return null without touching the database.
            if (model.PatientID == 0)
            {
                // A patient that already has this MRN also yields null and writes nothing. Add
                // therefore returns null in three cases: existing id, existing MRN or failed save.
                var PatientTableMRN = this.context.Patients.Where(p => p.MRN == model.MRN).FirstOrDefault();
                if (PatientTableMRN != null)
                {
                    return null;
                }
                // The scope commits only when Complete runs after a successful SaveChanges.
                // Leaving the using block early, as the catch does, disposes it uncompleted and
                // rolls the work back.
                using (var transaction = new TransactionScope())
                {
                    PersonalDetails personalDetails = new PersonalDetails();
                    personalDetails.FirstName = model.FirstName;
                    personalDetails.LastName = model.LastName;
                    personalDetails.ParentName = model.GuardianName;
                    personalDetails.Salutation = model.Salutation;
                    personalDetails.Gender = model.Gender;
                    personalDetails.DateOfBirth = model.DateOfBirth;
                    personalDetails.Age = model.Age;
                    personalDetails.BirthWeight = model.BirthWeight;
                    personalDetails.DateCreated = DateTime.Now;
                    personalDetails.DateUpdated = DateTime.Now;
                    context.PersonalDetails.Add(personalDetails);
                    ContactDetails contactDetails = new ContactDetails();
                    contactDetails.Email = model.Email;
                    contactDetails.Phone = model.Phone;
                    contactDetails.AddressLine1 = model.AddressLine1;
                    contactDetails.AddressLine2 = model.AddressLine2;
                    contactDetails.City = model.City;
                    contactDetails.State = model.State;
                    contactDetails.Country = model.Country;
                    contactDetails.Zip = model.Zip;
                    contactDetails.DateCreated = DateTime.Now;
                    contactDetails.DateUpdated = DateTime.Now;
                    context.ContactDetails.Add(contactDetails);
                    Patient patient = new Patient();
                    patient.DateCreated = DateTime.Now;
                    patient.DateUpdated = DateTime.Now;
                    patient.MRN = model.MRN;
                    patient.Active = true;
                    patient.IsImported = false;
                    patient.MrnLocalID = model.MrnLocalId;
                    context.Patients.Add(patient);
                    // Linking through the navigation properties rather than foreign key values
                    // lets Entity Framework insert the patient first and fill both foreign keys
                    // within the single SaveChanges below.
                    personalDetails.PatientIDPF = patient;
                    contactDetails.PatientIDFK = patient;
                    try
                    {
                        // One SaveChanges inserts all three rows, so either all of them are
                        // written or, after the catch, none of them stay pending.
                        context.SaveChanges();
                    }
                    catch (Exception e)
                    {
                        Logger.LogError("patient data not saved", e);
                        // Without this, the three unsaved entities would remain in the Added state
                        // and be retried by the next SaveChanges made on the context by any
                        // method.
                        DetachAddedEntries();
                        return null;
                    }
                    transaction.Complete();
                    // The generated key is available on patient only after SaveChanges has written
                    // it back. The caller's model is changed in place and returned.
                    model.PatientID = patient.PatientID;
                    return model;

                }
            }
            return null;
        }

        /// <summary>
        /// This method is used to update patient details when we have to update patient details and reimport the patient details from uccina
        /// </summary>
        /// <param name="model"></param>
        public int Update(PatientDetails model)
        {
            // Returns 0 on success and -1 when any step throws. Writes that were already saved by
            // an earlier SaveChanges in this method stay in the database even when a later step
            // fails.
            try
            {
                var patient = this.context.Patients.Where(p => p.PatientID == model.PatientID).FirstOrDefault();
                patient.DateUpdated = DateTime.Now;
                // The MRN is overwritten from the model, so re-importing a patient whose MRN
                // differs changes the stored MRN on the existing patient row.
                patient.MRN = model.MRN;
                if (patient != null)
                {
                    // Only the first contact row and, below, the first personal row for the
                    // patient are updated, and each section is saved on its own.
                    var contactdetails = this.context.ContactDetails.Where(p => p.PatientID == model.PatientID).FirstOrDefault();

                    if (contactdetails != null)
                    {
                        contactdetails.AddressLine1 = model.AddressLine1;
                        contactdetails.AddressLine2 = model.AddressLine2;
                        contactdetails.City = model.City;
                        contactdetails.State = model.State;
                        contactdetails.Country = model.Country;
                        contactdetails.Zip = model.Zip;
                        contactdetails.Email = model.Email;
                        contactdetails.Phone = model.Phone;
                        contactdetails.DateUpdated = DateTime.Now;
                        context.SaveChanges();
                    }


                    var personaldetails = this.context.PersonalDetails.Where(p => p.PatientID == model.PatientID).FirstOrDefault();

                    if (personaldetails != null)
                    {
                        personaldetails.FirstName = model.FirstName;
                        personaldetails.LastName = model.LastName;
                        personaldetails.ParentName = model.GuardianName;
                        personaldetails.Salutation = model.Salutation;
                        personaldetails.Gender = model.Gender;
                        personaldetails.DateOfBirth = model.DateOfBirth;
                        personaldetails.Age = model.Age;
                        personaldetails.BirthWeight = model.BirthWeight;
                        personaldetails.DateUpdated = DateTime.Now;
                        context.SaveChanges();
                    }


                    // Every visit of the patient receives the same clinical values from the model,
                    // not only the latest visit. For a patient with three visits, all three end up
                    // with model.POG, model.PMA and so on.
                    List<PatientVisit> patientVisits = (from p in this.context.PatientVisits where p.PatientID == model.PatientID select p).ToList();
                    foreach (var patientVisit in patientVisits)
                    {
                        if (patientVisit != null)
                        {
                            patientVisit.CurrentWeight = model.CurrentWeight;
                            patientVisit.POG = model.POG;
                            patientVisit.PMA = model.PMA;
                            patientVisit.ReferredDoctor = model.ReferredDoctor;
                            patientVisit.ReadingDoctor = model.ReadingDoctor;
                            patientVisit.Pathology = model.Pathology;
                            patientVisit.Classification = model.Classification;
                            patientVisit.Operator = model.Operator;
                            patientVisit.Location = model.Location;
                            context.SaveChanges();
                        }
                    }
                    // Saves any changes not yet written, such as the patient's MRN and DateUpdated
                    // when neither detail row was found.
                    context.SaveChanges();
                }
                return 0;
            }
            catch (Exception ex)
            {
                Logger.LogError("Unable to update Patient Details", ex);
                return -1;
            }
        }

        public void AddRange(IEnumerable<PatientDetails> entities)
        {
            throw new NotImplementedException();
        }

        public void Remove(PatientDetails entity)
        {
            throw new NotImplementedException();
        }

        public void RemoveRange(IEnumerable<PatientDetails> entities)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// This method is used to count the total number of patient for patient list pagination purpose
        /// i.e patient exist in patient table and  active status true
        /// </summary>
        /// <returns></returns>
        public int CountAllPatients()
        {
            // Counts active patients only, matching the pages worked out by GetPatientListCount
            // and GetCurrentPageCount.
            return this.context.Patients.Where(p => p.Active == true).Count();
        }
        /// <summary>
        /// This method is used add a patient new visit  into database (PatientVisit Table)
        /// </summary>
        /// <param name="patient"></param>
        /// <returns></returns>
        public int AddVisit(PatientDetails patient)
        {
            // Returns the generated VisitID once the row is saved, or -1 on failure.
            try
            {
                PatientVisit patientVisit = new PatientVisit();
                // LatestVisit and LatestVisitPath on the model become this visit's date and
                // folder, and the model's Notes are stored as the visit's Complaint.
                patientVisit.VisitDate = patient.LatestVisit;
                patientVisit.PatientID = patient.PatientID;
                patientVisit.VisitLocation = patient.LatestVisitPath;
                patientVisit.DateCreated = DateTime.Now;
                patientVisit.DateUpdated = DateTime.Now;
                patientVisit.Active = true;
                patientVisit.IsImported = false;
                patientVisit.CurrentWeight = patient.CurrentWeight;
                patientVisit.POG = patient.POG;
                patientVisit.PMA = patient.PMA;
                patientVisit.Complaint = patient.Notes;
                patientVisit.ReferredDoctor = patient.ReferredDoctor;
                patientVisit.ReadingDoctor = patient.ReadingDoctor;
                patientVisit.Pathology = patient.Pathology;
                patientVisit.Classification = patient.Classification;
                patientVisit.Operator = patient.Operator;
                patientVisit.Location = patient.Location;
                context.PatientVisits.Add(patientVisit);
                context.SaveChanges();
                return patientVisit.VisitID;
            }
            catch (Exception ex)
            {
                Logger.LogError("error", ex);
                return -1;
            }
        }
        /// <summary>
        /// This method is used to add patient worklist detail
        /// whenever importing a patient from Uccina
        /// Newpatient page , Patient details page
        /// </summary>
        /// <param name="patient"></param>
        public void AddWorklistDetails(PatientDetails patient)
        {
            // Expects patient.PatientID and patient.LatestVisitId to be set already, for example
            // from Add and AddVisit. A failure is only logged, so the caller gets no sign that the
            // row was not written.
            try
            {
                WorklistDetailsEntity worklistDetails = new WorklistDetailsEntity();
                worklistDetails.PatientID = patient.PatientID;
                worklistDetails.VisitID = patient.LatestVisitId;
                worklistDetails.AccessionNumber = patient.AccessionNumber;
                worklistDetails.StudyID = patient.StudyID;
                worklistDetails.StudyDescription = patient.StudyDescription;
                context.WorklistDetails.Add(worklistDetails);
                context.SaveChanges();
            }
            catch (Exception e)
            {
                Logger.LogError("error adding worklist details", e);
                // Drops the unsaved worklist entity so that it is not inserted by a later
                // SaveChanges on the same context.
                DetachAddedEntries();
            }
        }
        /// <summary>
        /// Tthis method is used to add  fundus  device details(serial number and DMR version) in veera
        /// Get the device details from Dorvetec.Trinethra.Imaging.Fundus.FundusImager class
        /// </summary>
        /// <param name="DeviceInfo"></param>
        /// <returns></returns>
        public int AddOrUpdateDeviceDetails(DeviceModel DeviceInfo)
        {
            // Inserts a new device row or updates the existing one with the same number. Returns
            // DeviceID, or -1 when any step fails.
            Device device = null;

            try
            {
                // NUL characters are stripped before comparing, so "AB12\0\0" matches a stored
                // "AB12"; the insert branch below stores the stripped form too.
                var deviceNumber = DeviceInfo.DeviceNumber.Replace("\0", "");
                var deviceExists = context.Device.Where(v => v.DeviceNumber == deviceNumber).FirstOrDefault();
                if (deviceExists != null)
                {
                    // An existing device keeps its DateCreated; only the versions and DateUpdated
                    // change.
                    deviceExists.DmrVersion = DeviceInfo.DmrVersion;
                    deviceExists.BomVersion = DeviceInfo.BomVersion;
                    deviceExists.DateUpdated = DateTime.Now;
                    device = deviceExists;
                }
                else
                {
                    device = new Device();
                    device.DeviceNumber = DeviceInfo.DeviceNumber.Replace("\0", "");
                    device.DmrVersion = DeviceInfo.DmrVersion;
                    device.BomVersion = DeviceInfo.BomVersion;
                    device.DateCreated = DateTime.Now;
                    device.DateUpdated = DateTime.Now;
                    context.Device.Add(device);

                }

                context.SaveChanges();
                // For a new device, DeviceID is filled in by SaveChanges, so it has to be read
                // after the save.
                return device.DeviceID;
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while updating  device details", ex);
                return -1;
            }
        }

        public PatientVisitDetails GetAllVisitInformationByVisitID(int VisitID, int PatientID)
        {
            throw new NotImplementedException();

        }
        /// <summary>
        /// This method is used to delete multiple patient at a time by set the active status false
        /// by using patient id list
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public bool DeletePatientsfromDataBase(List<int> list)
        {
            // Each patient is saved on its own. If deleting [5, 9, 12] throws at 9, patient 5
            // stays inactive and the method returns false. Ids that match no patient are skipped
            // without error.
            try
            {
                for (int i = 0; i < list.Count; i++)
                {
                    int patientId = list[i];
                    var patient = this.context.Patients.Where(s => s.PatientID == patientId).FirstOrDefault();
                    if (patient != null)
                    {
                        // Soft delete: the rows stay in the database, and GetDeletedPatients lists
                        // them afterwards.
                        patient.Active = false;
                        context.SaveChanges();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error while deleting patient from patient list ", e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// This method is used to getCurrent page count for different where condition purpose of patient from table 
        /// when remove the patient details   then   this method is called
        /// </summary>
        /// <param name="currentPage"></param>
        /// <returns></returns>
        public int GetCurrentPageCount(int currentPage)
        {
            /// if patient in patient list by remove the patient
            ///  the  patient  count is come to zero then  the count return is  first page count;
            if (this.context.Patients.Where(p => p.Active == true).Count() % 10 == 0)
            {
                // Page size is 10. With 20 active patients the page resets to 1, and with 0 active
                // patients it resets to 1 as well. With 23 active patients the page passed in is
                // returned unchanged.
                currentPage = 1;
            }
            return currentPage;
        }
        /// <summary>
        /// This method is used to get no of page for the patient list 
        /// </summary>
        /// <returns></returns>
        public int GetPatientListCount()
        {
            // Rounds the page count up with integer division plus a remainder check. 23 active
            // patients give 2 full pages plus 1, so 3; 20 give 2; 0 give 0. The active count is
            // queried twice.
            int patientCount = this.context.Patients.Where(p => p.Active == true).Count() / 10;
            if (this.context.Patients.Where(p => p.Active == true).Count() % 10 != 0)
            {
                patientCount = patientCount + 1;
            }
            return patientCount;
        }
        /// <summary>
        /// This method is used to get image path for a study visit id from  database
        /// </summary>
        /// <param name="visitID"></param>
        /// <returns>returns List of image path with their small details </returns>

        public List<ImageDetails> GetImagePath(int visitID)
        {
            // Leaves out images flagged as deleted. The projection runs in the query, so only
            // these six fields are fetched, and ImagePath comes back as ImageName.
            return this.context.Images.Where(v => v.VisitID == visitID && v.IsDeleted == false).Select(v => new ImageDetails
            {
                ImageName = v.ImagePath,
                Laterality = v.Laterality
                ,
                OperatingMode = v.ImageType,
                Imagefocus = v.FocusRegion
                ,
                IsEdited = v.IsEdited,
                IsVideo = v.IsVideo
            }).ToList();
        }

        /// <summary>
        /// This method is used to get spooler details from database which are pending to process the capturing process due to some exceptions
        /// </summary>
        /// <returns>returns list of spooler images path which are pending </returns>
        public List<string> getspoolerdetails()
        {
            try
            {
                // The inner join drops spooler rows whose ImageID has no matching image. The
                // result holds only image paths, and null is returned when the query throws.
                return (from s in this.context.Spooler
                        join i in this.context.Images
                        on s.ImageID equals i.ImageID
                        select i.ImagePath.ToString()).ToList();

            }
            catch (Exception e)
            {
                Logger.LogError("Error while updating image laterality", e);
                return null;
            }
        }

        /// <summary>
        /// This method is used to get previous visit details of the patient according to patient id
        /// study visit popup department=ophthalmology
        /// </summary>
        /// <param name="PatientID"></param>
        /// <returns> list of visit details</returns>
        public List<StudyVisitModel> GetPatientVisitsByPatientID(int PatientID)
        {
            try
            {
                // This setting stays on the context after the method returns, so later queries on
                // the same context also compare nulls the way the database does.
                this.context.Configuration.UseDatabaseNullSemantics = true;
                IQueryable<PatientVisit> patientVisits = context.PatientVisits.Where(v => v.PatientID == PatientID);
                // Both image counts are worked out as subqueries inside the same database query.
                // The list is sorted with the newest VisitDate first.
                var studyvisitDetails = patientVisits.Select(v => new StudyVisitModel
                {
                    VisitID = v.VisitID,
                    VisitDate = v.VisitDate,
                    Complaint = v.Complaint,
                    Medication = v.Medication,
                    IsImported = v.IsImported,
                    Active = v.Active,
                    DateCreated = v.DateCreated,
                    DateUpdated = v.DateUpdated,
                    VisitLocation = v.VisitLocation,
                    NoOfVisitImages = context.Images.Where(p => p.VisitID == v.VisitID && p.IsDeleted == false).Count(),
                    NoOfImages = context.Images.Where(p => p.VisitID == p.VisitInfo.VisitID && p.VisitInfo.PatientID == PatientID && p.IsDeleted == false).Count()
                }).OrderByDescending(v => v.VisitDate).ToList();
                // Report counts come from the file system, so they can only be added after ToList
                // has brought the visits into memory.
                int count = 0;
                foreach (var a in studyvisitDetails)
                {
                    a.NoOfVisitReports = GetReportCount(a.VisitLocation);
                    count += a.NoOfVisitReports;
                }
                if (studyvisitDetails.Count > 0)
                {
                    // The patient total is stored on the first, newest visit only. Visits with 2,
                    // 0 and 3 reports give that row NoOfReports = 5, and the other rows keep their
                    // default.
                    studyvisitDetails[0].NoOfReports = count;
                }

                return studyvisitDetails;
            }
            catch (Exception e)
            {
                Logger.LogError("Unable to get Patient Details -GetPatientVisitsByPatientID ", e);
            }
            // Reached only after an exception; callers receive null rather than an empty list.
            return null;
        }

        /// <summary>
        /// This method is used to get count of report inside the particular visit folder
        /// GetPatientVisitsByPatientID method only  uses this method
        /// </summary>
        /// <param name="folderLocation"></param>
        /// <returns></returns>
        private int GetReportCount(string folderLocation)
        {
            // Counts only the files directly inside the visit folder's Report subfolder, not
            // nested folders. "D:\V1" becomes "D:\V1\Report", and three files there give 3. A null
            // or empty location, or a missing Report folder, gives 0.
            int count = 0;
            if (!string.IsNullOrEmpty(folderLocation))
            {
                folderLocation += "\\Report";
                if (System.IO.Directory.Exists(folderLocation) || string.IsNullOrEmpty(folderLocation))
                {
                    var files = System.IO.Directory.GetFiles(folderLocation);
                    foreach (var file in files)
                    {
                        count += 1;
                    }
                    return count;
                }
            }
            return 0;

        }

        private void DetachAddedEntries()
        {
            // ToList takes a copy first, because changing entry states while enumerating the
            // change tracker would alter what is being enumerated. Every Added entry in the
            // context is detached, including ones from other callers, while modified entries are
            // left as they are.
            foreach (var entry in context.ChangeTracker.Entries().Where(e => e.State == System.Data.Entity.EntityState.Added).ToList())
            {
                entry.State = System.Data.Entity.EntityState.Detached;
            }
        }

        /// <summary>
        /// This method is used to import multiple patient details from dcm from patient repository 
        /// </summary>
        /// <param name="PatientInfo"></param>
        /// <returns></returns>
        public List<PatientDetails> ImportPatientDetails(List<PatientDetails> PatientInfo)
        {

            try
            {
                // A null or empty list is returned as it came in. Each patient is handled in its
                // own transaction, so one failure does not stop the others.
                if (PatientInfo != null && PatientInfo.Count > 0)
                {
                    foreach (PatientDetails patient in PatientInfo)
                    {
                        var PatientTableMRN = this.context.Patients.Where(p => p.MRN == patient.MRN).FirstOrDefault();
                        // A patient whose MRN already exists is skipped and keeps whatever
                        // PatientID the caller set.
                        if (PatientTableMRN == null)
                        {
                            try
                            {
                                using (var transaction = new TransactionScope())
                                {
                                    // Unlike Add, parent name, salutation, birth weight and the
                                    // local MRN id are not copied, and the patient row is marked
                                    // IsImported.
                                    PersonalDetails personalDetails = new PersonalDetails();
                                    personalDetails.FirstName = patient.FirstName;
                                    personalDetails.LastName = patient.LastName;
                                    personalDetails.Gender = patient.Gender;
                                    personalDetails.DateOfBirth = patient.DateOfBirth;
                                    personalDetails.Age = patient.Age;
                                    personalDetails.DateCreated = DateTime.Now;
                                    personalDetails.DateUpdated = DateTime.Now;
                                    context.PersonalDetails.Add(personalDetails);
                                    ContactDetails contactDetails = new ContactDetails();
                                    contactDetails.Email = patient.Email;
                                    contactDetails.Phone = patient.Phone;
                                    contactDetails.AddressLine1 = patient.AddressLine1;
                                    contactDetails.AddressLine2 = patient.AddressLine2;
                                    contactDetails.City = patient.City;
                                    contactDetails.State = patient.State;
                                    contactDetails.Country = patient.Country;
                                    contactDetails.Zip = patient.Zip;
                                    contactDetails.DateCreated = DateTime.Now;
                                    contactDetails.DateUpdated = DateTime.Now;
                                    context.ContactDetails.Add(contactDetails);
                                    Patient p = new Patient();
                                    p.DateCreated = DateTime.Now;
                                    p.DateUpdated = DateTime.Now;
                                    p.MRN = patient.MRN;
                                    p.Active = true;
                                    p.IsImported = true;
                                    context.Patients.Add(p);
                                    personalDetails.PatientIDPF = p;
                                    contactDetails.PatientIDFK = p;
                                    // This first save is needed because the visit below is linked
                                    // by the PatientID value, not by a navigation property, and
                                    // that value exists only after the insert.
                                    context.SaveChanges();
                                    PatientVisit patientVisit = new PatientVisit();
                                    patientVisit.VisitDate = DateTime.Now;
                                    patientVisit.PatientID = p.PatientID;
                                    // Each imported patient gets one new visit dated now, with its
                                    // folder from ImageUtil.CreateVisitPath.
                                    patientVisit.VisitLocation = ImageUtil.CreateVisitPath();
                                    patientVisit.DateCreated = DateTime.Now;
                                    patientVisit.DateUpdated = DateTime.Now;
                                    patientVisit.Active = true;
                                    patientVisit.IsImported = true;
                                    patientVisit.CurrentWeight = patient.CurrentWeight;
                                    patientVisit.POG = patient.POG;
                                    patientVisit.PMA = patient.PMA;
                                    patientVisit.Complaint = patient.Notes;
                                    patientVisit.ReferredDoctor = patient.ReferredDoctor;
                                    patientVisit.ReadingDoctor = patient.ReadingDoctor;
                                    patientVisit.Pathology = patient.Pathology;
                                    patientVisit.Classification = patient.Classification;
                                    patientVisit.Operator = patient.Operator;
                                    patientVisit.Location = patient.Location;
                                    context.PatientVisits.Add(patientVisit);
                                    // Both saves run inside the same scope, so a failure here also
                                    // rolls back the patient, personal and contact rows inserted
                                    // above.
                                    context.SaveChanges();
                                    transaction.Complete();
                                    // Only patients that were created get PatientID filled in, so
                                    // the returned list shows which ones were imported.
                                    patient.PatientID = p.PatientID;
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.LogError("Error while importing patient " + patient.MRN, ex);
                                // Unsaved entities of the failed patient are dropped so that the
                                // next patient's SaveChanges does not try to insert them again.
                                DetachAddedEntries();
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.LogError("Error while fetching  importing patient details", ex);
            }
            return PatientInfo;
        }

        /// <summary>
        /// This method is used to get timer status  for  a particular active patient id 
        /// while capturing (1-clock is running,2-clock is stopped)
        /// </summary>
        /// <param name="PatientID"></param>
        /// <returns></returns>
        public int GetVisitTimerStatusForPatient(int PatientID)
        {
            try
            {
                this.context.Configuration.UseDatabaseNullSemantics = true;
                // Fetches only the status column of each of the patient's visits. A null status
                // becomes 0 through GetValueOrDefault before it is compared.
                var TimerVisitStatus = context.PatientVisits.Where(v => v.PatientID == PatientID).Select(v => new PatientVisitDetails
                {
                    TimerStatus = v.TimerStatus
                }).ToList();
                foreach (var t in TimerVisitStatus)
                {
                    if (t.TimerStatus.GetValueOrDefault() == (int)TimerState.RUNNING)
                    {
                        // Returns the RUNNING value as soon as any visit is running. Otherwise,
                        // and also when the query fails, -1 is returned, so the caller cannot tell
                        // these cases apart.
                        return t.TimerStatus.Value;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error while fetching the timer status", e);
            }
            return -1;
        }

        /// <summary>
        /// This method is used to get timer status  for  a particular patient id if timer status is there for the  visit 
        /// while capturing (1-clock is running,2-clock is stopped)
        /// </summary>
        /// <param name="PatientID"></param>
        /// <returns></returns>
        public int GetActiveTimerVisitIdForPatientDeleting(int PatientID)
        {
            try
            {
                // Loads the status and id of each visit so that the visit whose timer is running
                // can be returned.
                var TimerVisitStatus = context.PatientVisits.Where(v => v.PatientID == PatientID).Select(v => new PatientVisitDetails
                {
                    TimerStatus = v.TimerStatus,
                    VisitID = v.VisitID
                }).ToList();
                foreach (var t in TimerVisitStatus)
                {
                    if (t.TimerStatus.GetValueOrDefault() == (int)TimerState.RUNNING)
                    {
                        // Returns the first running visit in query order. 0 means that no visit is
                        // running or that the query failed.
                        return t.VisitID;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error while fetching the timer status for patient deletion", e);
            }
            return 0;
        }
        /// <summary>
        /// This method is used to get the deleted patient  from patient table
        /// </summary>
        /// <returns></returns>
        List<PatientDetails> IPatientRepository.GetDeletedPatients()
        {
            // Explicit interface implementation, so it can only be called through
            // IPatientRepository. Each returned item holds only PatientID, taken from patients
            // whose Active is false.
            return (context.Patients.Where(p => p.Active == false).Select(p => new PatientDetails
            {
                PatientID = p.PatientID
            })).ToList();
        }
    }
}
