/*
 * Registers under PROXY_SERVER_URL_INFO and stores a ServerURLInfo as its Data; URLInfo reads it
 * back, giving null if Data holds another type.
 */
using JallaTor.Common;
using LitJson;

using JallaTor;
using PureMVC.Interfaces;


namespace JallaTor.Data
{
	// 服务器地址信息
	class ServerURLInfoProxy : IProxy {
		public string ProxyName
		{
			get{ return ProxyDef.PROXY_SERVER_URL_INFO; }
		}

		private object m_info;
		public object Data
		{
			get{ return m_info; }
			set{ m_info = value; }
		}

		public void OnRegister()
		{ }

		public void OnRemove()
		{ }

		private ServerURLInfo URLInfo
		{
			get{ return Data as ServerURLInfo; }
		}
	}
}
