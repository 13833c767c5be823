/*
 * Keeps the player's account record in a PureMVC proxy and persists part of it with PlayerPrefs.
 * Registering the proxy calls Load, which restores Platform and PID, and Save writes those two
 * back and logs them. UID, Name, Status and Ret1 to Ret4 exist only in memory. The proxy forwards
 * Platform and Ret1 to Ret4 to the AccountInfo held in Data, which the constructor creates so Load
 * always has an object to fill.
 */
using JallaTor.Data;
using JallaTor.Common;
using PureMVC.Patterns;
using UnityEngine;

namespace JallaTor.Data
{
    public class AccountInfoProxy : PureMVC.Interfaces.IProxy
    {
        /// <summary>
        /// PlayerPrefs keys for the two persisted fields; Load and Save must use the same keys.
        /// </summary>
        public static string PLAYER_PREFS_PLATFORM = "Account:Platform";
        public static string PLAYER_PREFS_PID = "Account:Pid";

        public AccountInfoProxy()
        {
            // Created here, before registration, because OnRegister calls Load, which writes into
            // it.
            this.Data = new AccountInfo();
        }

        public string ProxyName
        {
            get
            {
                return ProxyDef.PROXY_ACCOUNT_INFO;
            }
        }

        /// <summary>
        /// Public and settable; replacing it with anything other than an AccountInfo makes Account
        /// null, and every forwarding member then throws NullReferenceException.
        /// </summary>
        public object Data { get; set; }

        public void OnRegister()
        {
            Load();
        }

        public void OnRemove()
        {

        }

        public void Save()
        {
            // PlayerPrefs.SetString keeps values in memory until Unity flushes PlayerPrefs, for
            // example on PlayerPrefs.Save or on a normal quit.
            PlayerPrefs.SetString(PLAYER_PREFS_PLATFORM, Account.Platform);
            PlayerPrefs.SetString(PLAYER_PREFS_PID, Account.PID);

            JallaTor.Common.Logger.LogMsg("save account, platform=" + Account.Platform + ", pid=" + Account.PID);
        }

        public void Load()
        {
            // The fallbacks match AccountInfo's own defaults: "Debug" for the platform and an
            // empty PID when nothing has been saved.
            Account.Platform = PlayerPrefs.GetString(PLAYER_PREFS_PLATFORM, "Debug");
            Account.PID = PlayerPrefs.GetString(PLAYER_PREFS_PID, "");
        }

        AccountInfo Account
        {
            get
            {
                return this.Data as AccountInfo;
            }
        }

        public string Platform
        {
            get
            {
                return Account.Platform;
            }

            set
            {
                Account.Platform = value;
            }
        }

        /// <summary>
        /// Ret1 to Ret4 pass straight through to AccountInfo, and Save does not store them.
        /// </summary>
        public string Ret1
        {
            get
            {
                return Account.Ret1;
            }
            set
            {
                Account.Ret1 = value;
            }
        }

        public string Ret2
        {
            get
            {
                return Account.Ret2;
            }
            set
            {
                Account.Ret2 = value;
            }
        }

        public string Ret3
        {
            get
            {
                return Account.Ret3;
            }
            set
            {
                Account.Ret3 = value;
            }
        }

        public string Ret4
        {
            get
            {
                return Account.Ret4;
            }
            set
            {
                Account.Ret4 = value;
            }
        }

    }

    /// <summary>
    /// Plain in-memory account record; every string field starts non-null, so a read before any
    /// assignment returns an empty string or "Debug" rather than null.
    /// </summary>
    public class AccountInfo
    {
        private string m_uid = string.Empty;
        public string UID
        {
            get
            {
                return m_uid;
            }
            set
            {
                m_uid = value;
            }
        }

        private string m_name = string.Empty;
        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
            }
        }

        private string m_platform = "Debug";
        public string Platform
        {
            get
            {
                return m_platform;
            }
            set
            {
                m_platform = value;
            }
        }

        private string m_pid = string.Empty;
        public string PID
        {
            get
            {
                return m_pid;
            }
            set
            {
                m_pid = value;
            }
        }

        private int m_status = 0;
        public int Status
        {
            get
            {
                return m_status;
            }

            set
            {
                m_status = value;
            }
        }

        private string m_ret1 = string.Empty;
        public string Ret1
        {
            get
            {
                return m_ret1;
            }
            set
            {
                m_ret1 = value;
            }
        }

        private string m_ret2 = string.Empty;
        public string Ret2
        {
            get
            {
                return m_ret2;
            }
            set
            {
                m_ret2 = value;
            }
        }

        private string m_ret3 = string.Empty;
        public string Ret3
        {
            get
            {
                return m_ret3;
            }
            set
            {
                m_ret3 = value;
            }
        }

        private string m_ret4 = string.Empty;
        public string Ret4
        {
            get
            {
                return m_ret4;
            }
            set
            {
                m_ret4 = value;
            }
        }
    }
}
