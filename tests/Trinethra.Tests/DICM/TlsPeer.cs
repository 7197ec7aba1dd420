/*
 * Test-side TLS helpers. TlsCertificate makes a throw-away self-signed certificate with the
 * openssl command line and can install it where Mono looks for trusted certificates. TlsFront
 * accepts TLS on a local port and relays the decrypted bytes to a plain-TCP server. Tests create
 * the certificate first and dispose of it last, so the trust entry and key files outlive every
 * connection that uses them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace Trinethra.Tests.DICM
{
    /// <summary>A fresh key and certificate for 127.0.0.1, made with openssl; when trusted, the certificate is put in
    /// the user's Mono trust store (as a site installs its PACS certificate) and taken out again on Dispose.</summary>
    public sealed class TlsCertificate : IDisposable
    {
        /// <summary>
        /// Path of the copy in the trust store, or null for an untrusted certificate; Dispose
        /// deletes it only when it is set.
        /// </summary>
        private readonly string trusted;

        public TlsCertificate(bool trust)
        {
            Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Folder);
            OpenSsl("req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -days 1 -subj /O=" + Guid.NewGuid().ToString("N") + "/CN=127.0.0.1 -addext subjectAltName=IP:127.0.0.1");
            // Bundles the key and certificate into cert.pfx with an empty password, which matches
            // the string.Empty that Certificate passes when loading it.
            OpenSsl("pkcs12 -export -in cert.pem -inkey key.pem -out cert.pfx -passout pass: -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1");
            if (trust)
            {
                string store = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "new-certs", "Trust");
                Directory.CreateDirectory(store);
                // The file is named after the openssl subject hash with the suffix .0; File.Copy
                // throws if a file of that name already exists.
                trusted = Path.Combine(store, OpenSsl("x509 -in cert.pem -noout -hash").Trim() + ".0");
                File.Copy(Path.Combine(Folder, "cert.pem"), trusted);
            }
        }

        public string Folder { get; }

        /// <summary>The dcmtk option that turns TLS on with this key and certificate, not asking for a client's.</summary>
        public string DcmtkOptions
        {
            get { return string.Format("+tls {0} {1} -vc", Path.Combine(Folder, "key.pem"), Path.Combine(Folder, "cert.pem")); }
        }

        public X509Certificate2 Certificate
        {
            // Each read loads a new instance from cert.pfx.
            get { return new X509Certificate2(Path.Combine(Folder, "cert.pfx"), string.Empty); }
        }

        public void Dispose()
        {
            if (trusted != null)
            {
                File.Delete(trusted);
            }
            Directory.Delete(Folder, true);
        }

        private string OpenSsl(string arguments)
        {
            // Runs in Folder, so the relative key.pem, cert.pem and cert.pfx names land there.
            // stderr is drained asynchronously while stdout is read to the end before the wait, so
            // neither pipe can fill and stall openssl. The exit code is not checked; only the
            // stdout text is returned.
            using (var process = Process.Start(new ProcessStartInfo("openssl", arguments) { UseShellExecute = false, WorkingDirectory = Folder, RedirectStandardOutput = true, RedirectStandardError = true }))
            {
                process.ErrorDataReceived += (s, e) => { };
                process.BeginErrorReadLine();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }

    /// <summary>A TLS front on a free 127.0.0.1 port for a peer that speaks plain TCP (dcmqrscp has no TLS).</summary>
    public sealed class TlsFront : IDisposable
    {
        /// <summary>
        /// Port 0 lets the OS pick a free port, which is read back into Port once the listener
        /// starts.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

        public TlsFront(X509Certificate2 certificate, int backendPort)
        {
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // A background accept loop that gives each connection its own Forward task. Stop in
            // Dispose makes the pending accept fail, which ends the loop.
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client = await listener.AcceptTcpClientAsync();
                    var _ = Task.Run(() => Forward(client, certificate, backendPort));
                }
            });
        }

        public int Port { get; }

        public void Dispose()
        {
            listener.Stop();
        }

        private static async Task Forward(TcpClient client, X509Certificate2 certificate, int backendPort)
        {
            using (client)
            using (var ssl = new SslStream(client.GetStream(), false))
            using (var backend = new TcpClient())
            {
                try
                {
                    // The TLS handshake comes first, then the backend connect; a failure in either
                    // step or during the relay ends only this connection.
                    await ssl.AuthenticateAsServerAsync(certificate);
                    await backend.ConnectAsync(IPAddress.Loopback, backendPort);
                    NetworkStream plain = backend.GetStream();
                    // Relays both directions at once. When either side stops, WhenAny returns and
                    // the using blocks close the client, the TLS stream and the backend together.
                    await Task.WhenAny(ssl.CopyToAsync(plain), plain.CopyToAsync(ssl));
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
