/*
 * Reads the system configuration from its proxy and, unless it is marked as a local test, sends
 * FetchServerURLInfo with the configured server URL; in local test mode nothing further is
 * triggered.
 */
using JallaTor.Application;
using JallaTor.Command;
using JallaTor.Data;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;

namespace JallaTor.Command
{
    /// <summary>
    /// 读取安卓C#配置完成
    /// </summary>
    class LoadCSharpConfCmdSuccess : SimpleCommand
    {
        public override void Execute(INotification notification)
        {
            if(App.ProfileLoadTime)Debug.Log("LoadCSharpConfCmdSuccess:Execute" + "  time:" + Time.time);

            SystemConfigInfo sci = (SystemConfigInfo)AppFacade.Instance.RetrieveProxy(ProxyDef.PROXY_SYSTEM_CONFIG).Data;

            if (sci.IsLocalTest)        // local test
            {
            }
            else
            {
                AppFacade.Instance.SendNotification("FetchServerURLInfo", sci.ServerURL);
            }
        }
    }
}
