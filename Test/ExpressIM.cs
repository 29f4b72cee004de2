/*
 * Sends messages to a channel through an HTTP form POST that is authenticated by an app key plus a
 * signature. ExpressIM holds the key, secret and host, builds the parameter dictionary in Publish,
 * and passes it to Http, which encodes it and posts it. The signature is recomputed on every call
 * from the current UTC time encrypted with the secret, so each request carries a fresh value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;


namespace ExpressIM.Test
{
    public class ExpressIM
    {
        private string _appkey = string.Empty;
        private string _secretkey = string.Empty;
        private string _host = string.Empty;

        public ExpressIM(string appkey, string secretkey, string host)
        {
            _appkey = appkey;
            _secretkey = secretkey;
            _host = host;
        }

        /// <summary>
        /// 发布消息到某个频道
        /// </summary>
        /// <param name="channel">频道名</param>
        /// <param name="message">发送消息内容</param>
        /// <returns></returns>
        public string Publish(string channel, string message)
        {
            Dictionary<string, string> list = new Dictionary<string, string>();
            list.Add("appkey", _appkey);
            list.Add("signature", GetSignature());
            list.Add("channel", channel);
            list.Add("content", message);
            string url = _host.TrimEnd('/') + "/openapi/";
            string param = Http.BuildQueryStr(list);
            // Returns the raw response body; HTTP or network failures propagate as exceptions from
            // Post.
            string result = Http.Post(url, param);
            return result;
        }

        /// <summary>
        /// 产生签名
        /// </summary>
        /// <returns></returns>
        public string GetSignature()
        {
            Byte[] bytes = null;
            // The plaintext is "000" followed by milliseconds since the Unix epoch; a 13-digit
            // count gives 16 characters, exactly one AES block, which PaddingMode.None needs
            // because input that is not a whole number of blocks makes the encryptor throw.
            string str = string.Format("000{0}", (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds);
            //将字符串类型的secretKey转换成Ascii码数组
            Byte[] key = Encoding.ASCII.GetBytes(_secretkey);

            //应用AES加密算法，填充方式为PaddingMode.None
            using (AesManaged provider = new AesManaged { Key = key, Mode = CipherMode.ECB, Padding = PaddingMode.None })
            {
                ICryptoTransform transform = provider.CreateEncryptor();

                using (var ms = new MemoryStream())
                {
                    using (var cs = new CryptoStream(ms, transform, CryptoStreamMode.Write))
                    {
                        using (var sw = new StreamWriter(cs))
                        {
                            sw.Write(str);
                        }
                        // Read only after the StreamWriter is disposed, which also disposes the
                        // CryptoStream and flushes the final block; reading earlier could miss it,
                        // and ToArray still works on a closed MemoryStream.
                        bytes = ms.ToArray();
                    }
                }
            }
            // One 16-byte encrypted block yields a 24-character Base64 string.
            return Convert.ToBase64String(bytes);
        }

    }

    public class Http
    {
        /// <summary>
        /// 从Dictionary获取url参数串
        /// </summary>
        /// <param name="dicList"></param>
        /// <returns></returns>
        public static string BuildQueryStr(Dictionary<string, string> dicList)
        {
            string str = string.Empty;
            foreach (var item in dicList)
            {
                // Keys are written as they are and values are UTF-8 URL-encoded, e.g. {"a":"x y"}
                // gives "a=x+y&" before trimming.
                str = str + item.Key + "=" + HttpUtility.UrlEncode(item.Value, Encoding.UTF8) + "&";
            }

            // Drops the trailing separator; an empty dictionary yields an empty string.
            return str.TrimEnd('&');
        }

        /// <summary>
        /// POST请求
        /// </summary>
        /// <param name="url"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public static string Post(string url, string param)
        {
            HttpWebRequest webRequest = null;
            if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {
                // Replaces the process-wide validation callback, so it applies to every later
                // HTTPS request, not only this one.
                ServicePointManager.ServerCertificateValidationCallback =
                    new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
                webRequest = WebRequest.Create(url) as HttpWebRequest;
                webRequest.ProtocolVersion = HttpVersion.Version10;
            }
            else
                webRequest = WebRequest.Create(url) as HttpWebRequest;

            webRequest.Method = "POST";
            webRequest.ContentType = "application/x-www-form-urlencoded";
            webRequest.Accept = "*/*";
            // Timeout is in milliseconds, 15 seconds here; redirects are not followed.
            webRequest.Timeout = 15000;
            webRequest.AllowAutoRedirect = false;
            HttpWebResponse response = null;
            StreamWriter requestWriter = null;
            string responseData = string.Empty;
            try
            {
                requestWriter = new StreamWriter(webRequest.GetRequestStream());
                requestWriter.Write(param);
                // Closing the writer completes the body before the response is requested.
                requestWriter.Close();
                response = webRequest.GetResponse() as HttpWebResponse;

                if (response != null)
                {
                    StreamReader responseReader = new StreamReader(response.GetResponseStream());
                    responseData = responseReader.ReadToEnd();
                    responseReader.Close();
                }
            }
            catch (Exception)
            {
                // Rethrows unchanged; the finally block still closes the writer and the response.
                throw;
            }
            finally
            {
                webRequest = null;
                if (requestWriter != null)
                    requestWriter.Close();
                requestWriter = null;
                if (response != null)
                    response.Close();
                response = null;
            }

            return responseData;
        }

        /// <summary>
        /// Https验证
        /// </summary>
        private static bool CheckValidationResult(Object sender, X509Certificate certificate, X509Chain chain,
                                                  System.Net.Security.SslPolicyErrors errors)
        {
            // Accepts the certificate only when the platform reported no SSL policy errors.
            return errors == System.Net.Security.SslPolicyErrors.None;
        }
    }
}
