/*
 * Supplies the application's PureMVC facade singleton and the notification names that the startup
 * commands and mediators pass between them. Notifications are matched by string value, so senders
 * and listeners must agree on each constant's value, not on its identifier. Every value here is
 * distinct.
 */
using System;
using System.Security.Cryptography;
using JallaTor.Data;
using JallaTor.Common;
using PureMVC.Interfaces;
using PureMVC.Patterns;

namespace JallaTor.Application
{
    public class AppFacade : Facade
    {
        /// <summary>
        /// Returns whatever already sits in the shared Facade.m_instance field, so an AppFacade is
        /// created only if this property runs before anything else fills that field.
        /// </summary>
        public new static IFacade Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both saw null from each creating one.
                if (Facade.m_instance == null)
                {
                    lock (Facade.m_staticSyncRoot)
                    {
                        if (Facade.m_instance == null)
                            Facade.m_instance = new AppFacade();
                    }
                }
                return Facade.m_instance;
            }
        }

        /// <summary>
        /// These values are const, so they are copied into calling code at compile time, and
        /// changing one means rebuilding every assembly that uses it.
        /// </summary>
        public const string NOTI_STR_APPSTARTUP = "AppStartUp";

        #region Zip解压
        public const string NOTI_STR_EXTRACT_RES = "ExtractResource";
        public const string NOTI_STR_EXTRACT_RES_FILE = "ExtractResourceFile";
        public const string NOTI_STR_EXTRACT_RES_PROGRESS = "ExtractResourceProgess";
        public const string NOTI_STR_EXTRACT_LUA_SCRIPT = "ExtractLuaScript";
        #endregion

        #region 升级
        public const string NOTI_STR_UPGRADE_FINISH = "UpgradeFinish";
        public const string NOTI_STR_UPGRADE_PERCENT = "UpgradePercent";
        public const string NOTI_STR_UPGRADE_BYTES = "UpgradeBytes";
        public const string NOTI_STR_INSTALL_UPGRADE = "InstallUpgrade";

        public const string NOTI_STR_UPGRADE_INFO_FETCH_FAILED = "UpgradeInfoFetchFailed";
        public const string NOTI_STR_UPGRADE_INFO_FETCH_SUCCESS = "UpgradeInfoFetchSuccess";
        #endregion

        #region 更新配置
        public const string NOTI_STR_FETCH_VERSION_INFO = "FetchVersionInfo";
        public const string NOTI_STR_FETCH_VERSION_INFO_SUCC = "FetchVersionInfoSuccess";
        public const string NOTI_STR_FETCH_VERSION_INFO_FAILED = "FetchVersionInfoFailed";

        public const string NOTI_STR_FETCH_CONFIG_INFO = "FetchConfigInfo";
        /// <summary>
        /// Sent by FetchConfigInfoCmd right after it registers the system config proxy.
        /// </summary>
        public const string NOTI_STR_FETCH_CONFIG_INFO_SUCC = "FetchConfigInfoSucc";
        #endregion

        #region 获取服务器列表
        public const string NOTI_STR_FETCH_SERVER_URL_INFO = "FetchServerURLInfo";
        #endregion

        #region Lua Script Startup
        public const string NOTI_STR_LUA_SCRIPT_STARTUP = "LuaScriptStartUp";
        #endregion

        #region Save Version
        public const string NOTI_STR_SAVE_VERSION = "SaveVersion";
        #endregion

        public const string NOTI_STR_FETCH_SERVER_LIST_SUCC = "FetchServerListSuccess";

        /// <summary>
        /// Sent by FetchConfigInfoCmd in local-test mode and by LoadDllCmd after its last DLL.
        /// </summary>
        public const string NOTI_STR_LOAD_CSHARP_CONF = "LoadCSharpConf";
        public const string NOTI_STR_LOAD_CSHARP_CONF_SUCC = "LoadCSharpConfSuccess";

        //Loading process 
        public const string NOTI_STR_LOADING_PERCENT_CHANGE = "LoadingPercentChange";

        //LoadDll
        public const string NOTI_STR_LOAD_DLL = "LoadDLL";

        //LoadPridetraConfig
        public const string NOTI_STR_LOAD_PRIDETRA_CONFIG = "LoadPridetraConfig";

        // Load Text
        public const string NOTI_STR_LOAD_TEXT = "LoadPridetraText";

        //Reload Localization
        public const string NOTI_STR_RELOAD_LOCALIZATION = "ReloadLocalization";

    }
}
