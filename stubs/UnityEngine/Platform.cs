// Stand-in for Unity's Screen, Input, PlayerPrefs and Profiler: values the host sets, prefs kept in memory.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// PlayerPrefs holds strings in memory only, unlike Unity, which keeps them on disk, and
    /// Profiler always reports 0.
    /// </summary>
    public static class Screen
    {
        public static int width { get; set; } = 1136;
        public static int height { get; set; } = 640;
        public static int sleepTimeout { get; set; }
    }

    public static class Input
    {
        public static Vector3 mousePosition { get; set; }
    }

    public static class PlayerPrefs
    {
        static readonly Dictionary<string, string> s_strings = new Dictionary<string, string>();

        public static string GetString(string key, string defaultValue)
        {
            lock (s_strings)
            {
                string value;
                return s_strings.TryGetValue(key, out value) ? value : defaultValue;
            }
        }

        public static void SetString(string key, string value)
        {
            lock (s_strings)
            {
                s_strings[key] = value;
            }
        }
    }

    public static class Profiler
    {
        public static int GetRuntimeMemorySize(Object o)
        {
            return 0;
        }
    }
}
