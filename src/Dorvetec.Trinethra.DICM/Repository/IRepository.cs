/*
 * Declares a repository contract that reads and saves a patient and returns a service-class entry
 * for a given type, reporting each save as Success, Failure or Unknown.
 */
using Dorvetec.Trinethra.DICM.Data;

namespace Dorvetec.Trinethra.DICM.Repository
{
    public enum RepoStatus { Success, Failure, Unknown }
    public enum ServicClassType { Storage, MWL, Print, Modality }
    public interface IRepository
    {
        Patient GetPatientInfo();
        RepoStatus SavePatientIfo(Patient p);
        DicmServiceClass GetSetver(ServicClassType server);
    }
}
