/*
 * Empty view model for report presets; it adds nothing to BaseViewModel.
 */
using Dorvetec.Trinethra.Base;

namespace Dorvetec.Trinethra.VM.ViewModels.Reports
{
    public class PresetVm : BaseViewModel
    {
        public PresetVm()
        {
        }
    }
}
