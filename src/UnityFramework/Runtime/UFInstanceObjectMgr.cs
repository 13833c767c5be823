/*
 * Instantiates Unity objects. When the source has a valid pooled resource object, it adds a
 * reference and maps the clone's instance ID to that object. Destroy releases the reference before
 * destroying the clone.
 */
#define USE_ASS_BUNDLE
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityFramework.Resource;

using Object = UnityEngine.Object;

namespace UnityFramework.Runtime
{
	internal class UFInstanceObjectMgr
	{
		Dictionary<int, UFResourceObject> m_helpObject2ResObjDic = new Dictionary<int, UFResourceObject>();

		public Object Instantiate(Object obj)
		{
			int key = obj.GetInstanceID();

			// 实例化
			Object o = GameObject.Instantiate(obj);

			if (UFResource.UFResObjPool != null)
			{
				// 创建辅助关系对
				UFResourceObject resObj = UFResource.UFResObjPool.GetValidResourceObject(key);
				if (resObj != null)
				{
					resObj.AddRef();
					m_helpObject2ResObjDic.Add(o.GetInstanceID(), resObj);
				}
			}

			return o;
		}

		public void Destroy(Object obj)
		{
			int key = obj.GetInstanceID();
			// Objects not cloned through Instantiate are destroyed without changing any reference
			// count.
			if (m_helpObject2ResObjDic.ContainsKey(key))
			{
				UFResourceObject resObj = m_helpObject2ResObjDic[key];
				resObj.ReleaseRef();
				m_helpObject2ResObjDic.Remove(key);
			}

			GameObject.Destroy(obj);
		}
	}
}
