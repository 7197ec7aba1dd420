/*
 * Starts a dcmtk server with a free port appended as its last argument and returns only once the
 * server accepts TCP connections, so tests can call it at once; Dispose kills it. FreePort also
 * serves tests that need an address where nothing answers.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Trinethra.Tests
{
    /// <summary>A dcmtk program (storescp, wlmscpfs, ...) listening on a free 127.0.0.1 port while the test runs.</summary>
    public sealed class DcmtkPeer : IDisposable
    {
        private readonly Process process;

        public DcmtkPeer(string program, string arguments)
        {
            Port = FreePort();
            process = Process.Start(new ProcessStartInfo(program, arguments + " " + Port)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            // Output is read and discarded so that the server does not block on a full pipe.
            process.OutputDataReceived += (s, e) => { };
            process.ErrorDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // Up to 100 connection attempts 100 ms apart, about ten seconds in all; the first
            // accepted probe returns from the constructor.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (var probe = new TcpClient())
                    {
                        probe.Connect(IPAddress.Loopback, Port);
                        return;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            // The process is killed before throwing, because a constructor that throws leaves no
            // object for using to dispose.
            Dispose();
            throw new InvalidOperationException(program + " did not start listening");
        }

        public int Port { get; }

        /// <summary>A port on 127.0.0.1 that nothing listens on.</summary>
        public static int FreePort()
        {
            // Binding to port 0 lets the OS choose, and the listener is stopped at once so the
            // port is known but free.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            if (!process.HasExited)
            {
                process.Kill();
                // Waits at most five seconds for the kill to take effect.
                process.WaitForExit(5000);
            }
            process.Dispose();
        }
    }
}
