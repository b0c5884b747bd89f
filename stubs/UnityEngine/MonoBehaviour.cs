// Stand-in for UnityEngine.MonoBehaviour, Coroutine, WaitForSeconds and WaitForSecondsRealtime (Unity engine).
// A coroutine runs to its first yield at once, then resumes after Update each frame when its wait is over: null (next
// frame), WaitForSeconds (scaled time) or WaitForSecondsRealtime (unscaled). Coroutines stop when their GameObject is
// deactivated or destroyed.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        readonly List<Coroutine> _routines = new();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (destroyed || !_gameObject.registered || !_gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            _routines.Add(co);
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

        public void StopAllCoroutines()
        {
            foreach (var c in _routines.ToArray())
            {
                c.Stop();
            }
        }

        internal void Forget(Coroutine c) => _routines.Remove(c);
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForSecondsRealtime
    {
        internal readonly float seconds;

        public WaitForSecondsRealtime(float time)
        {
            seconds = time;
        }
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        readonly IEnumerator _routine;
        internal bool done;
        int _frame;          // resume no earlier than this frame
        double _until;       // and not before this time
        bool _realtime;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            _routine = routine;
        }

        internal bool Ready =>
            Time.frameCount >= _frame && (_realtime ? Time.unscaledTimeAsDouble : Time.timeAsDouble) >= _until - 1e-6;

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
            try
            {
                if (!_routine.MoveNext())
                {
                    Stop();
                }
            }
            catch (Exception e)
            {
                EngineHost.Report(e);
                Stop();
            }
            if (done)
            {
                return;
            }
            var y = _routine.Current;
            _frame = Time.frameCount + 1;
            _realtime = y is WaitForSecondsRealtime;
            // Any other yielded value, such as a nested Coroutine, an IEnumerator or a WaitUntil,
            // resumes next frame here, whereas Unity waits for the nested routine or the
            // condition.
            _until = y switch
            {
                WaitForSeconds w => Time.timeAsDouble + w.seconds,
                WaitForSecondsRealtime r => Time.unscaledTimeAsDouble + r.seconds,
                _ => 0
            };
        }
    }
}
