/*
 * Holds system settings parsed from key/value text by SysUtil.ParseConfigText, keeping them both
 * as a string map and as a matching JsonData object. Required keys such as UPGRADE_URL,
 * URLS_CONFIG, LOCAL_TEST and SANDBOX are read directly and throw KeyNotFoundException when
 * absent. The force-install URLs and TIME_ZONE fall back to defaults when they are absent.
 */
using System.Collections.Generic;
using LitJson;
using JallaTor.Common;
using JallaTor.Application;

namespace JallaTor.Data
{
    public class SystemConfigInfo
    {
        Dictionary<string, string> m_confMap = new Dictionary<string, string>();
        JsonData m_confJson = new JsonData();
        /// <summary>
        /// Every parsed pair is copied into m_confJson, so ConfigJsonData exposes the same entries
        /// as a JSON object with string values.
        /// </summary>
        public SystemConfigInfo(string text)
        {
            m_confMap.Clear();
            m_confMap = SysUtil.ParseConfigText(text);
            foreach (string key in m_confMap.Keys)
            {
                m_confJson[key] = m_confMap[key];
            }
        }

        public string UpgradeURL
        {
            get { return m_confMap["UPGRADE_URL"]; }
        }

        public string ServerURL
        {
            get { return m_confMap["URLS_CONFIG"]; }
        }

        public string AnnounceURL
        {
            get { return m_confMap["ANNOUNCEMENT_URL"]; }
        }

        public JsonData ConfigJsonData
        {
            get { return m_confJson; }
        }

        /// <summary>
        /// bool.Parse accepts "true" or "false" in any letter case and throws FormatException on
        /// any other text.
        /// </summary>
        public bool IsLocalTest
        {
            get { return bool.Parse(m_confMap["LOCAL_TEST"]); }
        }

        public bool IsSandbox
        {
            get { return bool.Parse(m_confMap["SANDBOX"]); }
        }

        string FORCE_INSTALL_URL_IOS
        {
            get
            {
                return m_confMap.ContainsKey("FORCE_INSTALL_URL_IOS") ? m_confMap["FORCE_INSTALL_URL_IOS"] : string.Empty;
            }
        }

        string FORCE_INSTALL_URL_ANDROID
        {
            get
            {
                return m_confMap.ContainsKey("FORCE_INSTALL_URL_ANDROID") ? m_confMap["FORCE_INSTALL_URL_ANDROID"] : string.Empty;
            }
        }

        /// <summary>
        /// Android returns the Android URL and iOS returns the iOS URL; every other platform,
        /// including the editor, gets an empty string.
        /// </summary>
        public string FORCE_INSTALL_URL
        {
            get
            {
                if(UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android)
                    return FORCE_INSTALL_URL_ANDROID;
                else if(UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer)
                    return FORCE_INSTALL_URL_IOS;
                else
                    return "";

            }
        }

        /// <summary>
        /// Defaults to 8 when the key is absent, which matches ClockMgr's initial zone. A present
        /// but non-numeric value makes int.Parse throw.
        /// </summary>
        public int TIME_ZONE
        {
            get { return  m_confMap.ContainsKey ("TIME_ZONE")?int.Parse(m_confMap ["TIME_ZONE"]):8; }
        }
    }
}
