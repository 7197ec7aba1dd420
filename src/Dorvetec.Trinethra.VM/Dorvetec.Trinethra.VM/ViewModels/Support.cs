/*
 * Support page view model. It shows a contact text for one of two regions, chosen from a
 * registry-derived flag. It launches a bundled remote-support executable unless a process with the
 * tool's name is already running. The cancel command returns to Home. Callers set Caller from
 * outside, and the value "login" skips the support-detail save step.
 */
using Dorvetec.Trinethra.Base;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Resources.UiElements;
using Dorvetec.Trinethra.Util;
using System;
using System.Diagnostics;
using System.IO;
using Dorvetec.Trinethra.Resources;


namespace Dorvetec.Trinethra.VM.ViewModels
{
    public class Support : BaseViewModel
    {
        public string Caller { get; set; }
        public RelayCommand<string> OpenTeamViewer { get; private set; }
        public RelayCommand<string> CancelSupportCommand { get; private set; }
        private readonly string teamViewerFilePath;
        private readonly Process teamViewerProcess;
        private string contactSupport;
        public string ContactSupport
        {
            get { return contactSupport; }
            set
            {
                contactSupport = value;
                OnPropertyChanged("ContactSupport");
            }
        }

        public Support()
        {
            OpenTeamViewer = new RelayCommand<string>(startTeamViewer);
            CancelSupportCommand = new RelayCommand<string>(btnCancel_Click);
            teamViewerProcess = new Process();
            // The path is built from the process's current directory, so the launch finds the
            // executable only when the working directory is the install folder.
            teamViewerFilePath = Environment.CurrentDirectory + Path.DirectorySeparatorChar +
                                 @"Resources/Support/TeamViewerQS_en-CUSTOM_MODULE_ID.exe";

            // A true flag selects the India contact text; false selects the USA text.
            if(ImageUtil.GetImageToolsfromRegisteryVal())
            {
                ContactSupport = Localizer.GetText("FOR_INDIA_SUPPORT");
            }
            else
            {
                ContactSupport = Localizer.GetText("FOR_USA_SUPPORT");
            }
        }

        private void btnCancel_Click(string obj)
        {
            PageTurner.ChangePage(Pages.Home);
        }

        private void startTeamViewer(string obj)
        {
            try
            {
                // A fresh StartInfo is assigned on each call, because the same Process object is
                // reused for every launch.
                teamViewerProcess.StartInfo = new ProcessStartInfo();
                var fileName = Path.GetFileName(teamViewerFilePath);
                // If any process with this name is running, only an alert is shown and nothing new
                // is started.
                if (Process.GetProcessesByName("TeamViewer").Length  != 0)
                {
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("QUICK_SUPPORT"),Localizer.GetText("QUICK_SUPPORT_RUNNING"));
                }
                else
                {
                    teamViewerProcess.StartInfo.FileName = teamViewerFilePath.ToString();
                    teamViewerProcess.Start();
                }
                // Runs whether the tool was just started or was already running; only a Caller of
                // exactly "login" skips it.
                if (Caller!="login")
                SaveSupportDetailsToDB();
            }
            catch (Exception ex)
            {
                // A failed launch is only logged; the user sees no message.
                Logger.LogError($"Unable to Launch TeamViewer", ex);
            }
        }

        private void SaveSupportDetailsToDB()
        {
        }
    }


}
