/*
 * Declares read access to the two upload spoolers, DHP and DICOM, each returned as a list of
 * SpoolerModel entries.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Util;

namespace Dorvetec.Trinethra.Repositories
{
    public interface IStatusRepository
    {
        List<SpoolerModel> GetDhpSpoolerDetails();
        List<SpoolerModel> GetDicomSpoolerDetails();
    }
}
