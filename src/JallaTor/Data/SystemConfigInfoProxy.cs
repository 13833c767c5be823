/*
 * Exposes the fields of a SystemConfigInfo held in Data as read-only properties, under the
 * system-config proxy name. Every property reads through the SystemInfo cast, and registering or
 * removing the proxy does nothing.
 */
using PureMVC.Interfaces;
using LitJson;

namespace JallaTor.Data
{
    public class SystemConfigInfoProxy : IProxy
    {
        #region IProxy 成员

        public string ProxyName
        {
            get { return ProxyDef.PROXY_SYSTEM_CONFIG; }
        }

        public object Data { get; set; }

        #endregion

        public string UpgradeURL { get { return SystemInfo.UpgradeURL; } }

        public string ServerURL { get { return SystemInfo.ServerURL; } }

        public string FORCE_INSTALL_URL { get { return SystemInfo.FORCE_INSTALL_URL; } }

        public int TIME_ZONE { get { return SystemInfo.TIME_ZONE; } }

        public bool IsLocalTest { get { return SystemInfo.IsLocalTest; } }

        public bool IsSandbox { get { return SystemInfo.IsSandbox; } }

        public JsonData ConfigJsonData { get { return SystemInfo.ConfigJsonData; } }

        #region IProxy 成员

        public void OnRegister()
        {
        }

        public void OnRemove()
        {
        }

        #endregion

        private SystemConfigInfo SystemInfo
        {
            // Data must hold a SystemConfigInfo before any property is read; otherwise this as
            // cast yields null and the getters throw.
            get { return Data as SystemConfigInfo; }
        }
    }

}
