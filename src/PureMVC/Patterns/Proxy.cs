/*
 * Base PureMVC proxy that pairs a name with a data object, for subclasses to override.
 */
using PureMVC.Interfaces;

namespace PureMVC.Patterns
{
    public class Proxy : Notifier, IProxy
    {
        public static string NAME = "Proxy";

        public Proxy()
            : this(NAME, null)
        { 
        }

        public Proxy(string proxyName)
            : this(proxyName, null)
        { 
        }

        /// <summary>
        /// A null name falls back to NAME ("Proxy"). Null data leaves m_data at its default of
        /// null.
        /// </summary>
        public Proxy(string proxyName, object data)
        {
            m_proxyName = proxyName != null ? proxyName : NAME;
            if (data != null)
                m_data = data;
        }

        public virtual void OnRegister()
        { 
        }

        public virtual void OnRemove()
        { 
        }

        protected string m_proxyName;
        public virtual string ProxyName
        {
            get { return m_proxyName; }
        }

        protected object m_data;
        public virtual object Data
        {
            get { return m_data; }
            set { m_data = value; }
        }
    }
}
