// Stand-in for the IM server's open API, which can't be had here: it takes the publish POSTs of both parts
// (/openapi/ and /openapi/publish.ashx), checks the app key and the signature, and keeps each message under its channel.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;

public class ImServer
{
    public readonly Dictionary<string, List<string>> Messages = new Dictionary<string, List<string>>();
    readonly HttpListener _listener = new HttpListener();
    readonly string _appkey;
    readonly string _secretkey;

    public ImServer(int port, string appkey, string secretkey)
    {
        _appkey = appkey;
        _secretkey = secretkey;
        _listener.Prefixes.Add("http://127.0.0.1:" + port + "/openapi/");
        _listener.Start();
        _listener.BeginGetContext(Answer, null);
    }

    static void Main(string[] args)
    {
        new ImServer(int.Parse(args[0]), args[1], args[2]);
        Console.WriteLine("IM server stand-in on http://127.0.0.1:" + args[0] + "/openapi/");
        System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
    }

    void Answer(IAsyncResult ar)
    {
        var context = _listener.EndGetContext(ar);
        _listener.BeginGetContext(Answer, null);
        var request = context.Request;
        int status = 200;
        string answer;
        if (request.HttpMethod != "POST" || (request.Url.AbsolutePath != "/openapi/" && request.Url.AbsolutePath != "/openapi/publish.ashx"))
        {
            status = 404;
            answer = "no such call: " + request.HttpMethod + " " + request.Url.AbsolutePath;
        }
        else
        {
            var form = HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd(), Encoding.UTF8);
            string channel = form["channel"], content = form["content"];
            answer = Refusal(form["appkey"], form["signature"], channel);
            if (answer != null)
                status = 403;
            else
            {
                lock (Messages)
                {
                    if (!Messages.ContainsKey(channel))
                        Messages[channel] = new List<string>();
                    Messages[channel].Add(content);
                }
                Console.WriteLine(channel + ": " + content);
                answer = "published to " + channel;
            }
        }
        context.Response.StatusCode = status;
        var bytes = Encoding.UTF8.GetBytes(answer);
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }

    // why the publish is refused, or null when it may go
    string Refusal(string appkey, string signature, string channel)
    {
        if (appkey != _appkey)
            return "unknown appkey";
        if (string.IsNullOrEmpty(channel))
            return "no channel";
        try
        {
            var bytes = Convert.FromBase64String(signature);
            using (var aes = new AesManaged { Key = Encoding.ASCII.GetBytes(_secretkey), Mode = CipherMode.ECB, Padding = PaddingMode.None })
            {
                var plain = Encoding.ASCII.GetString(aes.CreateDecryptor().TransformFinalBlock(bytes, 0, bytes.Length));
                long millis;
                if (plain.StartsWith("000") && long.TryParse(plain.Substring(3), out millis)
                    && Math.Abs(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - millis) < 5 * 60 * 1000)
                    return null;
            }
        }
        catch (Exception) { }
        return "bad signature";
    }
}
