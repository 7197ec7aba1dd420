/*
 * Starts the ping service executable under mono-service with a lock file of its own, polls the
 * service's log until the start message appears, then checks that both service checks logged their
 * errors. The finally block reads the process id that mono-service wrote into the lock file and
 * kills that process. ReadShared opens a log with ReadWrite sharing so it can be read while the
 * running service still has it open for writing; the spooler tests use it too.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Trinethra.Tests.PingService
{
    public class PingServiceTests
    {
        [Fact]
        public void ServiceStartsUnderMonoServiceAndChecksBothServices()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            string log = Path.Combine(folder, "Logs", "PingService.log");
            string lockFile = Path.Combine(Path.GetTempPath(), "trinethra-ping-" + Guid.NewGuid().ToString("N") + ".lock");
            // Removing the previous run's log means the poll only ever sees text written during
            // this run.
            File.Delete(log);
            var start = new ProcessStartInfo("mono-service", "-l:" + lockFile + " -d:" + folder + " DeviceConnectPingService.exe")
            {
                UseShellExecute = false,
                WorkingDirectory = folder,
            };
            using (Process.Start(start)) { }
            try
            {
                string text = "";
                // 100 rounds of 200 ms bound the wait at about 20 seconds before the assertion
                // reports whatever was read.
                for (int i = 0; i < 100 && !text.Contains("ping service started"); i++)
                {
                    Thread.Sleep(200);
                    text = File.Exists(log) ? ReadShared(log) : "";
                }
                Assert.Contains("ping service started", text);
                // Mono has no service control: each check takes the code's error path and logs it.
                Assert.Contains("Error while checking Pellavel spooler service", text);
                Assert.Contains("Error during Pellavel sql server check", text);
            }
            finally
            {
                // The lock file exists only if the service got far enough to write it, so
                // otherwise there is no process id to kill.
                if (File.Exists(lockFile))
                {
                    Process.GetProcessById(int.Parse(File.ReadAllText(lockFile).Trim())).Kill();
                    File.Delete(lockFile);
                }
            }
        }

        internal static string ReadShared(string path)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
