using System;
using System.Configuration;
using System.ServiceProcess;
using System.Timers;
using Dorvetec.Trinethra.DhpConnect;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Spooler;
using log4net.Config;

namespace Dorvetec.Trinethra.SpoolerService
{
    /// <summary>
    /// The spooler service the ping service watches: on its timer it sends the queued DICOM files to PACS, then syncs
    /// the visits with the DHP server and purges what that server is done with.
    /// </summary>
    public class SpoolerService : ServiceBase
    {
        private Timer timer_Spooler;

        public SpoolerService()
        {
            ServiceName = "SpoolerService_VantagePlusDigital";
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                XmlConfigurator.Configure();
                // Interval in milliseconds. A missing or unparsable SpoolerInterval, or one not
                // above zero, throws here and the service fails to start.
                timer_Spooler = new Timer(double.Parse(ConfigurationManager.AppSettings["SpoolerInterval"]));
                // One-shot timer: the elapsed handler restarts it, so two runs never overlap
                // however long one takes.
                timer_Spooler.AutoReset = false;
                timer_Spooler.Elapsed += timer_Spooler_Elapsed;
                timer_Spooler.Start();
                Logger.LogInfo("spooler service started");
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while starting the spooler service", ex);
                // Rethrown so the service fails to start instead of running without a timer.
                throw;
            }
        }

        private void timer_Spooler_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // An exception in any step skips the steps after it until the next run.
                new PacsInteractor().SendToPacs();
                DhpDataSync.LoadDataSync();
                DhpDataSync.PurgeData();
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while running the spooler", ex);
            }
            finally
            {
                // The next run starts when this one has ended.
                timer_Spooler.Start();
            }
        }
    }
}
