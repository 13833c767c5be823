// Stand-in for the PureMVC framework piece Notifier: sends through the facade singleton.
using PureMVC.Interfaces;

namespace PureMVC.Patterns
{
    public class Notifier : INotifier
    {
        public virtual void SendNotification(string notificationName, object body = null, string type = null)
        {
            Facade.Instance.SendNotification(notificationName, body, type);
        }
    }
}
