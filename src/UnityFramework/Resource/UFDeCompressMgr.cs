/*
 * Runs one pooled decompress task per resource name and decides when each task goes back to the
 * pool. DeCompress registers and starts a task. Completion comes back through OnDecompressed,
 * which hands the asset to UFResource first. A synchronous non-dependency task is then cleared at
 * once, while an asynchronous one is parked in m_asyncUnloadTaskList. Update releases the parked
 * batch only when no asynchronous task is still running. IsAssetBundleUnload lets callers ask
 * whether a name still has a task.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

using Object = UnityEngine.Object;

namespace UnityFramework.Resource
{
	/// <summary>
	/// Tracks decompress tasks by resource name. A name leaves m_taskDic when its dependency count
	/// reaches zero or, unless it is a dependency, when its async task finishes.
	/// </summary>
	internal class UFDeCompressMgr
	{
		public enum DeCompressType
		{
			LoadOne = 0,
			LoadAll = 1,
		}

		Dictionary<string, UFDeCompressTask> m_taskDic = new Dictionary<string, UFDeCompressTask>();
		/// <summary>
		/// Asynchronous tasks started but not yet reported through OnDecompressed; Update waits for
		/// this to reach zero.
		/// </summary>
		int m_asyncDeCompressCnt = 0;
		List<UFDeCompressTask> m_asyncUnloadTaskList = new List<UFDeCompressTask>();

		internal void DeCompress(UFResourceObject resObj, AssetBundle assetBundle, DeCompressType dType)
		{
			// A duplicate name is only logged here; the Dictionary.Add below then throws for the
			// existing key.
			if (m_taskDic.ContainsKey(resObj.ResName))
			{
				Debug.LogError("Task " + resObj.ResName + " is already in decompress taskList!!!");
			}

			UFDeCompressTask task = UFResource.s_decompressTaskPool.New();
			task.Init(resObj, UFResource.UFResRootScript, assetBundle, this);
			// Added before StartDecompress, so that OnDecompressed, if reached during that call,
			// can find and remove the entry.
			m_taskDic.Add(resObj.ResName, task);
			task.StartDecompress(dType);

			if (task.IsAsync)
			{
				m_asyncDeCompressCnt++;
			}
		}

		#region UFResource调用
		// 检查AssetBundle是否已经可以卸载
		internal bool IsAssetBundleUnload(string url)
		{
			if (m_taskDic.ContainsKey(url))
			{
				return false;
			}
			return true;
		}
		#endregion



		#region UFResourceObject调用
		public void DeInitTask(string url)
		{
			// 提交移除
			if (!m_taskDic.ContainsKey(url))
			{
				return;
			}

			var task = m_taskDic[url];
			// 是主资源
			task.ResObj.RemoveDepedency();
			// The task is cleared only when the count falls to zero or below; until then the entry
			// stays so later DeInitTask calls still find it.
			if (task.ResObj.Depedency <= 0)
			{
				// 真正移除任务
				ClearTask(task, url);
			}
		}
		#endregion
		void ClearTask(UFDeCompressTask task, string url)
		{
			task.DeInit();
			UFResource.s_decompressTaskPool.Store(task);
			m_taskDic.Remove(url);
		}

		#region 外部接口
		internal int GetTaskCount()
		{
			return m_taskDic.Count;
		}

		internal string Log()
		{
			var sb = new StringBuilder();
			foreach (var task in m_taskDic.Values)
			{
				sb.AppendLine("DeCompressTask  " + task.ResObj.ResName + "   Depedency:" + task.ResObj.Depedency);
			}

			return sb.ToString();
		}
		#endregion

		public void OnDecompressed(UFDeCompressTask task, Object asset)
		{
			UFResource.OnDecompressedResource(task.ResObj, asset);
			// 检查是否为依赖资源
			UFResourceObject resObj = task.ResObj;
			string key = resObj.ResName;
			if (!task.IsAsync)
			{
				// 同步资源
				if (!resObj.IsDepedency)
				{
					// 主资源不sceneDepedency，直接卸载
					resObj.DeInitDepedencies();
					ClearTask(task, key);
				}
			}
			else
			{
				// 异步加载的资源，待所有资源加载完成，统一清理
				m_asyncDeCompressCnt--;
				// A dependency's task stays in m_taskDic, as a synchronous one does, for DeInitTask.
				if (!resObj.IsDepedency)
				{
					m_taskDic.Remove(key);
					m_asyncUnloadTaskList.Add(task);
				}
			}
		}

		public void Update()
		{
			// Parked tasks are released together, and only once every asynchronous decompress has
			// reported back.
			if (m_asyncDeCompressCnt == 0 && m_asyncUnloadTaskList.Count > 0)
			{
				foreach (UFDeCompressTask task in m_asyncUnloadTaskList)
				{
					task.ResObj.DeInitDepedencies();
					if (!task.ResObj.IsDepedency)
					{
						task.DeInit();
						UFResource.s_decompressTaskPool.Store(task);
					}
				}
				m_asyncUnloadTaskList.Clear();
			}
		}
	}
}
