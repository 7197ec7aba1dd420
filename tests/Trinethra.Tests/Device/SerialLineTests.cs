/*
 * Runs the board program and its host-side client against each other over a pseudo-terminal pair
 * from socat. A library built from serialline.c is preloaded into both mono processes. The host
 * sends one known command and one unknown command, and the board's replies are compared as text.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Dorvetec.Trinethra.DeviceManager;
using Xunit;

namespace Trinethra.Tests.Device
{
    public class SerialLineTests
    {
        [Fact]
        public void KnownCommandGetsTheBoardsSuccessAndAnUnknownOneItsFailure()
        {
            string dir = Path.Combine(Path.GetTempPath(), "serial-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string shim = Path.Combine(dir, "serialline.so");
            // The shim is compiled into the temporary folder as a shared, position-independent
            // library linked with -ldl; a build failure reports gcc's stderr.
            var gcc = Start("gcc", "-shared -fPIC -o " + shim + " \"" + ProgramRunner.Path("serialline.c") + "\" -ldl", null);
            Assert.True(gcc.WaitForExit(60000) && gcc.ExitCode == 0, "gcc: " + gcc.StandardError.ReadToEnd());
            // socat creates two connected raw ptys, linked as board and host inside dir.
            Process socat = Start("socat", "pty,raw,echo=0,link=" + dir + "/board pty,raw,echo=0,link=" + dir + "/host", null);
            Process board = null;
            try
            {
                // The links appear asynchronously, so the test waits up to 100 times 50 ms for
                // both.
                for (int i = 0; i < 100 && !(File.Exists(dir + "/board") && File.Exists(dir + "/host")); i++)
                {
                    Thread.Sleep(50);
                }
                board = Start("mono", "\"" + ProgramRunner.Path("SerialBoard.exe") + "\" " + dir + "/board", shim);
                // The board prints READY with its device path, and the host starts only after that
                // line.
                Assert.Equal("READY " + dir + "/board", board.StandardOutput.ReadLine());

                // Host mode sends each listed command and prints one command=reply line for each.
                // Its stdout is read to the end before the exit is awaited.
                var host = Start("mono", "\"" + ProgramRunner.Path("SerialBoard.exe") + "\" --host " + dir + "/host " + Commands.FLASH_WHITE + " ZZZ", shim);
                string replies = host.StandardOutput.ReadToEnd();
                Assert.True(host.WaitForExit(30000), "host side did not finish");

                Assert.Equal(Commands.FLASH_WHITE + "=49\nZZZ=48\n", replies);
            }
            finally
            {
                // board and socat run until they are killed, while host has already exited.
                foreach (var process in new[] { board, socat })
                {
                    if (process != null && !process.HasExited)
                    {
                        process.Kill();
                        process.WaitForExit();
                    }
                }
                Directory.Delete(dir, true);
            }
        }

        // Only the child process gets the stand-in modem lines of serialline.c (see the README's device notes).
        private static Process Start(string file, string arguments, string preload)
        {
            // Output is redirected so the test can read READY, the replies and gcc errors.
            var start = new ProcessStartInfo(file, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // gcc and socat are started without a preload.
            if (preload != null)
            {
                start.EnvironmentVariables["LD_PRELOAD"] = preload;
            }
            return Process.Start(start);
        }
    }
}
