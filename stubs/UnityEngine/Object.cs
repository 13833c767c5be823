// Stand-in for Unity's Object: identity, "destroyed equals null", Destroy and Instantiate (hierarchy and field cloning).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// Ids come from one shared counter raised with Interlocked, so every constructed object, and
    /// every uninitialized copy made by Instantiate, gets a new positive number. Destroy and
    /// DestroyImmediate pass live objects on to Engine. The == and bool operators treat a destroyed
    /// object as null.
    /// </summary>
    public class Object
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static int s_nextId;
        int m_id;
        string m_name = "";
        internal bool m_destroyed;

        public Object()
        {
            m_id = Interlocked.Increment(ref s_nextId);
        }

        public virtual string name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public int GetInstanceID()
        {
            return m_id;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        static bool IsDead(Object o)
        {
            return ReferenceEquals(o, null) || o.m_destroyed;
        }

        public static bool operator ==(Object x, Object y)
        {
            if (ReferenceEquals(y, null))
                return IsDead(x);
            if (ReferenceEquals(x, null))
                return IsDead(y);
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public static implicit operator bool(Object o)
        {
            return !IsDead(o);
        }

        // The object goes at the end of the frame (or t seconds of game time later), as in Unity.
        public static void Destroy(Object obj, float t = 0f)
        {
            if (!IsDead(obj))
                Engine.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!IsDead(obj))
                Engine.DestroyNow(obj);
        }

        // No scene is ever unloaded in the stand-in, so every object already outlives scene loads.
        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            Object clone = Instantiate(original);
            Transform t = clone is GameObject ? ((GameObject)clone).transform : clone is Component ? ((Component)clone).transform : null;
            if (t != null)
            {
                t.position = position;
                t.rotation = rotation;
            }
            return clone;
        }

        // A GameObject (or a component's GameObject) is cloned with its children and components; fields that point
        // into the cloned hierarchy are pointed at the clones, other values are copied (arrays, lists and dictionaries
        // anew, serializable classes deeply). Readonly, [NonSerialized] and delegate fields keep the clone's own
        // initial values. Awake/OnEnable run once the whole clone is built. Other objects are cloned field by field.
        public static Object Instantiate(Object original)
        {
            if (IsDead(original))
                throw new ArgumentException("The Object you want to instantiate is null.");
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject source = original is GameObject ? (GameObject)original : original is Component ? ((Component)original).gameObject : null;
            if (source == null)
            {
                bool fresh;
                Object copy = (Object)NewLike(original.GetType(), out fresh);
                if (!fresh)
                    copy.m_id = Interlocked.Increment(ref s_nextId);
                map[original] = copy;
                CopyFields(original, copy, map, !fresh, 0);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            GameObject root = CloneTree(source, null, map);
            root.name = source.name + "(Clone)";
            root.transform.localPosition = source.transform.position;
            root.transform.localRotation = source.transform.rotation;
            foreach (KeyValuePair<Object, Object> pair in new List<KeyValuePair<Object, Object>>(map))
            {
                if (pair.Key is Component && !(pair.Key is Transform))
                    CopyFields(pair.Key, pair.Value, map, false, 0);
            }
            root.m_activeSelf = source.m_activeSelf;
            if (root.activeInHierarchy)
                Engine.Activate(root);
            return map[original];
        }

        // Builds the clone inactive and without callbacks; the caller activates it when all fields are set.
        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(source.name);
            go.m_activeSelf = parent != null && source.m_activeSelf;
            go.layer = source.layer;
            go.tag = source.tag;
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            if (parent != null)
            {
                go.transform.m_parent = parent;
                parent.m_children.Add(go.transform);
            }
            foreach (Component c in source.m_components)
            {
                if (c is Transform || c.m_destroyed)
                    continue;
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                if (c is Behaviour)
                    ((Behaviour)copy).m_enabled = ((Behaviour)c).m_enabled;
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.m_children)
                CloneTree(child.gameObject, go.transform, map);
            return go;
        }

        static object NewLike(Type type, out bool fresh)
        {
            fresh = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
            return fresh ? Activator.CreateInstance(type, true) : FormatterServices.GetUninitializedObject(type);
        }

        static void CopyFields(object source, object target, Dictionary<Object, Object> map, bool all, int depth)
        {
            for (Type t = source.GetType(); t != null && t != typeof(object) && !Engine.IsBaseType(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    // Every instance field is copied here, private ones without [SerializeField]
                    // and dictionaries included. Unity's Instantiate copies only serialized fields
                    // and leaves the others at the values the clone gets on construction.
                    if (!all && (f.IsInitOnly || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)))
                        continue;
                    f.SetValue(target, CopyValue(f.GetValue(source), map, depth));
                }
            }
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null)
                return null;
            Object o = value as Object;
            if (!ReferenceEquals(o, null))
            {
                Object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            Type type = value.GetType();
            if (type.IsValueType || value is string || value is Delegate || depth > 8)
                return value;
            Array array = value as Array;
            if (array != null)
            {
                if (array.Rank != 1)
                    return array.Clone();
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                    copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                    copy.Add(CopyValue(item, map, depth + 1));
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                IDictionary copy = (IDictionary)Activator.CreateInstance(type);
                foreach (DictionaryEntry e in (IDictionary)value)
                    copy[CopyValue(e.Key, map, depth + 1)] = CopyValue(e.Value, map, depth + 1);
                return copy;
            }
            if (type.IsSerializable && !type.FullName.StartsWith("System."))
            {
                bool fresh;
                object copy = NewLike(type, out fresh);
                CopyFields(value, copy, map, !fresh, depth + 1);
                return copy;
            }
            return value;
        }
    }
}
