/*
 * Loads one resource for UFLoadMgr, either through a WWW request run in a coroutine or, for asset
 * bundles when the stream type has the UnCompressed bit, by reading the file itself (DES-decrypted
 * when Encrypted is also set) and creating the bundle from file or memory. Init readies a pooled
 * task, UFLoadMgr starts it with StartLoad and then calls Update each frame, which applies the
 * timeout and feeds progress to the downloading callbacks. A finished load reports to
 * m_loadMgr.OnLoaded; a failure runs the failure callbacks and then m_loadMgr.OnLoadFailed. Failed
 * WWW requests are retried, and DeInit empties the task for reuse.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityFramework.Resource
{
    internal class UFLoaderTask : UFResourceTask
    {
        //WWW
        private WWW m_www = null;
        //url
        private string m_url;
        //这次加载任务的LoaderMgr
        private UFLoadMgr m_loadMgr;
        //是否已经加载完毕
        private bool m_loaded = false;
        /// <summary>
        /// 加载完成后是否要解压
        /// </summary>
        private bool m_uncompressedBundle = false;
        // 不解压的AB包对象
        private AssetBundle m_loadedAssetBundle;
        // 异步创建AB包的加载对象
        private AssetBundleCreateRequest m_createABOp = null;

        // 下载进度回调列表
        private List<Delegate> m_onDownloadingList = new List<Delegate>();
        // 下载失败回调列表
        private List<Delegate> m_onFailedList = new List<Delegate>();

        /// <summary>
        /// Retries left after a failed WWW request; starting from 5, a resource gets up to six
        /// requests before the failure callbacks run. Init sets it back to 5 on each reuse.
        /// </summary>
        private int m_retryCount = 5;

        /// <summary>
        /// 开始加载的时间点，用于实现加载超时功能
        /// </summary>
        private float m_startLoadTick = -1;

        /// <summary>
        /// 进度回调函数的参数
        /// </summary>
        private object[] m_progressArgs = new object[1];
        /// <summary>
        /// 加载失败回调函数的参数
        /// </summary>
        private object[] m_tmpOnFailedArgs = new object[0];

        public UFLoaderTask() : base() { }

        /// <summary>
        /// Every per-load field is reset here because tasks come from UFResource.s_loadTaskPool and
        /// may still hold values from an earlier resource; null callbacks are skipped by the Add
        /// methods.
        /// </summary>
        internal void Init(UFResourceObject resObj, UFResRootScript script, string url, UFLoadMgr loadMgr,
            Delegate onDownloading, Delegate onFailed, bool unCompressdBundle)
        {
            base.Init(resObj, script);

            m_loaded = false;
            m_retryCount = 5;
            m_uncompressedBundle = false;
            m_onDownloadingList.Clear();
            m_onFailedList.Clear();

            m_url = url;
            m_loadMgr = loadMgr;
            AddOnDownloadingCallback(onDownloading);
            AddOnFailedCallback(onFailed);

            m_resObj.SetStartLoadTimeStamp();
            // This is only the caller's choice: StartLoad still switches it to true when the
            // configured stream type has the UnCompressed bit.
            m_uncompressedBundle = unCompressdBundle;
        }

        /// <summary>
        /// Drops the bundle and the create request but keeps m_www, which Store drops instead.
        /// </summary>
        internal void Reset() {

            m_loadedAssetBundle = null;
            m_createABOp = null;
        }

        internal void Store()
        {
            m_www = null;
        }

        internal WWW LoadedWWW
        {
            get
            {
                return m_www;
            }
        }

        internal AssetBundle LoadedAssetBundle {
            get {
                // In uncompressed mode the bundle was made by this task from file or memory;
                // otherwise it is taken from the WWW request, and the result is null while there
                // is no request.
                if (m_uncompressedBundle)
                    return m_loadedAssetBundle;
                else {
                    if(m_www != null)
                        return m_www.assetBundle;
                }

                return null;
            }
        }

        internal void StartLoad()
        {
            // Non-bundle resources and the Default stream type take the WWW coroutine; only asset
            // bundles under other stream settings read the file here.
            if (UFResource.UFResourceConfig.StreamType == ResourceStreamType.Default || (!m_resObj.IsAssetBundleResource))
            {
                if (UFResource.UFResourceConfig.IsDebugLog)
                {
                    Debug.Log("UFLoaderTask::StartLoad");
                }
                m_resObj.Status = Status.Loading;
                m_script.StartCoroutine(CoroutineWWW(m_url));
            }
            else
            {
                // The stream type is a bit set: with value 6 both this test (bit 2) and the
                // Encrypted test (bit 4) pass.
                if ((UFResource.UFResourceConfig.StreamType & ResourceStreamType.UnCompressed) > 0)
                {
                    m_uncompressedBundle = true;
                    //当前要做的是解密功能
                    if ((UFResource.UFResourceConfig.StreamType & ResourceStreamType.Encrypted) > 0)
                    {
                        if (m_url.IndexOf("file:///") == 0)
                        {
                            m_url = m_url.Substring(8);
                        }

                        try
                        {
                            byte[] buffer = System.IO.File.ReadAllBytes(m_url);
                            // The whole file is read and decrypted in memory with the configured
                            // DES key; a null result fails the load at once, with no retry.
                            buffer = UFEncrypt.DecryptDES(buffer, UFResource.UFResourceConfig.DESKey);
                            if (buffer == null)
                            {
                                InvokeOnFailedCallback();
                                m_loadMgr.OnLoadFailed(this);
                                return;
                            }
                            m_resObj.Status = Status.Loading;

                            m_script.StartCoroutine(CoroutineCreateAssetBundle(buffer));
                        }
                        catch (Exception e)
                        {
                            // Read or decrypt exceptions, such as a missing file, also end the
                            // load at once; retries apply only to WWW requests.
                            Debug.LogError("open file exception:" + m_resObj.ResName + " ex:" + e.ToString());
                            InvokeOnFailedCallback();
                            m_loadMgr.OnLoadFailed(this);
                        }
                    }
                    else
                    {
                        if (m_url.IndexOf("file:///") == 0)
                        {
                            m_url = m_url.Substring(8);
                        }
                        // The bundle is created synchronously, so success or failure is reported
                        // from inside StartLoad, still within UFLoadMgr.Update's start loop.
                        m_loadedAssetBundle = AssetBundle.CreateFromFile(m_url);

                        if (m_loadedAssetBundle == null)
                        {
                            InvokeOnFailedCallback();
                            m_loadMgr.OnLoadFailed(this);
                            return;
                        }

                        // m_loaded is set before OnLoaded so that Update returns early for this
                        // task from now on.
                        m_loaded = true;
                        m_loadMgr.OnLoaded(this);
                    }
                }
            }
        }

        private System.Collections.IEnumerator CoroutineCreateAssetBundle(byte[] buffer)
        {
            // The request is kept in a field so that Reset and DeInit can drop it.
            m_createABOp = AssetBundle.CreateFromMemory(buffer);

            yield return m_createABOp;
            // Only a finished request is read; a null bundle fails the load without retry.
            if (m_createABOp.isDone)
            {
                m_loadedAssetBundle = m_createABOp.assetBundle;
                if (m_loadedAssetBundle == null)
                {
                    InvokeOnFailedCallback();
                    m_loadMgr.OnLoadFailed(this);
                    yield break;
                }
                m_loaded = true;
                m_loadMgr.OnLoaded(this);
            }
        }


        private System.Collections.IEnumerator CoroutineWWW(string path)
        {
            string url = path;
            if (UnityEngine.Application.platform == RuntimePlatform.WindowsWebPlayer ||
                UnityEngine.Application.platform == RuntimePlatform.OSXWebPlayer)
            {
                url += "?version=" + UFResource.UFResourceConfig.Version;
            }

            // The timeout clock restarts for every request, so each retry gets the full timeout
            // again.
            m_startLoadTick = Time.time;
            m_www = new WWW(url);
            // SafeReleaseWWW and DeInit set m_www to null, so comparing it with this copy after
            // the yield tells whether this request still owns the task.
            WWW www = m_www;
            yield return www;
            // After a timeout the task is back in the pool, and may be loading another resource.
            if (m_www == www)
            {
                if (string.IsNullOrEmpty(m_www.error))
                {
                    m_loaded = true;
                    m_loadMgr.OnLoaded(this);
                }
                else
                {
                    if (UFResource.UFResourceConfig.IsDebugLog)
                    {
                        Debug.Log("Reload bundle: " + m_url + ", error msg: " + m_www.error);
                    }
                    // Each error uses up one retry: the failed request is disposed and StartLoad
                    // issues a new one through a new coroutine.
                    if (m_retryCount > 0)
                    {
                        m_retryCount--;
                        SafeReleaseWWW();
                        StartLoad();
                    }
                    else
                    {
                        // The failure callbacks run before OnLoadFailed because OnLoadFailed calls
                        // DeInit, which clears the callback lists.
                        InvokeOnFailedCallback();
                        m_loadMgr.OnLoadFailed(this);
                        m_startLoadTick = -1;
                    }
                }
            }
        }

        /// <summary>
        /// Called each frame by UFLoadMgr for every task in its loading list.
        /// </summary>
        internal void Update()
        {
            if (m_loaded == true)
                return;

            // The timeout is off when the resource's timeout is 0 or less, or while the tick is
            // -1, as on the file and memory paths. Example: timeout 10, request started at 3.0; at
            // Time.time 13.5 the 10.5 seconds exceed it and the load fails.
            if(ResObj.GetTimeoutTick() > 0 && m_startLoadTick > 0 && Time.time - m_startLoadTick > ResObj.GetTimeoutTick())
            {
                // After this the task has been through DeInit and returned to the pool, yet
                // progress callbacks still run below; their lists were cleared by DeInit. The
                // request's coroutine finds m_www changed and reports nothing.
                InvokeOnFailedCallback();
                m_loadMgr.OnLoadFailed(this);
                m_startLoadTick = -1;
            }

            InvokeonDownloading();
        }

        /// <summary>
        /// 调用下载进度回调
        /// </summary>
        internal void InvokeonDownloading()
        {
            // Progress is reported only while a WWW request exists; the value passed is its
            // progress, or the bundle creation progress when a create request is also set.
            if (m_onDownloadingList.Count > 0 && m_www != null)
            {
                if(m_www != null)
                    m_progressArgs[0] = m_www.progress;

                if (m_createABOp != null)
                    m_progressArgs[0] = m_createABOp.progress;
                for (int i = 0; i < m_onDownloadingList.Count; i++)
                {
                    Delegate dlt = m_onDownloadingList[i];
                    // Callbacks are called by reflection with one argument, so each must take a
                    // single float, as OnDownloadingResCallback does; the same argument array is
                    // reused on every call.
                    dlt.Method.Invoke(dlt.Target, m_progressArgs);
                }
            }
        }
        /// <summary>
        /// 调用下载失败的回调
        /// </summary>
        internal void InvokeOnFailedCallback()
        {
            if (m_onFailedList.Count > 0)
            {
                for (int i = 0; i < m_onFailedList.Count; i++)
                {
                    Delegate dlt = m_onFailedList[i];
                    // The argument array is empty, so failure callbacks must take no parameters,
                    // as OnFailedCallback does.
                    dlt.Method.Invoke(dlt.Target, m_tmpOnFailedArgs);
                }
            }
        }
        /// <summary>
        /// 添加下载失败的回调
        /// </summary>
        /// <param name="callback"></param>
        internal void AddOnFailedCallback(Delegate callback)
        {
            if (callback == null)
                return;
            // The list keeps duplicates, so a delegate added twice runs twice.
            m_onFailedList.Add(callback);
        }
        /// <summary>
        /// 移除下载失败的回调
        /// </summary>
        /// <param name="callback"></param>
        internal void RemoveOnFailedCallback(Delegate callback)
        {
            if (callback == null)
                return;
            // List.Remove drops only the first match, so a delegate added twice still runs once
            // after one removal.
            m_onFailedList.Remove(callback);
        }
        /// <summary>
        /// 添加下载进度的回调
        /// </summary>
        /// <param name="callback"></param>
        internal void AddOnDownloadingCallback(Delegate callback)
        {
            if (callback == null)
                return;
            m_onDownloadingList.Add(callback);
        }
        /// <summary>
        /// 移除下载进度的回调
        /// </summary>
        /// <param name="callback"></param>
        internal void RemoveOnDownloadingCallback(Delegate callback)
        {
            if (callback == null)
                return;
            m_onDownloadingList.Remove(callback);
        }

        /// <summary>
        /// Ends the task's current use: disposes any WWW request, drops the bundle, the create
        /// request, the callbacks and the manager, and turns the timeout off before base.DeInit
        /// runs.
        /// </summary>
        internal override void DeInit()
        {
            SafeReleaseWWW();

            m_url = null;
            m_loadMgr = null;
            m_loadedAssetBundle = null;
            m_createABOp = null;
            m_onFailedList.Clear();
            m_onDownloadingList.Clear();
            m_startLoadTick = -1;

            base.DeInit();
        }

        /// <summary>
        /// After this, a coroutine that resumes on the old request finds m_www changed and reports
        /// nothing.
        /// </summary>
        private void SafeReleaseWWW()
        {
            if (m_www != null)
            {
                m_www.Dispose();
            }
            m_www = null;

        }
    }
}
