// Stand-in for the Foruscare tele-ophthalmology server (AP-foruscare-service). The real server can't be had here:
// this one listens on 127.0.0.1, answers the ping and grants a bearer token for the one user it is started with.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Stubs.TeleServer
{
    public sealed class TeleServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string user;
        private readonly string password;

        public TeleServer(int port, string user, string password)
        {
            this.user = user;
            this.password = password;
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
                string route = context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath;
                if (route == "GET /AP-foruscare-service/app/ping")
                {
                    Answer(context, 200, "{\"status\":\"UP\"}");
                }
                else if (route == "POST /AP-foruscare-service/oauth/token")
                {
                    Dictionary<string, string> form = ReadForm(context.Request);
                    if (Value(form, "grant_type") == "password" && Value(form, "username") == user && Value(form, "password") == password)
                    {
                        Answer(context, 200, "{\"access_token\":\"" + Guid.NewGuid().ToString("N") + "\",\"token_type\":\"bearer\",\"expires_in\":3600}");
                    }
                    else
                    {
                        Answer(context, 401, "{\"error\":\"invalid_grant\",\"error_description\":\"Bad credentials\"}");
                    }
                }
                else
                {
                    Answer(context, 404, "{\"error\":\"not_found\"}");
                }
            }
        }

        private static Dictionary<string, string> ReadForm(HttpListenerRequest request)
        {
            var form = new Dictionary<string, string>();
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                foreach (string pair in reader.ReadToEnd().Split('&'))
                {
                    string[] parts = pair.Split(new[] { '=' }, 2);
                    if (parts.Length == 2)
                    {
                        form[Uri.UnescapeDataString(parts[0].Replace('+', ' '))] = Uri.UnescapeDataString(parts[1].Replace('+', ' '));
                    }
                }
            }
            return form;
        }

        private static string Value(Dictionary<string, string> form, string key)
        {
            return form.TryGetValue(key, out string value) ? value : null;
        }

        private static void Answer(HttpListenerContext context, int status, string json)
        {
            byte[] body = Encoding.UTF8.GetBytes(json);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            listener.Close();
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 18480;
            string user = args.Length > 1 ? args[1] : "operator";
            string password = args.Length > 2 ? args[2] : "operator";
            using (new TeleServer(port, user, password))
            {
                Console.WriteLine("Tele-ophthalmology server stand-in on http://127.0.0.1:" + port + "/ for user " + user + " (Enter stops it)");
                Console.ReadLine();
            }
        }
    }
}
