// Stand-in for the PureMVC framework piece SimpleCommand: a command whose Execute does nothing until overridden.
using PureMVC.Interfaces;

namespace PureMVC.Patterns
{
    public class SimpleCommand : Notifier, ICommand
    {
        public virtual void Execute(INotification notification)
        {
        }
    }
}
