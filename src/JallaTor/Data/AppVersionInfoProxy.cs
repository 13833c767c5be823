/*
 * Exposes the current app version, held in Data as an AppVersionInfo, under the PROXY_VERSION_INFO
 * name.
 */
using System;
using UnityEngine;
using JallaTor.Common;
using LitJson;
using JallaTor;
using JallaTor.Application;
using PureMVC.Patterns;
using PureMVC.Interfaces;


namespace JallaTor.Data
{
	public class AppVersionInfoProxy : IProxy
	{
		public string ProxyName
		{
			get{ return ProxyDef.PROXY_VERSION_INFO; }
		}

		private object m_info;
		public object Data
		{
			get{ return m_info; }
			set{ m_info = value; }
		}

		public void OnRegister()
		{ }
		
		public void OnRemove()
		{ }
		
		public VersionCode CurrentVersion
		{
			set{
				// Each assignment also sends SaveVersion, so the new value is written to
				// version.txt.
				Version.CurrentVersion = value;
				AppFacade.Instance.SendNotification("SaveVersion");
			}
			get{
				return Version.CurrentVersion;
			}
		}

		private AppVersionInfo Version
		{
			get{ return Data as AppVersionInfo; }
		}
	}
}
