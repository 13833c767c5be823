/*
 * Builds a material that shows one texture with a given shader and holds a reference on the
 * texture's pooled resource object while the material exists. The constructor adds the reference
 * and Clear releases it, so the pool's clearing, which only takes objects with RefCount 0, keeps
 * the texture loaded in between.
 */
using UnityEngine;
using UnityFramework.Resource;

namespace UnityFramework.Runtime.Materials {
    /// <summary>
    /// 单通道无Alpha通道的贴图材质处理
    /// </summary>
    internal class UFSingleTextureMaterial : UFSmartMaterialBase
    {
        public UFSingleTextureMaterial(Texture tex,Shader shader,string uniqueID) : base()
        {
            if (tex == null)
            {
                Debug.LogError("UFSingleTextureMaterial tex is null!");
                return;
            }
            if (shader == null)
            {
                Debug.LogError("UFSingleTextureMaterial shader is null!");
                return;
            }
            // The texture must be a valid pooled asset; otherwise construction stops with no
            // material and no reference taken.
            UFResourceObject resObj = UFResource.UFResObjPool.GetValidResourceObject(tex.GetInstanceID());
            if(resObj == null)
            {
                Debug.LogError("The texture is not in the ResourcePool!");
                return;
            }
            resObj.AddRef();
            // Example: texture wall, shader Unlit and ID 7 give the key wallUnlit7.
            m_key = tex.name + shader.name + uniqueID;
            m_mat = new Material(shader);
            m_mat.mainTexture = tex;
            m_mat.name = m_key;
            m_refCount = 1;
        }
        public override void Clear()
        {
            base.Clear();
            if (m_mat != null)
            {
                Texture tex = m_mat.mainTexture;
                if(tex != null)
                {
                    UFResourceObject resObj = UFResource.UFResObjPool.GetValidResourceObject(tex.GetInstanceID());
                    if (resObj == null)
                    {
                        Debug.LogError("The texture is not in the ResourcePool!");
                        return;
                    }
                    resObj.ReleaseRef();
                }
                GameObject.Destroy(m_mat);
                m_mat = null;
            }
            m_refCount = 0;
        }
    }
}
