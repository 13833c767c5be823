// Stand-in for the PureMVC framework piece Mediator: named, with no interests until a subclass lists them.
using System.Collections.Generic;
using PureMVC.Interfaces;

namespace PureMVC.Patterns
{
    public class Mediator : Notifier, IMediator
    {
        public const string NAME = "Mediator";

        protected string m_mediatorName;

        public Mediator(string mediatorName)
        {
            m_mediatorName = mediatorName != null ? mediatorName : NAME;
        }

        public virtual string MediatorName
        {
            get { return m_mediatorName; }
        }

        public virtual IList<string> ListNotificationInterests()
        {
            return new List<string>();
        }

        public virtual void HandleNotification(INotification notification)
        {
        }

        public virtual void OnRegister()
        {
        }
    }
}
