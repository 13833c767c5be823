using System;
using System.Collections.Generic;
using UnityEngine;


namespace UnityFramework.Resource
{
	/// <summary>
	/// 加载管理类
	/// </summary>
	internal class UFLoadMgr
	{
        //控制最大异步加载数量
        public static int MAX_LOADING_COUNT = 1;
        //已经排队中的加载列表
        List<UFLoaderTask> m_waitList = new List<UFLoaderTask>();
        //正在加载中的列表
        List<UFLoaderTask> m_loadingList = new List<UFLoaderTask>();
        // 资源对象的任务
        Dictionary<string, UFLoaderTask> m_taskDic = new Dictionary<string, UFLoaderTask>();
        internal UFLoadMgr() {
        }
		/// <summary>
		/// 加载Resource目录下的文件资源
		/// </summary>
		/// <param name="resObj"></param>
		/// <param name="url"></param>
		/// <param name="onDownloading"></param>
		/// <param name="onFailed"></param>
		internal void LoadResource(UFResourceObject resObj, string url, System.Delegate onDownloading, System.Delegate onFailed)
        {
            LoadResource(resObj, url, onDownloading, onFailed, false);
        }
		/// <summary>
		/// 加载Resource目录下的文件资源
		/// </summary>
		/// <param name="resObj"></param>
		/// <param name="url"></param>
		/// <param name="onDownloading"></param>
		/// <param name="onFailed"></param>
		internal void LoadResource(UFResourceObject resObj, string url, System.Delegate onDownloading, System.Delegate onFailed, bool unCompressdBundle) {
			// A name already queued, loading or loaded is ignored, so each resource gets at most
			// one task; later callers attach callbacks through AddCallback instead.
			if (m_taskDic.ContainsKey(resObj.ResName))
				return;
			
			UFLoaderTask task = UFResource.s_loadTaskPool.New();

			task.Init(resObj, UFResource.UFResRootScript, url, this, onDownloading, onFailed, unCompressdBundle);
			
			m_waitList.Add(task);

            // The status is set before the task is recorded, so the object is reported as queued
            // even before Update starts it.
            resObj.Status = Status.InLoadingQueue;
			m_taskDic.Add(resObj.ResName, task);
		}
		/// <summary>
		/// 追加回调
		/// </summary>
		/// <param name="resName"></param>
		/// <param name="onFailed"></param>
		/// <param name="onDownloading"></param>
		internal void AddCallback(string resName, System.Delegate onFailed, System.Delegate onDownloading) {
			if (!m_taskDic.ContainsKey(resName))
				return;
			UFLoaderTask task = m_taskDic[resName];
			task.AddOnDownloadingCallback(onDownloading);
			task.AddOnFailedCallback(onFailed);
		}

		/// <summary>
		/// True whenever a task exists for the name, so a queued or still loading resource also
		/// counts; the entry goes only when OnClearTask runs.
		/// </summary>
		internal bool IsLoaded(string resName) {
			if (m_taskDic.ContainsKey(resName))
				return true;
			else
				return false;
		}

		/// <summary>
		/// Called by the task itself on success; the task stays in m_taskDic so repeat requests for
		/// the same name are still ignored.
		/// </summary>
		internal void OnLoaded(UFLoaderTask task)
        {
			UFResource.OnLoadedResource(task);
            m_loadingList.Remove(task);
		}
		/// <summary>
		/// 在加载中的数量
		/// </summary>
		/// <returns></returns>
		internal int GetLoadingListCount(){
			return m_loadingList.Count;
		}
		/// <summary>
		/// 等待队列中的数量
		/// </summary>
		/// <returns></returns>
		internal int GetWaitingListCount(){
			return m_waitList.Count;
		}
		/// <summary>
		/// 加载失败
		/// </summary>
		/// <param name="task"></param>
		internal void OnLoadFailed(UFLoaderTask task) {

			// The name is read first because RemoveResourceObject hands the object back to its
			// pool, after which its name cannot be relied on.
			string resName = task.ResObj.ResName;
			Debug.LogError("Failed to load file, key is " + resName);
			task.ResObj.ClearAllCallBack ();
			UFResource.UFResObjPool.RemoveResourceObject(task.ResObj);
			task.DeInit();
			m_loadingList.Remove(task);
			// Dropping the dictionary entry lets a later LoadResource call for the same name queue
			// a fresh attempt.
			OnClearTask(resName);
		}

		/// <summary>
		/// A load whose bundle gives no asset fails as a failed download does: the failure
		/// callbacks run and the task is released, so a later request loads again.
		/// </summary>
		internal void OnDecompressFailed(string resName) {
			if (m_taskDic.ContainsKey(resName)) {
				m_taskDic[resName].InvokeOnFailedCallback();
				OnClearTask(resName);
			}
		}

		internal void OnClearTask(string resName){
			if (m_taskDic.ContainsKey(resName)) {
				// The task goes back to the shared pool here, so any caller still holding it must
				// not use it afterwards.
				UFResource.s_loadTaskPool.Store (m_taskDic [resName]);
				m_taskDic.Remove(resName); 
			}
		}

		/// <summary>
		/// 开始
		/// </summary>
		internal void Update() 
		{
			// At most MAX_LOADING_COUNT tasks start per frame; the extra Count check stops
			// starting once the loading list already holds the limit.
			int loadingCount = MAX_LOADING_COUNT;
			while (true) {
				if (m_waitList.Count == 0 || loadingCount == 0 || m_loadingList.Count >= MAX_LOADING_COUNT)
					break;
				UFLoaderTask task = m_waitList [0];
				m_waitList.RemoveAt (0);
				m_loadingList.Add (task);
				task.StartLoad ();
				loadingCount--;
			}
            // Backwards: a task that fails in its Update removes itself from this list, which
            // shifts only the items already updated.
            for (int i = m_loadingList.Count - 1; i >= 0; i--)
            {
                m_loadingList[i].Update();
            }
		}
	}
}
