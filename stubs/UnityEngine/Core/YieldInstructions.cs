// Stand-in for Unity's yield instructions (engine not available here): YieldInstruction, Coroutine,
// WaitForSeconds, WaitForEndOfFrame, WaitWhile, CustomYieldInstruction, AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal string m_MethodName;
        internal readonly List<IEnumerator> m_Stack = new List<IEnumerator>();   // the routine, then nested enumerators
        internal bool m_Done;
        internal object m_Wait;   // null, WaitForSeconds, WaitForEndOfFrame, Coroutine or AsyncOperation
        internal int m_ResumeFrame;
        internal float m_ResumeTime;

        internal void Stop()
        {
            m_Done = true;
            m_Stack.Clear();
            m_Owner.m_Coroutines.Remove(this);
        }

        internal void StopEnumerator(IEnumerator e)
        {
            int i = m_Stack.IndexOf(e);
            if (i == 0) Stop();
            if (i <= 0) return;
            m_Stack.RemoveRange(i, m_Stack.Count - i);
            m_Wait = null;
            m_ResumeFrame = Engine.NextFrame;
        }
    }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    // Unity runs these as nested enumerators: the coroutine waits while keepWaiting is true.
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => m_Predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }
}
