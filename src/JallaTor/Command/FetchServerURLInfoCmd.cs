/*
 * Fetches the server list. It builds a URL from the notification body plus the version, platform
 * and pId read from registered proxies, then requests it as text with a timeout. On failure, a
 * missing serverList key or any exception, it shows a network-error box whose button calls
 * StartLoad again. On success it replaces ServerListInfoProxy. On the first load it sends
 * FetchServerListSuccess and then LuaScriptStartUp; on later loads it calls OnReloadServerURLSucc.
 */
using System;
using JallaTor.Common;
using JallaTor.Net;
using PureMVC.Interfaces;
using UnityFramework.Resource;
using JallaTor.Data;
using JallaTor.Application;
using LitJson;
using System.Text;
using UnityEngine;

namespace JallaTor.Command
{
    public class FetchServerURLInfoCmd : PureMVC.Patterns.SimpleCommand
	{
		public override void Execute (INotification notification)
		{
            if (Application.App.ProfileLoadTime)
                UnityEngine.Debug.Log("FetchServerURLInfoCmd:Execute" + "  time:" + Time.time);
            // The base URL is expected to already contain a query string, since every parameter is
            // appended with "&": "list?a=1" becomes "list?a=1&version=V&platform=P&pId=I".
            string baseURL = notification.Body as string;
			AppVersionInfo version = (AppVersionInfo)AppFacade.Instance.RetrieveProxy(ProxyDef.PROXY_VERSION_INFO).Data;
			SystemConfigInfo sys   = (SystemConfigInfo)AppFacade.Instance.RetrieveProxy(ProxyDef.PROXY_SYSTEM_CONFIG).Data;
			AccountInfo account = (AccountInfo)AppFacade.Instance.RetrieveProxy(ProxyDef.PROXY_ACCOUNT_INFO).Data;
			StringBuilder url   = new StringBuilder();
			url.Append(baseURL)
                .Append("&version=")
				.Append(version.CurrentVersion)
				.Append("&platform=")
				.Append(account.Platform);

			url.Append("&pId=")
				.Append(account.PID);

			// The URL is kept so retries from the message box reuse it without reading the proxies
			// again.
			m_url = url.ToString();
			StartLoad();
		}

		private void StartLoad ()
		{
            UnityEngine.Debug.Log("Fetch server url:" + m_url);
            // A new GUID is appended on every attempt, retries included, so each request URL
            // differs.
            m_requestId = UFResource.ReqText(m_url + "&guid=" + SysUtil.CreateGUID(), 
				OnURLsLoaded, 
				()=>{
					m_requestId = string.Empty;
                    Application.App.Instance.OnOKMsgBoxWithString(TextDef.NetworkError, () =>
                    {
                        StartLoad();
                    }, TextDef.Reconnect);
				});
			// The timeout is registered against the id just returned by ReqText.
			UFResource.AddTimeoutTick (m_requestId, Application.App.RequestTimeout);
		}

		private void OnURLsLoaded (string text)
        {
            if (Application.App.ProfileLoadTime)
                UnityEngine.Debug.Log("FetchServerURLInfoCmd:OnURLsLoaded" + "  time:" + Time.time + "\n" + text);
			try {
				JsonData jd = JsonMapper.ToObject (text);
				// A response without serverList is treated like a network failure and offers a
				// retry.
				if (!jd.ContainsKey ("serverList")) {
					Common.Logger.LogMsg ("load serverList error: " + text);
					Application.App.Instance.OnOKMsgBoxWithString (TextDef.NetworkError, () => {
                        StartLoad();
					}, TextDef.Reconnect);
					return;
				}

				// Only the key's presence is checked; its value is ignored. The flag is set to
				// true here and never reset.
				if (jd.ContainsKey ("isVerify")) {
                    Application.App.Instance.IsVerifyVersion = true;
				}
                UnityEngine.Debug.LogError ("isVerify version:" + Application.App.Instance.IsVerifyVersion);
				ServerListInfo si = new ServerListInfo (jd);

				ServerListInfoProxy sp = new ServerListInfoProxy ();
				sp.Data = si;
				// Any existing proxy is removed first, so a reload replaces the old server list.
				if (AppFacade.Instance.RetrieveProxy(sp.ProxyName)!=null)
					AppFacade.Instance.RemoveProxy (sp.ProxyName);
				AppFacade.Instance.RegisterProxy (sp);
                
                // The flag is cleared before the notifications are sent, so any later fetch goes
                // to the reload callback.
                if(Application.App.Instance.IsFirstLoadServerURL) {
                    Application.App.Instance.IsFirstLoadServerURL = false;
                    AppFacade.Instance.SendNotification("FetchServerListSuccess");
                    AppFacade.Instance.SendNotification("LuaScriptStartUp");
                } else {
                    if(Application.App.Instance.OnReloadServerURLSucc != null) {
                        Application.App.Instance.OnReloadServerURLSucc();
                    }
                }
			
			} catch (Exception e) {
                // Parse errors and errors from building ServerListInfo all lead to the same retry
                // prompt.
                Common.Logger.LogError("load serverList exception: " + e.ToString());
				Common.Logger.LogError ("load serverList exception: " + text);
                Application.App.Instance.OnOKMsgBoxWithString(TextDef.NetworkError, () => {
                    StartLoad();
				}, TextDef.Reconnect);
			}
		}

		private string m_url = string.Empty;
		private string m_requestId = string.Empty;
	}
}
