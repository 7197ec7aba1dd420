/*
 * Settings view model that binds a clone of the stored ImagerSettings. EndEdit commits the clone,
 * CancelEdit replaces it with a fresh clone of the stored copy, and the constructor loads and then
 * opens the edit transaction.
 */
using System;
using Dorvetec.Trinethra.Base;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Repositories;
using Dorvetec.Trinethra.Resources;
using Dorvetec.Trinethra.Resources.UiElements;
using Dorvetec.Trinethra.Util;

namespace Dorvetec.Trinethra.VM.ViewModels.Settings
{
    /// <summary>
    /// Imaging settings tab: image format, preview time, auto laterality, IR, AI grading; saved under "imaging".
    /// </summary>
    public class Imaging : BaseViewModel
    {
        private readonly ISettingsRepository repo;
        private ImagerSettings imagerSettings;
        private ImagerSettings savedSettings;

        public Imaging()
        {
            repo = Resolver.Resolve<ISettingsRepository>();
            LoadSettings();
            BeginEdit();
        }

        /// <summary>
        /// Gets or sets the imaging settings being edited
        /// </summary>
        public ImagerSettings ImagerSettings
        {
            get { return imagerSettings; }
            set
            {
                imagerSettings = value;
                OnPropertyChanged("ImagerSettings");
            }
        }

        private void LoadSettings()
        {
            try
            {
                // If the repository returns null, default settings are used, so the view has an
                // object to bind after a load that does not throw.
                savedSettings = repo.GetImagingSettings() ?? new ImagerSettings();
                ImagerSettings = savedSettings.Clone();
            }
            catch (Exception ex)
            {
                Logger.LogError("Error loading imaging settings", ex);
            }
        }

        public override void BeginEdit()
        {
            InTransaction = true;
        }

        public override void EndEdit()
        {
            try
            {
                // A negative result counts as a failure: the stored copy is kept and no alert is
                // shown, but the transaction still closes below.
                if (repo.UpdateSettings(ImagerSettings, "imaging") >= 0)
                {
                    savedSettings = ImagerSettings.Clone();
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("DATA_SAVED"), string.Empty);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error saving imaging settings", ex);
            }
            InTransaction = false;
        }

        public override void CancelEdit()
        {
            // Unsaved edits are discarded by binding a new clone; the view only ever receives
            // clones, never the stored copy itself.
            ImagerSettings = savedSettings.Clone();
            InTransaction = false;
        }
    }
}
