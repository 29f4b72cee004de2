/*
 * Supplies the application key, secret key and server host from the appSettings section through
 * one lazily created shared instance. Each property reads its setting again on every access, so a
 * missing key gives null rather than an error here.
 */
using System.Configuration;
using System.Web;

namespace ExpressIM.Web
{
    /// <summary>
    /// 用户配置Key
    /// </summary>
    public class Config
    {
        readonly static object _syncRoot = new object();

        private static Config _instance;
        public static Config Current
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both saw null from each building one.
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                            _instance = new Config();
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// 应用程序Key
        /// </summary>
        public string AppKey
        {
            get
            {
                return ConfigurationManager.AppSettings["AppKey"];
            }
        }

        /// <summary>
        /// 应用程序密钥
        /// </summary>
        public string SecretKey
        {
            get
            {
                return ConfigurationManager.AppSettings["SecretKey"];
            }
        }

        /// <summary>
        /// Express-IM 服务端节点
        /// </summary>
        public string Host
        {
            get
            {
                return ConfigurationManager.AppSettings["Host"];
            }
        }


    }
}
