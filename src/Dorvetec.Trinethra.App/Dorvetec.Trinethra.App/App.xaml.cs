/*
 * Starts the WPF application: configures log4net and the thread culture, claims a named mutex so
 * only one instance runs, then shows a splash screen whose progress bar is stepped while startup
 * proceeds. The order matters: CheckInstance leaves myMutex null when another instance already
 * holds the name, and OnStartup returns before any window is built. The main window gets an
 * ApplicationManager data context only after launcher initialization succeeds. Unhandled
 * dispatcher exceptions are logged and swallowed for the whole run.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Animation;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Resources;
using Dorvetec.Trinethra.Resources.UiElements;
using Dorvetec.Trinethra.UI.Views;
using SplashScreen = Dorvetec.Trinethra.UI.Views.SplashScreen;
using Dorvetec.Trinethra.VM.ViewModels;
using log4net;
using log4net.Config;

namespace Dorvetec.Trinethra.App
{
    
    public partial class App : Application
    {
        
        
        /// <summary>
        /// Held in a static field for the life of the process so the named mutex stays owned; null
        /// signals that another instance already owns it.
        /// </summary>
        private static Mutex myMutex;

       
        
        private const int ERROR = -1;

       
        
        private const int SUCCESS = 0;

       
        
        private const int NO_SUCCESS = 1;

        
        
        /// <summary>
        /// Shared with the static ProgressBarStatus, so it must be assigned before that method is
        /// first called.
        /// </summary>
        private static SplashScreen splash;


        
        
        private Process[] runningProcessByName;

       
        
        private App()
        {
            AppDomain currentDomain = AppDomain.CurrentDomain;
            Application.Current.DispatcherUnhandledException += this.OnDispatcherUnhandledException;
        }

        private void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled keeps the dispatcher running, so the application
            // continues after the error is logged.
            e.Handled = true;
            Logger.LogError("Application error", e.Exception);
        }

       
        
        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                XmlConfigurator.Configure();
                SetAppCulture();
                CheckInstance();
                if (myMutex == null)
                    return;
                // Lowers the default frame rate of every WPF timeline to 10 per second. Metadata
                // can be overridden only once per type, so this runs a single time, before the
                // splash window exists.
                Timeline.DesiredFrameRateProperty.OverrideMetadata(typeof(Timeline), new FrameworkPropertyMetadata
                {
                    DefaultValue = 10
                });
                Localizer.SetStyle();
                splash = new SplashScreen();
                splash.SourceInitialized += delegate(object s, EventArgs ez)
                {
                    splash.WindowState = System.Windows.WindowState.Minimized;
                };
                splash.Show();
                splash.WindowState = System.Windows.WindowState.Normal;
                splash.AppProgressBar.Value = 0.0;
                ProgressBarStatus(0, 20, Localizer.GetText("LOADING_RESOURCES"));
                ProgressBarStatus(20, 50, Localizer.GetText("CHECK_LICENCE"));
                // Only when this returns true is the main window shown and the splash closed;
                // otherwise the splash stays open.
                if (AppLauncher.Initialize("VantagePlusDigital"))
                {
                    ProgressBarStatus(50, 80, "Initializing Kinexis");
                    MainWindow aWindow = new MainWindow();
                    aWindow.DataContext = new ApplicationManager();
                    MainWindow = aWindow;
                    MainWindow.Show();
                    splash.Close();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("error loading application", ex);
                Shutdown(ERROR);
            }
        }

       
        
        private void SetAppCulture()
        {
            // Clone yields a writable copy, since the current culture may be read-only and its
            // DateTimeFormat could not be replaced otherwise.
            CultureInfo cultureInfo = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
            Localizer.SetLanguage(cultureInfo.Name);
            DateTimeFormatInfo dateTimeFormatInfo = new DateTimeFormatInfo
            {
                ShortDatePattern = "dd-MMM-yyyy",
                ShortTimePattern = "HH:mm",
                DateSeparator = "-"
            };
            cultureInfo.DateTimeFormat = dateTimeFormatInfo;
            Thread.CurrentThread.CurrentCulture = cultureInfo;
            Thread.CurrentThread.CurrentUICulture = cultureInfo;
        }

       
        
        private static void CheckInstance()
        {
            bool createdNew = false;
            // Passing true requests initial ownership; createdNew comes back false when a mutex
            // with this name already exists, meaning another instance is running.
            myMutex = new Mutex(true, "PellavelKinexis_VantagePlusDigital", out createdNew);
            if (!createdNew)
            {
                DesktopAlertHelper.ShowRadInfoWindow(Localizer.GetText("3nethra_ClassicHD"), Localizer.GetText("3nethra_CLASSICHD_APPLICATION_IS_ALREADY_RUNNING"));
                myMutex = null;
                Application.Current.Shutdown();
                return;
            }
        }

       
        
        public static async void ProgressBarStatus(int start, int end, string text)
        {
            for (int i = start; i <= end; i++)
            {
                // ApplicationIdle is below Render priority, so pending layout and rendering run
                // before each update. A call with start 0 and end 20 sets 21 values, 0 through 20.
                splash.AppProgressBar.Dispatcher.Invoke(delegate()
                {
                    splash.AppProgressBar.Value = (double)i;
                    splash.ProgressText.Text = text;
                }, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
            }
            await Task.Delay(500);
        }
    }
}
