/*
 * Prepares the config loader on App.Instance, then reloads all configuration through ConfFact, in
 * that order.
 */
using UnityEngine;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using JallaTor.Application;
using JallaTor.Common;

namespace JallaTor.Command
{
    class LoadCSharpConfCmd : SimpleCommand
    {
        public override void Execute(INotification notification)
        {
            if(App.ProfileLoadTime) Debug.Log("LoadCSharpConfCmd:Execute" + "  time:" + Time.time) ;
            App.Instance.OnInitConfigLoader() ;
            ConfFact.Reload();
        }
    }
}
