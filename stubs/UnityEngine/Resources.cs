// Stand-in for Unity's Resources: Load(path) reads <RootPath>/<path>.<ext>, the folder the host names.
// A .json file is a bundle in the JSON format of AssetBundle.cs (its main asset is returned); .png/.jpg/.tga
// give a blank Texture2D, .ttf/.otf a Font, anything else a TextAsset with the file's bytes.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        public static string RootPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "Resources");

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path, Type type)
        {
            string dir = Path.GetDirectoryName(Path.Combine(RootPath, path));
            if (!Directory.Exists(dir))
                return null;
            foreach (string file in Directory.GetFiles(dir, Path.GetFileName(path) + ".*"))
            {
                Object asset = LoadFile(file);
                if (asset != null && type.IsInstanceOfType(asset))
                    return asset;
            }
            return null;
        }

        static Object LoadFile(string file)
        {
            string name = Path.GetFileNameWithoutExtension(file);
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".json":
                    AssetBundle bundle = AssetBundle.CreateFromFile(file);
                    return bundle != null ? bundle.mainAsset : null;
                case ".png":
                case ".jpg":
                case ".tga":
                    return new Texture2D(2, 2) { name = name };
                case ".ttf":
                case ".otf":
                    return new Font { name = name };
                default:
                    return new TextAsset { name = name, bytes = File.ReadAllBytes(file) };
            }
        }
    }
}
