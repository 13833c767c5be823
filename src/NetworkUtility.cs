/*
 * Works out which address and address family to connect with. On iOS a native getIPv6 routine
 * answers in the form "address&&type"; on other platforms the host is tagged ipv4. GetIpAndType
 * then splits that answer.
 */
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using UnityEngine;

public class NetworkUtility
{
    [DllImport("__Internal")]
    private static extern string getIPv6(string mHost, string mPort);

    public static string GetIPv6(string mHost, string mPort)
    {
        if(Application.platform == RuntimePlatform.IPhonePlayer) 
        {
            return getIPv6(mHost, mPort);
        }
        else
            return mHost + "&&ipv4";
    }

    public static void GetIpAndType(string serverIp, string serverPorts, out string newServerIp, out AddressFamily mIPType)
    {
        // Defaults are set before the try, so an exception or any answer not tagged ipv6 leaves
        // the original host and InterNetwork.
        mIPType = AddressFamily.InterNetwork;
        newServerIp = serverIp;
        try
        {
           string hostIp = NetworkUtility.GetIPv6(serverIp, serverPorts);
           if (!string.IsNullOrEmpty(hostIp))
           {
                // "&&" has no special meaning in a regex, so this is a plain split: "h&&ipv6"
                // gives ["h", "ipv6"].
                string[] strHostIp = System.Text.RegularExpressions.Regex.Split(hostIp, "&&");
                if(strHostIp != null && strHostIp.Length >= 2)
                {
                    string ipType = strHostIp[1];
                    if(ipType == "ipv6")
                    {
                        newServerIp = strHostIp[0];
                        mIPType = AddressFamily.InterNetworkV6;
                    }
                }
           }
        }
        catch(Exception e)
        {
            Debug.LogError("GetIPv6 error:"+e.Message);
        }
    }
}
