/*
 * Holds the loaded resource objects and three indexes over them: by type and name, by the instance
 * ID of each object's loaded Unity asset, and by callback request ID. Objects are registered with
 * AddResourceObject; OnDecompressedResource then attaches the asset, maps its instance ID, marks
 * the object Valid and runs its callbacks, or, when the asset is null, drops the object and tells
 * UFLoadMgr. ClearUnUsedResObj and RemoveResourceObject take objects out of the name dictionary
 * and the instance map together and store them back in UFResource.s_resObjPool.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityFramework.Resource
{
	/// <summary>
	/// 资源池
	/// </summary>
	internal class UFResObjPool
	{
        // 资源对象字典，第一层key为资源类型，第二层key为路径
        private Dictionary<int, Dictionary<string, UFResourceObject>> m_resObjDic = new Dictionary<int, Dictionary<string, UFResourceObject>>();
        // 回调字典
        private Dictionary<string, UFResourceObject> m_callbackDic = new Dictionary<string, UFResourceObject>();
        // <资源的自身的InstanceID, 资源缓存对象>
        private Dictionary<int, UFResourceObject> m_resObjectInstanceMap = new Dictionary<int, UFResourceObject>();
        // 待清理的资源对象列表
        private List<UFResourceObject> m_helpClearResObjList = new List<UFResourceObject>();
        public UFResObjPool() {
        }

		internal UFResourceObject GetResourceObject(UFResourceObjectType resType, string resName) {
			
			// The lookup goes by type first, then by name; if either level is missing the result
			// is null, so a name registered under another type is not found.
			if (m_resObjDic.ContainsKey ((int)resType)) {
				Dictionary<string, UFResourceObject> resDic = m_resObjDic [(int)resType];
				if (resDic.ContainsKey (resName))
					return resDic [resName];
				else
					return null;
			}
			else
				return null;
		}

		internal int GetResObjCount(){
			int count = 0;
			// Equals the sum of the Count values of all the per-type dictionaries.
			foreach(int type in m_resObjDic.Keys)
			{
				Dictionary<string, UFResourceObject> dic = m_resObjDic[type];
				foreach(string key in dic.Keys)
				{
					count++;
				}
			}
			return count;
		}

		internal int GetCallbackDicCount(){
			return m_callbackDic.Count;
		}

		internal int GetResObjectInstanceMapCount(){
			return m_resObjectInstanceMap.Count;
		}

        /// <summary>
        /// 从包里用自身的InstanceID取出一个缓存对象
        /// </summary>
        /// <param name="instanceID"></param>
        /// <returns></returns>
         internal UFResourceObject GetResourceObject(int instanceID)
        {
            // Keys are instance IDs of loaded assets, added in OnDecompressedResource; the object
            // is returned whatever its status.
            if (m_resObjectInstanceMap.ContainsKey(instanceID))
            {
                return m_resObjectInstanceMap[instanceID];
            }
            return null;
        }
		/// <summary>
		/// 根据自身的InstanceID获取一个有效的对象
		/// </summary>
		/// <param name="instanceID"></param>
		/// <returns></returns>
        internal UFResourceObject GetValidResourceObject(int instanceID)
        {
            if (m_resObjectInstanceMap.ContainsKey(instanceID))
            {
                UFResourceObject resObj = m_resObjectInstanceMap[instanceID];
				// An object that is still mapped but not Valid is treated as absent.
				if (resObj.IsValid)
					return resObj;
				else
					return null;
            }
            return null;
        }

        internal void AddResourceObject(UFResourceObject resObj)
        {
            
            if (!m_resObjDic.ContainsKey((int)resObj.UFLoaderObjectType))
            {
                // The dictionary for a type is created the first time that type is added.
                m_resObjDic.Add((int)resObj.UFLoaderObjectType, new Dictionary<string, UFResourceObject>());
            }
            Dictionary<string, UFResourceObject> dic = m_resObjDic[(int)resObj.UFLoaderObjectType];
            // Names are unique per type: a second object with the same name is logged and not
            // added, and the first one stays.
            if (!dic.ContainsKey(resObj.ResName))
            {
                dic.Add(resObj.ResName, resObj);
            }
            else
            {
                Debug.LogError("resObj with the key:" + resObj.ResName + " is already in the dic!!!");
            }
        }

		/// <summary>
		/// 移除一个资源对象，异步操作并没完成时调用这个方法会导致异常
		/// </summary>
		/// <param name="resObj"></param>
		internal void RemoveResourceObject(UFResourceObject resObj){
			if (m_resObjDic.ContainsKey((int)resObj.UFLoaderObjectType)) {
				Dictionary<string, UFResourceObject> dic = m_resObjDic[(int)resObj.UFLoaderObjectType];
				string resName = resObj.ResName;
				if (dic.ContainsKey(resName))
				{
					// The object goes back to its pool before its dictionary entry is removed; its
					// instance map entry goes too, as it would point at a reused object.
					if (resObj.UnityObject != null)
					{
						m_resObjectInstanceMap.Remove(resObj.UnityObject.GetInstanceID());
					}
					UFResource.s_resObjPool.Store(resObj);
					dic.Remove(resName);
				}
			}
		}
		/// <summary>
		/// 给资源缓存对象添加回调，回调ID是自动生成的
		/// </summary>
		/// <param name="resObj"></param>
		/// <param name="callback"></param>
		/// <returns>返回的回调ID在应用层代码中被保存下来，用于回调取消</returns>
		internal string AddCallbackToResourceObject(UFResourceObject resObj, Delegate callback) {
			
			// A null callback gives "-1" instead of an ID, and nothing is registered.
			if (callback == null) {
                Debug.LogError("AddCallbackToResourceObject error, callback is null");
				return "-1";
			}
			string requestID = resObj.AddCallback(callback);
			// Dictionary.Add throws on an ID already present, so the IDs handed out by AddCallback
			// must be unique across all resource objects.
			m_callbackDic.Add (requestID, resObj);
			return requestID;
		}
		/// <summary>
		/// 移除回调
		/// </summary>
		/// <param name="requestID"></param>
		internal void RemoveCallbackFromResourceObject(string requestID)
        {
			// Unknown IDs are ignored, so removing the same ID a second time does nothing.
			if (m_callbackDic.ContainsKey (requestID)) {
				m_callbackDic [requestID].RemoveCallback (requestID);
				m_callbackDic.Remove (requestID);
			}
		}
		/// <summary>
		/// 通过callbackID来获取资源对象
		/// </summary>
		/// <param name="requestID"></param>
		/// <returns></returns>
		public UFResourceObject GetResourceObjectFromRequestID(string requestID)
        {
			if (m_callbackDic.ContainsKey (requestID)) {
				return m_callbackDic [requestID];
			} else {
                Debug.LogError("GetResourceObjectFromRequestID error, there is no requestID in the pool!!!");
				return null;
			}
		}
        /// <summary>
        /// 处理解压成功的资源包
        /// </summary>
        /// <param name="resObj"></param>
        /// <param name="asset"></param>
        internal void OnDecompressedResource(UFResourceObject resObj, UnityEngine.Object asset)
        {
			//如果有旧的AB包，就意味着是重新加载。
			if (resObj.UnityObject != null){
				// On reload the old asset's instance ID is unmapped, so lookups by it no longer
				// find this object.
				int oldInstanceID = resObj.UnityObject.GetInstanceID();
				if(m_resObjectInstanceMap.ContainsKey(oldInstanceID))
					m_resObjectInstanceMap.Remove(oldInstanceID);
			}
            if (asset == null)
            {
                // A null asset is a failed load: as in UFLoadMgr.OnLoadFailed the callbacks are
                // dropped and the object leaves the dictionary, so a later request loads again. It
                // is not stored in the object pool, as its decompress task still holds it.
                resObj.Status = Status.Invalid;
                resObj.ClearAllCallBack();
                m_resObjDic[(int)resObj.UFLoaderObjectType].Remove(resObj.ResName);
                UFResource.UFLoadMgr.OnDecompressFailed(resObj.ResName);
                return;
            }
			// Each asset maps to one resource object; Dictionary.Add throws if the same asset is
			// already mapped.
			m_resObjectInstanceMap.Add(asset.GetInstanceID(), resObj);
			resObj.UnityObject = asset;
			// The asset and the Valid status are set before InvokeCallback, so a callback that
			// looks the object up by the asset's instance ID finds it valid.
			resObj.Status = Status.Valid;
			if (UFResource.UFResourceConfig.IsDebugLog)
            {
				resObj.LogLoadTimeStampInfo();
			}
			resObj.InvokeCallback();
		}

		/// <summary>
		/// Writes a debug snapshot: each pooled object's validity and ref count, then the sizes of
		/// the load manager's lists, this pool's maps and the decompress manager's tasks.
		/// </summary>
		internal void LogPoolStatus(){
			Debug.Log ("Start LogPoolStatus##################################");
			foreach(int key in m_resObjDic.Keys){
				Dictionary<string, UFResourceObject> dic = m_resObjDic [key];
				foreach(string resName in dic.Keys){
					UFResourceObject resObj = dic[resName];
					Debug.Log("ResourceObject name:"+resObj.ResName + " valid:" + resObj.IsValid + " refCount:"+resObj.RefCount);
				}
			}
			Debug.Log ("UFLoadMgr LoadingListCount:" + UFResource.UFLoadMgr.GetLoadingListCount());
			Debug.Log ("UFLoadMgr WaitingListCount:" + UFResource.UFLoadMgr.GetWaitingListCount());
			Debug.Log ("UFResObjPool ResObjCount:" + UFResource.UFResObjPool.GetResObjCount());
			Debug.Log ("UFResObjPool CallbackDicCount:" + UFResource.UFResObjPool.GetCallbackDicCount());
			Debug.Log ("UFResObjPool ResObjectInstanceMapCount:" + UFResource.UFResObjPool.GetResObjectInstanceMapCount());
			Debug.Log ("DeCompressMgr TaskCount:" + UFResource.UFDeCompressMgr.GetTaskCount());
			Debug.Log ("Log DeCompressMgr:" + UFResource.UFDeCompressMgr.Log());
			Debug.Log ("End LogPoolStatus##################################");
		}

		/// <summary>
		/// 处理没使用的资源
		/// </summary>
		/// <param name="atOnce"></param>
		internal void ClearUnUsedResObj(bool atOnce) 
		{
            if (UFResource.UFResourceConfig.IsDebugLog)
            {
                Debug.Log("ClearUnUsedResObj atOnce"+atOnce);
            }
            // The helper list is reused across calls, so it is emptied first.
            m_helpClearResObjList.Clear ();
			foreach(int key in m_resObjDic.Keys)
            {
				Dictionary<string, UFResourceObject> dic = m_resObjDic [key];
				foreach(string resName in dic.Keys)
                {
					UFResourceObject resObj = dic[resName];
                    // First pass: unused objects that are not dependencies and will be cleared release
                    // their dependencies, so the second pass can see those as unused as well.
                    if (resObj.IsValid && resObj.RefCount == 0 && resObj.IsDepedency == false
                        && (atOnce || (Time.time - resObj.LastUseTime) > UFResource.UFResourceConfig.ResourceObjectToBeClearedThreshholdTime))
                    {
                        resObj.ReleaseDepedenciesRef();
                    }
                }
            }

			// Second pass: collects each valid object with RefCount 0 that, unless atOnce, has
			// been idle longer than the threshold. It does not check IsDepedency, so dependencies
			// that the first pass left at 0 are cleared in the same call. Example: threshold 60,
			// last used at 100, now 170; 70 > 60, so it is collected. Removal waits for the next
			// loop, as changing a dictionary while enumerating it throws.
			foreach(int key in m_resObjDic.Keys)
            {
				Dictionary<string, UFResourceObject> dic = m_resObjDic [key];
				foreach(string resName in dic.Keys)
                {
					UFResourceObject resObj = dic[resName];
					if (resObj.IsValid && resObj.RefCount == 0)
                    {
						if (atOnce) {
							m_helpClearResObjList.Add (resObj);
						} else {
							if ((Time.time - resObj.LastUseTime) > UFResource.UFResourceConfig.ResourceObjectToBeClearedThreshholdTime)
                            {
								m_helpClearResObjList.Add (resObj);
							}
						}
					}
				}
			}

			for (int i = 0; i < m_helpClearResObjList.Count; i++) {
				UFResourceObject resObj = m_helpClearResObjList [i];
				Dictionary<string, UFResourceObject> dic = m_resObjDic [(int)resObj.UFLoaderObjectType];
				string resName = resObj.ResName;
				if (dic.ContainsKey(resName))
                {
					if (resObj.UnityObject != null)
					{
						// The instance map entry is removed first, so no lookup by the asset's
						// instance ID finds an object being destroyed.
						m_resObjectInstanceMap.Remove(resObj.UnityObject.GetInstanceID());
					}
					if (UFResource.UFResourceConfig.IsDebugLog)
					{
						Debug.Log("Clear resource object! key:"+ resName);
					}
					resObj.Destroy();
					dic.Remove(resName);
					UFResource.s_resObjPool.Store(resObj);
					// The load manager's task entry goes too, so IsLoaded turns false and a later
					// LoadResource for this name is no longer skipped.
					UFResource.UFLoadMgr.OnClearTask(resName);
				}
			}
		}
	}
}
