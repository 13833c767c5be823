// Stand-in for the PureMVC framework piece IFacade: the registry of commands, mediators and proxies.
using System;

namespace PureMVC.Interfaces
{
    public interface IFacade : INotifier
    {
        void RegisterCommand(string notificationName, Type commandType);
        void RegisterMediator(IMediator mediator);
        void RegisterProxy(IProxy proxy);
        IProxy RetrieveProxy(string proxyName);
        IProxy RemoveProxy(string proxyName);
    }
}
