/*
 * Models game servers read from a LitJson response. ServerInfo is a read-only record holding an
 * id, name, address, port and status. ServerListInfo builds the full server list, the player's own
 * servers and the last-used server. The constructor expects serverList entries with string-valued
 * fields, myList as integer ids and lastLogin as an integer. GetServer links ids to entries by
 * linear search.
 */
using System;
using System.Collections.Generic;
using JallaTor.Net;
using LitJson;

namespace JallaTor.Data
{
    /// <summary>
    /// 单个服务器信息
    /// </summary>
    public class ServerInfo
    {
        private string m_serverName;
        private int m_serverId;
        private string m_IP;
        private int m_port;
        private int m_status;
        //服务器状态  (0：维护，1：正常，2：火爆)
        public ServerInfo(int id, string name, string ip, int port, int status)
        {
            m_serverName = name;
            m_IP = ip;
            m_port = port;
            m_serverId = id;
            m_status = status;
        }


        /// <summary>
        /// 服务器id
        /// </summary>
        /// <value>The server I.</value>
        public int ServerID
        {
            get { return m_serverId; }
        }

        /// <summary>
        /// 服务器名称
        /// </summary>
        /// <value>The name of the server.</value>
        public string ServerName
        {
            get { return m_serverName; }
        }

        /// <summary>
        /// 服务器IP
        /// </summary>
        /// <value>The IP.</value>
        public string IP
        {
            get { return m_IP; }
        }

        /// <summary>
        /// 服务器端口号
        /// </summary>
        /// <value>The port.</value>
        public int Port
        {
            get { return m_port; }
        }

        /// <summary>
        /// 服务器状态  (0：维护，1：正常，2：火爆)
        /// </summary>
        public int Status
        {
            get { return m_status; }
        }

        /// <summary>
        /// Puts each field on its own line, ending with a newline, for logging.
        /// </summary>
        public override string ToString()
        {
            string value = "name:" + m_serverName + "\n";
            value += "id:" + m_serverId + "\n";
            value += "ip:" + m_IP + "\n";
            value += "port:" + m_port + "\n";
            value += "status:" + m_status + "\n";
            return value;
        }
    }

    /// <summary>
    /// 全部服务器列表
    /// </summary>
    public class ServerListInfo
    {
        private ServerInfo m_lastServerInfo;
        private List<ServerInfo> m_sList = new List<ServerInfo>();
        private List<ServerInfo> m_myList = new List<ServerInfo>();

        public ServerListInfo(JsonData jsonObj)
        {
            JsonData allServer = jsonObj["serverList"];

            for (int i = 0; i < allServer.Count; i++)
            {
                JsonData serverInfo = allServer[i];
                // Every field is read as a JSON string and parsed with int.Parse, so non-numeric
                // text throws FormatException.
                ServerInfo info = new ServerInfo(int.Parse((string)serverInfo["serverId"]), (string)serverInfo["serverName"], (string)serverInfo["ip"],
                    int.Parse((string)serverInfo["port"]), int.Parse((string)serverInfo["status"]));
                m_sList.Add(info);
            }

            JsonData myServer = jsonObj["myList"];
            // Ids in myList with no matching server are dropped silently, and the remaining ids
            // keep their order.
            for (int i = 0; i < myServer.Count; i++)
            {
                int id = (Int32)myServer[i];
                ServerInfo info = GetServer(id);
                if (info != null)
                {
                    m_myList.Add(info);
                }
            }

            // A negative lastLogin means none; both that case and an unknown id fall back to the
            // last server in serverList, so with 3 servers and lastLogin -1 the third is chosen.
            int lastLoginId = (Int32)jsonObj["lastLogin"];

            if (lastLoginId >= 0)
            {
                m_lastServerInfo = GetServer(lastLoginId);
                if (m_lastServerInfo == null)
                    m_lastServerInfo = m_sList[m_sList.Count - 1];
            }
            else
            {
                m_lastServerInfo = m_sList[m_sList.Count - 1];
            }
        }

        /// <summary>
        /// Returns the live list, so changes made by callers affect this object.
        /// </summary>
        public List<ServerInfo> ServerList
        {
            get { return m_sList; }
        }

        public List<ServerInfo> MyServerList
        {
            get { return m_myList; }
        }

        public ServerInfo LastServer
        {
            get { return m_lastServerInfo; }
        }

        /// <summary>
        /// An unknown id sets LastServer to null here; the constructor's fallback to the last entry
        /// does not apply.
        /// </summary>
        internal void SaveLastServer(int serverID)
        {
            m_lastServerInfo = GetServer(serverID);
        }

        /// <summary>
        /// This is a linear search, and with duplicate ids the first matching entry wins.
        /// </summary>
        private ServerInfo GetServer(int serverID)
        {
            foreach (ServerInfo info in m_sList)
            {
                if (info.ServerID == serverID)
                    return info;
            }

            return null;
        }
    }
}
