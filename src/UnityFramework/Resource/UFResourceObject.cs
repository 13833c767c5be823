/*
 * Tracks one loadable resource (text, bytes, a scene bundle or a Unity object) from request to
 * release. Init derives its dependency record from the resource path. LoadDepedencies then
 * requests every dependency bundle through the UFResource layer and fires its callback once all
 * have reported back, raising reference counts across the dependency tree. Callers register
 * delegates with AddCallback, and InvokeCallback later hands each one the loaded payload through
 * reflection, choosing the argument by resource type, then clears them. Reference counts, a
 * last-use time and Destroy decide when the payload can be dropped, and Reset empties the object
 * so it can be reused.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityFramework.Resource
{
    /// <summary>
    /// Instances are reused, so Init must run after Reset and before any dependency method, because
    /// those methods read the record that Init builds.
    /// </summary>
    internal class UFResourceObject
    {
        private static string[] UFResourceObjectTypeStr = new string[]
        {
            "Text",
            "Scene",
            "GameObject",
            "Texture",
            "Audio",
            "Animation",
            "Mesh",
            "Download",
            "Object",
            "AssetBundle"
        };

        /// <summary>
        /// Shared by every instance, so request ids handed out by AddCallback do not repeat across
        /// different resources within a run.
        /// </summary>
        private static long GUID = 0;

        //回调委托快捷申明
        internal delegate void OnLoadDepedenciesCallback();

        /// <summary>
        /// Counts LoadDepedencies calls still waiting for their callback. OnLoadDepedencyFinish
        /// fires a callback only while this is above zero, and takes one off each time it does.
        /// </summary>
        private int m_callLoadDepedenciesCount = 0;
        /// <summary>
        /// Maps a dependency's full path to whether its load has finished. An entry is added once
        /// and is never set back to false.
        /// </summary>
        private Dictionary<string, bool> m_depedencyLoadedDic = new Dictionary<string, bool>();
        /// <summary>
        /// Maps a request id to the delegate waiting for this resource. m_callbackGUIDList keeps
        /// every id ever issued, even after RemoveCallback, so Destroy can unregister all of them
        /// from the pool.
        /// </summary>
        private Dictionary<string, Delegate> m_callbackDic = new Dictionary<string, Delegate>();
        private List<string> m_callbackGUIDList = new List<string>();
        private UnityEngine.Object m_unityObj = null; // 资源实体
        private string m_resTxt = null; // 文本类型的资源数据包
        private byte[] m_downloadBytes = null;
        private float m_timeoutTick = -1; //资源超时的时间,小与0代表不会超时


        private string m_resName = null; // 下载的url
        private string m_decompressName = null;

        private uint m_refCount = 0; // 资源引用计数
        private float m_timeStamp = 0; // 资源上一次引用的时间戳

        // 加载时间戳信息
        private DateTime m_startLoadTick;
        /// <summary>
        /// Taken when decompression starts. LogLoadTimeStampInfo splits the total time at this
        /// point.
        /// </summary>
        private DateTime m_startDeCompressTick;
        //下面记录的是这个资源所包含的资源信息
        private UFDepedencyData m_depedencyData = null;
        private bool m_isDepedency = false;

        /// <summary>
        /// Changed only by AddDepedency and RemoveDepedency and read through Depedency. Nothing
        /// here bounds it.
        /// </summary>
        int m_depedency = 0;

        /// <summary>
        /// These argument arrays are reused for every invocation, so no array is allocated per
        /// callback. The single slot is cleared after each call so it keeps no payload alive.
        /// </summary>
        private object[] m_callbackArgs0 = new object[0];
        private object[] m_callbackArgs1 = new object[1];

        private UnityFramework.Resource.UFResourceObjectType m_resType = UnityFramework.Resource.UFResourceObjectType.Text;
        private Status m_status; // 下载状态


        public UFResourceObject()
        { }

        /// <summary>
        /// Must run before any dependency method, because InitDepedencyData needs the name and
        /// builds the record those methods read.
        /// </summary>
        internal void Init(UFResourceObjectType type, string name, string decompressName)
        {
            m_resType = type;
            m_resName = name;
            m_decompressName = decompressName;
            InitDepedencyData();
        }

        /// <summary>
        /// Returns a pooled object to an empty state. The type is not cleared here because Init
        /// sets it again.
        /// </summary>
        internal void Reset()
        {
            m_depedencyLoadedDic.Clear();
            m_callLoadDepedenciesCount = 0;
            m_callbackDic.Clear();
            m_callbackGUIDList.Clear();
            m_unityObj = null;
            m_resTxt = null;
            m_downloadBytes = null;
            m_resName = null;
            m_decompressName = null;
            m_refCount = 0;
            m_timeStamp = 0;
            m_depedencyData = null;
            m_isDepedency = false;
            m_depedency = 0;
            m_timeoutTick = -1;
        }

        internal void Store()
        {

        }

        internal UnityFramework.Resource.UFResourceObjectType UFLoaderObjectType
        {
            get
            {
                return m_resType;
            }
        }

        internal string ResName
        {
            get
            {
                return m_resName;
            }
        }

        internal Status Status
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

        internal bool IsDepedency
        {
            get
            {
                return m_isDepedency;
            }
            set
            {
                m_isDepedency = value;
            }
        }

        internal bool IsAssetBundleResource
        {
            get
            {
                // True for every type except Text, TextBytes and Download, so Scene, Dll and all
                // the Unity object types count as bundle-backed.
                return (m_resType != UFResourceObjectType.Text && m_resType != UFResourceObjectType.TextBytes && m_resType != UFResourceObjectType.Download);
            }
        }

        internal string DecompressName
        {
            get { return m_decompressName; }
        }

        internal void SetTimeoutTick(float tick)
        {
            m_timeoutTick = tick;
        }

        internal float GetTimeoutTick()
        {
            return m_timeoutTick;
        }

        private void InitDepedencyData()
        {
            // Takes the part of the name after the platform string and splits it at its last slash
            // into a folder and a bundle name. For example, with platform string "/P/", the name
            // "root/P/ui/panel" gives relative path "ui/panel", folder "ui/" (slash kept) and
            // bundle "panel". If no slash remains, the folder is empty and the whole relative path
            // becomes the bundle name.
            int pos = m_resName.IndexOf(UFResource.PlatformString);
            string relativePath = m_resName.Substring(pos + UFResource.PlatformString.Length);
            pos = relativePath.LastIndexOf("/");

            string folderPath = relativePath.Substring(0, pos + 1);
            string abName = relativePath.Substring(pos + 1);

            m_depedencyData = UFResource.UFDepedencyDataMgr.GetDepedencyData(folderPath, abName);
        }

        internal void LoadDepedencies(OnLoadDepedenciesCallback callback)
        {
            // With no dependencies, the callback runs at once and the call counter is left
            // untouched.
            if (m_depedencyData == null || m_depedencyData.ResIdxs.Length == 0)
            {
                callback();
                return;
            }

            // If the decompress manager reports this bundle as unloaded, the status goes back to
            // Loading, so IsValid and InvokeCallback treat it as not ready while the dependencies
            // reload.
            if (UFResource.UFDeCompressMgr.IsAssetBundleUnload(this.ResName))
            {
                this.Status = UnityFramework.Resource.Status.Loading;
            }

            // One count is added per request. The matching callback fires only after every
            // dependency has finished.
            m_callLoadDepedenciesCount++;

            //首先，对依赖的信息进行收集
            for (int i = 0; i < m_depedencyData.ResIdxs.Length; i++)
            {
                string path = UFResource.UFDepedencyDataMgr.GetFullPath(m_depedencyData.FolderIdxs[i], m_depedencyData.ResIdxs[i]);
                if (!m_depedencyLoadedDic.ContainsKey(path))
                {
                    m_depedencyLoadedDic.Add(path, false);
                }
            }

            //后，开始加载依赖
            string[] waitingLoadedKeys = new string[m_depedencyLoadedDic.Keys.Count];
            // The loop runs over a copy of the keys, so completions that write to the dictionary
            // during the loop cannot disturb the enumeration. Every entry is requested again,
            // including entries already marked loaded by earlier calls.
            m_depedencyLoadedDic.Keys.CopyTo(waitingLoadedKeys, 0);
            foreach (var item in waitingLoadedKeys)
            {
                LoadDepedencyBundle(item, callback);
            }
        }

        /// <summary>
        /// Scene resources request their dependencies through the scene-specific request, and all
        /// other types use the general one. Both report back to OnLoadDepedencyFinish with the same
        /// path and callback.
        /// </summary>
        internal void LoadDepedencyBundle(string path, OnLoadDepedenciesCallback callback)
        {
            if (UFLoaderObjectType == UnityFramework.Resource.UFResourceObjectType.Scene)
            {
                UFResource.ReqSeneDepedencyObject(path, obj =>
                {
                    OnLoadDepedencyFinish(path, callback);
                });
            }
            else
            {
                UFResource.ReqDepedencyObject(path, obj =>
                {
                    OnLoadDepedencyFinish(path, callback);
                });
            }
        }

        internal int GetCallLoadDepedenciesCount()
        {
            return m_callLoadDepedenciesCount;
        }

        /// <summary>
        /// Marks one dependency as done. Once every entry is true, one pending call is taken off
        /// the counter and its callback runs. Example: one call with three dependencies fires the
        /// callback on the third completion, taking the counter from 1 to 0. Any later completion
        /// finds the counter at 0 and returns. A top-level resource first adds references down its
        /// dependency tree.
        /// </summary>
        private void OnLoadDepedencyFinish(string path, OnLoadDepedenciesCallback callback)
        {
            m_depedencyLoadedDic[path] = true;

            if (IsAllDepedenciesLoaded())
            {
                if (m_callLoadDepedenciesCount > 0)
                {
                    m_callLoadDepedenciesCount--;
                }
                else
                {
                    return;
                }

                if (!IsDepedency)
                {
                    AddDepedenciesRef();
                }
                callback();
            }
        }

        /// <summary>
        /// An empty dictionary counts as all loaded. The scan stops at the first false entry.
        /// </summary>
        private bool IsAllDepedenciesLoaded()
        {
            bool ret = true;

            foreach (var v in m_depedencyLoadedDic.Values)
            {
                if (!v)
                {
                    ret = false;
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Walks the dependency tree depth first. For each dependency it de-initialises the
        /// decompress task, then recurses into any dependency found in the pool under the Object
        /// type.
        /// </summary>
        internal void DeInitDepedencies()
        {
            if (m_depedencyData == null)
            {
                return;
            }

            for (int i = 0; i < m_depedencyData.ResIdxs.Length; i++)
            {
                string path = UFResource.UFDepedencyDataMgr.GetFullPath(m_depedencyData.FolderIdxs[i], m_depedencyData.ResIdxs[i]);
                UFResource.UFDeCompressMgr.DeInitTask(path);

                UFResourceObject depedency = UFResource.UFResObjPool.GetResourceObject(UnityFramework.Resource.UFResourceObjectType.Object, path);

                if (depedency != null)
                {
                    depedency.DeInitDepedencies();
                }
            }
        }

        internal void SetStartLoadTimeStamp()
        {
            m_startLoadTick = DateTime.Now;
        }

        internal void SetStartDeCompressTimeStamp()
        {
            m_startDeCompressTick = DateTime.Now;
        }

        /// <summary>
        /// Expects both start stamps to have been set earlier, load first. Example: load starts at
        /// 0 ms, decompression at 120 ms and the log runs at 200 ms, giving loadTimeCost 120 and
        /// DecompressTimeCost 80.
        /// </summary>
        internal void LogLoadTimeStampInfo()
        {
            Debug.Log("LogLoadTimeStampInfo key: " + ResName + "  loadTimeCost:" + (m_startDeCompressTick - m_startLoadTick).TotalMilliseconds + "  DecompressTimeCost:" + (DateTime.Now - m_startDeCompressTick).TotalMilliseconds);
        }

        /// <summary>
        /// The returned id lets a caller cancel through RemoveCallback. The id is also kept in
        /// m_callbackGUIDList for Destroy.
        /// </summary>
        internal string AddCallback(Delegate callback)
        {
            GUID = GUID + 1;
            string strGUID = GUID.ToString();
            m_callbackDic.Add(strGUID, callback);

            m_callbackGUIDList.Add(strGUID);

            return strGUID;
        }

        internal void AddDepedency()
        {
            m_depedency++;
        }

        internal void RemoveDepedency()
        {
            m_depedency--;
        }

        internal int Depedency
        {
            get
            {
                return m_depedency;
            }
        }

        /// <summary>
        /// Runs each delegate that is still registered, then clears them all. When the status is
        /// not Valid, the per-delegate overload skips every delegate, but they are still cleared.
        /// </summary>
        internal void InvokeCallback()
        {
            if (UFResource.UFResourceConfig.IsDebugLog)
            {
                Debug.Log("UFResourceObject::InvokeCallback");
            }

            // A callback may cancel another request of this resource, so the ids are copied first.
            string[] keys = new string[m_callbackDic.Keys.Count];
            m_callbackDic.Keys.CopyTo(keys, 0);

            foreach (var key in keys)
            {
                // Skips a delegate that an earlier callback removed.
                if (m_callbackDic.ContainsKey(key))
                {
                    InvokeCallback(m_callbackDic[key]);
                }
            }

            ClearAllCallBack();
        }

        /// <summary>
        /// Calls the delegate through reflection on its target, so the payload must match the
        /// parameter the delegate expects. It passes text for Text, the downloaded bytes for
        /// TextBytes and Download, the resource name for Scene, no argument for AssetBundle, the
        /// TextAsset bytes for Dll, and the Unity object for every other listed type. A type with
        /// no branch invokes nothing.
        /// </summary>
        internal void InvokeCallback(Delegate callback)
        {
            if (UFResource.UFResourceConfig.IsDebugLog)
            {
                Debug.Log("UFResourceObject::InvokeCallback with delegate!!!");
            }

            // No delegate runs until the resource has been marked Valid.
            if (Status != UnityFramework.Resource.Status.Valid)
            {
                return;
            }

            if (callback == null)
            {
                Debug.LogError("UFResourceObject::InvokeCallback callback is null!!!");
                return;
            }

            if (callback.Method == null)
            {
                Debug.LogError("UFResourceObject::InvokeCallback callback.Method is null!!!");
                return;
            }

            if (UFLoaderObjectType == UnityFramework.Resource.UFResourceObjectType.Text)
            {
                m_callbackArgs1[0] = m_resTxt;
                callback.Method.Invoke(callback.Target, m_callbackArgs1);
                m_callbackArgs1[0] = null;
            }
            else if (UFLoaderObjectType == UnityFramework.Resource.UFResourceObjectType.TextBytes)
            {
                m_callbackArgs1[0] = m_downloadBytes;
                callback.Method.Invoke(callback.Target, m_callbackArgs1);
                m_callbackArgs1[0] = null;
            }
            else if (UFLoaderObjectType == UnityFramework.Resource.UFResourceObjectType.Scene)
            {
                m_callbackArgs1[0] = this.ResName;
                callback.Method.Invoke(callback.Target, m_callbackArgs1);
                m_callbackArgs1[0] = null;
            }
            else if (UFLoaderObjectType == UnityFramework.Resource.UFResourceObjectType.GameObject)
            {
                m_callbackArgs1[0] = m_unityObj;
                callback.Method.Invoke(callback.Target, m_callbackArgs1);
                m_callbackArgs1[0] = null;
            }
            else if (UFLoaderObjectType == UnityFramework.Resource.UFResourceObjectType.Texture)
            {
                m_callbackArgs1[0] = m_unityObj;
                callback.Method.Invoke(callback.Target, m_callbackArgs1);
                m_callbackArgs1[0] = null;
            }
            else if (UFLoaderObjectType == UnityFramework.Resource.UFResourceObjectType.Audio)
            {
                m_callbackArgs1[0] = m_unityObj;
                callback.Method.Invoke(callback.Target, m_callbackArgs1);
                m_callbackArgs1[0] = null;
            }
            else if (UFLoaderObjectType == UnityFramework.Resource.UFResourceObjectType.Animation)
            {
                m_callbackArgs1[0] = m_unityObj;
                callback.Method.Invoke(callback.Target, m_callbackArgs1);
                m_callbackArgs1[0] = null;
            }
            else if (UFLoaderObjectType == UnityFramework.Resource.UFResourceObjectType.Mesh)
            {
                m_callbackArgs1[0] = m_unityObj;
                callback.Method.Invoke(callback.Target, m_callbackArgs1);
                m_callbackArgs1[0] = null;
            }
            else if (UFLoaderObjectType == UnityFramework.Resource.UFResourceObjectType.Download)
            {
                m_callbackArgs1[0] = m_downloadBytes;
                callback.Method.Invoke(callback.Target, m_callbackArgs1);
                m_callbackArgs1[0] = null;
            }
            else if (UFLoaderObjectType == UnityFramework.Resource.UFResourceObjectType.Object)
            {
                m_callbackArgs1[0] = m_unityObj;
                callback.Method.Invoke(callback.Target, m_callbackArgs1);
                m_callbackArgs1[0] = null;
            }
            else if (UFLoaderObjectType == UnityFramework.Resource.UFResourceObjectType.AssetBundle)
            {
                callback.Method.Invoke(callback.Target, m_callbackArgs0);
            }
            else if (UFLoaderObjectType == UnityFramework.Resource.UFResourceObjectType.Dll)
            {
                // Dll payloads are expected to be stored as a TextAsset, and its bytes are passed
                // rather than the asset itself.
                m_callbackArgs1[0] = ((TextAsset)m_unityObj).bytes;
                callback.Method.Invoke(callback.Target, m_callbackArgs1);
                m_callbackArgs1[0] = null;
            }
        }

        /// <summary>
        /// Unknown ids are ignored. A removed id stays in m_callbackGUIDList.
        /// </summary>
        public void RemoveCallback(string requestID)
        {
            if (m_callbackDic.ContainsKey(requestID))
            {
                m_callbackDic.Remove(requestID);
            }
        }

        /// <summary>
        /// Asks the pool to remove each pending id before the dictionary is emptied.
        /// </summary>
        public void ClearAllCallBack()
        {
            string[] waitRemoveKeys = new string[m_callbackDic.Keys.Count];
            m_callbackDic.Keys.CopyTo(waitRemoveKeys, 0);

            for (int i = 0; i < waitRemoveKeys.Length; i++)
            {
                UFResource.UFResObjPool.RemoveCallbackFromResourceObject(waitRemoveKeys[i]);
            }

            m_callbackDic.Clear();
        }

        internal string ResText
        {
            get { return m_resTxt; }
            set { m_resTxt = value; }
        }

        internal byte[] DownloadBytes
        {
            get { return m_downloadBytes; }
            set { m_downloadBytes = value; }
        }

        public UnityEngine.Object UnityObject
        {
            get { return m_unityObj; }
            set { m_unityObj = value; }
        }

        /// <summary>
        /// Each added reference refreshes the time read through LastUseTime. The count stops at
        /// uint.MaxValue and logs an error instead of wrapping.
        /// </summary>
        internal void AddRef()
        {
            if (m_refCount < UInt32.MaxValue)
            {
                m_refCount++;
                m_timeStamp = Time.time;
            }
            else
            {
                Debug.LogError("ResourceObject RefCount is over uint.MaxValue!! Fatel error!");
            }
        }

        /// <summary>
        /// At zero it logs and returns, so the unsigned count never wraps. The last-use time is
        /// left unchanged.
        /// </summary>
        internal void ReleaseRef()
        {
            if (m_refCount == 0)
            {
                Debug.LogError("ResourceObject ReleaseRef error! RefCount is zero!!!" + this.ResName);
                return;
            }
            m_refCount--;
        }

        /// <summary>
        /// Walks the dependency tree, adding one reference to every node marked as a dependency.
        /// The root adds none unless it is itself a dependency. Each path is looked up in the pool
        /// as Scene first, then as Object.
        /// </summary>
        internal void AddDepedenciesRef()
        {
            if (IsDepedency)
            {
                AddRef();
            }

            if (m_depedencyData != null)
            {
                for (int i = 0; i < m_depedencyData.ResIdxs.Length; i++)
                {
                    string path = UFResource.UFDepedencyDataMgr.GetFullPath(m_depedencyData.FolderIdxs[i], m_depedencyData.ResIdxs[i]);
                    UFResourceObject depedency = UFResource.UFResObjPool.GetResourceObject(UnityFramework.Resource.UFResourceObjectType.Scene, path);
                    if (depedency != null)
                    {
                        depedency.AddDepedenciesRef();
                    }
                    else
                    {
                        depedency = UFResource.UFResObjPool.GetResourceObject(UnityFramework.Resource.UFResourceObjectType.Object, path);
                        if (depedency != null)
                        {
                            depedency.AddDepedenciesRef();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors AddDepedenciesRef with the same lookup order, so each walk undoes one earlier
        /// add.
        /// </summary>
        internal void ReleaseDepedenciesRef()
        {
            if (IsDepedency)
            {
                ReleaseRef();
            }

            if (m_depedencyData != null)
            {
                for (int i = 0; i < m_depedencyData.ResIdxs.Length; i++)
                {
                    string path = UFResource.UFDepedencyDataMgr.GetFullPath(m_depedencyData.FolderIdxs[i], m_depedencyData.ResIdxs[i]);
                    UFResourceObject depedency = UFResource.UFResObjPool.GetResourceObject(UnityFramework.Resource.UFResourceObjectType.Scene, path);
                    if (depedency != null)
                    {
                        depedency.ReleaseDepedenciesRef();
                    }
                    else
                    {
                        depedency = UFResource.UFResObjPool.GetResourceObject(UnityFramework.Resource.UFResourceObjectType.Object, path);
                        if (depedency != null)
                        {
                            depedency.ReleaseDepedenciesRef();
                        }
                    }
                }
            }
        }

        internal uint RefCount
        {
            get { return m_refCount; }
        }

        internal float LastUseTime
        {
            get { return m_timeStamp; }
        }

        internal bool IsValid
        {
            get { return m_status == UnityFramework.Resource.Status.Valid; }
        }

        /// <summary>
        /// Does nothing while references remain. Otherwise it unregisters every callback id ever
        /// issued and drops the payload.
        /// </summary>
        internal void Destroy()
        {
            if (m_refCount > 0)
            {
                return;
            }

            for (int i = 0; i < m_callbackGUIDList.Count; i++)
            {
                string guid = m_callbackGUIDList[i];
                UFResource.UFResObjPool.RemoveCallbackFromResourceObject(guid);
            }

            m_callbackGUIDList.Clear();

            // Uses Unity's object truth test, so an object that has already been destroyed also
            // counts as absent.
            if (m_unityObj)
            {
                // Scene payloads hold the AssetBundle itself. Unload(false) frees the bundle but
                // keeps assets already loaded from it.
                if (m_resType == UFResourceObjectType.Scene)
                {
                    ((AssetBundle)m_unityObj).Unload(false);
                    m_unityObj = null;
                }

                m_unityObj = null;
            }
            m_refCount = 0;
        }
    };
}
