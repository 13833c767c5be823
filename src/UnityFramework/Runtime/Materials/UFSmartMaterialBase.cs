using UnityEngine;

namespace UnityFramework.Runtime.Materials
{
    //counter reference for each material and manager reference counter.
    //Not thread safe
    //Be Careful: If a material is shared with multi gameobject, some hack mechanism need to be implement.
    //because the gameobject's material will be change.
    class UFSmartMaterialBase
    {
        protected Material m_mat;
        protected string m_key;
        protected uint m_refCount;

        public Material Material
        {
            get { return m_mat; }
        }

        public string Key
        {
            get { return m_key; }
        }


        public uint RefCount
        {
            get { return m_refCount; }
        }

        public void AddRef()
        {
            // Saturates at uint.MaxValue instead of wrapping round to 0.
            if (m_refCount < uint.MaxValue)
            {
                m_refCount++;
            }
        }

        public void ReleaseRef()
        {
            // An extra release stays at 0 instead of wrapping round to uint.MaxValue.
            if (m_refCount > 0)
            {
                m_refCount--;
            }
        }

        /// <summary>
        /// The base keeps no resources, so this does nothing. Subclasses free their material here.
        /// </summary>
        public virtual void Clear()
        {
            
        }

       
    }
}
