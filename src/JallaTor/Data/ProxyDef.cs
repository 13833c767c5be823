namespace JallaTor.Data
{
    /// <summary>
    /// 代理类
    /// </summary>
    public class ProxyDef
    {
        /// <summary>
        /// 服务器地址配置  
        /// </summary>
        public static string PROXY_SERVER_URL_INFO = "server_url_info";
        /// <summary>
        /// 游戏素材版本信息
        /// </summary>
        public static string PROXY_VERSION_INFO = "app_version_info";
        /// <summary>
        /// 账号信息
        /// </summary>
        public static string PROXY_ACCOUNT_INFO = "account_info";
        /// <summary>
        /// 系统配置信息
        /// </summary>
        public static string PROXY_SYSTEM_CONFIG = "system_config";
        /// <summary>
        /// 服务器列表
        /// </summary>
        public static string PROXY_SERVER_LIST = "server_list";
    }
}
