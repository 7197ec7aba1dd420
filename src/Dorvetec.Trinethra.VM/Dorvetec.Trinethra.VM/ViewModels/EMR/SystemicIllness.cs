/*
 * Adds no members to DetailsBaseVM; construction only runs the base constructor.
 */
using Dorvetec.Trinethra.Base;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Resources;

namespace Dorvetec.Trinethra.VM.ViewModels.EMR
{
    public class SystemicIllness : DetailsBaseVM
    {
        public SystemicIllness() :base()
        {           
        }

    }
}
