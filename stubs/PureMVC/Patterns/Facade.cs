// Stand-in for the PureMVC framework piece Facade: runs a notification's command and interested mediators, keeps proxies by name.
using System;
using System.Collections.Generic;
using PureMVC.Interfaces;

namespace PureMVC.Patterns
{
    public class Facade : IFacade
    {
        protected static volatile IFacade m_instance;
        protected static readonly object m_staticSyncRoot = new object();

        // Receivers of each notification in registration order: a command Type or an IMediator.
        private readonly Dictionary<string, List<object>> m_observers = new Dictionary<string, List<object>>();
        private readonly Dictionary<string, IMediator> m_mediators = new Dictionary<string, IMediator>();
        private readonly Dictionary<string, IProxy> m_proxies = new Dictionary<string, IProxy>();
        private readonly object m_syncRoot = new object();

        /// <summary>
        /// Unlike PureMVC's Facade, this constructor does nothing. PureMVC's constructor runs
        /// InitializeFacade to set up its model, view and controller, and here the registries above
        /// stand in for all three.
        /// </summary>
        protected Facade()
        {
        }

        public static IFacade Instance
        {
            get
            {
                if (m_instance == null)
                {
                    lock (m_staticSyncRoot)
                    {
                        if (m_instance == null)
                            m_instance = new Facade();
                    }
                }
                return m_instance;
            }
        }

        /// <summary>
        /// A second command for the same name replaces the first in its place.
        /// </summary>
        public virtual void RegisterCommand(string notificationName, Type commandType)
        {
            lock (m_syncRoot)
            {
                List<object> receivers = Receivers(notificationName);
                int i = receivers.FindIndex(r => r is Type);
                if (i >= 0)
                    receivers[i] = commandType;
                else
                    receivers.Add(commandType);
            }
        }

        /// <summary>
        /// A mediator whose name is already registered is ignored.
        /// </summary>
        public virtual void RegisterMediator(IMediator mediator)
        {
            IList<string> interests = mediator.ListNotificationInterests();
            lock (m_syncRoot)
            {
                if (m_mediators.ContainsKey(mediator.MediatorName))
                    return;
                m_mediators.Add(mediator.MediatorName, mediator);
                foreach (string name in interests)
                    Receivers(name).Add(mediator);
            }
            mediator.OnRegister();
        }

        public virtual void RegisterProxy(IProxy proxy)
        {
            lock (m_syncRoot)
                m_proxies[proxy.ProxyName] = proxy;
            proxy.OnRegister();
        }

        public virtual IProxy RetrieveProxy(string proxyName)
        {
            IProxy proxy;
            lock (m_syncRoot)
                return m_proxies.TryGetValue(proxyName, out proxy) ? proxy : null;
        }

        public virtual IProxy RemoveProxy(string proxyName)
        {
            IProxy proxy;
            lock (m_syncRoot)
            {
                if (!m_proxies.TryGetValue(proxyName, out proxy))
                    return null;
                m_proxies.Remove(proxyName);
            }
            proxy.OnRemove();
            return proxy;
        }

        /// <summary>
        /// Each receiver gets the notification in registration order; a command runs as a new instance.
        /// </summary>
        public virtual void SendNotification(string notificationName, object body = null, string type = null)
        {
            INotification notification = new Notification(notificationName, body, type);
            object[] receivers;
            lock (m_syncRoot)
            {
                List<object> list;
                if (!m_observers.TryGetValue(notificationName, out list))
                    return;
                receivers = list.ToArray();
            }
            foreach (object receiver in receivers)
            {
                Type commandType = receiver as Type;
                if (commandType != null)
                    ((ICommand)Activator.CreateInstance(commandType)).Execute(notification);
                else
                    ((IMediator)receiver).HandleNotification(notification);
            }
        }

        private List<object> Receivers(string notificationName)
        {
            List<object> receivers;
            if (!m_observers.TryGetValue(notificationName, out receivers))
            {
                receivers = new List<object>();
                m_observers.Add(notificationName, receivers);
            }
            return receivers;
        }
    }
}
