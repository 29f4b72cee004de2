/*
 * Built once at type load from Host, with trailing slashes removed before the path is added.
 */
using System;
using System.Web;

namespace ExpressIM.Web
{
    /// <summary>
    /// 接口地址
    /// </summary>
    public class InterfaceUrl
    {
        public static string publishUrl = Config.Current.Host.TrimEnd('/') + "/openapi/publish.ashx";
    }
}
