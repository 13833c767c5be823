// Stand-in for Unity's Component, Transform (hierarchy and local/world placement), Behaviour and MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject
        {
            get { return m_gameObject; }
        }

        public Transform transform
        {
            get { return m_gameObject.transform; }
        }

        public override string name
        {
            get { return m_gameObject != null ? m_gameObject.name : base.name; }
            set { if (m_gameObject != null) m_gameObject.name = value; else base.name = value; }
        }

        public Component GetComponent(Type type)
        {
            return m_gameObject.GetComponent(type);
        }

        public T GetComponent<T>()
        {
            return m_gameObject.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return m_gameObject.GetComponents<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return m_gameObject.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return m_gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return m_gameObject.GetComponentInParent<T>();
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            m_gameObject.SendMessage(methodName, value, options);
        }

        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            m_gameObject.BroadcastMessage(methodName, value, options);
        }
    }

    // Keeps local position, rotation and scale; world values compose up the parents (scale per axis).
    public class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        Vector3 m_localPosition;
        Quaternion m_localRotation = Quaternion.identity;
        Vector3 m_localScale = Vector3.one;

        public Transform parent
        {
            get { return m_parent; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        /// <summary>
        /// Unlike Unity, reparenting sends no OnTransformParentChanged or
        /// OnTransformChildrenChanged message; the only callbacks it can cause are the activation
        /// ones passed on to Engine.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, m_parent))
                return;
            for (Transform a = p; !ReferenceEquals(a, null); a = a.m_parent)
            {
                if (ReferenceEquals(a, this))
                {
                    Debug.LogError("Cannot make " + name + " a child of its own descendant " + p.name);
                    return;
                }
            }
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            if (!ReferenceEquals(m_parent, null))
                m_parent.m_children.Remove(this);
            m_parent = p;
            if (!ReferenceEquals(p, null))
                p.m_children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                m_localScale = p != null ? Divide(scale, p.lossyScale) : scale;
            }
            bool active = gameObject.activeInHierarchy;
            if (wasActive != active)
            {
                if (active)
                    Engine.Activate(gameObject);
                else
                    Engine.Deactivate(gameObject);
            }
        }

        public Vector3 localPosition
        {
            get { return m_localPosition; }
            set { m_localPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return m_localRotation; }
            set { m_localRotation = value; }
        }

        public Vector3 localScale
        {
            get { return m_localScale; }
            set { m_localScale = value; }
        }

        /// <summary>
        /// Composes per axis with the parent's lossyScale. This matches Unity's matrix chain only
        /// when no rotated transform sits below a non-uniformly scaled ancestor, because Unity
        /// applies each parent's scale before that parent's rotation.
        /// </summary>
        public Vector3 position
        {
            get { return m_parent == null ? m_localPosition : m_parent.position + m_parent.rotation * Scale(m_parent.lossyScale, m_localPosition); }
            set { m_localPosition = m_parent == null ? value : Divide(Quaternion.Inverse(m_parent.rotation) * (value - m_parent.position), m_parent.lossyScale); }
        }

        public Quaternion rotation
        {
            get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
            set { m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        /// <summary>
        /// Here this is always the per-axis product of the local scales, whatever the rotations: a
        /// parent of (2,1,1) with a child of (1,3,1) gives (2,3,1). Unity derives lossyScale from
        /// the world matrix, so its value changes with rotation.
        /// </summary>
        public Vector3 lossyScale
        {
            get { return m_parent == null ? m_localScale : Scale(m_parent.lossyScale, m_localScale); }
        }

        public Vector3 InverseTransformVector(Vector3 vector)
        {
            return Divide(Quaternion.Inverse(rotation) * vector, lossyScale);
        }

        public int childCount
        {
            get { return m_children.Count; }
        }

        public Transform GetChild(int index)
        {
            return m_children[index];
        }

        // A descendant by "a/b/c" relative to this transform, inactive ones included.
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.m_children.Find(c => c.name == part);
                if (t == null)
                    return null;
            }
            return t;
        }

        /// <summary>
        /// Iterates a copy, so detaching children inside a foreach still visits every one; Unity's
        /// enumerator walks the live children by index and skips some in that case.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return m_children.ToArray().GetEnumerator();
        }

        static Vector3 Scale(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        }

        static Vector3 Divide(Vector3 a, Vector3 b)
        {
            return new Vector3(b.x != 0f ? a.x / b.x : 0f, b.y != 0f ? a.y / b.y : 0f, b.z != 0f ? a.z / b.z : 0f);
        }
    }

    public class Behaviour : Component
    {
        internal bool m_enabled = true;

        // OnEnable/OnDisable follow the change while the object is active.
        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value)
                    return;
                m_enabled = value;
                MonoBehaviour b = this as MonoBehaviour;
                if (!ReferenceEquals(b, null) && b.m_awoken && !m_destroyed && m_gameObject.activeInHierarchy)
                    Engine.Call(b, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken;
        internal bool m_started;

        internal bool IsLive
        {
            get { return m_enabled && !m_destroyed && m_gameObject.activeInHierarchy; }
        }

        // Runs the routine at once up to its first yield; refused (with an error) on an inactive object.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Engine.StartCoroutine(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            IEnumerator routine = Engine.InvokeByName(this, methodName, value) as IEnumerator;
            if (routine == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return Engine.StartCoroutine(this, routine, methodName);
        }

        public void StopCoroutine(Coroutine routine)
        {
            Engine.StopCoroutines(this, c => c == routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            Engine.StopCoroutines(this, c => c.m_routine == routine);
        }

        public void StopCoroutine(string methodName)
        {
            Engine.StopCoroutines(this, c => c.m_methodName == methodName);
        }

        public void StopAllCoroutines()
        {
            Engine.StopCoroutines(this, c => true);
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }
}
