/*
 * Pools instantiated copies of GameObjects so they can be reused instead of created again. Copies
 * are grouped by the source object's instance ID into used and unused lists. Each copy is also
 * indexed by its own instance ID so Destroy can find it. Destroy parks a copy, inactive, under a
 * root that survives scene loads, and Instantiate hands the oldest parked copy back before
 * creating a new one. Update runs a sweep every 30 seconds that destroys copies left unused for
 * over 900 seconds.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

namespace UnityFramework.Runtime
{
    internal class UFGameObjectPool
    {
        internal const float CLEAR_UNUSE_OBJECT_TICK = 900f;
        internal Transform PoolRoot;

        //key:InstanceId of copy object
        protected Dictionary<int, List<UFPoolObject>> m_usedDic;
        /// <summary>
        /// Keyed by the source object's instance ID, as passed to Instantiate.
        /// </summary>
        protected Dictionary<int, List<UFPoolObject>> m_unUsedDic;

        /// <summary>
        /// Copy instance ID to its pool entry; copies not in here are not pool-managed.
        /// </summary>
        protected Dictionary<int, UFPoolObject> m_pObjectDic;
        /// <summary>
        /// Scratch list reused across sweeps and cleared for each source key.
        /// </summary>
        protected List<UFPoolObject> m_helpRemoveList;

        protected float m_lastClearTick;

        public UFGameObjectPool()
        {
            m_usedDic = new Dictionary<int, List<UFPoolObject>>();
            m_unUsedDic = new Dictionary<int, List<UFPoolObject>>();
            m_pObjectDic = new Dictionary<int, UFPoolObject>();
            m_helpRemoveList = new List<UFPoolObject>();

            GameObject root = new GameObject("UFGameObjectPoolRoot");
            root.AddComponent<UFRuntimeScript>();
            GameObject.DontDestroyOnLoad(root);
            PoolRoot = root.transform;
        }

        /// <summary>
        /// Returns a parked copy if one exists for this source, otherwise instantiates a new one
        /// marked DontDestroyOnLoad. A reused copy is reactivated and unparented, and either way it
        /// is counted as used.
        /// </summary>
        public GameObject Instantiate(GameObject obj)
        {
            int instanceId = obj.GetInstanceID();
            if (!m_usedDic.ContainsKey(instanceId))
            {
                m_usedDic.Add(instanceId, new List<UFPoolObject>());
            }
            if (!m_unUsedDic.ContainsKey(instanceId))
            {
                m_unUsedDic.Add(instanceId, new List<UFPoolObject>());
            }
            List<UFPoolObject> used = m_usedDic[instanceId];
            List<UFPoolObject> unused = m_unUsedDic[instanceId];

            if (unused.Count == 0)
            {
                //if no reuse, Instantiate
                UnityEngine.Object newObj = UFRuntime.Instantiate(obj);
                //DontDestoryOnLoad not applied to all kind of game object types??
                GameObject.DontDestroyOnLoad(newObj);

                UFPoolObject pObj = UFRuntime.s_poolObjectPool.New(); 
                pObj.Init(instanceId, newObj);
                pObj.UseStatus = UFPoolObject.Status.Used;
                used.Add(pObj);
                m_pObjectDic.Add(newObj.GetInstanceID(), pObj);

                return newObj as GameObject;
            }
            else
            {
                //try to use unused object
                UFPoolObject pObj = unused[0];
                unused.RemoveAt(0);
                used.Add(pObj);
                pObj.UseStatus = UFPoolObject.Status.Used;
                // Destroy deactivated it under the pool root; a reused copy comes back as a new one.
                GameObject go = pObj.PObject as GameObject;
                go.transform.parent = null;
                go.SetActive(true);
                return go;
            }
        }

        public GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject newObj = Instantiate(original);
            newObj.transform.position = position;
            newObj.transform.rotation = rotation;
            return newObj;
        }

        /// <summary>
        /// The object is deactivated, moved under PoolRoot and given zero rotation before the
        /// lookup. So even an object the pool does not own is changed before being handed to
        /// UFInstanceObjectMgr.Destroy.
        /// </summary>
        public void Destroy(GameObject obj)
        {
            obj.SetActive(false);
            obj.transform.parent = PoolRoot;
            obj.transform.rotation =  Quaternion.Euler(0,0,0);
            int insId = obj.GetInstanceID();
            if (!m_pObjectDic.ContainsKey(insId))
            {
                UFRuntime.UFInstanceObjectMgr.Destroy(obj);
                return;
            }
            UFPoolObject pObject = m_pObjectDic[insId];

            // A copy already parked returns here, so a second Destroy does not add it to the
            // unused list twice.
            if (pObject.UseStatus != UFPoolObject.Status.Used)
            {
                return;
            }
            List<UFPoolObject> used = m_usedDic[pObject.CopyInstanceID];
            List<UFPoolObject> unUsed = m_unUsedDic[pObject.CopyInstanceID];
            used.Remove(pObject);
            unUsed.Add(pObject);
            pObject.UseStatus = UFPoolObject.Status.Unuse;
            // This timestamp starts the 900-second countdown used by the sweep.
            pObject.LastUseTimeStamp = Time.time;
        }

        /// <summary>
        /// Timing uses Time.time. m_lastClearTick starts at 0, so the first sweep comes once
        /// Time.time passes 30.
        /// </summary>
        public void Update(float tick)
        {
            if (Time.time - m_lastClearTick > 30f)
            {
                m_lastClearTick = Time.time;
                ClearAllObjectsInPools(false);
            }
        }

        /// <summary>
        /// Only parked copies are considered, and those flagged DontDestroyWhenClearPool are kept.
        /// With forceClear every other parked copy goes; otherwise a copy parked at time 100 is
        /// removed by a sweep after 1000. Candidates are gathered first and removed in a second
        /// loop, since removing during the indexed scan would skip entries.
        /// </summary>
        public void ClearAllObjectsInPools(bool forceClear)
        {
            foreach (int keyId in m_unUsedDic.Keys)
            {
                m_helpRemoveList.Clear();
                List<UFPoolObject> unUsedList = m_unUsedDic[keyId];
                for (int i = 0; i < unUsedList.Count; i++)
                {
                    UFPoolObject obj = unUsedList[i];
                    if (obj.DontDestroyWhenClearPool)
                    {
                        //不清理此对象
                    }
                    else
                    {
                        if (forceClear)
                            m_helpRemoveList.Add(obj);
                        else
                        {
                            //移除900秒未被使用的对象
                            if (Time.time - obj.LastUseTimeStamp > CLEAR_UNUSE_OBJECT_TICK)
                            {
                                m_helpRemoveList.Add(obj);
                            }
                        }
                    }

                }
                for (int i = 0; i < m_helpRemoveList.Count; i++)
                {
                    UFPoolObject item = m_helpRemoveList[i];
                    unUsedList.Remove(item);
                    if (m_pObjectDic.ContainsKey(item.PObject.GetInstanceID()))
                    {
                        m_pObjectDic.Remove(item.PObject.GetInstanceID());
                    }
                    item.Destroy();
                    // The entry goes back to the shared UFPoolObject pool after its GameObject is
                    // destroyed.
                    UFRuntime.s_poolObjectPool.Store(item);
                }
            }
        }

        //当需要在切换场景时依然存在的对象,需要调用此方法.
        //赋值其属性DontDestroyWhenClearPool为true即可.
        public void DontDestroyWhenClearObjectPool(GameObject obj)
        {
            int insId = obj.GetInstanceID();
            if (!m_pObjectDic.ContainsKey(insId))
            {
                return;
            }
            UFPoolObject pObject = m_pObjectDic[insId];
            pObject.DontDestroyWhenClearPool = true;
        }

        /// <summary>
        /// Destroying the root also destroys every GameObject still parented under it, which
        /// includes the parked copies.
        /// </summary>
        public void Clear()
        {
            if (PoolRoot != null)
            {
                GameObject.Destroy(PoolRoot.gameObject);
                PoolRoot = null;
            }
        }
    }
}
