/*
 * Turns a loaded AssetBundle into the object a resource needs and hands the result to
 * UFDeCompressMgr. Init binds the task to a resource object, root script, bundle and manager and
 * stamps the decompress start time. StartDecompress then picks a path: the bundle's main asset,
 * one named asset loaded by a coroutine, or the whole bundle after LoadAll. Completed paths end in
 * OnDecompressed, which may log memory use and then notifies the manager. DeInit unloads the
 * bundle and drops the references.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityFramework.Resource;

namespace UnityFramework.Resource
{
    //This class for not raw type resource, need to decompressed for engion using.
    internal class UFDeCompressTask : UFResourceTask
    {
        /// <summary>
        /// May be null; in that case each load path reports a null asset.
        /// </summary>
        private AssetBundle m_assetBundle;
        private UFDeCompressMgr m_mgr;

        private bool m_bAsyncDeCompress;

        public UFDeCompressTask()
        {
        }

        /// <summary>
        /// Must run before StartDecompress, which reads the fields set here. A null bundle is only
        /// logged; the task goes on and later reports a null asset.
        /// </summary>
        internal void Init(UFResourceObject resObj, UFResRootScript script, AssetBundle assetBundle, UFDeCompressMgr mgr)
        {
            base.Init(resObj, script);
            m_assetBundle = assetBundle;
            m_mgr = mgr;
            m_resObj.SetStartDeCompressTimeStamp();
            if (m_assetBundle == null)
            {
                Debug.LogError("Error UFDeCompressTask, m_resObj.Key:" + m_resObj.ResName);
            }
        }



        internal void Reset()
        {
            m_bAsyncDeCompress = false;
        }

        internal void Store()
        {
            
        }

        /// <summary>
        /// Status becomes Decompressing before any work because the synchronous paths call the
        /// manager within this call. LoadOne with an empty DecompressName reads mainAsset. LoadOne
        /// with a name starts LoadAsync and returns before the asset exists. Any other type calls
        /// LoadAll and hands over the bundle itself.
        /// </summary>
        internal void StartDecompress(UFDeCompressMgr.DeCompressType dType)
        {
            m_resObj.Status = Status.Decompressing;
            if (dType == UFDeCompressMgr.DeCompressType.LoadOne)
            {
                if (string.IsNullOrEmpty(m_resObj.DecompressName))
                {
                    try
                    {
                        if (m_assetBundle != null)
                        {
                            Object obj = m_assetBundle.mainAsset;
                            OnDecompressed(obj);
                        }
                        else
                        {
                            OnDecompressed(null);
                        }
                    }
                    catch (System.Exception e)
                    {
                        // If mainAsset or the callback throws, the error is logged and the manager
                        // gets no result from this task.
                        Debug.LogError("Get exceptions when StartDecompress, m_resObj.Key:" + m_resObj.ResName + "  exception:" + e.ToString());
                    }
                }
                else
                {
                    if (m_assetBundle != null)
                    {
                        m_bAsyncDeCompress = true;
                        // Runs on the root MonoBehaviour, so the result arrives in a later frame.
                        m_script.StartCoroutine(LoadAsync());
                    }
                    else
                    {
                        OnDecompressed(null);
                    }
                }
            }
            else
            {
                if (m_assetBundle != null)
                {
                    m_assetBundle.LoadAll();

                    OnDecompressed(m_assetBundle);
                }
                else
                {
                    OnDecompressed(null);
                }
            }
        }

        /// <summary>
        /// Picks the Unity type for LoadAsync from the loader type, so only an asset of that kind
        /// named DecompressName is found. After the request finishes, request.asset goes to
        /// OnDecompressed.
        /// </summary>
        private IEnumerator LoadAsync()
        {
            AssetBundleRequest request = null;
            if (m_resObj.UFLoaderObjectType == UFResourceObjectType.Texture)
            {
                request = m_assetBundle.LoadAsync(m_resObj.DecompressName, typeof(Texture));
            }
            else if (m_resObj.UFLoaderObjectType == UFResourceObjectType.Animation)
            {
                request = m_assetBundle.LoadAsync(m_resObj.DecompressName, typeof(AnimationClip));
            }
            else if (m_resObj.UFLoaderObjectType == UFResourceObjectType.Audio)
            {
                request = m_assetBundle.LoadAsync(m_resObj.DecompressName, typeof(AudioClip));
            }
            else if (m_resObj.UFLoaderObjectType == UFResourceObjectType.GameObject)
            {
                request = m_assetBundle.LoadAsync(m_resObj.DecompressName, typeof(GameObject));
            }
            else if (m_resObj.UFLoaderObjectType == UFResourceObjectType.Mesh)
            {
                request = m_assetBundle.LoadAsync(m_resObj.DecompressName, typeof(Mesh));
            }
            else
            {
                Debug.LogError("The resource with type:" + m_resObj.UFLoaderObjectType.ToString() + " does not need to be decompress!!");
            }
            yield return request;

            OnDecompressed(request.asset);
        }



        /// <summary>
        /// For resources whose loader type is not AssetBundle, the load manager clears the task by
        /// ResName and the bundle is unloaded with Unload(false). That frees the bundle but keeps
        /// assets already loaded from it. AssetBundle-type resources keep their bundle.
        /// </summary>
        internal override void DeInit()
        {
            if (this.m_resObj.UFLoaderObjectType != UFResourceObjectType.AssetBundle)
            {
                UFResource.UFLoadMgr.OnClearTask(m_resObj.ResName);
                if (m_assetBundle != null)
                {
                    m_assetBundle.Unload(false);
                }
                this.m_assetBundle = null;
            }
            this.m_mgr = null;
            this.m_resObj = null;
            this.m_script = null;

            base.DeInit();
        }

        internal bool IsAsync
        {
            get { return m_bAsyncDeCompress; }
        }

        /// <summary>
        /// With debug logging on and a non-null asset, the log shows Profiler.GetRuntimeMemorySize,
        /// except for GameObjects, which are logged as 0 bytes. The manager is notified either way,
        /// null included.
        /// </summary>
        private void OnDecompressed(Object asset)
        {
            int fileSize = 0;
            if ( UFResource.UFResourceConfig.IsDebugLog && asset != null)
            {
                if (!(asset is GameObject))
                {
                    fileSize = Profiler.GetRuntimeMemorySize(asset);
                }

                Debug.Log("Asset object url:" + asset.name + "type:" + this.m_resObj.UFLoaderObjectType.ToString() + " using: " + fileSize + "Bytes");
            }
            m_mgr.OnDecompressed(this, asset);
        }

        /// <summary>
        /// Sums Profiler.GetRuntimeMemorySize over the distinct materials and main textures of the
        /// object's renderers, keyed by instance ID so shared ones count once. For example, two
        /// child renderers sharing material M with texture T add M and T once each. Unsupported
        /// shaders are logged.
        /// </summary>
        private int GetRuntimeMemorySize(GameObject asset)
        {
            Dictionary<int, Object> dic = new Dictionary<int, Object>();
            Renderer renderer = asset.GetComponent<Renderer>();
            if (renderer != null)
            {
                foreach (Material item in renderer.sharedMaterials)
                {
                    if (!dic.ContainsKey(item.GetInstanceID()))
                    {
                        if (item.shader != null)
                        {
                            if (!item.shader.isSupported)
                            {
                                Debug.LogError("Shader " + item.shader.name + " is not supported!");
                            }
                        }

                        dic.Add(item.GetInstanceID(), item);
                    }
                    if (!dic.ContainsKey(item.mainTexture.GetInstanceID()))
                    {
                        dic.Add(item.mainTexture.GetInstanceID(), item.mainTexture);
                    }
                }
            }

            // This list includes the root's own renderer, so the ContainsKey checks stop its
            // materials from counting twice.
            Renderer[] cRenderers = asset.GetComponentsInChildren<Renderer>();

            foreach (Renderer item in cRenderers)
            {
                foreach (Material mat in item.sharedMaterials)
                {
                    if (!dic.ContainsKey(mat.GetInstanceID()))
                    {
                        if (!mat.shader.isSupported)
                        {
                            Debug.LogError("Shader " + mat.shader.name + " is not supported!");
                        }
                        dic.Add(mat.GetInstanceID(), mat);
                    }
                    if (!dic.ContainsKey(mat.mainTexture.GetInstanceID()))
                    {
                        dic.Add(mat.mainTexture.GetInstanceID(), mat.mainTexture);
                    }
                }
            }

            int size = 0;

            foreach (Object obj in dic.Values)
            {
                size += Profiler.GetRuntimeMemorySize(obj);
            }

            return size;
        }
    }
}
