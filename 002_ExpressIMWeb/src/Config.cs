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
                return "YOUR_APP_KEY";
            }
        }

        /// <summary>
        /// 应用程序密钥
        /// </summary>
        public string SecretKey
        {
            get
            {
                return "YOUR_SECRET_KEY_";
            }
        }

        /// <summary>
        /// Express-IM 服务端节点
        /// </summary>
        public string Host
        {
            get
            {
                return "http://imapi.example";
            }
        }


    }
}
