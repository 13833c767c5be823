/*
 * Loads config.txt from the package and publishes it as a SystemConfigInfoProxy, then sets the
 * clock's time zone. In local-test mode it goes straight to loading C# config; otherwise it asks
 * the upgrade manager for upgrade info.
 */
using UnityEngine;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using JallaTor.Data;
using UnityFramework.Resource;
using JallaTor.Common;
using JallaTor.Application;

namespace JallaTor.Command
{
    public class FetchConfigInfoCmd : SimpleCommand
    {
        public override void Execute(INotification notification)
        {
            if(App.ProfileLoadTime) Debug.Log("FetchConfigInfoCmd:Execute" + "  time:" + Time.time) ;
            
            StartLoad();
        }

        void StartLoad()
        {
            UFResource.ReqText(ResPathManager.GetPackageResPath("config.txt"), OnLoaded, 
            () =>
            {
                
            });
        }

        void OnLoaded(string text)
        {
            if(App.ProfileLoadTime) Debug.Log("FetchConfigInfoCmd:OnLoaded" + "  time:" + Time.time) ;
            JallaTor.Common.Logger.LogMsg("Finish load config.txt") ;
            #region 注册systemconfig
            // The proxy is registered before FETCH_CONFIG_INFO_SUCC goes out, so handlers of that
            // notification can already retrieve it.
            SystemConfigInfoProxy systemConfigInfoProxy = new SystemConfigInfoProxy();
            systemConfigInfoProxy.Data = new SystemConfigInfo(text);
            AppFacade.Instance.RegisterProxy(systemConfigInfoProxy);
            #endregion

            AppFacade.Instance.SendNotification(AppFacade.NOTI_STR_FETCH_CONFIG_INFO_SUCC);
            
            App.Instance.Clock.SetTimeZone(systemConfigInfoProxy.TIME_ZONE);
            
            // Local-test mode bypasses the upgrade query; otherwise the chain continues through
            // UpgradeMgr with the configured URL.
            if (systemConfigInfoProxy.IsLocalTest)
            {
                AppFacade.Instance.SendNotification(AppFacade.NOTI_STR_LOAD_CSHARP_CONF);
            }else
            {
                App.Instance.UpgradeMgr.QueryUpgradeInfo(systemConfigInfoProxy.UpgradeURL);
            }
        }
    }
}
