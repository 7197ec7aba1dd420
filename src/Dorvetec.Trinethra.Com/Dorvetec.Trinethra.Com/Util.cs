using System.Net;

namespace Dorvetec.Trinethra.Com
{
    public static class Util
    {
        /// <summary>
        /// Returns true only for an HTTP 200 answer. Any exception, including a non-success status
        /// raised as WebException, gives false.
        /// </summary>
        public static bool IsInternetAvailable(string url)
        {
            try
            {
                //Creating the HttpWebRequest
                var request = WebRequest.Create(url) as HttpWebRequest;
                //Getting the Web Response.
                using (var response = request.GetResponse() as HttpWebResponse)
                {
                    //Returns TURE if the Status code == 200
                    return (response.StatusCode == HttpStatusCode.OK);
                }
            }
            catch
            {
                //Any exception will returns false.
                return false;
            }
        }
    }
}
