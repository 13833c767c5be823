/*
 * Static entry point of the resource system. Init builds the managers, the object pools and a
 * persistent root GameObject, and picks a platform path prefix. Every Req method leads into
 * ReqResource, which reuses the pooled object for the type and URL or creates one, resolves its
 * dependencies and then queues it with the load manager. OnLoadedResource either hands the bundle
 * to the decompress manager, whose results return through OnDecompressedResource to the resource
 * pool, or finishes text, byte and scene loads directly. Update periodically clears unused pool
 * entries and ticks the load and decompress managers.
 */
#define USE_ASS_BUNDLE
using UnityEngine;

using Object = UnityEngine.Object;
using Time = UnityEngine.Time;

namespace UnityFramework.Resource
{
	public class UFResource
	{
		// 初始化完成
		static bool s_bInit = false;

		// 资源加载管理
		static UFLoadMgr m_ufLoadMgr = null;
		// 资源设置
		static UFResourceConfig m_ufResourceConf = null;
		// 依赖数据管理
		static UFDepedencyDataMgr m_depedencyDataMgr = null;
		// 资源解压管理
		static UFDeCompressMgr m_ufDecompressMgr = null;
		// 实例化管理
		static UFInstanceObjMgr m_ufInstanceObjMgr = null;
		// 资源池
		static UFResObjPool m_ufResourcePool = null;
		// 清理管理
		static UFUnloadMgr m_ufUnloadMgr = null;

		// 根物体
		static GameObject m_resRoot = null;
		static UFResRootScript m_resRootScript = null;

		/// <summary>
		/// Set by Init from Application.platform; empty until Init has run.
		/// </summary>
		static string s_platformStr = string.Empty;
		/// <summary>
		/// Time.time of the last pool clearing. Update measures ClearResourcePoolTimePeriod from
		/// it, and ClearUnusedResourceObject resets it.
		/// </summary>
		static float s_clearResObjTick = 0;

		#region  内部变量
		internal static UFLoadMgr UFLoadMgr
		{
			get { return m_ufLoadMgr; }
		}

		internal static string PlatformString
		{
			get { return s_platformStr; }
		}

		/// <summary>
		/// 解压管理器
		/// </summary>
		internal static UFDeCompressMgr UFDeCompressMgr
		{
			get { return m_ufDecompressMgr; }
		}

		/// <summary>
		/// 卸载管理器
		/// </summary>
		internal static UFUnloadMgr UFUnloadMgr
		{
			get { return m_ufUnloadMgr; }
		}

		/// <summary>
		/// 资源池
		/// </summary>
		internal static UFResObjPool UFResObjPool
		{
			get { return m_ufResourcePool; }
		}

		/// <summary>
		/// 实例化管理器
		/// </summary>
		internal static UFInstanceObjMgr UFInstanceObjMgr
		{
			get { return m_ufInstanceObjMgr; }
		}

		/// <summary>
		/// 设置
		/// </summary>
		internal static UFResourceConfig UFResourceConfig
		{
			get { return m_ufResourceConf; }
		}

		/// <summary>
		/// 依赖管理
		/// </summary>
		public static UFDepedencyDataMgr UFDepedencyDataMgr
		{
			get { return m_depedencyDataMgr; }
		}

		/// <summary>
		/// 根Script
		/// </summary>
		internal static UFResRootScript UFResRootScript
		{
			get { return m_resRootScript; }
		}
		#endregion

		#region  对象池
		/// <summary>
		/// 解压缩任务对象池
		/// </summary>
		internal static ObjectPool<UFDeCompressTask> s_decompressTaskPool = null;
		/// <summary>
		/// 资源对象池
		/// </summary>
		internal static ObjectPool<UFResourceObject> s_resObjPool = null;
		/// <summary>
		/// 资源加载任务对象池
		/// </summary>
		internal static ObjectPool<UFLoaderTask> s_loadTaskPool = null;
		#endregion

		#region 内部接口
		/// <summary>
		/// 初始化
		/// </summary>
		/// <param name="configName">config文件名</param>
		public static void Init(string configName)
		{
			// Repeat calls return early, so the managers are built once per Init and DeInit cycle.
			if (s_bInit)
			{
				return;
			}

			// Set before the managers are built, so any call that reaches Init again during
			// construction returns at once.
			s_bInit = true;

			m_ufLoadMgr = new UFLoadMgr();
			m_ufResourceConf = new UFResourceConfig();
			m_ufDecompressMgr = new UFDeCompressMgr();
			m_ufInstanceObjMgr = new UFInstanceObjMgr();
			m_ufResourcePool = new UFResObjPool();
			m_ufUnloadMgr = new UFUnloadMgr();

			m_depedencyDataMgr = new UFDepedencyDataMgr();

			// Each Init creates fresh pools, replacing any left over from an earlier DeInit.
			InitObjectPools();

			m_resRoot = new GameObject("UFResource");
			m_resRootScript = m_resRoot.AddComponent<UFResRootScript>();
			// The root and its script survive scene loads; only DeInit destroys the root.
			Object.DontDestroyOnLoad(m_resRoot);

			// Every platform other than Android and iOS, the editor included, gets the webplayer
			// prefix.
			if (Application.platform == RuntimePlatform.Android)
			{
				s_platformStr = "android/";
			}
			else if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				s_platformStr = "ios/";
			}
			else
			{
				s_platformStr = "webplayer/";
			}
		}

		internal static void InitObjectPools()
		{
			// Each pool is given the static hooks below for its item type, with null as the last
			// argument.
			s_decompressTaskPool = new ObjectPool<UFDeCompressTask>(128, OnResetDeCompressTask, OnStoreDeCompressTask, null);
			s_resObjPool = new ObjectPool<UFResourceObject>(512, OnResetResourceObject, OnStoreResourceObject, null);
			s_loadTaskPool = new ObjectPool<UFLoaderTask>(128, OnResetLoaderTask, OnStoreLoaderTask, null);
		}

		/// <summary>
		/// Pool hooks; each one only calls the matching Reset or Store on the item.
		/// </summary>
		internal static void OnResetDeCompressTask(UFDeCompressTask t) { t.Reset(); }
		internal static void OnStoreDeCompressTask(UFDeCompressTask t) { t.Store(); }

		internal static void OnResetResourceObject(UFResourceObject t) { t.Reset(); }
		internal static void OnStoreResourceObject(UFResourceObject t) { t.Store(); }

		internal static void OnResetLoaderTask(UFLoaderTask t) { t.Reset(); }
		internal static void OnStoreLoaderTask(UFLoaderTask t) { t.Store(); }

		/// <summary>
		/// 析构
		/// </summary>
		public static void DeInit()
		{
			// DeInit drops the manager references, the init flag and the root GameObject, which Init
			// makes again. The dependency data, the object pools and the platform prefix are kept.
			if (m_resRoot != null)
			{
				Object.Destroy(m_resRoot);
			}
			m_ufLoadMgr = null;
			m_ufResourceConf = null;
			m_ufDecompressMgr = null;
			m_ufInstanceObjMgr = null;
			m_ufResourcePool = null;
			m_ufUnloadMgr = null;
			s_bInit = false;
		}

		/// <summary>
		/// 下载文件
		/// </summary>
		public static string DownloadResource(string url, OnDownloadResCallback callback)
		{
			// Download requests pass no decompress name. The overloads differ only in which
			// progress and failure callbacks they forward.
			return ReqResource(UFResourceObjectType.Download, url, "", callback, null, null);
		}

		public static string DownloadResource(string url, OnDownloadResCallback callback, OnDownloadingResCallback onDownloading)
		{
			return ReqResource(UFResourceObjectType.Download, url, "", callback, onDownloading, null);
		}

		public static string DownloadResource(string url, OnDownloadResCallback callback, OnDownloadingResCallback onDownloading, OnFailedCallback onFailed)
		{
			return ReqResource(UFResourceObjectType.Download, url, "", callback, onDownloading, onFailed);
		}

		/// <summary>
		/// 申请资源方法共用的过程
		/// </summary>
		private static string ReqResource(UFResourceObjectType type, string url, string decompressName, System.Delegate callback, System.Delegate onDownloading, System.Delegate onFailed)
		{
			// The shorter overloads fill in false for unCompressdBundle and then for isDepedency,
			// so public requests are never dependencies.
			return ReqResource(type, url, decompressName, callback, onDownloading, onFailed, false);
		}

		private static string ReqResource(UFResourceObjectType type, string url, string decompressName, System.Delegate callback, System.Delegate onDownloading, System.Delegate onFailed, bool unCompressdBundle)
		{
			return ReqResource(type, url, decompressName, callback, onDownloading, onFailed, unCompressdBundle, false);
		}

		private static string ReqResource(UFResourceObjectType type, string url, string decompressName, System.Delegate callback, System.Delegate onDownloading, System.Delegate onFailed, bool unCompressdBundle, bool isDepedency)
		{
			// A request made before Init initializes the system with an empty config name.
			if (!s_bInit)
			{
				Init("");
			}

			if (m_ufResourceConf.IsDebugLog)
			{
				Debug.Log("UFResource::ReqResource " + url);
			}
			// 先检查是否已有资源实例，但是未加载完成
			var existingResObj = m_ufResourcePool.GetResourceObject(type, url);
			if (existingResObj != null)
			{
				// 若resObj存在
				// 若资源之前为其它资源的依赖资源，则依赖资源添加引用;然后检查依赖资源是否已经加载
				if (isDepedency && existingResObj.Status == Status.Valid)
				{
					existingResObj.IsDepedency = isDepedency;
					existingResObj.AddDepedency();

					string requestID = string.Empty;
					existingResObj.LoadDepedencies(delegate()
					{
						// 先判断加载队列中是否有存在
						if (!m_ufLoadMgr.IsLoaded(existingResObj.ResName))
						{
							// 若加载队列中无此resObj，则重新申请加载
							m_ufLoadMgr.LoadResource(existingResObj, url, onDownloading, onFailed, unCompressdBundle);
						}
						else if (existingResObj.Status == Status.Valid)
						{
							// resobj正在加载队列，但是它的status为valid
							requestID = "0";
							existingResObj.InvokeCallback(callback);
						}
					});

					// requestID is non-empty only if the continuation ran before LoadDepedencies
					// returned. Then "0" stands for an immediate callback and no handle is
					// registered; otherwise the callback is attached and its handle returned.
					if (requestID != string.Empty)
					{
						return requestID;
					}

					return m_ufResourcePool.AddCallbackToResourceObject(existingResObj, callback);
				}

				// 资源正在加载或解压中
				if (existingResObj.Status == Status.Loading || existingResObj.Status == Status.Decompressing || existingResObj.Status == Status.InLoadingQueue)
				{
					if (isDepedency)
					{
						existingResObj.AddDepedency();
						existingResObj.LoadDepedencies(delegate()
						{
							m_ufLoadMgr.LoadResource(existingResObj, url, onDownloading, onFailed, unCompressdBundle);
						});
					}

					if (existingResObj.Status == Status.Loading || existingResObj.Status == Status.InLoadingQueue)
					{
						m_ufLoadMgr.AddCallback(existingResObj.ResName, onFailed, onDownloading);
					}

					return m_ufResourcePool.AddCallbackToResourceObject(existingResObj, callback);
				}

				// 资源已经可用，直接回调
				if (existingResObj.Status == Status.Valid)
				{
					// A valid object requested as a non-dependency calls back at once and returns
					// "0" instead of a handle. Invalid or unknown statuses return "-1".
					existingResObj.InvokeCallback(callback);
					return "0";
				}

				if (existingResObj.Status == Status.Invalid)
				{
					Debug.LogError("resobj should remove from the pool which status is invalid! URL:" + url);
					return "-1";
				}

				Debug.LogError("Invalid status of the resObj!");
				return "-1";
			}
			else
			{
				// A new object takes a dependency count of one when requested as a dependency. It
				// is pooled and given its callback handle before LoadDepedencies, so the callback
				// is attached before any loading can finish.
				UFResourceObject resObj = s_resObjPool.New();
				resObj.Init(type, url, decompressName);
				resObj.IsDepedency = isDepedency;
				if (isDepedency)
				{
					resObj.AddDepedency();
				}

				m_ufResourcePool.AddResourceObject(resObj);

				// 创建并返回一个请求handle
				string requestID = m_ufResourcePool.AddCallbackToResourceObject(resObj, callback);

				// 先判断是否依赖资源，若无依赖则开始加载自己，若依赖中存在添加依赖总数并继续检查依赖
				resObj.LoadDepedencies(delegate()
				{
					// 申请加载队列
					m_ufLoadMgr.LoadResource(resObj, url, onDownloading, onFailed, unCompressdBundle);
				});

				return requestID;
			}
		}

		public static void CancelReqResource(string requestID)
		{
			// Only the callback behind this handle is detached; no loader or decompress call is
			// made here.
			var resObj = m_ufResourcePool.GetResourceObjectFromRequestID(requestID);
			if (resObj == null)
			{
				Debug.LogError("CancelReqResource error, there is no valid requestID!");
				return;
			}

			m_ufResourcePool.RemoveCallbackFromResourceObject(requestID);
		}

		public static void AddTimeoutTick(string requestID, float second)
		{
			var resObj = m_ufResourcePool.GetResourceObjectFromRequestID(requestID);
			if (resObj == null)
			{
				Debug.LogError("AddTimeoutTick error, there is no valid requestID!");
				return;
			}

			// The timeout in seconds goes to the resource object found through the request handle.
			resObj.SetTimeoutTick(second);
		}

		internal static void OnLoadedResource(UFLoaderTask task)
		{
			if (m_ufResourceConf.IsDebugLog)
			{
				Debug.Log("UFResource::OnLoadedResource " + task.ResObj.ResName);
			}
			UFResourceObject resObj = task.ResObj;
			// Bundle-based types are decompressed with LoadOne. The AssetBundle type takes a
			// reference and uses LoadAll. Scene, Text, TextBytes and Download are completed here
			// by storing the result, setting Valid and invoking callbacks. A type that matches
			// none of these branches gets no action.
			if (resObj.UFLoaderObjectType == UFResourceObjectType.Animation)
			{
				m_ufDecompressMgr.DeCompress(resObj, task.LoadedAssetBundle, UFDeCompressMgr.DeCompressType.LoadOne);
			}
			else if (resObj.UFLoaderObjectType == UFResourceObjectType.Audio)
			{
				m_ufDecompressMgr.DeCompress(resObj, task.LoadedAssetBundle, UFDeCompressMgr.DeCompressType.LoadOne);
			}
			else if (resObj.UFLoaderObjectType == UFResourceObjectType.GameObject)
			{
				m_ufDecompressMgr.DeCompress(resObj, task.LoadedAssetBundle, UFDeCompressMgr.DeCompressType.LoadOne);
			}
			else if (resObj.UFLoaderObjectType == UFResourceObjectType.Mesh)
			{
				m_ufDecompressMgr.DeCompress(resObj, task.LoadedAssetBundle, UFDeCompressMgr.DeCompressType.LoadOne);
			}
			else if (resObj.UFLoaderObjectType == UFResourceObjectType.Object)
			{
				m_ufDecompressMgr.DeCompress(resObj, task.LoadedAssetBundle, UFDeCompressMgr.DeCompressType.LoadOne);
			}
			else if (resObj.UFLoaderObjectType == UFResourceObjectType.Dll)
			{
				m_ufDecompressMgr.DeCompress(resObj, task.LoadedAssetBundle, UFDeCompressMgr.DeCompressType.LoadOne);
			}
			else if (resObj.UFLoaderObjectType == UFResourceObjectType.Scene)
			{
				// A scene keeps the loaded AssetBundle itself as its UnityObject, and only a
				// non-dependency scene takes a reference here.
				if (!resObj.IsDepedency)
				{
					resObj.AddRef();
				}
				resObj.UnityObject = task.LoadedAssetBundle;
				resObj.Status = Status.Valid;
				resObj.InvokeCallback();
			}
			else if (resObj.UFLoaderObjectType == UFResourceObjectType.Text)
			{
				resObj.ResText = task.LoadedWWW.text;
				resObj.Status = Status.Valid;
				resObj.InvokeCallback();
			}
			else if (resObj.UFLoaderObjectType == UFResourceObjectType.TextBytes)
			{
				resObj.DownloadBytes = task.LoadedWWW.bytes;
				resObj.Status = Status.Valid;
				resObj.InvokeCallback();
			}
			else if (resObj.UFLoaderObjectType == UFResourceObjectType.Texture)
			{
				m_ufDecompressMgr.DeCompress(resObj, task.LoadedAssetBundle, UFDeCompressMgr.DeCompressType.LoadOne);
			}
			else if (resObj.UFLoaderObjectType == UFResourceObjectType.Download)
			{
				resObj.DownloadBytes = task.LoadedWWW.bytes;
				resObj.Status = Status.Valid;
				resObj.InvokeCallback();
			}
			else if (resObj.UFLoaderObjectType == UFResourceObjectType.AssetBundle)
			{
				resObj.AddRef();
				m_ufDecompressMgr.DeCompress(resObj, task.LoadedAssetBundle, UFDeCompressMgr.DeCompressType.LoadAll);
			}
		}

		internal static void OnDecompressedResource(UFResourceObject resObj, Object asset)
		{
			if (m_ufResourceConf.IsDebugLog)
			{
				Debug.Log("UFResource::OnDecompressedResource " + resObj.ResName + "  asset:" + (asset != null));
			}

			// The asset may be null; the debug line above logs whether one arrived.
			m_ufResourcePool.OnDecompressedResource(resObj, asset);
		}

		#endregion

		#region 外部接口
		public static string ReqDll(string url, OnLoadDllCallback callback, OnFailedCallback onFailed)
		{
			return ReqResource(UFResourceObjectType.Dll, url, "", callback, null, onFailed);
		}

		public static string ReqText(string url, OnReqTextCallback callback)
		{
			return ReqResource(UFResourceObjectType.Text, url, "", callback, null, null);
		}

		public static string ReqText(string url, OnReqTextCallback callback, OnFailedCallback onFailed)
		{
			return ReqResource(UFResourceObjectType.Text, url, "", callback, null, onFailed);
		}

		public static string ReqTextBytes(string url, OnDownloadResCallback callback)
		{
			return ReqResource(UFResourceObjectType.TextBytes, url, "", callback, null, null);
		}

		public static string ReqGameObject(string url, OnReqGameObjectCallback callback)
		{
			return ReqResource(UFResourceObjectType.GameObject, url, "", callback, null, null);
		}

		public static string ReqGameObject(string url, string decompressName, OnReqGameObjectCallback callback)
		{
			return ReqResource(UFResourceObjectType.GameObject, url, decompressName, callback, null, null);
		}

		public static string ReqGameObjectUseUncompressedBundle(string url, string decompressName, OnReqGameObjectCallback callback)
		{
			return ReqResource(UFResourceObjectType.GameObject, url, decompressName, callback, null, null, true);
		}

		public static string ReqAnimation(string url, OnReqAnimationCallback callback)
		{
			return ReqResource(UFResourceObjectType.Animation, url, "", callback, null, null);
		}

		public static string ReqAudio(string url, OnReqAudioCallback callback)
		{
			return ReqResource(UFResourceObjectType.Audio, url, "", callback, null, null);
		}

		public static string ReqTexture(string url, OnReqTextureCallback callback)
		{
			return ReqResource(UFResourceObjectType.Texture, url, "", callback, null, null);
		}

		public static string ReqTexture(string url, string decompressName, OnReqTextureCallback callback)
		{
			return ReqResource(UFResourceObjectType.Texture, url, decompressName, callback, null, null);
		}

		public static string ReqScene(string url, OnReqSceneCallback callback)
		{
			return ReqResource(UFResourceObjectType.Scene, url, "", callback, null, null);
		}

		public static string ReqObject(string url, OnReqObjectCallback callback)
		{
			return ReqResource(UFResourceObjectType.Object, url, "", callback, null, null);
		}

		internal static string ReqDepedencyObject(string url, OnReqObjectCallback callback)
		{
			// The trailing true marks the request as a dependency, so it takes a dependency count
			// and can join a valid object through the dependency branch of ReqResource.
			return ReqResource(UFResourceObjectType.Object, url, "", callback, null, null, false, true);
		}

		internal static string ReqSeneDepedencyObject(string url, OnReqSceneCallback callback)
		{
			return ReqResource(UFResourceObjectType.Scene, url, "", callback, null, null, false, true);
		}

		public static string ReqScene(string url, OnReqSceneCallback callback, OnDownloadingResCallback onDownloading)
		{
			return ReqResource(UFResourceObjectType.Scene, url, "", callback, onDownloading, null);
		}

		public static string ReqAssetBundle(string url, OnLoadAssetBundleCallback callback, OnFailedCallback onFailed)
		{
			return ReqResource(UFResourceObjectType.AssetBundle, url, "", callback, null, onFailed);
		}

		/// <summary>
		/// Only a valid scene releases a reference. A scene still queued, loading or decompressing
		/// keeps its entry but loses all its callbacks.
		/// </summary>
		public static void UnLoadScene(string url)
		{
			var resObj = m_ufResourcePool.GetResourceObject(UFResourceObjectType.Scene, url);
			if (resObj != null)
			{
				if (resObj.Status == Status.InLoadingQueue || resObj.Status == Status.Loading || resObj.Status == Status.Decompressing)
				{
					// 资源仍在加载中，清除所有回调
					resObj.ClearAllCallBack();
				}
				else if (resObj.Status == Status.Valid)
				{
					resObj.ReleaseRef();
				}
				else if (resObj.Status == Status.Invalid)
				{
					Debug.LogError("resobj should remove from the pool which status is invalid! URL:" + url);
				}
				else
				{
					Debug.LogError("Invalid status of the resObj!");
				}
			}
		}
		#endregion

		#region 配置
		/// <summary>
		/// 设置是否debug模式
		/// </summary>
		/// <param name="value">Value.</param>
		public static void SetDebug(bool value)
		{
			// Init runs first because the config object exists only after it; a later Init call
			// then returns early and keeps the value.
			if (!s_bInit)
			{
				Init("");
			}
			m_ufResourceConf.IsDebugLog = value;
		}
		/// <summary>
		/// 设置资源存储类型
		/// </summary>
		/// <param name="t">T.</param>
		public static void SetStreamType(ResourceStreamType t)
		{
			if (!s_bInit)
			{
				Init("");
			}
			m_ufResourceConf.StreamType = t;
		}

		/// <summary>
		/// 设置des_rsa加密密钥
		/// </summary>
		/// <param name="key">Key.</param>
		public static void SetDESKey(string key)
		{
			if (!s_bInit)
			{
				Init("");
			}
			m_ufResourceConf.DESKey = key;
		}

		/// <summary>
		/// 设置最大资源下载数
		/// </summary>
		/// <param name="count">Count.</param>
		public static void SetMaxLoaderCount(int count)
		{
			// Zero and negative counts are ignored, and this setter does not run Init.
			if (count > 0)
			{
				UFLoadMgr.MAX_LOADING_COUNT = count;
			}
		}

		/// <summary>
		/// 设置资源版本
		/// </summary>
		/// <param name="version">Version.</param>
		public static void SetVersion(string version)
		{
			if (!s_bInit)
			{
				Init("");
			}

			// VersionCode is the last dot-separated part parsed as an integer. For example "0.0.1"
			// gives 1 and "2.3.15" gives 15; a non-numeric last part makes int.Parse throw after
			// Version is already stored.
			UFResourceConfig.Version = version;
			string[] versionCodeString = version.Split('.');
			UFResourceConfig.VersionCode = int.Parse(versionCodeString[versionCodeString.Length - 1]);
		}

		public static void SetAutoClearResourcePool(bool value)
		{
			if (!s_bInit)
			{
				Init("");
			}
			UFResourceConfig.AutoClearResourcePool = value;
		}

		public static void ClearUnusedResourceObject()
		{
			// Resetting the timer makes the automatic clearing in Update wait a full period after
			// this call; this call passes true where the periodic one passes false.
			s_clearResObjTick = Time.time;
			m_ufResourcePool.ClearUnUsedResObj(true);
		}

		public static void LogResourcePoolStatus()
		{
			if (m_ufResourcePool != null)
			{
				m_ufResourcePool.LogPoolStatus();
			}

		}

		public static int GetResourceRefCount(UnityEngine.Object obj)
		{
			// The lookup uses the object's instance ID; -1 means no pooled object, which is
			// distinct from a count of zero.
			var resObj = m_ufResourcePool.GetResourceObject(obj.GetInstanceID());
			if (resObj != null)
			{
				return (int)resObj.RefCount;
			}
			return -1;
		}

		public static void AddResourceObjRef(UnityEngine.Object obj)
		{
			// Null objects and objects without a valid pooled entry are ignored, both here and in
			// ReleaseResourceObjRef.
			if (obj == null)
			{
				return;
			}
			UFResourceObject resObj = m_ufResourcePool.GetValidResourceObject(obj.GetInstanceID());
			if (resObj == null)
			{
				return;
			}

			resObj.AddRef();
		}

		public static void ReleaseResourceObjRef(UnityEngine.Object obj)
		{
			if (obj == null)
			{
				return;
			}
			UFResourceObject resObj = m_ufResourcePool.GetValidResourceObject(obj.GetInstanceID());
			if (resObj == null)
			{
				return;
			}
			resObj.ReleaseRef();
		}
		#endregion

		#region 依赖文件相关
		public static void AddFolderInfos(int[] idxs, string[] values)
		{
			if (!s_bInit)
			{
				Init("");
			}

			// Data is stored in the manager that Init creates, so a DeInit followed by a new Init
			// starts from a different manager.
			UFDepedencyDataMgr.AddFolderInfos(idxs, values);
		}

		public static void AddResInfos(int[] idxs, string[] values)
		{
			if (!s_bInit)
			{
				Init("");
			}

			UFDepedencyDataMgr.AddResInfos(idxs, values);
		}

		public static void AddDepedencyDatas(UFDepedencyData[] datas)
		{
			if (!s_bInit)
			{
				Init("");
			}

			UFDepedencyDataMgr.AddDepedencyDatas(datas);
		}
		#endregion

		internal static void Update(float tick)
		{
			// Automatic clearing runs at most once per period. With the default 300 seconds and
			// the last clearing at 100, the next one happens on the first Update after Time.time
			// passes 400.
			if (UFResourceConfig.AutoClearResourcePool
				&& (Time.time - s_clearResObjTick > m_ufResourceConf.ClearResourcePoolTimePeriod))
			{
				s_clearResObjTick = Time.time;
				UFResObjPool.ClearUnUsedResObj(false);
			}

			// These managers are null-checked because DeInit sets them to null.
			if (UFResource.UFLoadMgr != null)
			{
				UFResource.UFLoadMgr.Update();
			}

			if (UFResource.UFDeCompressMgr != null)
			{
				UFResource.UFDeCompressMgr.Update();
			}
		}
	}
}
