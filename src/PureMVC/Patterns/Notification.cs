using System;

using PureMVC.Interfaces;

namespace PureMVC.Patterns
{
    /// <summary>
    /// Name is fixed at construction. Body and Type can be changed later, and either may be null.
    /// </summary>
    public class Notification : INotification
    {
        private string  m_name;
        private string  m_type;
        private object  m_body;
            
                                    
        /// <summary>
        /// Body and type both default to null.
        /// </summary>
        public Notification(string name) 
        : this(name, null, null)
        { 
        }

        public Notification(string name, object body)
        : this(name, body, null)
        { 
        }
        
        public Notification(string name, object body, string type)
        {
            m_name = name;
            m_body = body;
            m_type = type;
        }

        /// <summary>
        /// A null body or type prints as the text "null" instead of throwing.
        /// </summary>
        public override String ToString()
        {
            string msg = "Notification Name: " + Name;
            msg += "\nBody:" + ( ( Body == null ) ? "null" : Body.ToString()  );
            msg += "\nType:" + ( ( Type == null ) ? "null" : Type ); 
            return msg;
        }

        //===================================================================
        // ACCESSORS                                                                         
        //===================================================================
        
        /// <summary>
        /// Get the name of the <c>Notification</c> instance. 
        /// </summary>
        /// <remarks>
        /// <para>
        /// No <code>set</code> method is provided. 
        /// </para>
        /// <para>
        /// Name is set by the <c>Notifier</c> when
        /// calling <c>SendNotification</c> and is
        /// considered read-only thereafter. 
        /// </para>
        /// </remarks>
        public virtual String Name
        {
            get { return m_name; }
        } // public virtual string Name
    
        /// <summary>
        /// Get or set <c>Notification</c> instance body properties. 
        /// </summary>
        public virtual Object Body
        {
            get { return m_body; }
            set { m_body = value; }
        } // public virtual object Body
    
        /// <summary>
        /// Get or set the type of the <c>Notification</c> instance.
        /// </summary>
        public virtual String Type
        {
            get { return m_type; }
            set { m_type = value; }
        } // public virtual string Type
    }
}
