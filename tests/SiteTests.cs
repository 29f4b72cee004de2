using System;
using System.Configuration;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using NUnit.Framework;

namespace ExpressIMTests
{
    public class SiteTests
    {
        static readonly string AppKey = ConfigurationManager.AppSettings["AppKey"];
        static readonly string SecretKey = ConfigurationManager.AppSettings["SecretKey"];
        static readonly string Host = ConfigurationManager.AppSettings["Host"];
        static ImServer imServer;

        [OneTimeSetUp]
        public void StartImServer()
        {
            imServer = new ImServer(new Uri(Host).Port, AppKey, SecretKey);
        }

        // The site compiles each .aspx into a subclass of its page class and runs Page_Load on a GET.
        class TestPage : ExpressIM.Test.Test { public void Get() { Page_Load(this, EventArgs.Empty); } }
        class WebTestPage : ExpressIM.Web.Test { public void Get() { Page_Load(this, EventArgs.Empty); } }

        /// <summary>
        /// The signature must be AES-ECB with no padding under the ASCII secret key, decrypting to
        /// "000" plus milliseconds within the last five seconds. For example, a signature made 1200
        /// ms ago passes, while one stamped later than now fails.
        /// </summary>
        static void AssertSignsNow(string signature)
        {
            using (var aes = new AesManaged { Key = Encoding.ASCII.GetBytes(SecretKey), Mode = CipherMode.ECB, Padding = PaddingMode.None })
            {
                var bytes = Convert.FromBase64String(signature);
                var plain = Encoding.ASCII.GetString(aes.CreateDecryptor().TransformFinalBlock(bytes, 0, bytes.Length));
                StringAssert.StartsWith("000", plain);
                var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                Assert.That(long.Parse(plain.Substring(3)), Is.InRange(now - 5000, now));
            }
        }

        [Test]
        public void TestPageSignsWithConfiguredKey()
        {
            var page = new TestPage();
            page.Get();
            AssertSignsNow(page.Signature);
        }

        [Test]
        public void WebTestPageShowsConfigurationAndSigns()
        {
            var page = new WebTestPage();
            page.Get();
            Assert.That(page.Appkey, Is.EqualTo(AppKey));
            Assert.That(page.Host, Is.EqualTo(Host));
            AssertSignsNow(page.Signature);
        }

        /// <summary>
        /// The whole list for the channel is compared, so a second publish to the same channel
        /// fails the test, and a channel that got nothing throws KeyNotFoundException. The server
        /// stores a message before it answers, so reading right after a publish that awaited its
        /// answer sees it.
        /// </summary>
        static void AssertArrives(Action<string, string> publish, string message, string channel, string expected)
        {
            publish(message, channel);
            lock (imServer.Messages)
                Assert.That(imServer.Messages[channel], Is.EqualTo(new[] { expected }));
        }

        [Test]
        public void TestPagePublishesToChannel()
        {
            // Spaces, "&", "=" and non-ASCII text check form encoding, since an unescaped "&" or
            // "=" would split the content field when the server parses the body.
            AssertArrives(ExpressIM.Test.Test.Publish, "你好 a&b=c", "test", "你好 a&b=c");
        }

        [Test]
        public void WebTestPagePublishesToChannel()
        {
            AssertArrives(ExpressIM.Web.Test.Publish, "你好 a&b=c", "web", "你好 a&b=c");
        }

        [Test]
        public void EmptyMessageIsSentAsServerTest()
        {
            AssertArrives(ExpressIM.Test.Test.Publish, "", "empty-test", "服务端发送测试");
            AssertArrives(ExpressIM.Web.Test.Publish, "", "empty-web", "服务端发送测试");
        }

        [Test]
        public void RefusedPublishThrows()
        {
            // A wrong secret key gives a signature the server refuses with 403, which must surface
            // as a WebException.
            Assert.Throws<WebException>(() => new ExpressIM.Test.ExpressIM(AppKey, "WRONG_SECRET_KEY", Host).Publish("c", "m"));
            Assert.Throws<WebException>(() => new ExpressIM.Web.ExpressIM(AppKey, "WRONG_SECRET_KEY").Publish("c", "m"));
        }
    }
}
