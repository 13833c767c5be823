/*
 * Packs a list of textures into one atlas, builds a material over it keyed by the texture names,
 * and rewrites mesh UVs to point into the atlas. The tens of each incoming U value select the
 * source texture; the constructor splits that index off and maps the rest into that texture's
 * packed rectangle. Clear destroys the atlas and the material and zeroes the inherited reference
 * count.
 */
using System.Text;
using System.Collections.Generic;
using UnityEngine;

namespace UnityFramework.Runtime.Materials
{
    internal class UFCombiedTextureMaterial : UFSmartMaterialBase
    {
        protected Texture2D m_combineTex;
        protected List<Texture> m_texList;
        protected Vector2[] m_atlasUV;

        internal static string ConvertTexturesToKey(List<Texture2D> textures)
        {
            // Names are joined in list order with no separator, so the key depends on the order as
            // well as on the names.
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < textures.Count; i++)
            {
                sb.Append(textures[i].name);
            }
            return sb.ToString();
        }

        internal UFCombiedTextureMaterial(List<Texture2D> textures, Shader shader, ref Vector2[] meshUV)
        {
            m_key = ConvertTexturesToKey(textures);
            // The 128x128 size is only a starting point. PackTextures resizes the atlas to fit, up
            // to 4096, with no padding, and the final true makes it no longer readable.
            m_combineTex = new Texture2D(128, 128);

            // 合并luntu
            Rect[] rects = m_combineTex.PackTextures(textures.ToArray(), 0, 4096, true);

            // oldUv is the caller's own array, so the U values are overwritten in place before
            // meshUV is replaced.
            Vector2[] oldUv = meshUV;
            m_atlasUV = new Vector2[oldUv.Length];
            int idx = 0;
            // 转换mesh的uv到luntu中的uv
            for (int i = 0; i < m_atlasUV.Length; i++)
            {
                // For u = 21.5, idx is 2 and u becomes 1.5. For u = 23.4, idx is 2 and u becomes
                // 3.4; that is over 2, so u becomes -6.6 and idx 3. Mathf.Lerp clamps t to 0..1,
                // so out-of-range values land on a rect edge.
                idx = (int)(oldUv[i].x / 10.0f);
                oldUv[i].x = oldUv[i].x - idx * 10.0f;
                if (oldUv[i].x > 2.0f)
                {
                    oldUv[i].x -= 10.0f;
                    idx++;
                }
                // An index past the last packed rect is clamped to the last one.
                if (idx >= rects.Length)
                {
                    idx = rects.Length - 1;
                }
                m_atlasUV[i].x = Mathf.Lerp(rects[idx].xMin, rects[idx].xMax, oldUv[i].x);
                m_atlasUV[i].y = Mathf.Lerp(rects[idx].yMin, rects[idx].yMax, oldUv[i].y);
            }

            // The caller's variable now shares the array held by AtlasUV, so a change through
            // either one shows in both.
            meshUV = m_atlasUV;

            // 创建材质
            m_mat = new Material(shader);
            m_mat.name = m_key;
            m_mat.mainTexture = m_combineTex;
        }

        internal Vector2[] AtlasUV
        {
            get
            {
                return m_atlasUV;
            }
        }

        public override void Clear()
        {
            if (m_combineTex != null)
            {
                GameObject.Destroy(m_combineTex);
                m_combineTex = null;
            }

            if (m_mat != null)
            {
                GameObject.Destroy(m_mat);
                m_mat = null;
            }

            m_texList = null;
            m_atlasUV = null;
            m_refCount = 0;
        }
    }
}
