/*
 * Holds static user-facing strings in Chinese for network errors, reconnecting, version and
 * upgrade fetching, resource extraction, config and font initialization, and message boxes.
 */
namespace JallaTor
{
	public class TextDef
	{
        public TextDef() { }
        /// <summary>
        /// These are static fields, not constants, so they can be reassigned at runtime.
        /// </summary>
        public static string NetworkError = "无法连接到服务器，请检查您的网络";
        public static string Reconnect = "重新连接";

        public static string VersionError = "获取版本信息失败，请检查网络！";
        public static string OK = "好的";
        public static string ForceUpdate = "此版本为强制更新版本，请点击下载！";
        public static string FETCH_VERSION_INFO_TEXT = "正在获取版本信息";
        public static string FETCH_VERSION_FAIL_TEXT = "获取版本信息失败，请检查您的网络";
        public static string FETCH_UPGRADE_INFO_TEXT = "正在检查更新";
        public static string FETCH_UPGRADE_FAIL_TEXT = "更新资源失败，请检查您的网络";
        public static string INSTALL_UPGRADE_INFO_TEXT = "正在安装更新";
        public static string EXTRACT_RESOURCE_TEXT = "资源正在解压，不消耗流量!";

		public static string LOAD_CONFIG_SUCC_TEXT = "配置表加载完成";

        public static string FETCH_SERVER_INFO = "正在获取服务器信息...";

        public static string INIT_CONFIG_TEXT = "正在初始化配置表";
        public static string INIT_FONT_TEXT = "正在初始化字体";
        public static string MSGBOX_TITLE = "提示";

        /// <summary>
        /// Contains a {0:s} placeholder, so it must be filled with string.Format before display.
        /// </summary>
        public static string TIP_NO_WIFI = "检查到{0:s}资源下载，当前不是wifi状态, 是否继续?";
        public static string MSGBOX_Quit = "退出";
        public static string IO_EXCEPTION = "磁盘异常，请检测手机存储容量";
	}
}
