/*
 * Writes the current version, read from the version-info proxy, as one line in version.txt under
 * the persistent platform resource folder. It runs on the SaveVersion notification that
 * AppVersionInfoProxy sends whenever CurrentVersion is set.
 */
using System;
using System.IO;

using UnityFramework.Resource;

using JallaTor.Application;
using JallaTor.Common;
using JallaTor.Data;
using PureMVC.Patterns;
using PureMVC.Interfaces;

namespace JallaTor.Command
{
	/// <summary>
	/// 保存当前版本号
	/// </summary>
	public class SaveVersionCmd : SimpleCommand
	{
		public override void Execute (INotification notification)
		{
			SaveVersionInfo();
		}

		private void SaveVersionInfo()
		{
			try {
				if(ResPathManager.PERSISTENT_RES_PLATFORM_URL != "") {
					using(FileStream fs = new FileStream(ResPathManager.PERSISTENT_RES_PLATFORM_URL + "/version.txt",
					                                     FileMode.OpenOrCreate, FileAccess.ReadWrite)) {
						fs.SetLength(0);
						StreamWriter sw = new StreamWriter(fs);
						AppVersionInfoProxy proxy = AppFacade.Instance.RetrieveProxy(ProxyDef.PROXY_VERSION_INFO) as AppVersionInfoProxy;
						sw.WriteLine(proxy.CurrentVersion.ToString());
						sw.Flush();
						sw.Close();
					}
				}
			}
			catch(System.Exception e) {
				Logger.LogError(e.ToString());
				try {
					// Removes a possibly partial file before the failure is passed to
					// OnIOException.
					File.Delete(ResPathManager.PERSISTENT_RES_PLATFORM_URL + "/version.txt");
				}
				catch(System.Exception ex) {
					UnityEngine.Debug.LogError(ex.ToString());
					
				}
				if(App.Instance.OnIOException != null) {
					
					App.Instance.OnIOException(e);
				}
			}
		}
	}
}
