/*
 * Static helpers that call two kinds of servers over HTTP: a care service under a fixed path
 * prefix, used for ping and password-grant token requests, and a license server queried with Basic
 * credentials. Ping and Authenticate first check whether a network connection exists, then map the
 * outcome to a WebResponseCode, logging exceptions and turning them into PING_ERROR.
 * GetApplicationLicenseData downloads JSON, parses it with Json.NET and converts it into an
 * ApplicationLicenseModel, storing the result in a shared static field before returning it. No
 * call order is needed between the methods, and each one creates and disposes its own client.
 */
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Util;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Dorvetec.Trinethra.Web
{
    /// <summary>Class having methods to call web services using wrapper libraries.</summary>
    /// <remarks>
    /// Trinethra is Native C# based Desktop application. This class includes code to used to call web
    /// services using different libraries.
    /// </remarks>
    public static class DorvetecCareInteractions
    {
        /// <summary>
        /// Every care-service address is built as base url + this prefix + an endpoint; a base B
        /// gives B/AP-foruscare-service/app/ping for Ping.
        /// </summary>
        private const string Foruscare_Prefix = "/AP-foruscare-service";
        private const string Ping_Endpoint = "/app/ping";
        private const string AccessToken_Endpoint = "/oauth/token";

        #region Public Methods

        /// <summary>
        /// Method to check the connection and whether server is responding or not.
        /// </summary>
        /// <param name="url"></param>
        /// <returns>Returns Web Response Code</returns>
        public static async Task<WebResponseCode> Ping(string url)
        {
            // Any exception, including a malformed url rejected by the Uri constructor or a failed
            // connection, is logged and reported as PING_ERROR instead of being thrown.
            try
            {
                // This is checked first so that an offline machine gets NO_NETWORK without a
                // request being attempted. It only shows that some network connection exists, not
                // that the server can be reached.
                if (System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
                {
                    using (var client = new HttpClient())
                    {
                        var uri = new Uri(url + Foruscare_Prefix + Ping_Endpoint);
                        HttpResponseMessage response = await client.GetAsync(uri);
                        // Any 2xx status counts as success; other statuses, such as 404 or 500,
                        // give PING_ERROR.
                        if (response.IsSuccessStatusCode)
                        {
                            return WebResponseCode.SUCCESS;
                        }
                        else
                        {
                            return WebResponseCode.PING_ERROR;
                        }
                    }
                }
                else
                {
                    return WebResponseCode.NO_NETWORK;
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error in Ping request: ", e);
                return WebResponseCode.PING_ERROR;
            }

        }


        /// <summary>
        ///  Method to authenticate the user credentials
        /// </summary>
        /// <param name="url"></param>
        /// <param name="user"></param>
        /// <param name="pwd"></param>
        /// <returns>Returns Web Response Code</returns>
        public static async Task<WebResponseCode> Authenticate(string url, string user, string pwd)
        {
            try
            {
                if (System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
                {
                    using (var client = new HttpClient())
                    {
                        // Posts password-grant form fields to the token endpoint. Only the status
                        // code decides the result, and the response body is never read.
                        var uri = new Uri(url + Foruscare_Prefix + AccessToken_Endpoint);
                        string grant_type = "password";
                        string client_id = "<CLIENT_ID>";
                        string client_secret = "<CLIENT_SECRET>";
                        // FormUrlEncodedContent sends these pairs as an
                        // application/x-www-form-urlencoded body and escapes special characters in
                        // user and pwd.
                        var formdata = new Dictionary<string, string>
                            {
                            { "grant_type", grant_type },
                            { "client_id", client_id },
                            { "client_secret", client_secret },
                            { "username", user },
                            { "password", pwd }
                            };

                        var response = await client.PostAsync(uri, new FormUrlEncodedContent(formdata));

                        if (response.IsSuccessStatusCode)
                        {
                            return WebResponseCode.SUCCESS;
                        }
                        else
                        {
                            // Every non-success status, including rejected credentials, maps to
                            // PING_ERROR, because this method has no separate code for it.
                            return WebResponseCode.PING_ERROR;
                        }
                    }
                }
                else
                {
                    return WebResponseCode.NO_NETWORK;
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and folded into PING_ERROR, the same value a non-success
                // status gives.
                Logger.LogError("Error in Authenticate", e);
                return WebResponseCode.PING_ERROR;
            }

        }

        /// <summary>
        /// Method to generate Blob.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="fileName"></param>
        /// <returns>String</returns>
        public static string GetBlob(string path, string fileName)
        {
            return "";
        }

        /// <summary>
        /// Method to check the internet Availability.
        /// </summary>
        /// <param name="url"></param>
        /// <returns>Returns Boolean</returns>
        public static bool IsInternetAvailable(string url)
        {
            // Uses the synchronous WebRequest API, so the calling thread blocks until a response
            // arrives or the request's default timeout expires.
            try
            {
                using (var response = (HttpWebResponse)((HttpWebRequest)
                  WebRequest.Create(url)).GetResponse())
                {
                    // Only status 200 returns true, so another 2xx such as 204 gives false.
                    // GetResponse throws a WebException for error statuses, and that lands in the
                    // catch.
                    return response.StatusCode == HttpStatusCode.OK;
                }
            }
            catch
            {
                // Every failure, including an invalid url, returns false and nothing is logged.
                return false;
            }
        }


        /// <summary>
        /// Method To GET Application License Data from License Server.
        /// </summary>
        /// <param name="licenseUpgradeUrl"></param>
        /// <param name="ActivationId"></param>
        /// <param name="licenserClientId"></param>
        /// <param name="licenserClientSecret"></param>
        /// <returns>ApplicationLicenseModel</returns>
        public static ApplicationLicenseModel GetApplicationLicenseData(string licenseUpgradeUrl, string ActivationId, string licenserClientId, string licenserClientSecret)
        {
            try
            {
               
                // The activation id is appended directly to the base, so licenseUpgradeUrl must
                // already end with the separator the server expects; a base ending in '/' with id
                // A1 gives base + A1.
                string Url = licenseUpgradeUrl + ActivationId;
                // Builds an HTTP Basic credential by joining id and secret with a colon, UTF-8
                // encoding it and then Base64 encoding it; for example, id:secret becomes
                // aWQ6c2VjcmV0.
                var authKey = licenserClientId + ":" + licenserClientSecret;
                var encodedCredentials = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(authKey));
                using (var webClient = new WebClient())
                {
                    webClient.Encoding = System.Text.Encoding.UTF8;
                    webClient.Headers.Add("content-type", "application/json");
                    webClient.Headers.Add(HttpRequestHeader.Authorization, "Basic " + encodedCredentials);
                    // This sets TLS 1.2 process-wide through ServicePointManager, so later
                    // connections that rely on this setting are affected too. It has to run before
                    // DownloadString for this request to use it.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    // DownloadString throws a WebException on an error status, and the catch turns
                    // it into a logged null.
                    var responseResult = webClient.DownloadString(Url);
                    JObject jObect = JObject.Parse(responseResult);
                    // If the JSON has no status property, the indexer returns null and ToString
                    // throws, which lands in the catch. A status that is JSON null or empty takes
                    // the else branch, which logs the raw body.
                    if (!string.IsNullOrEmpty((jObect["status"]).ToString()))
                    {
                        // Json.NET copies matching property names from the whole reply onto
                        // ApplicationLicenseModel. The result replaces the shared static field, so
                        // later readers of that field see the most recent successful read.
                        appLicenseInfo = JToken.FromObject(jObect).ToObject<ApplicationLicenseModel>();
                       
                        return appLicenseInfo;
                    }
                    else
                    {
                        Logger.LogError("Error in ping Function: " + responseResult);
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                // Network, parse and missing-status failures all return null here, so callers must
                // check the result for null.
                Logger.LogError("Exception in ping Function: " + ex?.ToString());
                return null;
            }
        }
        /// <summary>
        /// Shared by all calls. It starts as an empty model, and each successful license read
        /// overwrites it.
        /// </summary>
        static ApplicationLicenseModel appLicenseInfo = new ApplicationLicenseModel();
        #endregion
    }
}
