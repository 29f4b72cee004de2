/*
 * Gives the page a freshly generated signature on first load and exposes a page method that
 * publishes a message through one shared ExpressIM instance, which is built from Config.Current
 * when the class is first used.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using ExpressIM.Web;

namespace ExpressIM.Test
{
    public class Test : System.Web.UI.Page
    {
        /// <summary>
        /// 签名
        /// </summary>
        public string Signature = string.Empty;
        public static string appkey = Config.Current.AppKey;//需要根据应用实际情况修改
        public static string secretkey = Config.Current.SecretKey;//需要根据应用实际情况修改
        public static string host = Config.Current.Host;//需要根据IM服务器主机的所在环境修改
        private static ExpressIM server = new ExpressIM(appkey, secretkey, host);//提供REST调用接口

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                Signature = server.GetSignature();//取签名
            }
        }

        [System.Web.Services.WebMethod]
        public static void Publish(string message, string channel)
        {
            // A null or empty message is replaced by a default test text; the publish response is
            // discarded.
            if (string.IsNullOrEmpty(message))
                message = "服务端发送测试";
            server.Publish(channel, message);
        }
    }
}
