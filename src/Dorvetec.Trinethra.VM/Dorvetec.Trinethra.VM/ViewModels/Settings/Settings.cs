/*
 * Hosts the settings area: ActiveState holds the page object returned by PageTurner for the chosen
 * section, starting with the tools page. When a section is selected, a page that implements
 * IEditable and reports unsaved changes is first saved or reverted according to the user's answer,
 * then the new page is swapped in. The edit methods and InTransaction are forwarded to whatever
 * page is active, which must implement IEditable for those calls to work.
 */
using Dorvetec.Trinethra.Base;
using Dorvetec.Trinethra.Resources;
using Dorvetec.Trinethra.Resources.UiElements;
using System.Windows;
using System.Windows.Input;

namespace Dorvetec.Trinethra.VM.ViewModels.Settings
{
    /// <summary>
    /// Basic settings view model
    /// </summary>
    public class Settings : BaseViewModel
    {
        private object _activeState;

        /// <summary>
        /// Gets or sets settings selection command
        /// </summary>
        public RelayCommand<string> SettingsSelectionCommand { get; private set; }

        /// <summary>
        /// Gets or sets active state
        /// </summary>
        public object ActiveState
        {
            get { return _activeState; }
            set
            {
                // Uses reference equality, so selecting the section already shown raises no change
                // notification.
                if (_activeState == value)
                    return;

                _activeState = value;
                OnPropertyChanged("ActiveState");
            }
        }

        /// <summary>
        /// Starts as "tools" to match the page set in the constructor.
        /// </summary>
        private string _currentSetting = "tools";

        /// <summary>
        /// Gets or sets current setting
        /// </summary>
        public string CurrentSetting
        {
            get => _currentSetting;
            set
            {
                if (_currentSetting == value)
                    return;

                _currentSetting = value;
                OnPropertyChanged("CurrentSetting");
            }
        }

        public Settings()
        {
            ActiveState = PageTurner.GetPage(Pages.SettingsTools);
            SettingsSelectionCommand = new RelayCommand<string>(SelectSettings);
        }

        /// <summary>
        /// Fires on selecting setting
        /// </summary>
        /// <param name="setting">setting selected</param>
        private void SelectSettings(string setting)
        {
            // Only pages implementing IEditable are asked about unsaved changes. OK saves and No
            // or Cancel reverts; any other dialog result does neither, and the screen switches
            // anyway.
            if (ActiveState is IEditable editable && editable.InTransaction)
            {
                int result = DesktopAlertHelper.ShowRadConfirmWindow(Localizer.GetText("DIALOG_UNSAVEDDATA"), Localizer.GetText("SAVE_CONTINUE"), Localizer.GetText("DONT_SAVE"));

                if (result == (int)CustomDialogResult.OkOrYes)
                {
                    (ActiveState as IEditable).EndEdit();
                }
                else if (result == (int)CustomDialogResult.NoOrCancel)
                {
                    (ActiveState as IEditable).CancelEdit();
                }
            }
            // An unknown setting name leaves the current page in place, but CurrentSetting is
            // still updated to that name.
            SwitchScreen(setting);
            CurrentSetting = setting;
        }

        ///<summary>
        /// Shows screen based on selection
        /// </summary>
        /// <param name="setting">selected setting</param>
        private void SwitchScreen(string setting)
        {
            // The wait cursor covers only the page lookup, which runs synchronously, and is reset
            // to the arrow after the switch.
            Mouse.OverrideCursor = Cursors.Wait;
            switch (setting)
            {
                case "tools":
                    ActiveState = PageTurner.GetPage(Pages.SettingsTools);
                    break;

                case "networkconfigurations":
                    ActiveState = PageTurner.GetPage(Pages.NetworkConfigurations);
                    break;

                case "reportsetting":
                    ActiveState = PageTurner.GetPage(Pages.ReportSettings);
                    break;

                case "email":
                    ActiveState = PageTurner.GetPage(Pages.EmailSettings);
                    break;

                case "imaging":
                    ActiveState = PageTurner.GetPage(Pages.ImagingSettings);
                    break;

                case "about":
                    ActiveState = PageTurner.GetPage(Pages.About);
                    break;

                case "advanced":
                    ActiveState = PageTurner.GetPage(Pages.AdvancedSettings);
                    break;

                case "emailbox":
                    ActiveState = PageTurner.GetPage(Pages.EmailBox);
                    break;

                case "service":
                    ActiveState = PageTurner.GetPage(Pages.DepartmentSettings);
                    break;
            }
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Begin edit of active state
        /// </summary>
        public override void BeginEdit()
        {
            ((IEditable)ActiveState).BeginEdit();
        }

        /// <summary>
        /// End edit of active state
        /// </summary>
        public override void EndEdit()
        {
            ((IEditable)ActiveState).EndEdit();
            // Forwarded to the active page through the InTransaction property below.
            InTransaction = false;
        }

        /// <summary>
        /// Cancel edit of active state
        /// </summary>
        public override void CancelEdit()
        {
            ((IEditable)ActiveState).CancelEdit();
        }

        /// <summary>
        /// Gets or sets whether in transaction or not
        /// </summary>
        public override bool InTransaction { get => ((IEditable)ActiveState).InTransaction; set => ((IEditable)ActiveState).InTransaction = value; }
    }
}
