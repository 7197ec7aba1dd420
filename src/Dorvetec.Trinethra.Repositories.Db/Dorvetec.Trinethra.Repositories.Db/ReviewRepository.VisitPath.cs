using System.Collections.Generic;
using System.Linq;
using Dorvetec.Trinethra.Data;

namespace Dorvetec.Trinethra.Repositories.Db
{
    /// <summary>
    /// Images of a visit named by its folder (the OEM review keeps visits by path).
    /// </summary>
    public partial class ReviewRepository
    {
        public List<ImageDetails> GetAllImageDetails(string visitPath)
        {
            var visit = context.PatientVisits.Where(v => v.VisitLocation == visitPath).FirstOrDefault();
            return visit == null ? new List<ImageDetails>() : GetAllImageDetails(visit.VisitID);
        }
    }
}
