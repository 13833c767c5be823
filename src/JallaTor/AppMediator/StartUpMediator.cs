/*
 * Turns startup-progress notifications into loading-screen updates on App.Instance: status text,
 * the loading bar's visibility and percentage, and OK dialogs. It registers under MEDI_START_UP
 * and subscribes to ten notification names. HandleNotification switches on the same names, so a
 * name added to one list also needs a case in the other. Both failure notifications hide the bar
 * and show a dialog whose OK button quits the application.
 */
using UnityEngine;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using System.Collections.Generic;
using JallaTor.Application;
using JallaTor.Common;

namespace JallaTor.AppMediator
{
    class StartUpMediator : Mediator
    {
        /// <summary>
        /// Passed to the base constructor as this mediator's registration name.
        /// </summary>
        public static string MEDI_START_UP = "StartUP";

        public StartUpMediator() : base(MEDI_START_UP)
        {
            
        }

        /// <summary>
        /// Builds a new list on every call; only names in this list are delivered to
        /// HandleNotification.
        /// </summary>
        public override IList<string> ListNotificationInterests()
        {
            List<string> mInterests = new List<string>();
            
            mInterests.Add(AppFacade.NOTI_STR_FETCH_VERSION_INFO);
            mInterests.Add(AppFacade.NOTI_STR_FETCH_VERSION_INFO_FAILED);
            mInterests.Add(AppFacade.NOTI_STR_FETCH_VERSION_INFO_SUCC);
            mInterests.Add(AppFacade.NOTI_STR_UPGRADE_INFO_FETCH_FAILED);
            mInterests.Add(AppFacade.NOTI_STR_UPGRADE_PERCENT);
            mInterests.Add(AppFacade.NOTI_STR_UPGRADE_BYTES);
            mInterests.Add(AppFacade.NOTI_STR_INSTALL_UPGRADE);
            mInterests.Add(AppFacade.NOTI_STR_EXTRACT_RES_FILE);
            mInterests.Add(AppFacade.NOTI_STR_EXTRACT_RES_PROGRESS);
            mInterests.Add(AppFacade.NOTI_STR_LOAD_CSHARP_CONF_SUCC);

            return mInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            switch(notification.Name)
            {
                case AppFacade.NOTI_STR_FETCH_VERSION_INFO:
                    App.Instance.OnShowMsg(TextDef.FETCH_VERSION_INFO_TEXT);
                break;
                case AppFacade.NOTI_STR_FETCH_VERSION_INFO_FAILED:
                    App.Instance.OnShowLoadingBar(false);
                    App.Instance.OnOKMsgBox(TextDef.FETCH_VERSION_FAIL_TEXT, ()=>
                    {
                        UnityEngine.Application.Quit() ;
                    });
                break;
                case AppFacade.NOTI_STR_FETCH_VERSION_INFO_SUCC:
                    App.Instance.OnShowMsg(TextDef.FETCH_UPGRADE_INFO_TEXT);
                    App.Instance.OnShowLoadingBar(true);
                    App.Instance.OnSetLoadingBarPercent(0);
                break;
                case AppFacade.NOTI_STR_UPGRADE_INFO_FETCH_FAILED:
                    App.Instance.OnShowLoadingBar(false);
                    App.Instance.OnOKMsgBox(TextDef.FETCH_UPGRADE_FAIL_TEXT, ()=>
                    {
                        UnityEngine.Application.Quit() ;
                    });
                break;
                case AppFacade.NOTI_STR_UPGRADE_PERCENT:
                    // Like EXTRACT_RES_PROGRESS below, the body must be a boxed float; unboxing
                    // any other type, such as a boxed double or int, throws InvalidCastException.
                    float r = (float)notification.Body;
                    App.Instance.OnSetLoadingBarPercent(r);
                break;
                case AppFacade.NOTI_STR_UPGRADE_BYTES:
                    // Body is a Vector2 holding two byte counts, x shown before the slash and y
                    // after; each is truncated to int before it is formatted.
                    Vector2 b = (Vector2)notification.Body;
                    App.Instance.OnShowMsg(SysUtil.ConvertBytesToString((int)b.x) + " / " + SysUtil.ConvertBytesToString((int)b.y));
                break;
                case AppFacade.NOTI_STR_INSTALL_UPGRADE:
                    App.Instance.OnShowMsg(TextDef.INSTALL_UPGRADE_INFO_TEXT);
                break;
                case AppFacade.NOTI_STR_EXTRACT_RES_FILE:
                    // The as-cast gives null for a non-string body, and concatenating null adds
                    // nothing, so only the extraction text is shown.
                    string txt = (notification.Body as string) + TextDef.EXTRACT_RESOURCE_TEXT ; 
                    App.Instance.OnShowMsg(txt);
                break;
                case AppFacade.NOTI_STR_EXTRACT_RES_PROGRESS:
                    float v = (float)notification.Body;
                    App.Instance.OnSetLoadingBarPercent(v);
                break;
                case AppFacade.NOTI_STR_LOAD_CSHARP_CONF_SUCC:
                    App.Instance.OnShowMsg(TextDef.LOAD_CONFIG_SUCC_TEXT);
                break;
                // Every name in ListNotificationInterests has its own case, so this runs only for
                // a name delivered some other way, and it shows the raw name.
                default:
                    App.Instance.OnShowMsg(notification.Name);
                break;
                
            }
        }

    }
}
