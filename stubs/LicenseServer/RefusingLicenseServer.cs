// Stand-in for the licence server (activation, update, deactivation). The real server can't be had here:
// this one listens on 127.0.0.1 and refuses every request with 403 Forbidden. It never grants a licence.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;

namespace Stubs.LicenseServer
{
    public sealed class RefusingLicenseServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly List<string> requests = new List<string>();

        public RefusingLicenseServer(int port)
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>"METHOD path" of each request received, in order.</summary>
        public IList<string> Requests { get { lock (requests) return requests.ToArray(); } }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                lock (requests) requests.Add(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath);
                byte[] body = Encoding.UTF8.GetBytes("{\"status\":403,\"success\":false,\"message\":\"Licence refused\"}");
                context.Response.StatusCode = 403;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 18471;
            using (new RefusingLicenseServer(port))
            {
                Console.WriteLine("Licence server stand-in refusing every request on http://127.0.0.1:" + port + "/ (Ctrl+C stops it)");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
