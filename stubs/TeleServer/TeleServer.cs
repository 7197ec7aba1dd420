// Stand-in for the Foruscare tele-ophthalmology (DHP) server (AP-foruscare-service). The real server can't be had here:
// this one listens on 127.0.0.1, answers the ping and grants a bearer token for the one user it is started with.
// With that token it hands out the account's custom fields its operator has put in its folder (custom-fields.json: the
// answer's data, {"customFields":[...]}), else none, and keeps what is pushed to it in its folder, one folder per
// case: the patient visit (visit.json), the uploaded files, and the mark that the case is complete. A case's diagnosis
// and report are what its operator has put in that folder (diagnosis.json: the answer's data, report.pdf), else none.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Stubs.TeleServer
{
    public sealed class TeleServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string user;
        private readonly string password;
        private readonly string folder;
        private readonly HashSet<string> tokens = new HashSet<string>();

        public TeleServer(int port, string user, string password, string folder = "cases")
        {
            this.user = user;
            this.password = password;
            this.folder = folder;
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
                    Answer(context, (int)HttpStatusCode.OK, "{\"status\":\"UP\"}");
                }
                else if (route == "POST /AP-foruscare-service/oauth/token")
                {
                    Dictionary<string, string> form = ReadForm(context.Request);
                    if (Value(form, "grant_type") == "password" && Value(form, "username") == user && Value(form, "password") == password)
                    {
                        string token = Guid.NewGuid().ToString("N");
                        tokens.Add(token);
                        Answer(context, (int)HttpStatusCode.OK, "{\"access_token\":\"" + token + "\",\"token_type\":\"bearer\",\"expires_in\":3600}");
                    }
                    else
                    {
                        Answer(context, (int)HttpStatusCode.Unauthorized, "{\"error\":\"invalid_grant\",\"error_description\":\"Bad credentials\"}");
                    }
                }
                else if (!tokens.Contains((context.Request.Headers["Authorization"] ?? "").Replace("Bearer ", "")))
                {
                    Answer(context, (int)HttpStatusCode.Unauthorized, "{\"error\":\"unauthorized\"}");
                }
                else
                {
                    Case(context, route);
                }
            }
        }

        private void Case(HttpListenerContext context, string route)
        {
            try
            {
                string caseId = context.Request.QueryString["caseOfflineId"];
                if (route == "GET /AP-foruscare-service/app/custom-fields")
                {
                    string fields = Path.Combine(folder, "custom-fields.json");
                    var data = File.Exists(fields) ? JObject.Parse(File.ReadAllText(fields)) : new JObject { ["customFields"] = new JArray() };
                    Answer(context, (int)HttpStatusCode.OK, new JObject { ["status"] = "SUCCESS", ["data"] = data }.ToString());
                }
                else if (route == "POST /AP-foruscare-service/app/patient-visit")
                {
                    string visit = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    File.WriteAllText(Path.Combine(Directory.CreateDirectory(CaseFolder((string)JObject.Parse(visit)["caseOfflineId"])).FullName, "visit.json"), visit);
                    Answer(context, (int)HttpStatusCode.OK, "{\"status\":\"SUCCESS\"}");
                }
                else if (route == "POST /AP-foruscare-service/app/case/images")
                {
                    // multipart/form-data, read byte for byte as Latin-1: the form values and the file (the part with a file name).
                    Encoding latin1 = Encoding.GetEncoding(28591);
                    string boundary = "--" + context.Request.ContentType.Split(new[] { "boundary=" }, StringSplitOptions.None)[1];
                    var parts = new StreamReader(context.Request.InputStream, latin1).ReadToEnd().Split(new[] { boundary }, StringSplitOptions.None).Where(p => p.Contains("\r\n\r\n")).ToList();
                    Func<string, string> value = p => p.Substring(p.IndexOf("\r\n\r\n") + 4, p.Length - p.IndexOf("\r\n\r\n") - 6);
                    var form = parts.ToDictionary(p => p.Split('"')[1], value);
                    File.WriteAllBytes(Path.Combine(CaseFolder(form["offlineCaseId"]), Path.GetFileName(form["fileName"])), latin1.GetBytes(value(parts.Single(p => p.Contains("filename=")))));
                    Answer(context, (int)HttpStatusCode.OK, "{\"status\":\"SUCCESS\"}");
                }
                else if (route == "PUT /AP-foruscare-service/app/case/complete" && Directory.Exists(CaseFolder(caseId)))
                {
                    File.WriteAllText(Path.Combine(CaseFolder(caseId), "complete"), DateTime.Now.ToString("o"));
                    Answer(context, (int)HttpStatusCode.OK, "{\"status\":\"SUCCESS\"}");
                }
                else if (route == "GET /AP-foruscare-service/app/case/diagnosis" && File.Exists(Path.Combine(CaseFolder(caseId), "diagnosis.json")))
                {
                    var data = JObject.Parse(File.ReadAllText(Path.Combine(CaseFolder(caseId), "diagnosis.json")));
                    if (File.Exists(Path.Combine(CaseFolder(caseId), "report.pdf")))
                    {
                        data["reportURL"] = "/AP-foruscare-service/app/case/report?caseOfflineId=" + Uri.EscapeDataString(caseId);
                    }
                    Answer(context, (int)HttpStatusCode.OK, new JObject { ["status"] = "SUCCESS", ["data"] = data }.ToString());
                }
                else if (route == "GET /AP-foruscare-service/app/case/report" && File.Exists(Path.Combine(CaseFolder(caseId), "report.pdf")))
                {
                    Answer(context, (int)HttpStatusCode.OK, File.ReadAllBytes(Path.Combine(CaseFolder(caseId), "report.pdf")), "application/pdf");
                }
                else
                {
                    Answer(context, (int)HttpStatusCode.NotFound, "{\"error\":\"not_found\"}");
                }
            }
            catch (Exception ex)
            {
                Answer(context, (int)HttpStatusCode.BadRequest, new JObject { ["error"] = ex.Message }.ToString());
            }
        }

        private string CaseFolder(string caseId)
        {
            return Path.Combine(folder, Path.GetFileName(caseId ?? ""));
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
            Answer(context, status, Encoding.UTF8.GetBytes(json), "application/json");
        }

        private static void Answer(HttpListenerContext context, int status, byte[] body, string contentType)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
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
            string folder = args.Length > 3 ? args[3] : "cases";
            using (new TeleServer(port, user, password, folder))
            {
                Console.WriteLine("Tele-ophthalmology server stand-in on http://127.0.0.1:" + port + "/ for user " + user + ", cases in " + Path.GetFullPath(folder) + " (Ctrl+C stops it)");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
