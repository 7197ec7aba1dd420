/*
 * Watches two other Windows services, a print spooler service and a SQL Server instance, and
 * restarts either one when it is found stopped. OnStart configures log4net, checks both services
 * once, then starts one repeating timer per service: 100 seconds for the spooler and 50 seconds
 * for SQL Server. For a stopped service, a check kills any process that still has the service's
 * name, sets the interactive bit in the service's registry Type value and starts it. Each step
 * catches and logs its own exceptions, so a failed check is only logged and the next tick tries
 * again.
 */
using log4net;
using log4net.Config;
using log4net.Repository;
using System;
using System.Diagnostics;
using System.Reflection;
using System.ServiceProcess;
using System.Timers;

namespace DeviceConnectPingService
{
    public partial class Service1 : ServiceBase
    {
        /// <summary>
        /// Until XmlConfigurator.Configure runs in OnStart, log4net has no configuration for this
        /// logger.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Elapsed fires on thread-pool threads, so a slow check can overlap the next tick of the
        /// same timer.
        /// </summary>
        private Timer timer_SpoolerStatusCheck;
        private Timer timer_SQLStatusCheck;

        public Service1()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                // Runs first so that the immediate checks below can already log.
                XmlConfigurator.Configure();
                // Checking both services right away restarts a stopped one at service start rather
                // than after the first interval.
                checkSpoolerService_VPD_Status();
                checkSqlService_VPD();

                Log.Info("ping service started");

                // The interval is in milliseconds, so 100000 ms is 100 seconds; AutoReset keeps
                // the timer firing repeatedly instead of once.
                timer_SpoolerStatusCheck = new Timer(100000);
                timer_SpoolerStatusCheck.AutoReset = true;
                timer_SpoolerStatusCheck.Elapsed += timer_SpoolerServiceStatusCheck_Elapsed;
                timer_SpoolerStatusCheck.Start();

                // At 50000 ms, SQL Server is checked twice for every spooler check.
                timer_SQLStatusCheck = new Timer(50000);
                timer_SQLStatusCheck.AutoReset = true;
                timer_SQLStatusCheck.Elapsed += timer_SqlServiceStatusCheck_Elapsed;
                timer_SQLStatusCheck.Start();
            }
            catch (Exception ex)
            {
                // The exception is swallowed, so the service still reports started even if the
                // timers were never created.
                Log.Error("Error while startig of pinf service", ex);
            }
        }

        private void timer_SqlServiceStatusCheck_Elapsed(object sender, ElapsedEventArgs e)
        {
            checkSqlService_VPD();
        }

        private void timer_SpoolerServiceStatusCheck_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            checkSpoolerService_VPD_Status();
        }

        private void checkSpoolerService_VPD_Status()
        {
            try
            {

                // Reading Status throws when the service is not installed; the catch below logs
                // that on every tick.
                using (System.ServiceProcess.ServiceController sc = new System.ServiceProcess.ServiceController("SpoolerService_VantagePlusDigital"))
                {
                    // Only Stopped triggers a restart; StartPending, Paused and other states are
                    // left alone.
                    if (sc.Status == System.ServiceProcess.ServiceControllerStatus.Stopped)
                    {
                        killAndStartSpoolerService_VPD();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error while checking Pellavel spooler service ", ex);
            }
        }

        private void killAndStartSpoolerService_VPD()
        {
            try
            {
                // Looks for processes named like the service, in case one remains although the
                // service reports Stopped.
                Process[] SpoolerServiceProcess = Process.GetProcessesByName("SpoolerService_VantagePlusDigital");
                if (SpoolerServiceProcess.Length != 0)
                {
                    // A start is attempted after each matched process, not once after all of them.
                    foreach (var processExe in SpoolerServiceProcess)
                    {
                        try
                        {
                            // Skips Kill for a process that ended between the lookup and this
                            // check.
                            if (!processExe.HasExited)
                            {
                                processExe.Kill();
                                processExe.WaitForExit();
                                Log.Info("Vantage Plus Digital Spooler service killed successfully");
                            }
                            StartSpooler_VPDService();
                        }
                        catch (Exception ex)
                        {
                            // Only the message is logged, and the loop goes on to the next
                            // process.
                            Log.Error(ex.Message);
                        }
                    }
                }
                else
                {
                    StartSpooler_VPDService();
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error during restart of Pellavel Spooler service, Inner execption: " + ex.InnerException?.Message, ex);
            }
        }

        /// <summary>
        /// Sets the interactive bit in the service's registry Type value, keeping the other bits,
        /// then asks the Service Control Manager to start the service. A missing key or Type value
        /// skips only the flag step.
        /// </summary>
        private void StartSpooler_VPDService()
        {
            try
            {
                using (System.ServiceProcess.ServiceController sc = new System.ServiceProcess.ServiceController("SpoolerService_VantagePlusDigital"))
                using (var service = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\" + "SpoolerService_VantagePlusDigital", true))
                {
                    if (service != null)
                    {
                        if (service.GetValue("Type") != null)
                        {
                            service.SetValue("Type", (int)service.GetValue("Type") | 0x00000100);
                        }
                    }
                    sc.Start();
                    // Start does not wait for the Running state, so this message means only that
                    // the start request was accepted.
                    Log.Info("Vantage Plus Digital spooler service started successfully");
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error during restart of Pellavel Spooler service, Inner execption: " + ex.InnerException?.Message, ex);
            }
        }


        /// <summary>
        /// Same status check as for the spooler, applied to the SQL Server instance's service with
        /// its own kill and start helpers.
        /// </summary>
        private void checkSqlService_VPD()
        {
            try
            {
                using (System.ServiceProcess.ServiceController sc = new System.ServiceProcess.ServiceController("MSSQL$KEELERSQLEXPRESS"))
                {
                    if (sc.Status == System.ServiceProcess.ServiceControllerStatus.Stopped)
                    {
                        killAndStartSqlService_VPD();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error during Pellavel sql server check: ", ex);
            }
        }

        private void killAndStartSqlService_VPD()
        {
            try
            {
                // Uses the same lookup as the spooler path, by the service name.
                Process[] SQLServiceProcess = Process.GetProcessesByName("MSSQL$KEELERSQLEXPRESS");
                if (SQLServiceProcess.Length != 0)
                {
                    foreach (var processExe in SQLServiceProcess)
                    {
                        try
                        {
                            if (!processExe.HasExited)
                            {
                                processExe.Kill();
                                processExe.WaitForExit();
                                Log.Info("Pellavel SQL service killed successfully");
                            }
                            StartSqlService_VPD();
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex.Message);
                        }
                    }
                }
                else
                {
                    StartSqlService_VPD();
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error during restart of Pellavel SQL service, Inner execption: " + ex.InnerException?.Message, ex);
            }
        }

        private void StartSqlService_VPD()
        {
            try
            {
                using (System.ServiceProcess.ServiceController sc = new System.ServiceProcess.ServiceController("MSSQL$KEELERSQLEXPRESS"))
                using (var service = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\" + "MSSQL$KEELERSQLEXPRESS", true))
                {
                    if (service != null)
                    {
                        if (service.GetValue("Type") != null)
                        {
                            // If Type is not a DWORD, the cast throws; the catch below logs it and
                            // the service is not started.
                            service.SetValue("Type", (int)service.GetValue("Type") | 0x00000100);
                        }
                    }
                    sc.Start();
                    Log.Info("Pellavel SQL service started successfully");
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to start Pellavel SQL service: InnerException " + ex.InnerException?.Message, ex);
            }
        }
    }
}
