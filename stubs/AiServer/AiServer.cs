// Stand-in for the local AI analysis server (glaucoma, meibomian gland, lipid layer, tear meniscus, fundus image
// quality). The real server and its models can't be had here: this one listens on 127.0.0.1 and computes nothing
// clinical. It reads the image or video named in the request (an error when the file is missing) and answers in
// the shape the callers parse, handing back the contours, points and paths the request gave and no findings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Stubs.AiServer
{
    public sealed class AiServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly List<string> requests = new List<string>();

        public AiServer(int port)
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>"METHOD path body" of each request received, in order.</summary>
        public IList<string> Requests { get { lock (requests) return requests.ToArray(); } }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                string path = context.Request.Url.AbsolutePath;
                lock (requests) requests.Add(context.Request.HttpMethod + " " + path + " " + body);
                JObject answer;
                try
                {
                    answer = Analyse(path, JObject.Parse(body));
                }
                catch (Exception ex)
                {
                    answer = new JObject { ["status"] = "error", ["message"] = ex.Message };
                }
                int status = answer == null ? 404 : 200;
                byte[] bytes = Encoding.UTF8.GetBytes((answer ?? new JObject { ["status"] = "error", ["message"] = "Not found" }).ToString());
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private static JObject Analyse(string path, JObject request)
        {
            string file = (string)request["file"];
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                return new JObject { ["status"] = "error", ["message"] = "File not found: " + file };
            }
            var answer = new JObject { ["status"] = "SUCCESS", ["message"] = "" };
            switch (path)
            {
                case "/glaucoma/predict":
                    answer["cup"] = request["cup"] as JArray ?? new JArray();
                    answer["disc"] = request["disc"] as JArray ?? new JArray();
                    break;
                case "/mgd/predict":
                    answer["eyelid_contour"] = request["eyelid_contour"] as JArray ?? new JArray(new JArray());
                    answer["meibomian_contour"] = request["meibomian_contour"] as JArray ?? new JArray(new JArray());
                    break;
                case "/lli/predict":
                    answer["grades"] = new JArray(new JObject { ["Findings"] = "", ["frame"] = file, ["grade"] = 0, ["timestamp"] = 0 });
                    answer["frames"] = new JArray(new JObject
                    {
                        ["path"] = (string)request["extract_path"] ?? Path.GetDirectoryName(file),
                        ["start_ms"] = 0,
                        ["end_ms"] = 0
                    });
                    break;
                case "/tma/predict":
                    answer["tmh_mm"] = 0;
                    break;
                case "/fundus-quality/predict":
                    foreach (string score in new[] { "saturatedDisk", "artifacts", "glare", "normal", "tooDark", "unevenIllumination" })
                    {
                        answer[score] = 0;
                    }
                    break;
                default:
                    return null;
            }
            return answer;
        }

        public void Dispose()
        {
            listener.Close();
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 18482;
            using (new AiServer(port))
            {
                Console.WriteLine("AI analysis server stand-in on http://127.0.0.1:" + port + "/ (Enter stops it)");
                Console.ReadLine();
            }
        }
    }
}
