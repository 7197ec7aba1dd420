/*
 * Edits a clone of the last stored EmailSettings and keeps the stored copy aside. EndEdit writes
 * the clone and then refreshes the stored copy, while CancelEdit binds a new clone of the stored
 * copy. Sender addresses take a separate path that ignores this edit cycle: RegisterEmail stores
 * each one through the report repository at once and then reloads the list. The constructor loads
 * before calling BeginEdit, so the view opens with a transaction already running.
 */
using System;
using System.Collections.Generic;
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
    /// E-mail settings tab: provider, patient mail subject and body (saved under "email"), and the sender
    /// addresses registered for report e-mails.
    /// </summary>
    public class Email : BaseViewModel
    {
        private readonly ISettingsRepository repo;
        private readonly IReportRepository reportRepo;
        private EmailSettings emailSettings;
        /// <summary>
        /// Last copy known to be stored, and the source of every clone made on load and cancel; a
        /// save refreshes it only if the repository call does not throw.
        /// </summary>
        private EmailSettings savedSettings;
        private List<string> registeredEmails;
        private RegisteredEmail newEmail = new RegisteredEmail();

        public Email()
        {
            repo = Resolver.Resolve<ISettingsRepository>();
            reportRepo = Resolver.Resolve<IReportRepository>();
            RegisterEmailCommand = new RelayCommand(RegisterEmail);
            LoadSettings();
            BeginEdit();
        }

        public RelayCommand RegisterEmailCommand { get; private set; }

        /// <summary>
        /// Gets or sets the e-mail settings being edited
        /// </summary>
        public EmailSettings EmailSettings
        {
            get { return emailSettings; }
            set
            {
                emailSettings = value;
                OnPropertyChanged("EmailSettings");
            }
        }

        /// <summary>
        /// Gets the registered sender addresses
        /// </summary>
        public List<string> RegisteredEmails
        {
            get { return registeredEmails; }
            // List<string> raises no change events, so the list is replaced as a whole through
            // this setter to refresh the binding.
            private set
            {
                registeredEmails = value;
                OnPropertyChanged("RegisteredEmails");
            }
        }

        /// <summary>
        /// Gets or sets the sender address to register (address, app password, SMTP server)
        /// </summary>
        public RegisteredEmail NewEmail
        {
            get { return newEmail; }
            set
            {
                newEmail = value;
                OnPropertyChanged("NewEmail");
            }
        }

        private void LoadSettings()
        {
            try
            {
                // If the repository returns null, default settings are used, so the view still has
                // an object to bind to.
                savedSettings = repo.GetEmailSettings() ?? new EmailSettings();
                EmailSettings = savedSettings.Clone();
                RegisteredEmails = reportRepo.GetRegisteredEmails();
            }
            catch (Exception ex)
            {
                // The failure is logged and not rethrown, so construction completes; any property
                // not yet assigned stays null.
                Logger.LogError("Error loading email settings", ex);
            }
        }

        private void RegisterEmail()
        {
            try
            {
                // The address must contain a non-space character, while the password only has to
                // be non-empty, so a password made only of spaces passes.
                if (string.IsNullOrWhiteSpace(NewEmail.EmailAddress) || string.IsNullOrEmpty(NewEmail.AppPassword))
                {
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("ALERT"), Localizer.GetText("MANDITORY"), string.Empty);
                    return;
                }
                reportRepo.AddUpdateEmailAddress(NewEmail);
                // The list is reloaded from the repository rather than added to locally, so it
                // shows what was stored, whatever the repository does with a repeated address.
                RegisteredEmails = reportRepo.GetRegisteredEmails();
                NewEmail = new RegisteredEmail();
                DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("DATA_SAVED"), string.Empty);
            }
            catch (Exception ex)
            {
                Logger.LogError("Error registering email", ex);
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
                repo.UpdateSettings(EmailSettings, "email");
                savedSettings = EmailSettings.Clone();
                DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("DATA_SAVED"), string.Empty);
            }
            catch (Exception ex)
            {
                Logger.LogError("Error saving email settings", ex);
            }
            // This runs after both success and failure, so a failed save still closes the
            // transaction.
            InTransaction = false;
        }

        public override void CancelEdit()
        {
            EmailSettings = savedSettings.Clone();
            InTransaction = false;
        }
    }
}
