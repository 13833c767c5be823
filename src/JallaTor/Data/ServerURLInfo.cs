/*
 * Parses config text into a verify-version threshold and two resource URLs, and picks the URL from
 * the current app version.
 */
using System.Collections.Generic;

using LitJson;
using JallaTor.Common;
using UnityEngine;
using JallaTor.Data;
using JallaTor.Application;

using JallaTor;
using PureMVC.Interfaces;

namespace JallaTor.Data
{
	// 设备校验版
	class ServerURLInfo
	{
		public ServerURLInfo(string text)
		{
			Dictionary<string, string> m = SysUtil.ParseConfigText(text);

			// A missing key makes the dictionary indexer throw KeyNotFoundException.
			m_verifyVersoin = new VersionCode(m["VERIFY_VERSION"]);
			m_onlineUrl = m["ONLINE_RES_URL"];
			m_verifyUrl = m["VERIFY_RES_URL"];
		}

		private VersionCode m_verifyVersoin;
		private string m_onlineUrl;
		private string m_verifyUrl;

		public string REMOTE_RES_URL {
			get{
				if(string.IsNullOrEmpty(m_verifyVersoin.ToString()))
					return m_onlineUrl;
				
				return IS_VERIFY_VERSION ? m_verifyUrl : m_onlineUrl;
			}
		}

		private bool IS_VERIFY_VERSION
		{
			get{
				AppVersionInfoProxy proxy = AppFacade.Instance.RetrieveProxy(ProxyDef.PROXY_VERSION_INFO) as AppVersionInfoProxy;
				return proxy.CurrentVersion >= m_verifyVersoin;				
			}
		}
	}
}
