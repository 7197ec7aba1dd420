using System.Collections.Generic;
using Dorvetec.Trinethra.Data;

namespace Dorvetec.Trinethra.Repositories.Db
{
    public partial class VisitRepository
    {
        /// <summary>
        /// Visits of a patient with their image and report counts, as the patient repository reads them.
        /// </summary>
        public List<StudyVisitModel> GetPatientVisitsByPatientID(int patientID)
        {
            return new PatientRepository().GetPatientVisitsByPatientID(patientID);
        }
    }
}
