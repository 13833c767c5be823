// Stand-in for Unity's yield instructions: what a coroutine may wait on (see Engine for how each resumes).
using System.Collections;

namespace UnityEngine
{
    // Implemented by things a coroutine waits on until KeepWaiting turns false (WWW, AsyncOperation).
    internal interface IYieldWait
    {
        bool KeepWaiting { get; }
    }

    public class YieldInstruction
    {
    }

    // Resumes once this many seconds of game time have passed.
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;

        public WaitForSeconds(float seconds)
        {
            m_seconds = seconds;
        }
    }

    // Resumes at the end of the current frame, after LateUpdate and OnGUI.
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    // A running coroutine; yielding it waits until it finishes.
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_owner;
        internal readonly IEnumerator m_routine;
        internal readonly string m_methodName;
        internal object m_wait;
        internal float m_resumeTime;
        internal int m_frame;
        internal bool m_done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            m_owner = owner;
            m_routine = routine;
            m_methodName = methodName;
        }
    }
}
