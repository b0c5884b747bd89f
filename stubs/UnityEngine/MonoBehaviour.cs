// Stand-in for UnityEngine.MonoBehaviour, Coroutine, YieldInstruction, WaitForSeconds and WaitForSecondsRealtime
// (Unity engine). A coroutine runs to its first yield at once, then resumes after Update each frame when its wait is
// over: null (next frame), WaitForSeconds (scaled time), WaitForSecondsRealtime (unscaled), a Coroutine (when it ends),
// or a nested IEnumerator (run in place). Coroutines stop when their GameObject is deactivated or destroyed.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        List<Coroutine> _routines;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new ArgumentNullException(nameof(routine));
            }
            if (destroyed || !_gameObject.registered || !_gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            (_routines ??= new List<Coroutine>()).Add(co);
            EngineHost.coroutines.Add(co);
            co.Advance();
            return co;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.owner == this)
            {
                routine.Stop();
            }
        }

        public void StopCoroutine(IEnumerator routine)
        {
            _routines?.Find(c => c.root == routine)?.Stop();
        }

        public void StopAllCoroutines()
        {
            if (_routines != null)
            {
                foreach (var c in _routines.ToArray())
                {
                    c.Stop();
                }
            }
        }

        internal void Forget(Coroutine c) => _routines.Remove(c);
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class WaitForSecondsRealtime : YieldInstruction
    {
        public float waitTime { get; set; }

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        readonly Stack<IEnumerator> _stack = new();
        internal bool done;
        int _frame;          // resume no earlier than this frame
        double _until;       // and not before this time
        bool _realtime;
        Coroutine _waitFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            root = routine;
            _stack.Push(routine);
        }

        internal bool Ready =>
            Time.frameCount >= _frame
            && (_waitFor == null || _waitFor.done)
            && (_realtime ? Time.unscaledTimeAsDouble : Time.timeAsDouble) >= _until - 1e-6;

        internal void Stop()
        {
            if (!done)
            {
                done = true;
                owner.Forget(this);
            }
        }

        internal void Advance()
        {
            while (!done)
            {
                var top = _stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    EngineHost.Report(e);
                    Stop();
                    return;
                }
                if (done)
                {
                    return;
                }
                if (!more)
                {
                    _stack.Pop();
                    if (_stack.Count == 0)
                    {
                        Stop();
                    }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested)
                {
                    _stack.Push(nested);
                    continue;
                }
                _frame = Time.frameCount + 1;
                _waitFor = y as Coroutine;
                _realtime = y is WaitForSecondsRealtime;
                _until = y switch
                {
                    WaitForSeconds w => Time.timeAsDouble + w.seconds,
                    WaitForSecondsRealtime r => Time.unscaledTimeAsDouble + r.waitTime,
                    _ => 0
                };
                return;
            }
        }
    }
}
