/*
 * Encodes a dictionary as a form-urlencoded body and posts it synchronously, returning the
 * response text. Post waits up to a 15-second timeout, does not follow redirects and closes its
 * writer and response on every path, while exceptions pass on to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;

namespace ExpressIM.Web
{
    /// <summary>
    ///Http公共操作类
    /// </summary>
    public class Http
    {
        /// <summary>
        /// Keys are copied as they are and values are URL-encoded as UTF-8. For {a: "x y", b: "1"}
        /// the result is "a=x+y&amp;b=1", and an empty dictionary gives an empty string.
        /// </summary>
        public static string BuildQueryStr(Dictionary<string, string> dicList)
        {
            string str = string.Empty;
            foreach (KeyValuePair<string, string> pair in dicList)
            {
                str = str + pair.Key + "=" + HttpUtility.UrlEncode(pair.Value, Encoding.UTF8) + "&";
            }
            return str.TrimEnd('&');
        }

        /// <summary>
        /// 发起Post请求
        /// </summary>
        /// <param name="url"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public static string Post(string url, string param)
        {
            HttpWebRequest request;
            if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {
                // This sets a process-wide callback, so it affects every later HTTPS request in
                // the application and not only this one. The callback accepts a certificate only
                // when no policy error was found.
                ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;
                request = WebRequest.Create(url) as HttpWebRequest;
                request.ProtocolVersion = HttpVersion.Version10;
            }
            else
            {
                request = WebRequest.Create(url) as HttpWebRequest;
            }
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.Accept = "*/*";
            request.Timeout = 15000;
            // Redirects are not followed, so the caller gets the first reply from the given URL.
            request.AllowAutoRedirect = false;
            HttpWebResponse response = null;
            StreamWriter requestWriter = null;
            string responseData = string.Empty;
            try
            {
                requestWriter = new StreamWriter(request.GetRequestStream());
                requestWriter.Write(param);
                // Closing the request stream completes the body before GetResponse sends the
                // request.
                requestWriter.Close();
                response = request.GetResponse() as HttpWebResponse;
                if (response != null)
                {
                    StreamReader responseReader = new StreamReader(response.GetResponseStream());
                    responseData = responseReader.ReadToEnd();
                    responseReader.Close();
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                request = null;
                if (requestWriter != null)
                    requestWriter.Close();
                requestWriter = null;
                if (response != null)
                    response.Close();
                response = null;
            }
            return responseData;
        }

        private static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }
    }
}
