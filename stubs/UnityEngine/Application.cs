// Stand-in for Unity's Application: static paths, platform and reachability that the host sets; Quit and OpenURL are recorded.
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        WindowsPlayer = 2,
        OSXWebPlayer = 3,
        WindowsWebPlayer = 5,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork,
    }

    public static class Application
    {
        /// <summary>
        /// Unity reports all five as read-only engine values. Here they start from fixed defaults,
        /// and any code may set them.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static string dataPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "Data");
        public static string persistentDataPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "Persistent");
        public static string streamingAssetsPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "Data/StreamingAssets");
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        // Host side: set by Quit and OpenURL.
        public static bool QuitRequested { get; set; }
        public static string LastOpenedURL { get; set; }

        public static void Quit()
        {
            QuitRequested = true;
        }

        public static void OpenURL(string url)
        {
            LastOpenedURL = url;
        }
    }
}
