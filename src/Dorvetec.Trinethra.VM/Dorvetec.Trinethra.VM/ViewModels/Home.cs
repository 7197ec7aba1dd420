/*
 * Home page view model. It turns string commands from the view into page changes through
 * PageTurner and resets the page stack so that Home is its only entry. It shows the tutorials
 * entry only for one product code. On OEM installs the constructor starts a background worker that
 * polls ApplicationData.IsPlayerOpen, raising CurrentProgress in steps of 25 while the player is
 * open and launching a restart batch file after a long run of closed polls. When the worker
 * finishes with the player open, or when UpdateStatus receives the code 111, the live filming page
 * opens.
 */
using Dorvetec.Trinethra.Base;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Resources;
using Dorvetec.Trinethra.Resources.UiElements;
using Dorvetec.Trinethra.Util;
using System.ComponentModel;
using System.Diagnostics;

namespace Dorvetec.Trinethra.VM.ViewModels
{
    public class Home : BaseViewModel
    {
        public RelayCommand<string> RedirectCommand { get; private set; }
        private bool _tutorialsVisibility;
        public bool TutorialsVisibility
        {
            get { return _tutorialsVisibility; }
            set
            {
                _tutorialsVisibility = value;
                OnPropertyChanged("TutorialsVisibility");
            }
        }
        public Home()
        {
            RedirectCommand = new RelayCommand<string>(cmd => { RedirectToPage(cmd); });
            // Clearing and then inserting at index 0 leaves Home as the only entry on the page
            // stack.
            PageTurner.PageStack.Clear();
            PageTurner.PageStack.Insert(0, Pages.Home);
            // True only when the product code is exactly "SL"; any other code, including null,
            // hides tutorials.
            TutorialsVisibility = (ApplicationData.ProductCode == "SL") ? true : false;

            if (ApplicationData.IsOem)
            {
                // The worker and its handlers are set up only on OEM installs, so on other
                // installs worker stays null and none of the handlers below run.
                worker = new BackgroundWorker();
                worker.DoWork += new DoWorkEventHandler(DoWork);
                worker.ProgressChanged += new ProgressChangedEventHandler(ProgressChanged);
                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted);
                // This flag must be set before RunWorkerAsync, because
                // BackgroundWorker.ReportProgress throws when it is false and DoWork calls
                // ReportProgress on every pass.
                worker.WorkerReportsProgress = true;
                worker.WorkerSupportsCancellation = true;
                worker.RunWorkerAsync();

                // Set after the worker has started; DoWork also writes Status on each pass, so
                // this text can be replaced right away.
                Status = Localizer.GetText("LOADING");
            }

        }
        private RelayCommand startLive;

        public string Status
        {
            get
            {
                return status;
            }
            set
            {
                status = value;
                OnPropertyChanged("Status");
            }
        }
        public int CurrentProgress
        {
            get
            {
                return progress;
            }
            set
            {
                progress = value;
                OnPropertyChanged("CurrentProgress");
            }
        }
        /// <summary>
        /// A command string that matches no case, or null, does nothing; the "tutorials" case shows
        /// a notice instead of changing page.
        /// </summary>
        private void RedirectToPage(string cmd)
        {
            switch (cmd)
            {
                case "edit":
                    PageTurner.ChangePage(Pages.PatientDemographics);
                    break;
                case "patientlist":
                    PageTurner.ChangePage(Pages.PatientList);
                    break;
                case "settings":
                    PageTurner.ChangePage(Pages.Settings);
                    break;
                case "support":
                    PageTurner.ChangePage(Pages.Support);
                    break;              
                case "networkstatus":
                    PageTurner.ChangePage(Pages.NetworkStatus);
                    break;
                case "tutorials":
                    DesktopAlertHelper.ShowRadInfoWindow("Pellavel Application", "Tutorials feature is work in progress");
                    break;
            }
        }
        #region Event
        /// <summary>
        /// This runs once DoWork returns, and it navigates only if the player is still reported
        /// open at that moment.
        /// </summary>
        private void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (ApplicationData.IsPlayerOpen)
            {
                GoLive();
            }
        }

        private void ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            CurrentProgress = e.ProgressPercentage;
        }

        /// <summary>
        /// Trace with the player open from the start: the reported values are 0, 25, 50 and 75, and
        /// progress reaches 100 after four passes. While the player is closed, each pass adds one
        /// to playerNotWorkingTime instead, so the wait is counted in loop passes, not in time
        /// units.
        /// </summary>
        private void DoWork(object sender, DoWorkEventArgs e)
        {
            const int maxWaitedTime = 2500000;
            int playerNotWorkingTime = 0;
            // If progress already reached 100, it is reset to 0 and the result is marked
            // cancelled; because progress is now 0, the loop below still runs.
            if (CurrentProgress >= 100)
            {
                CurrentProgress = 0;
                e.Cancel = true;
            }
            while (CurrentProgress < 100)
            {
                // The value reported is the one from before this pass's increment, so 100 itself
                // is never sent through ProgressChanged.
                worker.ReportProgress(CurrentProgress);
                if (ApplicationData.IsPlayerOpen)
                {
                    CurrentProgress += 25;
                }
                else
                {
                    playerNotWorkingTime++;
                    // After more than 2,500,000 passes with the player closed, the restart batch
                    // file is started and the counter goes back to 0. An open-player pass does not
                    // reset the counter.
                    if (playerNotWorkingTime > maxWaitedTime)
                    {
                        Trace.WriteLine(playerNotWorkingTime);
                        string windowsRestartMachinebat = @"C:\Extract\ClassicHD\restartMachine.bat";
                        Process proc = new Process
                        {
                            StartInfo =
                        {
                    Verb = "runas",
                    UseShellExecute = false,
                    FileName = windowsRestartMachinebat
                }
        };

                        proc.Start();
                        playerNotWorkingTime = 0;
                    }

                }
                const string errorMessage = "No error";
                // errorMessage is the constant "No error", so Status shows the localized LOADING
                // text when the localized NO_ERROR text equals that constant, and shows "No error"
                // otherwise.
                Status = errorMessage == Localizer.GetText("NO_ERROR") ? Localizer.GetText("LOADING") : (errorMessage);
            }
        }
        #endregion
        /// <summary>
        /// Does nothing outside OEM mode. Otherwise, every call overwrites IsPlayerOpen, setting it
        /// true only for 111, and 111 also opens the live page at once.
        /// </summary>
        public override void UpdateStatus(int res)
        {
            if (!ApplicationData.IsOem)
            {
                return;
            }
            ApplicationData.IsPlayerOpen = res == 111 ? true : false;
            if (res == 111)
            {
                GoLive();
            }
        }
        /// <summary>
        /// The command is created on first read and the same instance is reused afterwards.
        /// </summary>
        public RelayCommand StartLive => startLive ?? (startLive = new RelayCommand(() => { GoLive(); }));
        #region Variables
        private readonly BackgroundWorker worker;
        string status;
        bool isPlayerOpen;
        int progress;
        /// <summary>
        /// Passes this page's Data object on to the live filming page.
        /// </summary>
        private void GoLive()
        {
            PageTurner.ChangePage(Pages.LiveFilming, Data);
        }
        #endregion
    }
}
