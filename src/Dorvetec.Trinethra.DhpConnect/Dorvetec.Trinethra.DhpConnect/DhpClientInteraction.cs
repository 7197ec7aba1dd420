/*
 * Static HTTP client for a remote case server. ping reads the saved DHP settings and stores the
 * server address, and getAccessToken trades a user name and password for a bearer token that the
 * later calls send. Every call but the blob download goes through Send, which builds the URL from
 * that address, a fixed service prefix and the route, and returns the body or null. Because
 * serverUrl and unAuthorized are shared static state, ping must run before any other call, and a
 * caller reads unAuthorized after a call to learn whether the token was refused. Each public
 * method catches its own exceptions, logs them and returns null or false.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using Dorvetec.Trinethra.Dicm.Persistance;
using Dorvetec.Trinethra.Dicm.Persistance.Data;
using Dorvetec.Trinethra.Loging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dorvetec.Trinethra.DhpConnect
{
    /// <summary>
    /// Client of the FH Telecare (DHP) tele-ophthalmology server: the server's address is the one saved in the DHP settings,
    /// its routes sit under the same service prefix as the desktop program's tele client.
    /// </summary>
    public static class DhpClientInteraction
    {
        /// <summary>
        /// Joined by plain concatenation in Send: the ping route becomes serverUrl +
        /// /AP-foruscare-service/app/ping.
        /// </summary>
        private const string Foruscare_Prefix = "/AP-foruscare-service";
        private const string Ping_Endpoint = "/app/ping";
        private const string AccessToken_Endpoint = "/oauth/token";
        private const string CustomFields_Endpoint = "/app/custom-fields";
        private const string PatientVisit_Endpoint = "/app/patient-visit";
        private const string UploadImage_Endpoint = "/app/case/images";
        private const string CaseComplete_Endpoint = "/app/case/complete";
        private const string Diagnosis_Endpoint = "/app/case/diagnosis";

        /// <summary>
        /// Set when the server answered the last call with 401: the token has to be renewed.
        /// </summary>
        public static bool unAuthorized = false;

        /// <summary>
        /// The address saved in the DHP settings, read by <see cref="ping"/>, with which each sync run starts.
        /// </summary>
        private static string serverUrl;

        /// <summary>
        /// Reloads serverUrl from the stored settings on every call, so an address changed in the
        /// settings takes effect at the next ping. It returns true only when the ping route answers
        /// with a success status; a refused request, a missing or unparsable settings string, or a
        /// network error all give false. If the settings can't be read, serverUrl keeps its earlier
        /// value.
        /// </summary>
        public static bool ping()
        {
            try
            {
                serverUrl = JsonConvert.DeserializeObject<DhpConfigurationModel>(DbManager.GetDhpSettings()).Address;
                return Send("GET", Ping_Endpoint, null, null, null) != null;
            }
            catch (Exception ex)
            {
                Logger.LogError("FENRADEX-Tele: Error in ping request", ex);
                return false;
            }
        }

        public static string getAccessToken(string userName, string password)
        {
            try
            {
                // The grant type and client credentials are fixed; the user name and password are
                // URL-encoded so that characters such as & or = in a password can't split the
                // form.
                string form = "grant_type=password&client_id=<CLIENT_ID>&client_secret=<CLIENT_SECRET>"
                    + "&username=" + HttpUtility.UrlEncode(userName) + "&password=" + HttpUtility.UrlEncode(password);
                string response = Send("POST", AccessToken_Endpoint, null, "application/x-www-form-urlencoded", Encoding.UTF8.GetBytes(form));
                // The token is the access_token field of the JSON answer; null when the server
                // refused the request or the field is absent.
                return response == null ? null : (string)JObject.Parse(response)["access_token"];
            }
            catch (Exception ex)
            {
                Logger.LogError("FENRADEX-Tele: Error getting access token", ex);
                return null;
            }
        }

        public static CustomFieldResponse GetCustomFields(string module, string accessToken)
        {
            try
            {
                // The module name is URL-encoded into the query string; null means the request was
                // refused or failed.
                string response = Send("GET", CustomFields_Endpoint + "?module=" + HttpUtility.UrlEncode(module), accessToken, null, null);
                return response == null ? null : JsonConvert.DeserializeObject<CustomFieldResponse>(response);
            }
            catch (Exception ex)
            {
                Logger.LogError("FENRADEX-Tele: Error getting custom fields", ex);
                return null;
            }
        }

        public static bool AddOrUpdatePatientVisit(string patientOfflineId, string caseOfflineId, string manualMrn, string patientEntities, string accessToken)
        {
            try
            {
                // patientEntities must be JSON array text: JArray.Parse throws on anything else,
                // and the catch turns that into false before anything is sent.
                var request = new JObject
                {
                    ["patientOfflineId"] = patientOfflineId,
                    ["caseOfflineId"] = caseOfflineId,
                    ["manualMrn"] = manualMrn,
                    ["patientEntities"] = JArray.Parse(patientEntities)
                };
                return Send("POST", PatientVisit_Endpoint, accessToken, "application/json", Encoding.UTF8.GetBytes(request.ToString(Formatting.None))) != null;
            }
            catch (Exception ex)
            {
                Logger.LogError("FENRADEX-Tele: Error adding patient visit", ex);
                return false;
            }
        }

        /// <summary>
        /// Uploads the file as multipart/form-data, in the part named paramName, beside the form values.
        /// </summary>
        public static bool UploadFile(string filePath, string paramName, string contentType, NameValueCollection formValues, string accessToken)
        {
            try
            {
                // The boundary is ten dashes plus the clock ticks in hex, so uploads made at
                // different moments use different boundaries; each part opens with -- plus it, and
                // the body closes with it plus --.
                string boundary = "----------" + DateTime.Now.Ticks.ToString("x");
                using (var body = new MemoryStream())
                {
                    // Each form value becomes its own text part ahead of the file part; a null
                    // formValues throws here and the method returns false.
                    foreach (string key in formValues.Keys)
                    {
                        WriteText(body, $"--{boundary}\r\nContent-Disposition: form-data; name=\"{key}\"\r\n\r\n{formValues[key]}\r\n");
                    }
                    // The file part carries only the file name, not its folder, and falls back to
                    // application/octet-stream when no content type is given.
                    WriteText(body, $"--{boundary}\r\nContent-Disposition: form-data; name=\"{paramName}\"; filename=\"{Path.GetFileName(filePath)}\"\r\n"
                        + $"Content-Type: {contentType ?? "application/octet-stream"}\r\n\r\n");
                    byte[] file = File.ReadAllBytes(filePath);
                    body.Write(file, 0, file.Length);
                    WriteText(body, $"\r\n--{boundary}--\r\n");
                    return Send("POST", UploadImage_Endpoint, accessToken, "multipart/form-data; boundary=" + boundary, body.ToArray()) != null;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("FENRADEX-Tele: Error uploading file " + filePath, ex);
                return false;
            }
        }

        public static bool pushCasetoComplete(string caseOfflineId, string accessToken)
        {
            try
            {
                // The body is an empty array rather than null, so Send still opens the request
                // stream and sends Content-Length: 0.
                return Send("PUT", CaseComplete_Endpoint + "?caseOfflineId=" + HttpUtility.UrlEncode(caseOfflineId), accessToken, null, new byte[0]) != null;
            }
            catch (Exception ex)
            {
                Logger.LogError("FENRADEX-Tele: Error pushing case to complete", ex);
                return false;
            }
        }

        public static GetDiagnosisResponse getDiagnosis(string manualMrn, string caseOfflineId, string accessToken)
        {
            try
            {
                string response = Send("GET", Diagnosis_Endpoint + "?manualMrn=" + HttpUtility.UrlEncode(manualMrn) + "&caseOfflineId=" + HttpUtility.UrlEncode(caseOfflineId), accessToken, null, null);
                return response == null ? null : JsonConvert.DeserializeObject<GetDiagnosisResponse>(response);
            }
            catch (Exception ex)
            {
                Logger.LogError("FENRADEX-Tele: Error getting diagnosis", ex);
                return null;
            }
        }

        /// <summary>
        /// Downloads the blob (the report PDF) the server names and returns it as base64.
        /// </summary>
        public static string getBase64StringbyblobURL(string blobUrl, string accessToken)
        {
            try
            {
                using (var client = new WebClient())
                {
                    client.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + accessToken);
                    // Unlike Send, this adds no service prefix: blobUrl is resolved against
                    // serverUrl, so a path such as /files/r.pdf lands at the server root, and an
                    // absolute blobUrl is used as it is.
                    byte[] blob = client.DownloadData(new Uri(new Uri(serverUrl), blobUrl));
                    unAuthorized = false;
                    return Convert.ToBase64String(blob);
                }
            }
            catch (WebException ex) when ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Unauthorized)
            {
                // Only a 401 sets the flag; any other failure leaves it as the last call set it.
                unAuthorized = true;
                Logger.LogError("FENRADEX-Tele: Unauthorized getting report blob", ex);
                return null;
            }
            catch (Exception ex)
            {
                Logger.LogError("FENRADEX-Tele: Error getting report blob", ex);
                return null;
            }
        }

        private static void WriteText(Stream stream, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Sends one request to the server; the response body when it succeeds, null when the server refuses it.
        /// </summary>
        private static string Send(string method, string endpoint, string accessToken, string contentType, byte[] body)
        {
            // ping must have set serverUrl first; otherwise the URL has no host and Create throws.
            var request = (HttpWebRequest)WebRequest.Create(serverUrl + Foruscare_Prefix + endpoint);
            request.Method = method;
            // ping and the token request pass null, so they go out without an Authorization
            // header.
            if (accessToken != null)
            {
                request.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + accessToken);
            }
            // A null body means no body at all, as for GET: no Content-Type, no Content-Length and
            // no request stream.
            if (body != null)
            {
                request.ContentType = contentType;
                request.ContentLength = body.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
            }
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    unAuthorized = false;
                    return reader.ReadToEnd();
                }
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse response)
            {
                // Only errors that carry an HTTP response land here. The flag is set for 401 and
                // cleared for any other status. Errors with no response, such as a refused
                // connection or a timeout, are not caught here and rise to the calling method's
                // catch.
                unAuthorized = response.StatusCode == HttpStatusCode.Unauthorized;
                Logger.LogInfo($"FENRADEX-Tele: {method} {endpoint} answered {(int)response.StatusCode}");
                return null;
            }
        }
    }
}
