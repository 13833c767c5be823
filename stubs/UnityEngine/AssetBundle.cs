// Stand-in for Unity's AssetBundle, AssetBundleCreateRequest, AssetBundleRequest and AsyncOperation.
//
// A bundle is a UTF-8 JSON text:
//   { "mainAsset": "Name",                       optional; the first asset otherwise
//     "assets": [ <asset>, ... ] }
//   <asset> = { "name": "...", "type": "<full type name>", "fields": { "<member>": <value>, ... },
//               "components": [ { "type": "...", "fields": { ... } }, ... ],   GameObject only
//               "children": [ { "name": ..., "fields", "components", "children" }, ... ] }   GameObject only
// Types are looked up by full name across the loaded assemblies ("UnityEngine." may be left out). A member is a
// field (public or private, as Unity's serializer fills them) or else a settable property (GameObject.layer,
// Transform.localPosition, Texture2D.width, TextAsset.text, AudioClip.length, Material.shader ...). Values:
//   number, bool, string  -> primitives, strings, enums (by name or number)
//   string                -> byte[] as base64 (TextAsset "bytes", dll bytes)
//   array                 -> T[] or List<T>
//   object                -> a nested serializable class or struct (Vector3 {"x":..}, Color {"r":..}, Rect ...)
//   "@Name"               -> the bundle's asset of that name; "@Name/Child/Path" -> a child of GameObject asset
//                            Name; a field typed as a component gets that object's component of the type.
// GameObject assets are templates: they are built with their components and children under a hidden inactive
// holder, so they stay asleep, and Object.Instantiate makes the live copies. Every asset is created first and
// filled afterwards, so references may point forward.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction, IYieldWait
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }

        bool IYieldWait.KeepWaiting
        {
            get { return !isDone; }
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public class AssetBundle : Object
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();
        static GameObject s_templates;

        readonly List<Object> m_assets = new List<Object>();

        public Object mainAsset { get; private set; }

        public static AssetBundle CreateFromFile(string path)
        {
            return File.Exists(path) ? Read(File.ReadAllBytes(path), path) : null;
        }

        // The bundle is read at once, so the request is already done.
        public static AssetBundleCreateRequest CreateFromMemory(byte[] binary)
        {
            return new AssetBundleCreateRequest { assetBundle = Read(binary, "memory"), isDone = true, progress = 1f };
        }

        public Object[] LoadAll()
        {
            return m_assets.ToArray();
        }

        /// <summary>
        /// The request comes back already done, holding the first asset with that name and type, or
        /// null if there is none. Unity's request instead completes over later frames.
        /// </summary>
        public AssetBundleRequest LoadAsync(string name, Type type)
        {
            Object asset = m_assets.Find(a => a != null && a.name == name && type.IsInstanceOfType(a));
            return new AssetBundleRequest { asset = asset, isDone = true, progress = 1f };
        }

        // Loaded assets stay unless unloadAllLoadedObjects; the bundle itself is gone either way.
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
            {
                foreach (Object asset in m_assets)
                {
                    if (asset != null)
                        DestroyImmediate(asset);
                }
            }
            m_assets.Clear();
            mainAsset = null;
            DestroyImmediate(this);
        }

        // Reads a bundle from its JSON bytes; null (with an error logged) when they are not a bundle.
        internal static AssetBundle Read(byte[] data, string source)
        {
            try
            {
                Dictionary<string, object> root = (Dictionary<string, object>)new Json(Encoding.UTF8.GetString(data).TrimStart('\uFEFF')).Value();
                AssetBundle bundle = new AssetBundle();
                List<KeyValuePair<object, Dictionary<string, object>>> toFill = new List<KeyValuePair<object, Dictionary<string, object>>>();
                foreach (Dictionary<string, object> entry in (List<object>)root["assets"])
                {
                    Type type = FindType((string)entry["type"]);
                    Object asset;
                    if (type == typeof(GameObject))
                    {
                        if (s_templates == null)
                        {
                            s_templates = new GameObject("AssetBundle templates");
                            // The holder is inactive, so templates never wake. Unity's bundle
                            // prefabs are not scene objects at all, but these are real GameObjects
                            // under one holder shared by every bundle.
                            s_templates.SetActive(false);
                        }
                        asset = BuildGameObject(entry, s_templates.transform, toFill);
                    }
                    else
                    {
                        asset = (Object)New(type);
                        asset.name = (string)entry["name"];
                        toFill.Add(new KeyValuePair<object, Dictionary<string, object>>(asset, entry));
                    }
                    bundle.m_assets.Add(asset);
                }
                foreach (KeyValuePair<object, Dictionary<string, object>> item in toFill)
                {
                    object fields;
                    if (item.Value.TryGetValue("fields", out fields))
                        bundle.Fill(item.Key, (Dictionary<string, object>)fields);
                }
                object main;
                // When the bundle names no main asset, the first asset becomes the main one. A
                // Unity bundle built without a main asset reports null instead.
                bundle.mainAsset = root.TryGetValue("mainAsset", out main) ? bundle.Find((string)main) : bundle.m_assets.FirstOrDefault();
                return bundle;
            }
            catch (Exception e)
            {
                Debug.LogError("Not an asset bundle: " + source + ": " + e.Message);
                return null;
            }
        }

        static GameObject BuildGameObject(Dictionary<string, object> entry, Transform parent, List<KeyValuePair<object, Dictionary<string, object>>> toFill)
        {
            GameObject go = new GameObject((string)entry["name"]);
            go.transform.parent = parent;
            toFill.Add(new KeyValuePair<object, Dictionary<string, object>>(go, entry));
            object list;
            if (entry.TryGetValue("components", out list))
            {
                foreach (Dictionary<string, object> c in (List<object>)list)
                {
                    Type type = FindType((string)c["type"]);
                    Component component = go.GetComponent(type) ?? go.AddComponent(type);
                    toFill.Add(new KeyValuePair<object, Dictionary<string, object>>(component, c));
                }
            }
            if (entry.TryGetValue("children", out list))
            {
                foreach (Dictionary<string, object> child in (List<object>)list)
                    BuildGameObject(child, go.transform, toFill);
            }
            return go;
        }

        static Type FindType(string name)
        {
            Type type;
            if (!s_types.TryGetValue(name, out type))
            {
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    type = assembly.GetType(name) ?? assembly.GetType("UnityEngine." + name);
                    if (type != null)
                        break;
                }
                // An unknown type fails the whole bundle, and the catch in Read turns that into
                // null. Unity still loads a bundle whose script class is gone and leaves that
                // component missing.
                if (type == null)
                    throw new FormatException("unknown type " + name);
                s_types[name] = type;
            }
            return type;
        }

        // Calls the constructor with the fewest parameters, passing defaults (Texture2D(0, 0), Material(null) ...).
        static object New(Type type)
        {
            if (type.IsValueType)
                return Activator.CreateInstance(type);
            ConstructorInfo ctor = type.GetConstructors(Members).OrderBy(c => c.GetParameters().Length).First();
            return ctor.Invoke(ctor.GetParameters().Select(p => p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray());
        }

        void Fill(object target, Dictionary<string, object> fields)
        {
            Type type = target.GetType();
            foreach (KeyValuePair<string, object> member in fields)
            {
                FieldInfo field = null;
                // Any instance field matches here, including private fields without SerializeField
                // and readonly fields. Settable properties are tried after that. Unity's
                // serializer fills only public or SerializeField fields.
                for (Type t = type; field == null && t != null; t = t.BaseType)
                    field = t.GetField(member.Key, Members | BindingFlags.DeclaredOnly);
                if (field != null)
                {
                    field.SetValue(target, Convert(member.Value, field.FieldType));
                    continue;
                }
                PropertyInfo property = type.GetProperty(member.Key, Members);
                // A member with no field or settable property aborts the whole bundle through the
                // catch in Read, which then returns null. Unity skips serialized data that no
                // longer matches a field.
                if (property == null || !property.CanWrite)
                    throw new FormatException(type + " has no member " + member.Key);
                property.SetValue(target, Convert(member.Value, property.PropertyType), null);
            }
        }

        object Convert(object value, Type type)
        {
            if (value == null)
                return null;
            if (typeof(Object).IsAssignableFrom(type))
                return Reference((string)value, type);
            if (type == typeof(byte[]) && value is string)
                return System.Convert.FromBase64String((string)value);
            if (type.IsArray)
            {
                List<object> items = (List<object>)value;
                Array array = Array.CreateInstance(type.GetElementType(), items.Count);
                for (int i = 0; i < items.Count; i++)
                    array.SetValue(Convert(items[i], type.GetElementType()), i);
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object item in (List<object>)value)
                    list.Add(Convert(item, type.GetGenericArguments()[0]));
                return list;
            }
            if (type.IsEnum)
                return value is string ? Enum.Parse(type, (string)value) : Enum.ToObject(type, System.Convert.ToInt64(value));
            if (value is Dictionary<string, object>)
            {
                object o = New(type);
                Fill(o, (Dictionary<string, object>)value);
                return o;
            }
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        Object Find(string name)
        {
            return m_assets.Find(a => a.name == name);
        }

        // "@Name" or "@Name/Child/Path"; a whole name with slashes (a shader's) is tried first.
        Object Reference(string value, Type type)
        {
            if (!value.StartsWith("@"))
                throw new FormatException("not a reference: " + value);
            string path = value.Substring(1);
            Object target = Find(path);
            int slash = path.IndexOf('/');
            if (target == null && slash > 0)
            {
                GameObject root = Find(path.Substring(0, slash)) as GameObject;
                Transform child = root != null ? root.transform.Find(path.Substring(slash + 1)) : null;
                target = child != null ? child.gameObject : null;
            }
            if (target == null)
                throw new FormatException("no asset " + value);
            if (target is GameObject && typeof(Component).IsAssignableFrom(type))
                return ((GameObject)target).GetComponent(type);
            return target;
        }

        // A small JSON reader: objects become Dictionary<string, object>, arrays List<object>, numbers double.
        class Json
        {
            readonly string m_text;
            int m_pos;

            public Json(string text)
            {
                m_text = text;
            }

            char Next()
            {
                while (char.IsWhiteSpace(m_text[m_pos]))
                    m_pos++;
                return m_text[m_pos];
            }

            void Expect(char c)
            {
                if (Next() != c)
                    throw new FormatException("expected '" + c + "' at " + m_pos);
                m_pos++;
            }

            public object Value()
            {
                char c = Next();
                if (c == '{')
                {
                    Dictionary<string, object> obj = new Dictionary<string, object>();
                    m_pos++;
                    if (Next() == '}')
                    {
                        m_pos++;
                        return obj;
                    }
                    while (true)
                    {
                        string key = String();
                        Expect(':');
                        obj[key] = Value();
                        if (Next() != ',')
                            break;
                        m_pos++;
                    }
                    Expect('}');
                    return obj;
                }
                if (c == '[')
                {
                    List<object> list = new List<object>();
                    m_pos++;
                    if (Next() == ']')
                    {
                        m_pos++;
                        return list;
                    }
                    while (true)
                    {
                        list.Add(Value());
                        if (Next() != ',')
                            break;
                        m_pos++;
                    }
                    Expect(']');
                    return list;
                }
                if (c == '"')
                    return String();
                foreach (string word in new[] { "true", "false", "null" })
                {
                    if (string.CompareOrdinal(m_text, m_pos, word, 0, word.Length) == 0)
                    {
                        m_pos += word.Length;
                        return word == "null" ? null : (object)(word == "true");
                    }
                }
                int start = m_pos;
                while (m_pos < m_text.Length && "+-0123456789.eE".IndexOf(m_text[m_pos]) >= 0)
                    m_pos++;
                return double.Parse(m_text.Substring(start, m_pos - start), CultureInfo.InvariantCulture);
            }

            string String()
            {
                Expect('"');
                StringBuilder sb = new StringBuilder();
                for (char c; (c = m_text[m_pos++]) != '"'; )
                {
                    if (c != '\\')
                    {
                        sb.Append(c);
                        continue;
                    }
                    c = m_text[m_pos++];
                    switch (c)
                    {
                        case 'b': sb.Append('\b'); break;
                        case 'f': sb.Append('\f'); break;
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        case 't': sb.Append('\t'); break;
                        case 'u':
                            sb.Append((char)int.Parse(m_text.Substring(m_pos, 4), NumberStyles.HexNumber));
                            m_pos += 4;
                            break;
                        default: sb.Append(c); break;
                    }
                }
                return sb.ToString();
            }
        }
    }
}
