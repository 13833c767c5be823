// Stand-in for Unity's asset types: TextAsset, ScriptableObject, Texture/Texture2D (blank, PackTextures lays out a real atlas),
// Material, Shader (Find over live shaders), Font, Mesh, AnimationClip, AudioClip.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public byte[] bytes { get; set; } = new byte[0];

        public string text
        {
            get { return Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF'); }
            set { bytes = Encoding.UTF8.GetBytes(value); }
        }
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            return (ScriptableObject)Activator.CreateInstance(type, true);
        }

        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }
    }

    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    // Pixels are not kept: every texture is a blank placeholder of its size.
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        // Shelf-packs the textures (tallest first) into the smallest power-of-two atlas up to maxSize, halving
        // them all while they do not fit; resizes this texture to the atlas and returns each one's normalized Rect.
        public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize, bool makeNoLongerReadable)
        {
            int[] order = new int[textures.Length];
            for (int i = 0; i < order.Length; i++)
                order[i] = i;
            Array.Sort(order, (a, b) => textures[b].height != textures[a].height ? textures[b].height.CompareTo(textures[a].height) : a.CompareTo(b));
            for (int scale = 1; ; scale *= 2)
            {
                for (int w = 1, h = 1; w <= maximumAtlasSize && h <= maximumAtlasSize; )
                {
                    Rect[] rects = Shelve(textures, order, padding, scale, w, h);
                    if (rects != null)
                    {
                        width = w;
                        height = h;
                        return rects;
                    }
                    if (w <= h)
                        w *= 2;
                    else
                        h *= 2;
                }
            }
        }

        static Rect[] Shelve(Texture2D[] textures, int[] order, int padding, int scale, int w, int h)
        {
            Rect[] rects = new Rect[textures.Length];
            int x = 0, y = 0, shelf = 0;
            foreach (int i in order)
            {
                int tw = Math.Max(1, textures[i].width / scale), th = Math.Max(1, textures[i].height / scale);
                if (tw > w || th > h)
                    return null;
                if (x + tw > w)
                {
                    x = 0;
                    y += shelf + padding;
                    shelf = 0;
                }
                if (y + th > h)
                    return null;
                rects[i] = new Rect((float)x / w, (float)y / h, (float)tw / w, (float)th / h);
                x += tw + padding;
                shelf = Math.Max(shelf, th);
            }
            return rects;
        }
    }

    public class Material : Object
    {
        // Replaced, never changed in place, so a cloned material does not share its textures with the original.
        Dictionary<string, Texture> m_textures = new Dictionary<string, Texture>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public Texture GetTexture(string propertyName)
        {
            Texture tex;
            return m_textures.TryGetValue(propertyName, out tex) ? tex : null;
        }

        public void SetTexture(string propertyName, Texture texture)
        {
            m_textures = new Dictionary<string, Texture>(m_textures) { [propertyName] = texture };
        }
    }

    public class Shader : Object
    {
        static readonly List<Shader> s_shaders = new List<Shader>();

        Shader()
        {
            s_shaders.Add(this);
        }

        public bool isSupported
        {
            get { return true; }
        }

        // Finds a live shader of that name among those loaded from bundles; null otherwise.
        public static Shader Find(string name)
        {
            s_shaders.RemoveAll(s => s == null);
            return s_shaders.Find(s => s.name == name);
        }

        public static void WarmupAllShaders()
        {
        }
    }

    public class Font : Object
    {
        public Material material { get; set; }
    }

    public class Mesh : Object
    {
    }

    public class AnimationClip : Object
    {
    }

    public class AudioClip : Object
    {
        public float length { get; set; }
    }
}
