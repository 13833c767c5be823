/*
 * Declares the callback signatures used by loads, the bits of the stream setting, the states a
 * resource object moves through, and the resource kinds whose integer values key UFResObjPool's
 * per-type dictionaries.
 */
using UnityEngine;

namespace UnityFramework.Resource
{
    public delegate void OnDownloadResCallback(byte[] bytes);
    public delegate void OnDownloadingResCallback(float percent);
    public delegate void OnFailedCallback();
    public delegate void OnLoadAssetBundleCallback();
    public delegate void OnLoadDllCallback(byte[] bytes);
    public delegate void OnReqAnimationCallback(AnimationClip clip);
    public delegate void OnReqAudioCallback(AudioClip audioClip);
    public delegate void OnReqGameObjectCallback(GameObject obj);
    public delegate void OnReqMeshCallback(Mesh mesh);
    public delegate void OnReqObjectCallback(UnityEngine.Object obj);
    public delegate void OnReqSceneCallback(string sceneName);
    public delegate void OnReqTextCallback(string text);
    public delegate void OnReqTextureCallback(Texture tex);

    /// <summary>
    /// 资源流类型
    /// </summary>
    public enum ResourceStreamType
    {
        Default = 0,
        UnCompressed = 2,
        Encrypted = 4,
    }

    /// <summary>
    /// 资源对象状态
    /// </summary>
    internal enum Status
    {
        /// <summary>
        /// States run from InLoadingQueue, set by UFLoadMgr.LoadResource, through Loading to Valid;
        /// Invalid is also set when a load yields no asset.
        /// </summary>
        Invalid = 0,
        InLoadingQueue = 1,
        Loading = 2,
        Decompressing = 3,
        Valid = 4,
    }

    /// <summary>
    /// 资源对象类型
    /// </summary>
    internal enum UFResourceObjectType
    {
        Text = 0,
        TextBytes = 1,
        Scene = 2,
        GameObject = 3,
        Texture = 4,
        Audio = 5,
        Animation = 6,
        Mesh = 7,
        Download = 8,
        Object = 9,
        AssetBundle = 10,
        Dll = 11,
    }
}
