// Stand-in for the PureMVC framework piece IMediator: a named receiver of the notifications it lists.
using System.Collections.Generic;

namespace PureMVC.Interfaces
{
    public interface IMediator
    {
        string MediatorName { get; }
        IList<string> ListNotificationInterests();
        void HandleNotification(INotification notification);
        void OnRegister();
    }
}
