/*
 * Sends messages to the Express-IM server by posting form data with the application key, a fresh
 * time-based signature, the channel and the content, and returns the raw response body. The
 * signature is the current Unix time in milliseconds, prefixed with "000", encrypted with AES
 * under the secret key and encoded as Base64.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace ExpressIM.Web
{
    /// <summary>
    /// EIM服务端
    /// </summary>
    public class ExpressIM
    {
        private string _appkey = string.Empty;
        private string _secretkey = string.Empty;

        public ExpressIM(string appkey, string secretkey)
        {
            this._appkey = appkey;
            this._secretkey = secretkey;
        }

        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="channel">通道名</param>
        /// <param name="message">消息内容</param>
        /// <returns></returns>
        public string Publish(string channel, string message)
        {
            var param = new Dictionary<string, string>();
            param.Add("appkey", this._appkey);
            // A new signature is made for every publish because it depends on the current time.
            param.Add("signature", this.GetSignature());
            param.Add("channel", channel);
            param.Add("content", message);
            var paramStr = Http.BuildQueryStr(param);
            var res = Http.Post(InterfaceUrl.publishUrl, paramStr);

            return res;
        }

        /// <summary>
        /// 生成签名
        /// </summary>
        /// <returns></returns>
        public string GetSignature()
        {
            Byte[] bin = null;
            // Milliseconds since the Unix epoch. A 13-digit count, as for current times, plus the
            // "000" prefix gives 16 characters, exactly one AES block, which PaddingMode.None
            // needs.
            string Source = string.Format("000{0}", (long)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds);
            // The ASCII bytes of the secret key become the AES key, so the key must be 16, 24 or
            // 32 characters long or setting Key throws.
            Byte[] key = System.Text.Encoding.ASCII.GetBytes(this._secretkey);
            using (System.Security.Cryptography.AesManaged ae = new System.Security.Cryptography.AesManaged())
            {
                ae.Key = key;
                ae.Mode = System.Security.Cryptography.CipherMode.ECB;
                ae.Padding = System.Security.Cryptography.PaddingMode.None;

                using (System.Security.Cryptography.ICryptoTransform encryptor = ae.CreateEncryptor())
                {
                    using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream())
                    {
                        using (System.Security.Cryptography.CryptoStream writeStream = new System.Security.Cryptography.CryptoStream(memoryStream, encryptor, System.Security.Cryptography.CryptoStreamMode.Write))
                        {
                            using (System.IO.StreamWriter writer = new System.IO.StreamWriter(writeStream))
                            {
                                writer.Write(Source);
                            }

                            // Disposing the writer first closes the CryptoStream and flushes the
                            // final block. MemoryStream.ToArray still works after that close.
                            bin = memoryStream.ToArray();
                        }
                    }
                }
            }
            return Convert.ToBase64String(bin);
        }
    }
}
