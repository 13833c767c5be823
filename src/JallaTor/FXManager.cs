/*
 * Plays, tracks and expires UI effects, and holds static switches for effect categories and fog.
 * PlayUIEffect puts a UIEffectNode in a shared list and returns its integer key at once, while the
 * prefab loads asynchronously. The load callback instantiates and parents the object only if the
 * node is still valid. SetLayer, SetPosition and StopUIEffect look nodes up by that key, and
 * Update removes nodes whose duration has elapsed. UnloadNode is the one path that destroys the
 * object, invalidates the node and frees its singleton slot.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;
using JallaTor.Common;
using UnityFramework.Resource;
using UnityFramework.Runtime;

namespace JallaTor {

	/// <summary>
	/// 特效管理器
	/// </summary>
	public class FXManager {
		/// <summary>
		/// Each switch below copies Flag once, when the static fields are initialized; assigning
		/// Flag later does not change them.
		/// </summary>
		public static bool Flag = true;
		//各类型特效开关
		public static bool EnableBirthEffect = Flag;//出生特效
		public static bool EnableBevEffect = Flag;//天赋提示特效
		public static bool EnableDestroyEffect = Flag;//死亡特效

        public static bool EnablePreFireTargetEffect = Flag;	//目标预警特效
        public static bool EnablePreLaserEffect = Flag;			//终点特效
		public static bool EnableBattleEffect = Flag;//战斗特效

		public static bool EnableMaterialEffect = Flag;//场景材质特效

		public static bool EnableBuffEffect = Flag;//buff特效
		public static bool EnableBuffBirthEffect = Flag;//buff出生特效
		public static bool EnableBulletEffect = Flag;//子弹特效
		public static bool EnableBulletWarningEffect = Flag;//子弹预警特效
		public static bool EnableBulletHitEffect = Flag;//子弹着弹点特效
		public static bool EnableBulletBombEffect = Flag;//爆炸特效
		public static bool EnableMuzzleEffect = Flag;//发射口和飞行轨迹特效
		/// <summary>
		/// Fog is off by default; SetFog can only turn it on after FogEnable is set true.
		/// </summary>
		public static bool FogEnable = false;

		public static void SetFog(bool flag) 
		{
			// Both the request and the global FogEnable switch must be true, so SetFog(true) has
			// no effect while FogEnable is false.
			RenderSettings.fog = flag && FogEnable;
		}

		public static void SetFog(bool flag, Color color, float fogDensity, float startDistance, float endDistance)
		{
			RenderSettings.fog = flag && FogEnable;
			RenderSettings.fogColor = color;
			RenderSettings.fogDensity = fogDensity;
			RenderSettings.fogStartDistance = startDistance;
			RenderSettings.fogEndDistance = endDistance;
			RenderSettings.fogMode = FogMode.Linear;
		}


		/// <summary>
		/// 播放UI特效
		/// </summary>
		public static int PlayUIEffect(String name, Vector3 pos, bool isLoop, float duration, bool isSingleton) 
        {
            return PlayUIEffect(name, null, pos, isLoop, duration, isSingleton);
        }

        public static int PlayUIEffect(String name, Transform parent, Vector3 pos, bool isLoop, float duration, bool isSingleton)
        {
				return PlayUIEffect (name, parent, pos, isLoop, duration, isSingleton, null);
        }
        /// <summary>
        /// Returns the new effect's key immediately, before the prefab has loaded, or -1 when a
        /// singleton effect of the same name is already live.
        /// </summary>
        public static int PlayUIEffect(String name, Transform parent, Vector3 pos, bool isLoop, float duration, bool isSingleton, OnReqGameObjectCallback callback)
		{
            // s_singletonDic maps an effect name to whether a singleton instance of it is live;
            // UnloadNode sets it back to false.
            if (isSingleton)
            {
                if (s_singletonDic.ContainsKey(name))
                {
                    //若该特效已经存在，则单例条件下不会加载新的特效
                    if (s_singletonDic[name]) return -1;
                    s_singletonDic[name] = true;
                }
                else 
                {
                    s_singletonDic.Add(name, true);
                }
            }

			// Keys wrap back to 0 near int.MaxValue and are incremented before use, so valid keys
			// start at 1 and never equal -1.
			if (s_key > int.MaxValue- 1000) s_key = 0;
            s_key++;
			UIEffectNode node = new UIEffectNode(s_key, name, pos, isLoop, duration, isSingleton);
			// The node is listed before loading so that Update can expire it and StopUIEffect can
			// cancel it while the load is pending.
			s_effectNodeList.Add(node);

			UFResource.ReqGameObject(ResPathManager.GetResPath(ResPathManager.UIEffectPath, name + ".bundle"), (prefab) =>
			{
				// A node stopped or expired before its prefab arrives is invalid, so the loaded
				// prefab is not instantiated.
				if (node.IsValid)
				{
					if (parent || JallaTor.Application.App.Instance.UIMgr.RootObj)
					{
                        if (JallaTor.Application.App.Instance.OnLoadUIEffectObject != null) JallaTor.Application.App.Instance.OnLoadUIEffectObject(prefab);
                        GameObject go = UFRuntime.Instantiate(prefab, true);
						node.Go = go;

                        // Applies a layer requested through SetLayer while the load was still
                        // pending.
                        if (node.layer >= 0)
                        {
                            SysUtil.SetLayer(go, node.layer);
                        }

                        if (callback != null) callback(go);
						PlayNode(node, parent);
					}
				}
			});

			return s_key;
		}

	    /// <summary>
	    /// Records the layer on the node so a later load can apply it, and applies it now if the
	    /// object already exists.
	    /// </summary>
	    public static void SetLayer(int key, int layer)
        {
            for (int i = 0; i < s_effectNodeList.Count; i++)
            {
                UIEffectNode node = s_effectNodeList[i];

                if (node.UID == key)
                {
                    node.layer = layer;
                    if (node.Go)
                    {
                        SysUtil.SetLayer(node.Go, layer);
                    }
                }
            }
        }



        /// <summary>
        /// The position is not stored on the node, so a call made before the object loads has no
        /// effect.
        /// </summary>
        public static void SetPosition(int key, Vector3 position, bool isLocal)
        {
            for (int i = 0; i < s_effectNodeList.Count;i++)
            {
                UIEffectNode node = s_effectNodeList[i];
                
                if (node.UID == key)
                {
                    if (node.Go)
                    {
                        if (isLocal) 
                        {
                            node.Go.transform.localPosition = position;
                        }
                        else node.Go.transform.position = position;
                    }
                }
            }
        }

		/// <summary>
		/// 停止播放UI特效
		/// </summary>
		public static bool StopUIEffect(int key)
		{
            // Returns false when no node has the key, for instance after it expired or when given
            // -1; only the first match is removed.
            for (int i = 0;i < s_effectNodeList.Count; i++) 
            {
                UIEffectNode node = s_effectNodeList[i];

                if (node.UID == key)
                {
                    UnloadNode(node);
                    s_effectNodeList.RemoveAt(i);
                    return true;
                }
            }
            return false;
		}

	    /// <summary>
	    /// StartTick is taken when the request is made, so Duration counts from the request, not
	    /// from when the prefab finishes loading.
	    /// </summary>
	    class UIEffectNode
		{
			public bool IsValid;
            public int UID = 0;
			public string Name;
			public GameObject Go;
            public Vector3 Position;
            public bool IsLoop;
            public float Duration;
            public float StartTick;
            public bool IsSingleTon = false;
            public int layer = -1;

			public UIEffectNode(int uid, string name, Vector3 pos, bool isLoop, float duration, bool isSingleTon) 
			{
                this.UID = uid;
				this.Name = name;
                this.Position = pos;
                this.IsLoop = isLoop;
                this.Duration = duration;
                this.StartTick = Time.time;
                this.IsSingleTon = isSingleTon; 
				this.IsValid = true;
			}
		}

		private static List<UIEffectNode> s_effectNodeList = new List<UIEffectNode>();
        /// <summary>
        /// Scratch list reused by Update to collect expired nodes, so the main list is not modified
        /// while it is being scanned.
        /// </summary>
        private static List<UIEffectNode> s_removeList = new List<UIEffectNode>();
        private static Dictionary<string, bool> s_singletonDic = new Dictionary<string, bool>();

		private static int s_key = 0;

        private static void PlayNode(UIEffectNode node, Transform parent)
        {
            GameObject go = node.Go;
            // Falls back to the UI root when no parent was given; the load callback has already
            // checked that one of them exists.
            go.transform.parent = parent ? parent : JallaTor.Application.App.Instance.UIMgr.RootObj.transform;
            go.transform.localPosition = node.Position;
            go.transform.localScale = Vector3.one;
            go.SetActive(true);
        }

		private static void UnloadNode(UIEffectNode node)
		{
            if (node.IsSingleTon)
            {
                // Frees the name so the same singleton effect can be played again.
                s_singletonDic[node.Name] = false;
            }
            if (node.Go) UFRuntime.Destroy(node.Go);
			// Marks the node so a still-pending load callback discards its prefab.
			node.IsValid = false;
		}

        public static void Update() 
        {
            for (int i = 0; i < s_effectNodeList.Count; i++) 
            {
                UIEffectNode node = s_effectNodeList[i];

                // A Duration of zero or less never expires, and such effects stay until
                // StopUIEffect or ClearAll. Example: StartTick 10 with Duration 2 is removed on
                // the first Update after Time.time passes 12.
                if (node.Duration > 0 && node.StartTick + node.Duration < Time.time) 
                {
                    s_removeList.Add(node);
                }
            }
            if (s_removeList.Count > 0) 
            {
                for (int i = 0; i < s_removeList.Count; i++) 
                {
                    UIEffectNode node = s_removeList[i];
                    s_effectNodeList.Remove(node);
                    UnloadNode(node);                    
                }
                s_removeList.Clear();
            }
        }

		public static void ClearAll()
		{
            for (int i = 0; i < s_effectNodeList.Count; i++)
            {
                // UnloadNode also resets singleton flags and invalidates pending loads for every
                // node.
                UnloadNode(s_effectNodeList[i]);
            }
            s_effectNodeList.Clear();
		}
	}
}
