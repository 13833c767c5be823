/*
 * Pool entry wrapping one instantiated copy, together with the instance ID of the source it came
 * from, its status, its last-use time and a flag that keeps it through pool sweeps.
 * UFGameObjectPool sets the status and timestamp, and Reset returns every field to its default.
 */
using UnityEngine;

namespace UnityFramework.Runtime
{
    internal class UFPoolObject
    {
        public enum Status
        {
            InValid,
            Used,
            Unuse,
        }
        protected Status m_status;
        protected Object m_object;
        protected int m_copyInstanceId;
        protected float m_lastUseTimeStamp;


        protected bool m_dontDestroyWhenClearPool;

        public UFPoolObject()
        {
        }

        /// <summary>
        /// Leaves the status unchanged; the caller sets it to Used.
        /// </summary>
        public void Init(int copyInstance, Object obj)
        {
            m_copyInstanceId = copyInstance;

            m_object = obj;
            m_lastUseTimeStamp = Time.time;
        }

        /// <summary>
        /// Also clears DontDestroyWhenClearPool, so a reused entry starts unflagged.
        /// </summary>
        internal void Reset()
        {
            m_status = Status.InValid;
            m_object = null;
            m_copyInstanceId = 0;
            m_lastUseTimeStamp = 0;
            m_dontDestroyWhenClearPool = false;
        }

        internal void Store()
        {
            
        }

        /// <summary>
        /// The Unity null check skips an object already destroyed elsewhere; the status becomes
        /// InValid either way.
        /// </summary>
        public void Destroy()
        {
            if (m_object)
            {
                UFRuntime.Destroy(m_object);
                m_object = null;
            }
            m_status = Status.InValid;
        }

        public Status UseStatus
        {
            get{ return m_status; }
            set{ m_status = value; }
        }

        public Object PObject
        {
            get{ return m_object; }
        }

        public int CopyInstanceID
        {
            get { return m_copyInstanceId; }
        }

        public float LastUseTimeStamp
        {
            get { return m_lastUseTimeStamp; }
            set { m_lastUseTimeStamp = value; }
        }

        public bool DontDestroyWhenClearPool
        {
            get { return m_dontDestroyWhenClearPool; }
            set { m_dontDestroyWhenClearPool = value; }
        }
    }
}
