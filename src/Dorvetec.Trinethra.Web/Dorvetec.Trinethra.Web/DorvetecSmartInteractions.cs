/*
 * Sends images and annotations to AI analysis services over HTTP and turns their JSON replies into
 * typed results. Each Call*Analysis method fills the request's wire-format fields, for example by
 * converting WPF Points into [x, y] integer lists, then serializes the request with Json.NET. It
 * posts the JSON through SendRequest to a path under the configured base address and deserializes
 * the reply. On any failure it logs and returns null. CallAberroAnalysis differs: it issues a GET
 * through GetRequest to a second configured base. Init sends three warm-up calls on a background
 * task at startup, using the bundled sample images.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Dorvetec.Trinethra.Loging;
using System.Windows;

namespace Dorvetec.Trinethra.Web
{
    public static class DorvetecSmartInteractions
    {
        #region services

        /// <summary>
        /// Basic-auth credentials that SendRequest attaches to every AI request.
        /// </summary>
        private const string USER_ID = "<USER_ID>";
        private const string PASSWORD = "<PASSWORD>";
        /// <summary>
        /// Reads AppSettings on every access, so later calls pick up a changed value. The {0} lets
        /// string.Format append a path such as glaucoma/predict to the base. Because the fallback
        /// base ends in '/', a configured value must also end in '/' for paths to join correctly.
        /// </summary>
        private static string URL => (ConfigurationManager.AppSettings["DorvetecSmartURL"] ?? "https://localhost:55337/") + "{0}";
        /// <summary>
        /// Same pattern for the Aberro service used by CallAberroAnalysis, with its own
        /// configuration key and fallback.
        /// </summary>
        private static string URL_Aberro => (ConfigurationManager.AppSettings["AberroURL"] ?? "http://localhost:5656/") + "{0}";

        /// <summary>
        /// Returns at once, and the warm-ups run on a thread-pool thread with their outcomes only
        /// logged. LoadIQA and then LoadGAT block that thread on .Result in turn. LoadMGA returns
        /// at its first await and finishes on its own.
        /// </summary>
        public static void Init()
        {
            Task.Run(() =>
            {
                LoadIQA();
                LoadGAT();
                LoadMGA();
            });
        }

        private static void LoadIQA()
        {
            try
            {
                string imagePath = AppDomain.CurrentDomain.BaseDirectory + @"Resources\SampleImagesForAI\CHD_Retina.Jpeg";
                // A missing sample file is only logged; the request is still sent with that path.
                if (!System.IO.File.Exists(imagePath))
                {
                    Logger.LogInfo("Sample Image not found while invoking IQA on application launch", null);
                }
                // .Result blocks Init's background thread until the call finishes. CallIqAnalysis
                // reports failure by returning null rather than throwing, and the null check below
                // handles that.
                IqaResponse response = CallIqAnalysis(new IqaRequest
                {
                    file = imagePath
                }).Result;

                // If the reply has a null status, ToLower throws, and the catch logs it as an
                // initialization error.
                if (response != null && response.status.ToLower() != "error")
                {
                    Logger.LogInfo("Initialized IQA on application launch", null);
                }
                else
                {
                    Logger.LogInfo("Unable to initialize IQA on application launch", null);
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error to initialize IQA on application launch", e);
            }
        }

        private static void LoadGAT()
        {
            try
            {
                string imagePath = AppDomain.CurrentDomain.BaseDirectory + @"Resources\SampleImagesForAI\CHD_Retina.Jpeg";
                if (!System.IO.File.Exists(imagePath))
                {
                    Logger.LogInfo("Sample Image not found while invoking GAT on application launch", null);
                }
                // laterality, device and refractive_power are fixed sample values. CallGatAnalysis
                // maps device CHD to Classic_HD, and the null refractive_power goes out as an
                // empty string.
                GatResponse response = CallGatAnalysis(new GatRequest
                {
                    file = imagePath,
                    laterality = "OD",
                    device = "CHD",
                    refractive_power = null,
                }).Result;

                if (response != null && response.status.ToLower() != "error")
                {
                    Logger.LogInfo("Initialized GAT on application launch", null);
                }
                else
                {
                    Logger.LogInfo("Unable to initialize GAT on application launch", null);
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error to initialize GAT on application launch", e);
            }
        }

        /// <summary>
        /// Being async void, this method lets Init's task finish without waiting for it. Exceptions
        /// thrown after the await are still caught by the try below.
        /// </summary>
        private static async void LoadMGA()
        {
            try
            {
                string imagePath = AppDomain.CurrentDomain.BaseDirectory + @"Resources\SampleImagesForAI\CHD_MG.jpeg";
                if (!System.IO.File.Exists(imagePath))
                {
                    Logger.LogInfo("Sample Image not found while invoking MGA on application launch", null);
                }
                // Awaited instead of blocked on, unlike the IQA and GAT warm-ups.
                MgdResponse response = await CallMgdAnalysis(new MgdRequest
                {
                    file = imagePath,                    
                });

                if (response != null && response.status.ToLower() != "error")
                {
                    Logger.LogInfo("Initialized MGA on application launch", null);
                }
                else
                {
                    Logger.LogInfo("Unable to initialize MGA on application launch", null);
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error to initialize MGA on application launch", e);
            }
        }

        public static async Task<GatResponse> CallGatAnalysis(GatRequest request)
        {
            // Only a non-empty point list replaces cup; otherwise any cup value already set on the
            // request is kept. The same rule applies to disc below.
            if (request.PointsCup != null && request.PointsCup.Count != 0)
            {
                // Each Point becomes [x, y] with its fractions truncated toward zero, so (12.7,
                // 40.2) becomes [12, 40].
                request.cup = request.PointsCup.ConvertAll(ConvertPoint);
            }

            if (request.PointsDisc != null && request.PointsDisc.Count != 0)
            {
                request.disc = request.PointsDisc.ConvertAll(ConvertPoint);
            }

            // Replaces the caller's product code with the service's device name, which changes the
            // request object that was passed in; for example, CLSW becomes Classic_45.
            request.device = GetDorvetecSmartDevice(request.device);
            string requestJson = JsonConvert.SerializeObject(request, Formatting.None);
            // Turns each JSON null into an empty string, so "refractive_power":null is sent as
            // "refractive_power":"", and unset cup and disc are sent the same way.
            requestJson = requestJson.Replace("null", "\"\"");
            try
            {                
                // When SendRequest returns null, DeserializeObject throws on the null input, and
                // the catch returns null.
                string responseJson = await SendRequest(requestJson, string.Format(URL, "glaucoma/predict"));
                GatResponse response = JsonConvert.DeserializeObject<GatResponse>(responseJson);
                // The reply must include both cup and disc arrays. If either is missing,
                // ConvertAll is called on null and throws, and the whole result is discarded as
                // null.
                response.PointsCup = response.cup.ConvertAll(ConvertToPoint);
                response.PointsDisc = response.disc.ConvertAll(ConvertToPoint);
                return response;
            }
            catch (Exception er)
            {
                Logger.LogError("Error calling GAT service", er);
                return null;
            }
        }

        public static async Task<MgdResponse> CallMgdAnalysis(MgdRequest request)
        {
            if (request.PointsEyelid != null && request.PointsEyelid.Count != 0)
            {
                // The service takes a list of contours, so the single outlined shape is wrapped as
                // the only element; points (1,2) and (3,4) become [[[1,2],[3,4]]].
                request.eyelid_contour = new List<List<List<int>>>();
                request.eyelid_contour.Add(request.PointsEyelid.ConvertAll(ConvertPoint));
            }


            if (request.PointsContour != null && request.PointsContour.Count != 0)
            {
                request.meibomian_contour = new List<List<List<int>>>();
                request.meibomian_contour.Add(request.PointsContour.ConvertAll(ConvertPoint));
            }

            // Null properties are left out of the JSON, so an absent or empty point list means
            // that contour key is not sent at all.
            var settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            };

            string requestJson = JsonConvert.SerializeObject(request, Formatting.None, settings);

            try
            {
                string responseJson = await SendRequest(requestJson, string.Format(URL, "mgd/predict"));
                MgdResponse response = JsonConvert.DeserializeObject<MgdResponse>(responseJson);
                // Only the first contour of each returned list is converted to Points, and any
                // further contours stay only in the raw lists. An empty or missing list throws
                // here, so the method returns null.
                response.PointsEyelid = response.eyelid_contour[0].ConvertAll(ConvertToPoint);
                response.PointsContour = response.meibomian_contour[0].ConvertAll(ConvertToPoint);
                return response;
            }
            catch (Exception er)
            {
                Logger.LogError("Error calling MGA service", er);
                return null;
            }
        }

        /// <summary>
        /// No point conversion is needed here. The request is serialized as is with nulls omitted,
        /// and the reply is returned without further processing.
        /// </summary>
        public static async Task<LliResponse> CallLliAnalysis(LliRequset request)
        {
            var settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            };
            string requestJson = JsonConvert.SerializeObject(request, Formatting.None, settings);
            
            try
            {
                string responseJson = await SendRequest(requestJson, string.Format(URL, "lli/predict"));                
                    LliResponse response = JsonConvert.DeserializeObject<LliResponse>(responseJson);
                
                return response;
            }
            catch (Exception er)
            { 
                Logger.LogError("Error calling LLI service", er);
                return null;
            }
        }

        public static async Task<TmaResponse> CallTmaAnalysis(TmaRequest request)
        {
            // Both points are always converted, so an unset PointOne or PointTwo keeps the Point
            // default of (0,0) and is sent as [0, 0].
            request.point1 = ConvertPoint(request.PointOne);
            request.point2 = ConvertPoint(request.PointTwo);
            
            var settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            };
            string requestJson = JsonConvert.SerializeObject(request, Formatting.None, settings);
            
            try
            {
                string responseJson = await SendRequest(requestJson, string.Format(URL, "tma/predict"));
                TmaResponse response = JsonConvert.DeserializeObject<TmaResponse>(responseJson);
                return response;
            }
            catch (Exception er)
            { 
                Logger.LogError("Error calling TMA service", er);
                return null;
            }
        }

        public static async Task<IqaResponse> CallIqAnalysis(IqaRequest request)
        {
            var settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            };
            string requestJson = JsonConvert.SerializeObject(request, Formatting.None, settings);
            
            try
            {
                string responseJson = await SendRequest(requestJson, string.Format(URL, "fundus-quality/predict"));
                IqaResponse response = JsonConvert.DeserializeObject<IqaResponse>(responseJson);
                return response;
            }
            catch (Exception er)
            { 
                Logger.LogError("Error calling IQA service", er);
                return null;
            }
        }

        public static async Task<AberroResponse> CallAberroAnalysis(AberroRequest request)
        {
            var settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            };
            string requestJson = JsonConvert.SerializeObject(request, Formatting.None, settings);
            
            try
            {
                // GetRequest sends no body and no credentials, and this call goes to the Aberro
                // base rather than the AI base. A null body from GetRequest makes
                // DeserializeObject throw, which yields null.
                string responseJson = await GetRequest(string.Format(URL_Aberro, "aberro/getreadings"));
                AberroResponse response = JsonConvert.DeserializeObject<AberroResponse>(responseJson);
                return response;
            }
            catch (Exception er)
            {
                Logger.LogError("Error while calling Aberro service", er);
                return null;
            }
        }

        private static async Task<string> SendRequest(string requestJson, string endpoint)
        {
            // Changes process-wide state on every call: it sets TLS 1.2 for ServicePointManager
            // connections and appends another copy of the certificate validation callback.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            // The callback accepts a certificate that has no policy errors. It also accepts any
            // certificate when the sender is an HttpWebRequest whose address is loopback, such as
            // localhost.
            ServicePointManager.ServerCertificateValidationCallback += (sender, cert, chain, sslPolicyErrors) =>
                sslPolicyErrors == SslPolicyErrors.None
                || (sender is HttpWebRequest webRequest && webRequest.RequestUri.IsLoopback);

            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(endpoint);
                    client.DefaultRequestHeaders.Accept.Clear();
                    // There is no timeout, so a service that never answers keeps the caller
                    // waiting indefinitely, including Init's warm-up thread.
                    client.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
                    // Basic Authentication
                    string username = USER_ID;
                    string password = PASSWORD;
                    // The Basic credential is ASCII-encoded here, not UTF-8 as in the license
                    // request; the header value is the Base64 of user:password.
                    string credentials = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(username + ":" + password));
                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", credentials);
                    client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                    var data = new StringContent(requestJson, System.Text.Encoding.UTF8, "application/json");
                    
                    // Reading .Result blocks the current thread until the POST completes, even
                    // though the method is async; only the body read is awaited.
                    using (var res = client.PostAsync(endpoint, data))
                    {
                        // A non-2xx status throws an HttpRequestException here, and a failed send
                        // throws when .Result is read. The catch converts both into a logged null.
                        res.Result.EnsureSuccessStatusCode();
                        return await res.Result.Content.ReadAsStringAsync();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error in AI request: ", e);
                // Every failure reaches callers as null, and each Call*Analysis method turns that
                // into its own null result.
                return null;
            }
        }

        private static async Task<string> GetRequest(string endpoint)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Accept.Clear();
                    // Capped at 15 seconds, unlike the unlimited AI requests; a timeout surfaces
                    // as an exception and returns null.
                    client.Timeout = TimeSpan.FromSeconds(15);                    
                    client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                    using (var res = client.GetAsync(endpoint))
                    {
                        res.Result.EnsureSuccessStatusCode();
                        return await res.Result.Content.ReadAsStringAsync();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error in Aberro request: ", e);
                return null;
            }
        }

        /// <summary>
        /// Expects the [x, y] order. A list with fewer than two entries throws
        /// ArgumentOutOfRangeException, and entries after the second are ignored.
        /// </summary>
        private static Point ConvertToPoint(List<int> input)
        {
            return new Point(input[0], input[1]);
        }

        private static List<int> ConvertPoint(Point input)
        {
            return new List<int>() { (int)input.X, (int)input.Y };
        }

        private static string GetDorvetecSmartDevice(string product)
        {
            // CLS45 and CLSW both map to Classic_45. Unknown or null codes fall to Classic_40, and
            // so does an already-mapped name if the same request is passed to CallGatAnalysis
            // again.
            switch (product)
            {
                case "CLS":
                    return "Classic_40";
                case "CLS45":
                    return "Classic_45";
                case "CLSW":
                    return "Classic_45";
                case "C64":
                    return "Classic_6.4";
                case "CHD":
                    return "Classic_HD";
                default:
                    return "Classic_40";
            }
        }

        #endregion
    }

    /// <summary>
    /// The lower-case properties are serialized under their own names as the service's JSON keys.
    /// JsonIgnore keeps the Point lists on the client side, and CallGatAnalysis copies them into
    /// cup and disc.
    /// </summary>
    public class GatRequest
    {
        public string file { get; set; }
        public string laterality { get; set; }
        public string device { get; set; }
        public List<List<int>> cup { get; set; }
        public List<List<int>> disc { get; set; }
        public Dorvetec.Trinethra.Data.GlassPrescription refractive_power { get; set; }

        [JsonIgnore]
        public List<Point> PointsCup { get; set; }
        [JsonIgnore]
        public List<Point> PointsDisc { get; set; }
    }

    /// <summary>
    /// Deserialized from the glaucoma/predict reply. Properties the reply lacks keep their
    /// defaults, 0 for numbers and null otherwise, and PointsCup and PointsDisc are filled
    /// afterwards from cup and disc.
    /// </summary>
    public class GatResponse
    {
        public string status { get; set; }
        public string message { get; set; }
        public List<List<int>> cup { get; set; }
        public List<List<int>> disc { get; set; }
        public double discArea { get; set; }
        public double cupArea { get; set; }
        public double maxRimWidth { get; set; }
        public double minRimWidth { get; set; }
        public double nasal { get; set; }
        public double temporal { get; set; }
        public double inferior { get; set; }
        public double superior { get; set; }
        public double odCenterX { get; set; }
        public double odCenterY { get; set; }
        public double odMajor { get; set; }
        public double odMinor { get; set; }
        public double score { get; set; }
        public double Hcdr { get; set; }
        public double Vcdr { get; set; }
        public double cdrArea { get; set; }
        public double cupCenterX { get; set; }
        public double cupCenterY { get; set; }
        public double cupRadius { get; set; }
        public string CDRImage { get; set; }

        [JsonIgnore]
        public List<Point> PointsCup { get; set; }
        [JsonIgnore]
        public List<Point> PointsDisc { get; set; }
    }

    public class IqaRequest
    {
        public string file { get; set; }
    }

    public class IqaResponse
    {
        public string status { get; set; }
        public string message { get; set; }
        public double saturatedDisk { get; set; }
        public double artifacts { get; set; }
        public double glare { get; set; }
        public double normal { get; set; }
        public double tooDark { get; set; }
        public double unevenIllumination { get; set; }
    }

    /// <summary>
    /// Serialized as is by CallLliAnalysis with nulls omitted, so an unset extract_path is left out
    /// of the JSON.
    /// </summary>
    public class LliRequset
    {
        public string file { get; set; }
        public string extract_path { get; set; }
    }

    /// <summary>
    /// Filled directly from the lli/predict reply; grades and frames stay null if the reply omits
    /// them.
    /// </summary>
    public class LliResponse
    {
        public string status { get; set; }
        public string message { get; set; }
        public List<Grades> grades { get; set; }
        public List<Frames> frames { get; set; }

        
    }
    public class Grades
    {
        public string Findings { get; set; }
        public string frame { get; set; }
        public int grade { get; set; }
        public double timestamp { get; set; }
    }

    public class Frames
    {
        public double end_ms { get; set; }
        public string path { get; set; }
        public double start_ms { get; set; }
    }

    public class Summary
    {
        public int final_grade { get; set; }
        public string Findings { get; set; }
        public int blink { get; set; }
        public string frame { get; set; }
        public double timestamp { get; set; }
    }

    /// <summary>
    /// Contours are three-level lists: a list of contours, each a list of points, each point an [x,
    /// y] pair. CallMgdAnalysis fills each field with one contour built from the matching Point
    /// list.
    /// </summary>
    public class MgdRequest
    {
        public string file { get; set; }
        public List<List<List<int>>> eyelid_contour { get; set; }
        public List<List<List<int>>> meibomian_contour { get; set; }

        [JsonIgnore]
        public List<Point> PointsEyelid { get; set; }
        [JsonIgnore]
        public List<Point> PointsContour { get; set; }
    }

    /// <summary>
    /// After deserialization, CallMgdAnalysis builds the JsonIgnore Point lists from the first
    /// contour of eyelid_contour and meibomian_contour.
    /// </summary>
    public class MgdResponse
    {
        public string status { get; set; }
        public string message { get; set; }
        public double atropy_percentage { get; set; }
        public int meiboscore { get; set; }

        [JsonIgnore]
        public List<Point> PointsEyelid { get; set; }
        [JsonIgnore]
        public List<Point> PointsContour { get; set; }

        public List<List<List<int>>> eyelid_contour { get; set; }
        public List<List<List<int>>> meibomian_contour { get; set; }
        public double gland_thickness { get; set; }
        public double gap_thickness { get; set; }
        public double ratio { get; set; }
        public string marked_image { get; set; }
    }

    /// <summary>
    /// point1 and point2 are sent as [x, y] lists, and CallTmaAnalysis fills them from PointOne and
    /// PointTwo, which are never serialized.
    /// </summary>
    public class TmaRequest
    {        
        public string file { get; set; }
        public List<int> point1 { get; set; }
        public List<int> point2 { get; set; }

        [JsonIgnore]
        public Point PointOne { get; set; }
        [JsonIgnore]
        public Point PointTwo { get; set; }
    }

    public class TmaResponse
    {
        public string status { get; set; }
        public string message { get; set; }
        public double tmh_mm { get; set; }
    }
}
