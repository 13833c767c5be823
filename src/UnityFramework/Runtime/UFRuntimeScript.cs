/*
 * MonoBehaviour that passes Time.time to UFRuntime.Update once per frame.
 */
using UnityEngine;
using UnityFramework.Runtime;

namespace UnityFramework.Runtime
{
	// 把UFRuntime.Update连接驱动起来
	internal class UFRuntimeScript : MonoBehaviour
	{
		#region 内部成员
		void Update()
		{
			UFRuntime.Update(Time.time);
		}

		#endregion
	}
}
