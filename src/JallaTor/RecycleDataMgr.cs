/*
 * Pools reusable objects in one queue per type name. AllocData<T> takes an object from the queue
 * named after T, or creates a new one, and calls RecycleInit on it either way. DeallocData calls
 * RecycleDeInit and queues the object under the name its GetName returns.
 */
using System.Collections.Generic;

namespace JallaTor
{
    public class RecycleDataMgr
    {
        Dictionary<string, Queue<JallaTor.Data.IRecycleData>> m_unUseData = new Dictionary<string, Queue<JallaTor.Data.IRecycleData>>();
        /// <summary>
        /// For example, the first AllocData&lt;Foo&gt;() finds the "Foo" queue empty and constructs
        /// a new Foo. After that object is deallocated, the next call dequeues it instead.
        /// </summary>
        public T AllocData<T>() where T : class,JallaTor.Data.IRecycleData, new()
        {
            string name = typeof(T).Name;
            var queue = GetUnUseQueue(name);
            if (queue.Count > 0)
            {
                T res = queue.Dequeue() as T;
                res.RecycleInit();
                return res;
            }
            else
            {
                T item = new T();
                item.RecycleInit();
                return item;
            }
        }
        
        /// <summary>
        /// The object is reused by AllocData&lt;T&gt; only if GetName returns the same string as
        /// typeof(T).Name.
        /// </summary>
        public void DeallocData(JallaTor.Data.IRecycleData data)
        {
            string name = data.GetName();
            data.RecycleDeInit();
            var queue = GetUnUseQueue(name);
            queue.Enqueue(data);
        }

        /// <summary>
        /// Creates and stores an empty queue the first time a name is seen, so callers never get
        /// null.
        /// </summary>
        private Queue<JallaTor.Data.IRecycleData> GetUnUseQueue(string name)
        {
            if (!m_unUseData.ContainsKey(name))
            {
                Queue<JallaTor.Data.IRecycleData> queue = new Queue<JallaTor.Data.IRecycleData>();
                m_unUseData.Add(name, queue);
                return queue;
            }
            return m_unUseData[name];
        }
    }
}
