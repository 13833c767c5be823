/*
 * Keeps a name-keyed cache of shaders. Awake fills it from the shaders assigned in the array, and
 * GetShader answers from it, falling back to Shader.Find and caching any shader that search
 * returns.
 */
using System.Collections.Generic;

namespace JallaTor
{
    public class GraphicsResMgr : UnityEngine.MonoBehaviour
    {
        public UnityEngine.Shader[] shaders = null;

        Dictionary<string, UnityEngine.Shader> m_shaderDic = new Dictionary<string, UnityEngine.Shader>();

        void Awake()
        {
            foreach (UnityEngine.Shader shader in shaders)
            {
                if (shader != null)
                {
                    // Null entries are skipped. When two assigned shaders share a name, the first
                    // one in the array is kept.
                    if (!m_shaderDic.ContainsKey(shader.name))
                    {
                        m_shaderDic.Add(shader.name, shader);
                    }
                }
            }
        }

        public UnityEngine.Shader GetShader(string name)
        {
            if (m_shaderDic.ContainsKey(name))
                return m_shaderDic[name];
            else
            {
                UnityEngine.Shader shader = UnityEngine.Shader.Find(name);
                // A failed lookup is not cached, so an unknown name runs Shader.Find again on
                // every call.
                if (shader != null)
                {
                    m_shaderDic.Add(name, shader);
                }

                return shader;
            }
        }
    }
}
