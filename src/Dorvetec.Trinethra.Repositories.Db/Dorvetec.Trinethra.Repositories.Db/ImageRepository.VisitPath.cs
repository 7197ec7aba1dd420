using System.Collections.Generic;
using System.Linq;
using Dorvetec.Trinethra.Data;

namespace Dorvetec.Trinethra.Repositories.Db
{
    /// <summary>
    /// Images of a visit named by its folder.
    /// </summary>
    public partial class ImageRepository
    {
        public IEnumerable<ImageDetails> GetAll(string visitPath)
        {
            var visit = context.PatientVisits.Where(v => v.VisitLocation == visitPath).FirstOrDefault();
            return visit == null ? new List<ImageDetails>() : GetAll(visit.VisitID);
        }
    }
}
