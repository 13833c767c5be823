using UnityEngine;
using JallaTor.Data;


namespace JallaTor.Data
{
	/// <summary>
	/// DLL加载配置
	/// </summary>
	public class DllLoadSequence : ScriptableObject
	{
		/// <summary>
		/// 全部Dll文件名称集合
		/// </summary>
		public string[] Dlls;
	}
}
