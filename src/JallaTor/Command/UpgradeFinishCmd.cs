/*
 * When executed, sends the LoadPridetraConfig notification through the application facade and does
 * nothing else.
 */
using PureMVC.Patterns;
using PureMVC.Interfaces;
using JallaTor.Application;
using JallaTor.Common;

namespace JallaTor.Command
{
    public class UpgradeFinishCmd : SimpleCommand
    {
        public override void Execute(INotification notification)
        {
            AppFacade.Instance.SendNotification("LoadPridetraConfig");
        }
    }
}
