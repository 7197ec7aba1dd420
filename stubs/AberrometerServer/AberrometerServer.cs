// Stand-in for the aberrometer reading service (aberro/getreadings). The instrument and its service can't be had
// here: this one listens on 127.0.0.1 and hands out the refraction readings it was given (RSPH, RCYL, RAX, LSPH,
// LCYL, LAX, PD), or a failure when it holds none.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace Stubs.AberrometerServer
{
    public sealed class AberrometerServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly IDictionary<string, string> readings;

        public AberrometerServer(int port, IDictionary<string, string> readings)
        {
            this.readings = readings;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                string json;
                if (context.Request.HttpMethod != "GET" || context.Request.Url.AbsolutePath != "/aberro/getreadings")
                {
                    context.Response.StatusCode = (int)HttpStatusCode.NotFound;
                    json = "{\"status\":\"failure\",\"message\":\"Not found\"}";
                }
                else if (readings == null || readings.Count == 0)
                {
                    json = "{\"status\":\"failure\",\"message\":\"No readings taken\"}";
                }
                else
                {
                    json = "{\"status\":\"success\",\"message\":\"\",\"RefractionInfo\":{"
                        + string.Join(",", readings.Select(r => "\"" + r.Key + "\":\"" + r.Value + "\"")) + "}}";
                }
                byte[] body = Encoding.UTF8.GetBytes(json);
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        /// <summary>Arguments: port, then readings as KEY=VALUE (e.g. RSPH=-1.25 RAX=90).</summary>
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 18483;
            var readings = args.Skip(1).Select(a => a.Split(new[] { '=' }, 2)).Where(a => a.Length == 2).ToDictionary(a => a[0], a => a[1]);
            using (new AberrometerServer(port, readings))
            {
                Console.WriteLine("Aberrometer service stand-in on http://127.0.0.1:" + port + "/ (Ctrl+C stops it)");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
