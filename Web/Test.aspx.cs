/*
 * On first load the page gets the app key, a fresh signature and the host, and a static page
 * method lets the browser trigger a server-side publish.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace ExpressIM.Web
{
    public class Test : System.Web.UI.Page
    {
        /// <summary>
        /// One static client is shared by all requests. It holds only the two keys, which are read
        /// once.
        /// </summary>
        private static ExpressIM server = new ExpressIM(Config.Current.AppKey, Config.Current.SecretKey);

        public string Appkey = string.Empty;
        public string Signature = string.Empty;
        public string Host = string.Empty;
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                Appkey = Config.Current.AppKey;
                Signature = server.GetSignature();
                Host = Config.Current.Host;
            }
        }

        [System.Web.Services.WebMethod]
        public static void Publish(string message, string channel)
        {
            // A null or empty message is replaced by a fixed test text before publishing.
            if (string.IsNullOrEmpty(message))
                message = "服务端发送测试";

            server.Publish(channel, message);
        }
    }
}
