/*
 * Declares an enum with three members: MWL, STORAGE and PRINT.
 */
using Dorvetec.Trinethra.DICM.Data;
using Dorvetec.Trinethra.DICM.Repository;
using System.ComponentModel.Design;

namespace Dorvetec.Trinethra.DICM
{
    public enum SCUs { MWL, STORAGE, PRINT }
}
