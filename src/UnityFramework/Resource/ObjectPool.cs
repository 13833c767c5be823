using System;
using System.Collections.Generic;

namespace UnityFramework.Resource
{
    /// <summary>
    /// Keeps up to capacity stored objects for reuse. New hands out a stored object or a new
    /// one, after the reset hook; Store runs the store hook and keeps the object if there is room.
    /// </summary>
    public class ObjectPool<T> where T : new()
    {
        private Stack<T> m_pool;
        private int m_capacity;
        private Action<T> m_onReset;
        private Action<T> m_onStore;

        // The fourth argument is accepted for the callers' signature and not used.
        public ObjectPool(int capacity, Action<T> onReset, Action<T> onStore, object unused)
        {
            m_capacity = capacity;
            m_onReset = onReset;
            m_onStore = onStore;
            m_pool = new Stack<T>(capacity);
        }

        public T New()
        {
            T obj = m_pool.Count > 0 ? m_pool.Pop() : new T();
            if (m_onReset != null)
                m_onReset(obj);
            return obj;
        }

        public void Store(T obj)
        {
            if (m_onStore != null)
                m_onStore(obj);
            if (m_pool.Count < m_capacity)
                m_pool.Push(obj);
        }
    }
}
