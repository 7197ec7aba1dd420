/*
 * An empty view model for the EMR findings section, holding no state.
 */
using Dorvetec.Trinethra.Base;

namespace Dorvetec.Trinethra.VM.ViewModels.EMR
{
    public class Findings : BaseViewModel
    {
        public Findings()
        {
        }
    }
}
