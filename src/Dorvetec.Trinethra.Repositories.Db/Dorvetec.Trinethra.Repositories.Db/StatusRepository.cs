/*
 * Reads spooler rows from the database and turns them into SpoolerModel lists: one list of rows
 * whose DorvetecCare status is not 7, and one of rows whose DICOM status is not 7. Both lists skip
 * rows with null Details and put the highest SpoolerID first. Each method opens its own
 * short-lived context and parses the JSON Details into SpoolerImageDetails. On any exception it
 * logs the error and returns an empty list.
 */
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Persistance;
using Dorvetec.Trinethra.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dorvetec.Trinethra.Repositories.Db
{
    public class StatusRepository : IStatusRepository
    {
        TrinethraDbContext context;
        public StatusRepository()
        {
            context = Repository.DataContext;
        }
        public List<SpoolerModel> GetDhpSpoolerDetails()
        {
            try
            {
                using (TrinethraDbContext context = new TrinethraDbContext())
                {
                    List<SpoolerModel> models = new List<SpoolerModel>();
                    // The query runs only when the foreach enumerates it, so that loop has to stay
                    // inside this using block, before the context is disposed.
                    var details = context.Spooler.Where(i => i.DorvetecCare_Status != 7 && i.Details != null).OrderByDescending(i => i.SpoolerID);

                    foreach (var d in details)
                    {
                        // Only the DorvetecCare status is cast and copied here, so DICOM_Status
                        // keeps its default value in these models.
                        var spooler = new SpoolerModel()
                        {
                            SpoolerID = d.SpoolerID,
                            VisitID = d.VisitID,
                            ImageID = d.ImageID,
                            DorvetecCare_Status = (UploadStatusType)d.DorvetecCare_Status,
                            DCMFile_Path = d.DCMFile_Path,
                            Details = Newtonsoft.Json.JsonConvert.DeserializeObject<SpoolerImageDetails>(d.Details)
                        };
                        models.Add(spooler);
                    }
                    return models;
                }
            }
            catch (Exception ex)
            {
                // If one row's Details fails to parse, the rows already built are dropped too, so
                // callers get the same empty list as when no rows match.
                Logger.LogError("Error while getting dhp spooler details", ex);
                return new List<SpoolerModel>();
            }
        }

        public List<SpoolerModel> GetDicomSpoolerDetails()
        {
            try
            {
                using (TrinethraDbContext context = new TrinethraDbContext())
                {
                    List<SpoolerModel> models = new List<SpoolerModel>();
                    // Same query as the DorvetecCare list, but filtered on DICOM_Status.
                    var details = context.Spooler.Where(i => i.DICOM_Status != 7 && i.Details != null).OrderByDescending(i => i.SpoolerID);

                    foreach (var d in details)
                    {
                        // Only DICOM_Status is set, so DorvetecCare_Status keeps its default
                        // value.
                        var spooler = new SpoolerModel()
                        {
                            SpoolerID = d.SpoolerID,
                            VisitID = d.VisitID,
                            ImageID = d.ImageID,
                            DICOM_Status = (UploadStatusType)d.DICOM_Status,
                            DCMFile_Path = d.DCMFile_Path,
                            Details = Newtonsoft.Json.JsonConvert.DeserializeObject<SpoolerImageDetails>(d.Details)
                        };
                        models.Add(spooler);
                    }
                    return models;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while getting dicom spooler details", ex);
                return new List<SpoolerModel>();
            }
        }




    }
}
