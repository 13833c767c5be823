// Stand-in for Unity's GameObject: components, activation, layer/tag, Find, and messages by name.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Components sit in a per-object list in the order added, and each new object and each
    /// MonoBehaviour is registered in Engine's lists. Lookups skip components flagged destroyed.
    /// activeInHierarchy is never stored: it walks the parent chain on every call, so it costs one
    /// step per ancestor.
    /// </summary>
    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver,
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        readonly Transform m_transform;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            m_transform = new Transform();
            Attach(m_transform);
            Engine.s_objects.Add(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components)
                AddComponent(t);
        }

        public Transform transform
        {
            get { return m_transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        /// <summary>
        /// Any int is accepted here, while Unity rejects a layer outside 0 to 31 with an error.
        /// </summary>
        public int layer { get; set; }

        /// <summary>
        /// Any string is taken as a tag here, while Unity throws when the tag is not defined in the
        /// project.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool activeSelf
        {
            get { return m_activeSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                for (GameObject g = this; ; g = g.m_transform.m_parent.gameObject)
                {
                    if (!g.m_activeSelf || g.m_destroyed)
                        return false;
                    if (ReferenceEquals(g.m_transform.m_parent, null))
                        return true;
                }
            }
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value || m_destroyed)
                return;
            bool was = activeInHierarchy;
            m_activeSelf = value;
            if (was != activeInHierarchy)
            {
                if (value)
                    Engine.Activate(this);
                else
                    Engine.Deactivate(this);
            }
        }

        internal void Attach(Component c)
        {
            c.m_gameObject = this;
            m_components.Add(c);
            if (c is MonoBehaviour)
                Engine.s_behaviours.Add((MonoBehaviour)c);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        // Adds the [RequireComponent] types first; Awake and OnEnable run here when the object is active.
        public Component AddComponent(Type type)
        {
            // Only m_Type0 of each RequireComponent is added here, while Unity also adds m_Type1
            // and m_Type2.
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(req.m_Type0) == null)
                    AddComponent(req.m_Type0);
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (c is MonoBehaviour && activeInHierarchy)
                Engine.Awaken((MonoBehaviour)c);
            return c;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_components)
            {
                if (!c.m_destroyed && type.IsInstanceOfType(c))
                    return c;
            }
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_components)
            {
                if (!c.m_destroyed && c is T)
                    return (T)(object)c;
            }
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            Collect(list, false, true);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            T[] all = GetComponentsInChildren<T>();
            return all.Length > 0 ? all[0] : default(T);
        }

        // Inactive objects are skipped unless includeInactive.
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> list = new List<T>();
            Collect(list, includeInactive, false);
            return list.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = m_transform; t != null; t = t.m_parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (t.gameObject.activeInHierarchy && c != null)
                    return c;
            }
            return default(T);
        }

        void Collect<T>(List<T> list, bool includeInactive, bool selfOnly)
        {
            if (!includeInactive && !selfOnly && !activeInHierarchy)
                return;
            foreach (Component c in m_components)
            {
                if (!c.m_destroyed && c is T)
                    list.Add((T)(object)c);
            }
            if (!selfOnly)
            {
                foreach (Transform child in m_transform.m_children)
                    child.gameObject.Collect(list, includeInactive, false);
            }
        }

        // Calls the named method (private ones too) on every MonoBehaviour here; the argument is dropped for a
        // receiver without parameters.
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            if (!Engine.Send(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            SendMessage(methodName, null, options);
        }

        // The same on this object and all its descendants.
        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            if (!Broadcast(methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }

        bool Broadcast(string methodName, object value)
        {
            bool found = Engine.Send(this, methodName, value);
            foreach (Transform child in m_transform.m_children.ToArray())
                found |= child.gameObject.Broadcast(methodName, value);
            return found;
        }

        // An active object by name, or by path "a/b/c" (matched from the end; a leading "/" means from a root).
        public static GameObject Find(string name)
        {
            string[] parts = name.TrimStart('/').Split('/');
            foreach (GameObject go in Engine.s_objects)
            {
                if (!go.activeInHierarchy)
                    continue;
                Transform t = go.m_transform;
                int i = parts.Length - 1;
                while (i >= 0 && t != null && t.name == parts[i])
                {
                    t = t.m_parent;
                    i--;
                }
                if (i < 0 && (t == null || !name.StartsWith("/")))
                    return go;
            }
            return null;
        }
    }
}
