/*
 * Decides which version.txt is current. If a persistent copy exists, the persistent and packaged
 * files are loaded concurrently, and CheckUseWho compares them once both arrive. If the packaged
 * version is newer, or either string fails to parse, the persistent directory is cleared and
 * extraction is flagged. With no persistent copy, it clears the directory and loads the packaged
 * file directly. OnLoaded registers the version proxy and sends SaveVersion and
 * FetchVersionInfoSuccess, then either ExtractResource or FetchConfigInfo.
 */
using System;
using System.IO;
using UnityFramework.Resource;
using JallaTor.Common;
using JallaTor.Data;
using JallaTor.Application;
using UnityEngine;
using PureMVC.Interfaces;

namespace JallaTor.Command
{
	public class FetchVersionInfoCmd:PureMVC.Patterns.SimpleCommand
	{
		public override void Execute (INotification notification)
        {
            if (Application.App.ProfileLoadTime)
                UnityEngine.Debug.Log("FetchVersionInfoCmd:Execute" + "  time:" + Time.time);
            StartLoad();
		}

        /// <summary>
        /// These two flags let CheckUseWho wait until both loads have finished, in whichever order
        /// they complete.
        /// </summary>
        private bool m_persistentVersionLoaded = false;
        private bool m_dataPathVersionLoaded = false;

        private string m_persistentVersionStr = string.Empty;
        private string m_dataPathVersionStr = string.Empty;

        /// <summary>
        /// Once set, this flag stays true. It picks the notification OnLoaded sends last.
        /// </summary>
        private bool m_needExtractResource = false;

        private void StartLoad()
        {
            m_persistentVersionLoaded = false;
            m_dataPathVersionLoaded = false;

            // Existence is checked on the plain persistent path, while the read below uses the
            // protocol-prefixed path.
            if (File.Exists(ResPathManager.PERSISTENT_RES_PLATFORM_URL + "/" + "version.txt"))
            {
                UFResource.ReqText(ResPathManager.GetPersistentResPathWithProtocol("", "/version.txt"),
                    OnPersistentConfigLoaded,
                    () =>
                    {
                        AppFacade.Instance.SendNotification("FetchVersionInfoFailed");
                    });

                UFResource.ReqText(ResPathManager.GetPackageResPath("version.txt"),
                    OnResPathConfigLoaded,
                    () =>
                    {
                        AppFacade.Instance.SendNotification("FetchVersionInfoFailed");
                    });
            }
            else
            {
                // With no persistent version file, resources must be extracted from the package.
                m_needExtractResource = true;
                ClearPersistentRes();

                try
                {
                    UFResource.ReqText(ResPathManager.GetPackageResPath("version.txt"), OnLoaded, 
                    () =>
                        {
                            AppFacade.Instance.SendNotification("FetchVersionInfoFailed");
                            Common.Logger.LogError("Don't Find config.txt in local path");
                        });
                }
                catch (Exception e)
                {
                    Common.Logger.LogError (e.ToString ());
                }
            }
        }

        private void OnPersistentConfigLoaded(string persistentConfig)
        {
            m_persistentVersionLoaded = true;
            m_persistentVersionStr = persistentConfig.Trim();
            CheckUseWho();
        }

        private void OnResPathConfigLoaded(string resPathConfig)
        {
            m_dataPathVersionLoaded = true;
            m_dataPathVersionStr = resPathConfig.Trim();
            CheckUseWho();
        }

        /// <summary>
        /// Each loader callback calls this method, and only the second call gets past the guards.
        /// Equal versions keep the persistent copy, because only a strictly greater packaged
        /// version switches to it.
        /// </summary>
        private void CheckUseWho()
        {
            if (!m_persistentVersionLoaded)
                return;

            if (!m_dataPathVersionLoaded)
                return;

            try
            {
                VersionCode dataPathVersion = new VersionCode(m_dataPathVersionStr);
                VersionCode persistentVersion = new VersionCode(m_persistentVersionStr);

                if (dataPathVersion > persistentVersion)
                {
                    m_needExtractResource = true;
                    ClearPersistentRes();
                    OnLoaded(m_dataPathVersionStr);
                }
                else
                {
                    OnLoaded(m_persistentVersionStr);
                }
            }
            catch (Exception ex)
            {
                // If either version string cannot be parsed, it falls back to the packaged version
                // and extracts again.
                m_needExtractResource = true;
                ClearPersistentRes();
                OnLoaded(m_dataPathVersionStr);
            }
        }
		
		private void OnLoaded(string text)
		{
			if(Application.App.ProfileLoadTime)
				UnityEngine.Debug.Log("FetchVersionInfoCmd:OnLoaded"+"  time:"+Time.time);
			// Trimmed again because the direct path passes the packaged text untrimmed.
			text = text.Trim ();

			AppVersionInfoProxy vsp = new AppVersionInfoProxy();
			AppVersionInfo info = new AppVersionInfo();
			info.CurrentVersion = new VersionCode(text);			
			UFResource.SetVersion (text);
			vsp.Data = info;
			AppFacade.Instance.RegisterProxy(vsp);
			// SaveVersion and FetchVersionInfoSuccess are always sent before the extract-or-config
			// step.
			AppFacade.Instance.SendNotification("SaveVersion");
			AppFacade.Instance.SendNotification("FetchVersionInfoSuccess");
			if(m_needExtractResource){
				AppFacade.Instance.SendNotification("ExtractResource");	
			}else{
				AppFacade.Instance.SendNotification("FetchConfigInfo");
			}

		}

        private void ClearPersistentRes()
        {
            UnityEngine.Debug.Log("ClearPersistentRes");

            ClearDirectory(ResPathManager.PERSISTENT_RES_PLATFORM_URL);

        }

        /// <summary>
        /// Deletes every subdirectory and file but keeps the directory itself; a missing directory
        /// does nothing. An exception is logged and stops the loop, so some entries may remain.
        /// </summary>
        public static void ClearDirectory(string path)
        {
            try
            {
                DirectoryInfo dir = new DirectoryInfo(path);

                if (dir.Exists)
                {
                    DirectoryInfo[] subDirs = dir.GetDirectories();

                    foreach (DirectoryInfo subdir in subDirs)
                    {
                        subdir.Delete(true);
                    }

                    FileInfo[] files = dir.GetFiles();
                    foreach (var file in files)
                    {
                        file.Delete();
                    }
                }

            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(e.ToString());
            }
        }
	}
}
