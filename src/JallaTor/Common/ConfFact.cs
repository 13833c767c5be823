/*
 * Loads game configuration tables strictly one at a time from the parallel arrays Loads and Names.
 * DoReload resets two cursors. The polled Update starts entry toLoadIdx only after the previous
 * entry has reported back through DoOnConfLoaded, and the last report triggers OnFinish, which
 * sends LoadCSharpConfSuccess. Reload, ReqConf and OnConfLoaded do nothing but forward to the
 * assignable static hooks.
 */
using System;
using System.Reflection;

using UnityEngine;
using UnityFramework.Resource;
using JallaTor.Data;

using JallaTor;
using JallaTor.Application;
using PureMVC.Interfaces;

namespace JallaTor.Common
{
	/// <summary>
	/// 配置文件工厂
	/// </summary>
	public class ConfFact
	{
		public delegate void LoadDelegate();

		// [0] 载入配置
		public static LoadDelegate[] Loads;

		// [1] 载入名字
		public  static string[] Names;


        /// <summary>
        /// 有的游戏配置是单例的
        /// </summary>
        public static Action OnConfLoadedHandler = null;

        /// <summary>
        /// 有的游戏配置在语言切换之后需要重置
        /// </summary>
        public static Action OnReloaddHandler = null;

        /// <summary>
        /// 请求游戏配置
        /// </summary>
        public static Action<string, OnReqTextCallback> OnReqConfHandler = null;
	

        #region 重新加载设置表
        /// <summary>
        /// 切换语言，重新加载一遍配置表，然后重新初始化服务器地址
        /// </summary>
        public static void Reload()
        {
            if (OnReloaddHandler != null)
            {
                OnReloaddHandler();
            }
        }


        /// <summary>
        /// 重写加载
        /// </summary>
        public static void DoReload()
        {
            // Both cursors start at -1, which keeps Update idle; setting them to 0 lets it start
            // entry 0 on the next poll.
            toLoadIdx = 0;
            loadedIdx = 0;

            // With no load list there is nothing to wait for, so completion is signalled at once.
            if (Loads == null)
            {
                OnFinish();
            }
        }
        #endregion


        #region 加载设置表
        public static void Update()
		{
			if(Loads == null) {
                return ;
            }
            
			if (toLoadIdx >= 0 && toLoadIdx < Loads.Length)  {
				// Equal cursors mean the previous entry has finished. toLoadIdx moves past the
				// running entry right away, so later polls wait until DoOnConfLoaded raises
				// loadedIdx. With two entries: 0/0 starts entry 0 and gives 1/0, the callback
				// gives 1/1, and the next poll starts entry 1.
				if (toLoadIdx == loadedIdx) {					
                    Loads[toLoadIdx]();
					toLoadIdx++;
				}
			}
			
		}


        /// <summary>
        /// 请求游戏配置表
        /// </summary>
        /// <param name="fileName">文本配置文件名</param>
        /// <param name="onConfLoaded">文本配置文件请求成功回调</param>
        public static void ReqConf(string fileName, OnReqTextCallback onConfLoaded)
        {
            if (null != OnReqConfHandler)
                OnReqConfHandler(fileName, onConfLoaded);
        }

        public static void DoReqConf(string fileName, OnReqTextCallback onConfLoaded)
        {
            // Names[toLoadIdx] is still the entry being started, because Update advances toLoadIdx
            // only after the load delegate returns. On a mismatch nothing is requested and no
            // completion is reported, so loading does not advance.
            if (fileName != Names[toLoadIdx]) {
                Logger.LogError("some configure load error, idx=" + toLoadIdx);
            }
            else {
                Logger.LogMsg("load configure, name=" + fileName);
                // Android and iOS players, or either asset debug flag, load a compiled bundle of
                // the table; other cases read the raw text file and hand it to the caller's
                // callback.
                if(UnityEngine.Application.platform == RuntimePlatform.Android || UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer || App.DebugAndroidAssets 
                    || App.DebugIOSAssets)
                {
                    string path = ResPathManager.GetResPath(ResPathManager.Config_Path, fileName.Replace(".conf", ".bundle"));
                    OnReqObjectCallback onConf_callback = (obj) => {
                        // For example, Item.conf is requested as Item.bundle, and the reflected
                        // types are Item and ItemList.
                        string fileid = fileName.Substring(0, fileName.IndexOf('.'));
                        string fileidList = fileid + "List";

                        Type confListType = null;
                        Type confType = null;
                        if(UnityEngine.Application.platform == RuntimePlatform.Android || App.DebugAndroidAssets)
                        {
                            if(App.Instance.LoadedDllDic.ContainsKey("config"))
                            {
                                // Assembly.GetType needs the full type name, so the table types
                                // must carry exactly these names with no namespace.
                                confListType = App.Instance.LoadedDllDic["config"].GetType(fileidList);
                                confType = App.Instance.LoadedDllDic["config"].GetType(fileid);
                            }
                            else
                            {
                                confListType = App.Instance.ConfigAssembly.GetType(fileidList);
                                confType = App.Instance.ConfigAssembly.GetType(fileid);
                            }
                        }
                        else 
                        {
                            confListType = App.Instance.ConfigAssembly.GetType(fileidList);
                            confType = App.Instance.ConfigAssembly.GetType(fileid);
                        }

                        FieldInfo fieldInfo_arr = confType.GetField("arr",
                            BindingFlags.NonPublic | BindingFlags.Static);
                        FieldInfo fieldInfo_dic = confType.GetField("dic",
                            BindingFlags.NonPublic | BindingFlags.Static);

                        // The bundle object's public List field is copied into the table class's
                        // private static arr, and then its private static PostInitDic is called.
                        // Completion goes to OnConfLoaded; the onConfLoaded argument is not used
                        // on this path.
                        fieldInfo_arr.SetValue(null, confListType.GetField("List").GetValue(obj));
                        confType.GetMethod("PostInitDic",
                           BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { });
                        ConfFact.OnConfLoaded();
                    };
                    UFResource.ReqObject(path, onConf_callback);
                }
                else
                    UFResource.ReqText(ResPathManager.GetResPath(ResPathManager.Config_Path, fileName), onConfLoaded);
            }
        }
        #endregion


		public static bool AllLoaded {
			get{
				return toLoadIdx == Loads.Length;
			}
		}

		public static float LoadPercent {
			get {
                // An empty list counts as fully loaded; otherwise 3 of 12 loaded gives 0.25.
                if (Loads.Length > 0) {
                    return (float)loadedIdx / (float)Loads.Length;
                } else {
                    return 1.0F;
                }
			}
		}

		// 正在加载的文件名
		public static string LoadingFile {
			get {
				if(toLoadIdx >= 0 && toLoadIdx < Loads.Length)
				{
					return Names[toLoadIdx];
				}

				return string.Empty;
			}
		}

		private static int toLoadIdx = -1;
		private static int loadedIdx = -1;


        // 加载完成
		public static void OnConfLoaded ()
		{
            if (OnConfLoadedHandler != null)
                OnConfLoadedHandler();
		}

        #region 发出加载成功的命令
        public static void DoOnConfLoaded()
        {
            loadedIdx++;
            if (App.Instance.OnOneConfLoaded != null)
                App.Instance.OnOneConfLoaded();


            Logger.LogMsg("#################### loadedCount=" + loadedIdx + ", total=" + Loads.Length);
            // AllLoaded compares toLoadIdx, which already points past the entry that just
            // finished, so it is true only after the last entry reports.
            if (AllLoaded) {
                OnFinish();
            }
        }
        #endregion


        static void OnFinish()
        {
            Logger.LogMsg("************* all loaded *************");
            AppFacade.Instance.SendNotification("LoadCSharpConfSuccess");
            
            App.Instance.OnShowMsg(TextDef.FETCH_SERVER_INFO);
        }
	}
}
