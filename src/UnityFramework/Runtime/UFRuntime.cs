/*
 * Static entry point that routes instantiation, destruction and material requests to three shared
 * managers: the instance manager, the game object pool and the material manager. Instantiate uses
 * the pool only when the caller asks for it, while Destroy chooses a route by object kind, so
 * every GameObject goes back through the pool. Update forwards the frame tick to the pool.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityFramework.Resource;

namespace UnityFramework.Runtime
{
    public class UFRuntime
    {
        private static UFInstanceObjectMgr s_instanceMgr = new UFInstanceObjectMgr();
        private static UFMaterialMgr s_materialMgr = new UFMaterialMgr();
        private static UFGameObjectPool s_gameObjPoolMgr = new UFGameObjectPool();

        /// <summary>
        /// Pool of pooled-object wrappers. OnResetPoolObject is passed in as its handlers, so each
        /// object is reset through its own Reset.
        /// </summary>
        internal static UnityFramework.Resource.ObjectPool<UFPoolObject> s_poolObjectPool =
            new UnityFramework.Resource.ObjectPool<UFPoolObject>(512, OnResetPoolObject, OnResetPoolObject, null);

        internal static UFInstanceObjectMgr UFInstanceObjectMgr
        {
            get { return s_instanceMgr; }
        }

        internal static UFMaterialMgr UFMaterialMgr
        {
            get { return s_materialMgr; }
        }

        internal static UFGameObjectPool UFGameObjectPool
        {
            get { return s_gameObjPoolMgr; }
        }

        internal static void OnResetPoolObject(UFPoolObject t)
        {
            t.Reset();
        }

        internal static void OnStorePoolObject(UFPoolObject t)
        {
            t.Store();
        }

        public static UnityEngine.Object Instantiate(UnityEngine.Object obj)
        {
            return s_instanceMgr.Instantiate(obj);
        }

        /// <summary>
        /// Without the pool, the copy comes from the instance manager and is cast, so a result that
        /// is not a GameObject becomes null.
        /// </summary>
        public static GameObject Instantiate(GameObject obj, bool useObjectPool)
        {
            if (useObjectPool)
            {
                return s_gameObjPoolMgr.Instantiate(obj);
            }

            return s_instanceMgr.Instantiate(obj) as GameObject;
        }

        /// <summary>
        /// Uses the non-pooled path. Position and rotation are set after the copy exists.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject obj = UFRuntime.Instantiate(original) as GameObject;
            obj.transform.position = position;
            obj.transform.rotation = rotation;
            return obj;
        }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, bool useObjectPool)
        {
            GameObject obj = UFRuntime.Instantiate(original, useObjectPool);
            obj.transform.position = position;
            obj.transform.rotation = rotation;
            return obj;
        }

        /// <summary>
        /// Materials are released by name through the material manager. GameObjects go to the
        /// pool's Destroy even if they were created without it, and anything else goes to the
        /// instance manager.
        /// </summary>
        public static void Destroy(UnityEngine.Object obj)
        {
            if (obj is UnityEngine.Material)
            {
                UFMaterialMgr.ReleaseSmartMaterial(obj.name);
            }
            else if (obj is UnityEngine.GameObject)
            {
                s_gameObjPoolMgr.Destroy(obj as UnityEngine.GameObject);
            }
            else
            {
                s_instanceMgr.Destroy(obj);
            }
        }

        public static Material GetMaterial(Texture texture, Shader shader)
        {
            return s_materialMgr.GetMaterial(texture, shader);
        }

        public static Material GetMaterial(Texture texture, Shader shader, string uniqueID)
        {
            return s_materialMgr.GetMaterial(texture, shader, uniqueID);
        }

        public static Material GetMaterial(List<Texture2D> textures, Shader shader, ref Vector2[] meshUV)
        {
            return s_materialMgr.GetMaterial(textures, shader, ref meshUV);
        }

        public static void ClearObjectPool()
        {
            s_gameObjPoolMgr.ClearAllObjectsInPools(true);
        }

        public static void DontDestroyWhenClearObjectPool(GameObject obj)
        {
            s_gameObjPoolMgr.DontDestroyWhenClearObjectPool(obj);
        }

        /// <summary>
        /// Advances the game object pool with the frame tick. Nothing else in this class takes
        /// per-frame work.
        /// </summary>
        internal static void Update(float tick)
        {
            s_gameObjPoolMgr.Update(tick);
        }
    }
}
