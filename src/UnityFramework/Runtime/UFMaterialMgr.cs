/*
 * Shares materials among callers by caching reference-counted smart materials under a string key.
 * GetMaterial returns the cached material for a known key and adds a reference, or builds a
 * single-texture or combined-texture material and caches it. ReleaseSmartMaterial drops a
 * reference and clears and forgets the material at zero. Clear clears every cached material at
 * once.
 */
using System.Collections.Generic;
using UnityFramework.Runtime.Materials;
using UnityEngine;

namespace UnityFramework.Runtime
{
    /// <summary>
    /// Manage material in scene, combine resource and material smart manage capbility, avoid redundant materials and Textures in scene.
    /// Can be multi UFMaterialMgr, manage certain part's material resource.
    /// </summary>
    class UFMaterialMgr
    {

        private Dictionary<string, UFSmartMaterialBase> m_matDic = new Dictionary<string, UFSmartMaterialBase>();

        private List<string> m_helpRemoveList = new List<string>();

        public UFMaterialMgr()
        {
        }

        internal Material GetMaterial(Texture texture, Shader shader, string uniqueID)
        {
            if (shader == null || texture == null)
            {
                return null;
            }

            // Example: texture "grass", shader "Diffuse" and an empty uniqueID give the key
            // "grassDiffuse".
            string matKey = texture.name + shader.name + uniqueID;
            if (m_matDic.ContainsKey(matKey))
            {
                UFSmartMaterialBase tm = m_matDic[matKey];

                tm.AddRef();

                if (tm.Material)
                {
                    return tm.Material;
                }
                else
                {
                    return tm.Material;
                }
            }
            else
            {
                UFSingleTextureMaterial tempMat = new UFSingleTextureMaterial(texture, shader, uniqueID);
                m_matDic.Add(matKey, tempMat);
               
                return tempMat.Material;
            }
        }

        internal Material GetMaterial(Texture texture, Shader shader)
        {
            return GetMaterial(texture, shader, string.Empty);
        }

        /// <summary>
        /// The key comes from the whole texture list. On a hit, meshUV is replaced with the cached
        /// atlas UVs, since the shared atlas decides where each texture lies.
        /// </summary>
        internal Material GetMaterial(List<Texture2D> textures, Shader shader, ref Vector2[] meshUV)
        {
            //Combined Texture
            string matKey = UFCombiedTextureMaterial.ConvertTexturesToKey(textures);

            if (m_matDic.ContainsKey(matKey))
            {
                //set mesh's uv, must,because texture is a collection!!
                UFCombiedTextureMaterial ucm = m_matDic[matKey] as UFCombiedTextureMaterial;
                meshUV = ucm.AtlasUV;

                ucm.AddRef();

                return ucm.Material;
            }
            else
            {
                UFCombiedTextureMaterial tempMat = new UFCombiedTextureMaterial(textures, shader, ref meshUV);
                m_matDic.Add(matKey, tempMat);
                tempMat.AddRef();
                return tempMat.Material;
            }
        }

        /// <summary>
        /// ReleaseRef never goes below 0. When the count reaches 0 the material is cleared and its
        /// key removed, so the next GetMaterial builds a new one. Unknown keys are ignored.
        /// </summary>
        public void ReleaseSmartMaterial(string key)
        {
            if (m_matDic.ContainsKey(key))
            {
                UFSmartMaterialBase tm = m_matDic[key];
                tm.ReleaseRef();
                if (tm.RefCount == 0)
                {
                    tm.Clear();
                    m_matDic.Remove(key);
                }

            }
        }

        /// <summary>
        /// Clears every material regardless of its count and empties the cache.
        /// </summary>
        public void Clear()
        {
            foreach (UFSmartMaterialBase item in m_matDic.Values)
            {
                item.Clear();
            }
            m_matDic.Clear();
        }
    }
}
