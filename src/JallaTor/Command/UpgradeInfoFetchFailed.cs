/*
 * Shows the VersionError text in a dialog with an OK button labelled TextDef.OK; pressing it quits
 * the application.
 */
using PureMVC.Interfaces;
using PureMVC.Patterns;
using JallaTor.Application;
using JallaTor.Data;
using UnityEngine;

namespace JallaTor.Command
{
    public class UpgradeInfoFetchFailed : SimpleCommand 
    {
        public override void Execute(INotification notification)
        {
            App.Instance.OnOKMsgBoxWithString(TextDef.VersionError, () =>
            {
                UnityEngine.Application.Quit();
            }, TextDef.OK);
        }
    }
}
