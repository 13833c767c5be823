/*
 * Implements IProxy directly under the fixed name ProxyDef.PROXY_SERVER_LIST, holds a
 * ServerListInfo in Data, and forwards saving the last chosen server to it.
 */
using JallaTor.Data;

namespace JallaTor.Data
{
    public class ServerListInfoProxy : PureMVC.Interfaces.IProxy
    {
        public string ProxyName
        {
            get { return ProxyDef.PROXY_SERVER_LIST; }
        }

        public object Data
        {
            set;get;
        }

        public void OnRegister()
        { 
        }

        public void OnRemove()
        { 
        }

        public void SaveLastServer(int serverID)
        {
            ListInfo.SaveLastServer(serverID);
        }      

        /// <summary>
        /// The as cast yields null when Data is not a ServerListInfo, so Data must hold one before
        /// SaveLastServer is called.
        /// </summary>
        ServerListInfo ListInfo
        {
            get
            {
                return Data as ServerListInfo ;
            }
        }
    }
}
