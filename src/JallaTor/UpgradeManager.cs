/*
 * Fetches an upgrade manifest, compares its target version with the installed one, and steps
 * through version-to-version patches until the target is reached. Each patch's files are queued
 * and downloaded one at a time from Update. Split .package parts are stored in a per-version
 * temporary folder, then merged and unpacked on a worker thread into the persistent res folder.
 * When an unpack finishes, Update raises the installed version and calls CheckVersion again, which
 * starts the next patch or finishes. Once finished, Update polls the manifest every 300 seconds
 * and only raises a new-version callback.
 */
namespace JallaTor
{
    using Data;
    using Common;
    using Application;
    using System.Collections.Generic;
    using System.Threading;
    using System;

    public class UpgradeManager
    {
        /// <summary>
        /// Upgrade phase. Update reads it back only to test for Done, which turns on the periodic
        /// recheck.
        /// </summary>
        enum Status
        {
            None,
            QueryVersion,
            CheckVersion,
            Upgrading,
            Done
        };

        private Status m_status = Status.None;
        private UpgradeInfo m_upgradeInfo;
        private VersionUpgradeInfo m_vUpgradeInfo;
        /// <summary>
        /// Time the current manifest request started, or -1 once the 15-second check in Update has
        /// fired.
        /// </summary>
        private float m_startQueryTick = -1f;
        /// <summary>
        /// Stays -1 until the first manifest fetch succeeds. After that the 15-second check in
        /// Update never fires again.
        /// </summary>
        private float m_QuerySuccTick = -1f;
        private bool m_failedQueryInfo = false;
        /// <summary>
        /// Maps each queued file name to whether it has been stored or unpacked. Merging waits
        /// until every value is true. The keys also drop duplicate names from a patch's file list.
        /// </summary>
        Dictionary<string, bool> m_downloadDic = new Dictionary<string, bool>();
        /// <summary>
        /// First-in, first-out list of files still to fetch. Update takes the head only while
        /// m_bBusy is false, so downloads run one at a time.
        /// </summary>
        List<UpgradeFileInfo> m_toDownloadList = new List<UpgradeFileInfo>();
        private float m_checkTick = 0;
        private string m_upgradeURL = string.Empty;
        private float m_checkVersionDuration = 300f;
        private string m_upgradeRequestId = string.Empty;
        private string m_upgradeDetailRequestId = string.Empty;
        private float m_percent = 0.0f;
        private string m_curZipFileName = string.Empty;
        /// <summary>
        /// True while a file is being downloaded and, for a plain .zip, unpacked. Only the success
        /// paths in DownloadPackage clear it, so the next file starts only after the current one is
        /// stored or unpacked.
        /// </summary>
        private bool m_bBusy = false;
        /// <summary>
        /// Set after each completed file so that the next Update checks whether the whole set is
        /// done.
        /// </summary>
        private bool m_bNeedCheckFinish = false;
        /// <summary>
        /// Bytes of the current patch counted as received. StartUpgrade resets it, and it is
        /// divided by the patch's TotalSize for progress.
        /// </summary>
        private static int s_totalDownloadByte = 0;
        /// <summary>
        /// Temporary folder name under the persistent data path, used for .package parts.
        /// StartUpgrade appends the target version, so each patch step gets its own folder.
        /// </summary>
        static string s_tmpZipDir = "tmpZipDir";

        enum UnZipStatus
        {
            IDLE,
            UNZIPPING,
            FINISH
        }
        /// <summary>
        /// The unpack worker thread sets FINISH, and Update on the main thread reads it. Update
        /// then applies the new version and resets the value to IDLE.
        /// </summary>
        UnZipStatus m_unzipStatus = UnZipStatus.IDLE;

        public string GetUpgradeURL()
        {
            return m_upgradeURL;
        }

        /// <summary>
        /// Remembers the manifest URL, which the background polls reuse, and starts the first
        /// fetch.
        /// </summary>
        public void QueryUpgradeInfo(string upgradeURL)
        {
            if (App.ProfileLoadTime)
                UnityEngine.Debug.Log("UpgradeManager:QueryUpgradeInfo  time:" + UnityEngine.Time.time);

            m_upgradeURL = upgradeURL;
            m_status = Status.QueryVersion;
            m_startQueryTick = UnityEngine.Time.time;

            StartLoad();
        }

        void StartLoad()
        {
            m_startQueryTick = UnityEngine.Time.time;
            // A fresh guid is appended as a query parameter, so each request URL differs. A parse
            // failure and a timeout both show a reconnect box that runs this fetch again from
            // scratch.
            m_upgradeRequestId = UnityFramework.Resource.UFResource.ReqText(m_upgradeURL + "?guid=" + SysUtil.CreateGUID(), (string str) =>
            {
                try
                {
                    AppFacade.Instance.SendNotification("UpgradeInfoFetchSuccess");
                    // Records success, so the 15-second check in Update stops watching this query.
                    m_QuerySuccTick = UnityEngine.Time.time;

                    m_upgradeInfo = LitJson.JsonMapper.ToObject<UpgradeInfo>(str);
                    CheckVersion();
                }
                catch (System.Exception e)
                {
                    App.Instance.OnOKMsgBoxWithString(TextDef.NetworkError + "\nFatal error when Query Upgrade Info !!! Please try again! If not fixed, please contact with customs! Sorry!!!!", () =>
                    {
                        StartLoad();
                    }, TextDef.Reconnect);

                    UnityEngine.Debug.LogError(e.ToString() + "\n" + str);
                }
            }, () =>
            {
                UnityEngine.Debug.LogError("Request url:" + m_upgradeURL + "  timeout");
                App.Instance.OnOKMsgBoxWithString(TextDef.NetworkError, () =>
                {
                    StartLoad();
                }, TextDef.Reconnect);
            });

            UnityFramework.Resource.UFResource.AddTimeoutTick(m_upgradeRequestId, App.RequestTimeout);
        }

        /// <summary>
        /// Background check used after Done. It chooses the version the same way CheckVersion does,
        /// but it never downloads. It only calls OnNewVersionCatch when the manifest's version is
        /// newer than the installed one, and it only logs errors and timeouts.
        /// </summary>
        void QueryUpgradeInfoRuntime()
        {
            m_upgradeRequestId = UnityFramework.Resource.UFResource.ReqText(m_upgradeURL + "?guid=" + SysUtil.CreateGUID(), (string str) =>
            {
                try
                {
                    Logger.LogMsg(str);
                    UpgradeInfo upgradeInfo = LitJson.JsonMapper.ToObject<UpgradeInfo>(str);

                    SystemConfigInfoProxy sysConfig = AppFacade.Instance.RetrieveProxy(ProxyDef.PROXY_SYSTEM_CONFIG) as SystemConfigInfoProxy;
                    AppVersionInfoProxy appVersionInfoProxy = AppFacade.Instance.RetrieveProxy(ProxyDef.PROXY_VERSION_INFO) as AppVersionInfoProxy;
                    VersionCode newVersion = null;
                    if (sysConfig.IsSandbox && !string.IsNullOrEmpty(upgradeInfo.Sandbox_Version))
                        newVersion = new VersionCode(upgradeInfo.Sandbox_Version);
                    else
                        newVersion = new VersionCode(upgradeInfo.Current_Version);

                    if (newVersion > appVersionInfoProxy.CurrentVersion)
                    {
                        if (App.Instance.OnNewVersionCatch != null)
                        {
                            App.Instance.OnNewVersionCatch();
                        }
                    }
                }
                catch (System.Exception e)
                {
                    UnityEngine.Debug.LogError(e.ToString() + "\n" + str);
                }
            }, () =>
            {
                UnityEngine.Debug.LogError("Request url:" + m_upgradeURL + "  timeout");
            });

            UnityFramework.Resource.UFResource.AddTimeoutTick(m_upgradeRequestId, App.RequestTimeout);
        }

        void CheckVersion()
        {
            SystemConfigInfoProxy sysConfig = AppFacade.Instance.RetrieveProxy(ProxyDef.PROXY_SYSTEM_CONFIG) as SystemConfigInfoProxy;
            AppVersionInfoProxy appVersionInfoProxy = AppFacade.Instance.RetrieveProxy(ProxyDef.PROXY_VERSION_INFO) as AppVersionInfoProxy;

            // A force-install floor overrides patching. Below ForceInstall_Version the user is
            // only offered the install URL, if one is given. The status is not advanced, and
            // neither a patch nor Finish follows.
            if (!string.IsNullOrEmpty(m_upgradeInfo.ForceInstall_Version) && appVersionInfoProxy.CurrentVersion < new VersionCode(m_upgradeInfo.ForceInstall_Version))
            {
                if (!string.IsNullOrEmpty(m_upgradeInfo.InstallURL))
                {
                    App.Instance.OnOKMsgBoxWithString(TextDef.ForceUpdate, () =>
                    {
                        UnityEngine.Application.OpenURL(m_upgradeInfo.InstallURL);
                    }, TextDef.OK);
                }
                UnityEngine.Debug.Log("Force update!!! ForceInstall_Version:" + m_upgradeInfo.ForceInstall_Version + "  InstallURL:" + m_upgradeInfo.InstallURL);
            }
            else
            {
                m_status = Status.CheckVersion;

                VersionCode newVersion = null;
                // Sandbox builds aim at Sandbox_Version when the manifest provides one, and
                // otherwise at Current_Version.
                if (sysConfig.IsSandbox && !string.IsNullOrEmpty(m_upgradeInfo.Sandbox_Version))
                    newVersion = new VersionCode(m_upgradeInfo.Sandbox_Version);
                else
                    newVersion = new VersionCode(m_upgradeInfo.Current_Version);

                if (newVersion <= appVersionInfoProxy.CurrentVersion)
                {
                    Finish();
                }
                else
                {
                    // Patches are chained. The entry whose Original_Version equals the installed
                    // version is applied. After its unpack, Update sets the version to that
                    // patch's Upgrade_Version and calls this method again. So a manifest listing
                    // A→B and B→C takes an A install to C in two passes. When no entry matches,
                    // UpgradeInfoFetchFailed is sent.
                    for (int i = 0; i < m_upgradeInfo.VersionList.Count; i++)
                    {
                        VersionUpgradeMainInfo vMainInfo = m_upgradeInfo.VersionList[i];
                        if (new VersionCode(vMainInfo.Original_Version) == appVersionInfoProxy.CurrentVersion)
                        {
                            StartUpgrade(vMainInfo);
                            return;
                        }
                    }
                    AppFacade.Instance.SendNotification("UpgradeInfoFetchFailed");
                }
            }
        }

        void StartUpgrade(VersionUpgradeMainInfo vMainInfo)
        {
            s_totalDownloadByte = 0;

            m_status = Status.Upgrading;
            m_downloadDic.Clear();

            m_upgradeDetailRequestId = UnityFramework.Resource.UFResource.ReqText(vMainInfo.DetailURL, (string str) =>
            {
                try
                {
                    // A malformed detail response restarts from the manifest fetch in StartLoad. A
                    // timeout instead retries this same patch.
                    m_vUpgradeInfo = LitJson.JsonMapper.ToObject<VersionUpgradeInfo>(str);
                }
                catch (System.Exception e)
                {
                    App.Instance.OnOKMsgBoxWithString(TextDef.NetworkError + "\nFatal error when Query Upgrade Info !!! Please try again! If not fixed, please contact with customs! Sorry!!!!", () =>
                    {
                        StartLoad();
                    }, TextDef.Reconnect);

                    UnityEngine.Debug.LogError(e.ToString() + "\n" + str);
                    return;
                }

                // This sum is used only to tell the user how much mobile data the download needs.
                // Progress is measured against the detail's TotalSize instead.
                int totalSize = 0;
                for (int i = 0; i < m_vUpgradeInfo.FileList.Count; i++)
                {
                    UpgradeFileInfo fInfo = m_vUpgradeInfo.FileList[i];
                    totalSize += fInfo.FileSize;
                }

                // On mobile data, files are queued only after the user accepts the size prompt,
                // and declining quits the app. On a local network they are queued at once. With no
                // network nothing is queued, and the upgrade stops here.
                if (UnityEngine.Application.internetReachability == UnityEngine.NetworkReachability.ReachableViaCarrierDataNetwork)
                {
                    App.Instance.OnCarrierDataNetworkDownload(() =>
                    {
                        s_tmpZipDir = "tmpZipDir" + m_vUpgradeInfo.Upgrade_Version;
                        for (int i = 0; i < m_vUpgradeInfo.FileList.Count; i++)
                        {
                            UpgradeFileInfo fInfo = m_vUpgradeInfo.FileList[i];
                            // Names already in the dictionary are skipped, so a file listed twice
                            // is fetched once.
                            if (!m_downloadDic.ContainsKey(fInfo.FileName))
                            {
                                m_downloadDic.Add(fInfo.FileName, false);
                                m_toDownloadList.Add(fInfo);
                            }
                        }
                    }, () =>
                    {
                        UnityEngine.Application.Quit();
                    }, SysUtil.ConvertBytesToString(totalSize));
                }
                else if (UnityEngine.Application.internetReachability == UnityEngine.NetworkReachability.ReachableViaLocalAreaNetwork)
                {
                    s_tmpZipDir = "tmpZipDir" + m_vUpgradeInfo.Upgrade_Version;
                    for (int i = 0; i < m_vUpgradeInfo.FileList.Count; i++)
                    {
                        UpgradeFileInfo fInfo = m_vUpgradeInfo.FileList[i];
                        if (!m_downloadDic.ContainsKey(fInfo.FileName))
                        {
                            m_downloadDic.Add(fInfo.FileName, false);
                            m_toDownloadList.Add(fInfo);
                        }
                    }
                }
                else
                {
                    UnityEngine.Debug.LogError("NetworkReachability.NotReachable");
                }
            }, () =>
            {
                UnityEngine.Debug.LogError("Request detail url:" + vMainInfo.DetailURL + "  timeout");
                App.Instance.OnOKMsgBoxWithString(TextDef.NetworkError, () =>
                {
                    StartUpgrade(vMainInfo);
                }, TextDef.Reconnect);
            });

            UnityFramework.Resource.UFResource.AddTimeoutTick(m_upgradeDetailRequestId, App.RequestTimeout);
        }

        /// <summary>
        /// Also returns true for an empty dictionary.
        /// </summary>
        private bool IsAllFilesFinishDownload()
        {
            foreach (bool finished in m_downloadDic.Values)
            {
                if (!finished)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Loads the upgrade resource map for the installed version and announces UpgradeFinish.
        /// The 300-second recheck timer starts counting from now.
        /// </summary>
        void Finish()
        {
            if (App.ProfileLoadTime)
                UnityEngine.Debug.Log("UpgradeManager:Finish  time:" + UnityEngine.Time.time);

            m_status = Status.Done;
            Logger.LogMsg("Finish checking Upgrade info!!!!!!");

            AppVersionInfoProxy appVersionInfoProxy = AppFacade.Instance.RetrieveProxy(ProxyDef.PROXY_VERSION_INFO) as AppVersionInfoProxy;
            ResPathManager.InitUpgradeResDic(appVersionInfoProxy.CurrentVersion.ToString());
            AppFacade.Instance.SendNotification("UpgradeFinish");

            m_checkTick = UnityEngine.Time.unscaledTime;
        }

        /// <summary>
        /// This is not a Unity callback, because the class is not a MonoBehaviour. Its owner must
        /// call it every frame for downloads to start, unpack results to be applied and background
        /// checks to run.
        /// </summary>
        public void Update()
        {
            if (m_status == Status.Done)
            {
                if (UnityEngine.Time.unscaledTime - m_checkTick > m_checkVersionDuration)
                {
                    m_checkTick = UnityEngine.Time.unscaledTime;
                    QueryUpgradeInfoRuntime();
                }
            }

            // Applies a finished unpack on the main thread. The installed version becomes the
            // patch's Upgrade_Version, and CheckVersion then starts the next patch or finishes.
            if (m_unzipStatus == UnZipStatus.FINISH)
            {
                AppVersionInfoProxy appVersionInfoProxy = AppFacade.Instance.RetrieveProxy(ProxyDef.PROXY_VERSION_INFO) as AppVersionInfoProxy;
                appVersionInfoProxy.CurrentVersion = new VersionCode(m_vUpgradeInfo.Upgrade_Version);
                m_unzipStatus = UnZipStatus.IDLE;
                CheckVersion();
            }

            // Consumes the flag set by DownloadPackage. Merging and unpacking begin only when
            // every entry in m_downloadDic is true.
            if (m_bNeedCheckFinish)
            {
                m_bNeedCheckFinish = false;
                if (IsAllFilesFinishDownload())
                {
                    UnZipFiles();
                }
            }

            // Fires once, 15 seconds after a query started, if no fetch has succeeded. Resetting
            // m_startQueryTick to -1 keeps it from firing again.
            if (m_startQueryTick >= 0 && m_QuerySuccTick < 0)
            {
                if (UnityEngine.Time.time - m_startQueryTick > 15f)
                {
                    m_failedQueryInfo = true;
                    m_startQueryTick = -1f;
                }
            }
            if (m_failedQueryInfo)
            {
                m_failedQueryInfo = false;
            }

            // Before each download, unused resource objects are released and a garbage collection
            // is forced.
            if (!m_bBusy && m_toDownloadList.Count > 0)
            {
                m_bBusy = true;
                UpgradeFileInfo fInfo = m_toDownloadList[0];
                m_toDownloadList.RemoveAt(0);

                UnityFramework.Resource.UFResource.ClearUnusedResourceObject();
                System.GC.Collect();

                DownloadPackage(fInfo);
            }
        }

        void UnZipFiles()
        {
            // Allows only one unpack at a time. A call made while the status is UNZIPPING or
            // FINISH returns at once.
            if (m_unzipStatus != UnZipStatus.IDLE)
                return;
            AppFacade.Instance.SendNotification("InstallUpgrade");

            m_unzipStatus = UnZipStatus.UNZIPPING;
            string tmpDir = ResPathManager.GetPersistentDataPath() + "/" + s_tmpZipDir;
            // Refuses a folder name that resolves outside the persistent data path, for example
            // when the version suffix is "/../../x".
            if (!IsPathInside(tmpDir, ResPathManager.GetPersistentDataPath()))
            {
                UnityEngine.Debug.LogError("Invalid upgrade directory:" + s_tmpZipDir);
                return;
            }
            if (!System.IO.Directory.Exists(tmpDir))
            {
                return;
            }
            // The output folder is the same as the input folder, so the merged archive ends up
            // next to its parts.
            string fileName = MergeFile(tmpDir, tmpDir);
            // Null with files left means the merge failed and was reported; an empty folder has nothing to merge or unpack.
            if (fileName == null && System.IO.Directory.GetFiles(tmpDir).Length > 0)
            {
                return;
            }
            string path = tmpDir + "/" + fileName;
            string persistentDataPath = ResPathManager.GetPersistentDataPath();

            // Unpacking runs on a thread-pool thread. It reports back only through m_unzipStatus
            // and the ExtractResCmd progress fields, which the main thread reads.
            ThreadPool.QueueUserWorkItem((o)=>
            {
                try
                {
                    UnityEngine.Debug.Log("Start unpack!");

                    string errMsg = string.Empty;
                    // When fileName is null, the Unpack call is short-circuited and the status
                    // goes straight to FINISH.
                    if (fileName == null || ZipUtil.Unpack(path, persistentDataPath + "/res", string.Empty, (string filename, float progress)=> 
                    {
                        Command.ExtractResCmd.CurrentExtractFile = filename;
                        Command.ExtractResCmd.CurrentExtractProgress = progress;
                    }, out errMsg))
                    {
                        Command.ExtractResCmd.CurrentExtractFile = string.Empty;
                        UnityEngine.Debug.Log("Unpack succ!!!");
                        m_unzipStatus = UnZipStatus.FINISH;
                    }  
                    else
                    {
                        UnityEngine.Debug.LogError(errMsg);
                        if (App.Instance.OnIOException != null) App.Instance.OnIOException(new System.Exception(errMsg));
                    }
                }
                catch (System.Exception ex)
                {
                    UnityEngine.Debug.LogError(ex.ToString());
                    if (App.Instance.OnIOException != null) App.Instance.OnIOException(ex);
                }
                finally
                {
                    // The temporary folder, holding the parts and the merged archive, is removed
                    // whether or not unpacking succeeded, as long as the app is still running.
                    if (App.IsRunning)
                    {
                        try
                        {
                            System.IO.Directory.Delete(tmpDir, true);
                        }
                        catch (System.Exception ex)
                        {
                            UnityEngine.Debug.LogError(ex.ToString());
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Rebuilds one file from numbered parts named "&lt;name&gt;.part&lt;N&gt;.package", with N
        /// starting at 1. Any file without ".part" in its name is deleted first. The output name is
        /// taken from the first remaining file, cut at ".part": "res.zip.part2.package" gives
        /// "res.zip". Parts 1, 2 and so on are then appended in order until the first missing
        /// number. Returns that name, or null when either folder is missing, the folder is empty,
        /// or writing fails; a write failure is also reported through OnIOException.
        /// </summary>
        static public string MergeFile(string path, string outPath)
        {
            if (!System.IO.Directory.Exists(path))
            {
                return null;
            }
            if (!System.IO.Directory.Exists(outPath))
            {
                return null;
            }
            System.IO.FileInfo[] fileInfos = new System.IO.DirectoryInfo(path).GetFiles();
            if (fileInfos.Length == 0)
            {
                return null;
            }
            List<System.IO.FileInfo> files = new List<System.IO.FileInfo>();
            try
            {
                for (int j = 0; j < fileInfos.Length; j++)
                {
                    string name = fileInfos[j].Name;
                    if (name.IndexOf(".part") < 0)
                    {
                        files.Add(fileInfos[j]);
                    }
                }
                for (int j = 0; j < files.Count; j++)
                {
                    files[j].Delete();
                }
            }
            catch (System.Exception ex)
            {
                UnityEngine.Debug.LogError(ex.ToString());
            }
            // The folder is listed again after the deletions, so the name is taken from a part
            // file.
            fileInfos = new System.IO.DirectoryInfo(path).GetFiles();
            string fileName = fileInfos[0].Name;
            int index = fileName.IndexOf(".part");
            fileName = fileName.Substring(0, index);
            // Parts are copied through a 1 MiB buffer, so no part has to be read into memory
            // whole.
            byte[] buffer = new byte[1048576];
            try
            {
                using (System.IO.FileStream mergeStream = System.IO.File.Create(outPath + "/" + fileName))
                {
                    int i = 1;
                    while (true)
                    {
                        string partFile = path + "/" + fileName + ".part" + (i++) + ".package";
                        if (!System.IO.File.Exists(partFile))
                        {
                            break;
                        }
                        using (System.IO.FileStream fs = new System.IO.FileStream(partFile, System.IO.FileMode.Open))
                        {
                            while (true)
                            {
                                int size = fs.Read(buffer, 0, 1048576);
                                if (size <= 0)
                                {
                                    break;
                                }
                                mergeStream.Write(buffer, 0, size);
                            }
                            fs.Close();
                        }
                    }
                    mergeStream.Flush();
                    mergeStream.Close();
                }
            }
            catch (System.Exception ex)
            {
                if (App.Instance.OnIOException != null) App.Instance.OnIOException(ex);
                return null;
            }
            return fileName;
        }

        /// <summary>
        /// Files whose names contain ".package" go to the version's temporary folder and are merged
        /// later. All other files are written directly under the persistent data path, and a ".zip"
        /// among them is unpacked into res and then deleted.
        /// </summary>
        void DownloadPackage(UpgradeFileInfo fInfo)
        {
            try
            {
                if (!System.IO.Directory.Exists(ResPathManager.GetPersistentDataPath() + "/" + s_tmpZipDir))
                {
                    System.IO.Directory.CreateDirectory(ResPathManager.GetPersistentDataPath() + "/" + s_tmpZipDir);
                }
            }
            catch (System.Exception ex)
            {
                if (App.Instance.OnIOException != null) App.Instance.OnIOException(ex);
            }
            string path = ResPathManager.GetPersistentDataPath() + "/" + fInfo.FileName;
            if (fInfo.FileName.IndexOf(".package") > 0)
            {
                path = ResPathManager.GetPersistentDataPath() + "/" + s_tmpZipDir + "/" + fInfo.FileName;
            }

            // Refuses file names that resolve outside the persistent data path, such as "../x",
            // and reports UpgradeInfoFetchFailed.
            if (!IsPathInside(path, ResPathManager.GetPersistentDataPath()))
            {
                UnityEngine.Debug.LogError("Invalid upgrade file name:" + fInfo.FileName);
                AppFacade.Instance.SendNotification("UpgradeInfoFetchFailed");
                return;
            }

            if (fInfo.FileName.IndexOf(".package") > 0)
            {
                // A part already on disk from an earlier attempt is counted as downloaded and not
                // fetched again, so an interrupted upgrade picks up where it stopped.
                if (System.IO.File.Exists(path))
                {
                    s_totalDownloadByte += fInfo.FileSize;
                    m_percent = 1f;

                    m_bBusy = false;
                    m_bNeedCheckFinish = true;
                    m_downloadDic[fInfo.FileName] = true;

                    m_percent = (float)s_totalDownloadByte / (float)m_vUpgradeInfo.TotalSize;
                    m_percent = UnityEngine.Mathf.Clamp01(m_percent);
                    NotifyUpgradePercent();
                    NotifyUpgradeBytes(s_totalDownloadByte, m_vUpgradeInfo.TotalSize);
                    return;
                }
            }

            UnityFramework.Resource.UFResource.DownloadResource(fInfo.URL + "/" + fInfo.FileName, (byte[] bytes) =>
            {
                // The whole file is counted as soon as its bytes arrive, before they are written.
                s_totalDownloadByte += fInfo.FileSize;
                m_percent = 1f;
                try
                {
                    using (System.IO.FileStream fs = new System.IO.FileStream(path, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite))
                    {
                        // The stream is truncated first, because OpenOrCreate would otherwise keep
                        // any older, longer content past the new bytes.
                        fs.SetLength(0);
                        fs.Write(bytes, 0, bytes.Length);
                        fs.Close();
                    }
                }
                catch (System.Exception ex)
                {
                    if (App.Instance.OnIOException != null) App.Instance.OnIOException(ex);
                    return;
                }

                // Only a .zip that is not a part is unpacked here. Completion is recorded on the
                // worker thread only after a successful unpack, so the next download waits for it.
                if (fInfo.FileName.IndexOf(".zip") > 0 && fInfo.FileName.IndexOf(".package") < 0)
                {
                    string persistentDataPath = ResPathManager.GetPersistentDataPath();

                    ThreadPool.QueueUserWorkItem((o)=>
                    {
                        try
                        {
                            UnityEngine.Debug.Log("Start unpack!");

                            string errMsg = string.Empty;
                            if (ZipUtil.Unpack(path, persistentDataPath + "/res", string.Empty, (string filename, float progress)=> 
                            {
                                Command.ExtractResCmd.CurrentExtractFile = filename;
                                Command.ExtractResCmd.CurrentExtractProgress = progress;
                            }, out errMsg))
                            {
                                Command.ExtractResCmd.CurrentExtractFile = string.Empty;
                                UnityEngine.Debug.Log("Unpack succ!!!");
                                m_downloadDic[fInfo.FileName] = true;
                                m_bBusy = false;
                                m_bNeedCheckFinish = true;
                            }  
                            else
                            {
                                UnityEngine.Debug.LogError(errMsg);
                                if (App.Instance.OnIOException != null) App.Instance.OnIOException(new System.Exception(errMsg));
                            }
                        }
                        catch (System.Exception ex)
                        {
                            UnityEngine.Debug.LogError(ex.ToString());
                            if (App.Instance.OnIOException != null) App.Instance.OnIOException(ex);
                        }
                        finally
                        {
                            // The downloaded archive is deleted whether or not unpacking
                            // succeeded.
                            System.IO.File.Delete(path);
                        }
                    });
                }
                else
                {
                    m_bBusy = false;
                    
                    m_bNeedCheckFinish = true;
                    m_downloadDic[fInfo.FileName] = true;
                }

                m_percent = (float)s_totalDownloadByte / (float)m_vUpgradeInfo.TotalSize;
                m_percent = UnityEngine.Mathf.Clamp01(m_percent);
                NotifyUpgradePercent();
                NotifyUpgradeBytes(s_totalDownloadByte, m_vUpgradeInfo.TotalSize);

            }, (float percent) =>
            {
                // Progress during a download adds the finished fraction of the current file. With
                // TotalSize 1000, 400 bytes already counted and a 200-byte file half done, the
                // result is (400 + 0.5 × 200) / 1000 = 0.5.
                m_percent = (s_totalDownloadByte + percent * fInfo.FileSize) / m_vUpgradeInfo.TotalSize;
                m_percent = UnityEngine.Mathf.Clamp01(m_percent);
                NotifyUpgradePercent();
                NotifyUpgradeBytes(s_totalDownloadByte + (int)(percent * fInfo.FileSize), m_vUpgradeInfo.TotalSize);
            }, () =>
            {
                AppFacade.Instance.SendNotification("UpgradeInfoFetchFailed");
            });
        }

        private static bool IsPathInside(string path, string baseDir)
        {
            // Compares full paths, with a separator added to the end of the base. So a base of
            // "/data/app" does not count "/data/app2/x" as inside. ".." segments are resolved
            // first: "/data/app/../x" becomes "/data/x" and fails. The base path itself, with
            // nothing below it, is also rejected.
            string fullBase = System.IO.Path.GetFullPath(baseDir).TrimEnd('/', '\\') + System.IO.Path.DirectorySeparatorChar;
            string fullPath = System.IO.Path.GetFullPath(path);
            return fullPath.StartsWith(fullBase, StringComparison.Ordinal);
        }

        void NotifyUpgradePercent()
        {
            AppFacade.Instance.SendNotification("UpgradePercent", m_percent);
        }

        void NotifyUpgradeBytes(int loaded, int total)
        {
            // Both counts are packed as a Vector2, with x as the bytes loaded and y as the total.
            AppFacade.Instance.SendNotification("UpgradeBytes", new UnityEngine.Vector2((float)loaded, (float)total));
        }
    }
}
