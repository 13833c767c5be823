/*
 * When executed, defers entirely to the base SimpleCommand's Execute and adds no behavior of its
 * own.
 */
using PureMVC.Patterns;
using PureMVC.Interfaces;
using JallaTor.Application;
using LitJson;

namespace JallaTor.Command
{
    public class UpgradeInfoFetchSuccess : SimpleCommand
    {
        public override void Execute(INotification notification)
        {
            base.Execute(notification);
        }
    }
}
