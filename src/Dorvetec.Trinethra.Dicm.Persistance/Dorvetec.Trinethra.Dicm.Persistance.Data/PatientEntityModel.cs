/*
 * Links a field value and its custom field id to a patient and a case. The patient and case are
 * also identified by offline ids, and fieldName and patientId are typed as object.
 */
namespace Dorvetec.Trinethra.Dicm.Persistance.Data
{
    public class PatientEntityModel
    {
        public  object fieldName { get; set; }
        public  string fieldValue { get; set; }
        public  string customFieldId { get; set; }

        public  object patientId { get; set; }
        public  string caseId { get; set; }

        public  string patientOfflineId { get; set; }
        public  string caseOfflineId { get; set; }
    }
}
