// Stand-in for DOTween's core types (DG.Tweening, DG.Tweening.Core, DG.Tweening.Plugins.Options): Tween, Tweener,
// TweenerCore, Sequence and the callbacks. Tweens are advanced by DOTween's ticker (see DOTween.cs).
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);

    public abstract class Tween
    {
        public TweenCallback onComplete, onUpdate;
        public object target;
        internal float duration, elapsed;
        internal int loops = 1, version, createdFrame;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal bool autoKill = true, independent, relative, active = true, playing = true, started, complete;
        internal Sequence parent;

        // Play time of all loops.
        internal float PlayTime => loops < 0 ? float.PositiveInfinity : duration * loops;
        // DOTween's safe mode: a tween whose target object was destroyed stops silently.
        internal bool TargetGone => target is UnityEngine.Object o && o == null;

        internal abstract void Startup();
        // Shows the state at elapsed play time e, coming from elapsed time prev.
        internal abstract void Render(float prev, float e, bool callbacks);
        // Shows the start state (time 0) without callbacks.
        internal abstract void Rewind();

        internal int LoopIndex(float e)
        {
            if (duration <= 0f) return 0;
            int l = (int)(e / duration);
            return loops > 0 && l >= loops ? loops - 1 : l;
        }

        // Time inside the current loop, in timeline direction (odd Yoyo loops run backwards).
        internal float LoopTime(float e)
        {
            if (duration <= 0f) return 0f;
            int l = LoopIndex(e);
            float pos = Math.Min(e - l * duration, duration);
            return loopType == LoopType.Yoyo && l % 2 == 1 ? duration - pos : pos;
        }

        // One frame of a top-level tween.
        internal void Tick(float dt)
        {
            if (playing && !complete) MoveTo(elapsed + dt, true);
        }

        // Time t (>= 0) on a parent sequence's clock, relative to where this tween was placed.
        internal void GotoLocal(float t, bool callbacks)
        {
            float e = Math.Min(t, PlayTime);
            if (!started || e != elapsed) MoveTo(e, callbacks);
        }

        internal void MoveTo(float e, bool callbacks)
        {
            if (TargetGone)
            {
                if (parent == null) KillNow();
                return;
            }
            if (!started)
            {
                started = true;
                Startup();
            }
            if (e > PlayTime) e = PlayTime;
            float prev = elapsed;
            int ver = version;
            bool was = complete;
            elapsed = e;
            complete = e >= PlayTime;
            Render(prev, e, callbacks);
            if (!callbacks) return;
            // A callback may kill the tween or rewind it (Restart, ChangeEndValue): then this step is over.
            if (Same(ver)) onUpdate?.Invoke();
            if (!Same(ver) || !complete || was) return;
            onComplete?.Invoke();
            if (Same(ver) && autoKill && parent == null) KillNow();
        }

        bool Same(int ver) => active && ver == version;

        internal virtual void KillNow()
        {
            active = false;
            playing = false;
        }

        internal void DoRestart()
        {
            if (!active || parent != null) return;
            if (started) Rewind();
            elapsed = 0f;
            version++;
            complete = false;
            playing = true;
        }
    }

    public abstract class Tweener : Tween
    {
        // Sets a new end value and rewinds the tween without pausing it; snapStartValue re-reads the start.
        public abstract Tweener ChangeEndValue(object newEndValue, float newDuration, bool snapStartValue);
        public Tweener ChangeEndValue(object newEndValue, bool snapStartValue) => ChangeEndValue(newEndValue, -1, snapStartValue);
    }

    // A timeline of nested tweens and callbacks; it drives them itself (they are not updated on their own).
    public sealed class Sequence : Tween
    {
        readonly List<(float at, Tween tween, TweenCallback callback)> _items = new List<(float, Tween, TweenCallback)>();
        float _lastStart;

        internal Sequence()
        {
            ease = Ease.Linear;
            DOTween.Track(this);
        }

        internal Sequence Add(float at, Tween tween, TweenCallback callback)
        {
            if (tween != null) tween.parent = this;
            _items.Add((at, tween, callback));
            _lastStart = at;
            duration = Math.Max(duration, at + (tween?.PlayTime ?? 0f));
            return this;
        }

        internal Sequence Append(Tween t) => Add(duration, t, null);
        internal Sequence Join(Tween t) => Add(_lastStart, t, null);

        internal override void Startup() { }

        float SeqTime(float e) => duration <= 0f ? 0f : EaseMath.Evaluate(ease, LoopTime(e) / duration) * duration;

        internal override void Render(float prev, float e, bool callbacks)
        {
            bool yoyo = loopType == LoopType.Yoyo;
            float a = SeqTime(prev);
            // Each loop boundary crossed: finish that loop, then turn round (Yoyo) or rewind to the start.
            for (int l = LoopIndex(prev), to = LoopIndex(e); l < to && active; l++)
            {
                float end = yoyo && l % 2 == 1 ? 0f : duration;
                Span(a, end, callbacks);
                a = yoyo ? end : 0f;
                if (!yoyo) Span(end, 0f, false);
            }
            if (active) Span(a, SeqTime(e), callbacks);
        }

        internal override void Rewind() => Span(SeqTime(elapsed), 0f, false);

        // Moves the timeline from a to b: forwards in order, backwards in reverse order.
        void Span(float a, float b, bool callbacks)
        {
            if (b >= a)
            {
                for (int i = 0; i < _items.Count && active; i++)
                {
                    var (at, tween, callback) = _items[i];
                    if (tween == null)
                    {
                        if (callbacks && (a < at || (a == 0f && at == 0f)) && at <= b) callback?.Invoke();
                    }
                    else if (b >= at && a <= at + tween.PlayTime) tween.GotoLocal(b - at, callbacks);
                }
            }
            else
            {
                for (int i = _items.Count - 1; i >= 0 && active; i--)
                {
                    var (at, tween, _) = _items[i];
                    if (tween != null && tween.started && a >= at) tween.GotoLocal(Math.Max(0f, b - at), callbacks);
                }
            }
        }

        internal override void KillNow()
        {
            base.KillNow();
            foreach (var item in _items) item.tween?.KillNow();
        }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    // A tween of one value: T1 is the target's value type, T2 the type the tween interpolates.
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener
    {
        public T2 startValue, endValue;
        readonly Func<T2> _read;
        readonly Action<T2> _write;
        readonly Func<T2, T2, float, T2> _lerp;
        readonly Func<T2, T2, T2> _add;

        internal TweenerCore(object target, float duration, T2 endValue, Func<T2> read, Action<T2> write,
            Func<T2, T2, float, T2> lerp, Func<T2, T2, T2> add)
        {
            this.target = target;
            this.duration = duration;
            this.endValue = endValue;
            _read = read;
            _write = write;
            _lerp = lerp;
            _add = add;
            DOTween.Track(this);
        }

        internal override void Startup()
        {
            startValue = _read();
            if (relative) endValue = _add(startValue, endValue);
        }

        internal override void Render(float prev, float e, bool callbacks) => Set(duration <= 0f ? 1f : LoopTime(e) / duration);

        internal override void Rewind() => Set(0f);

        void Set(float t)
        {
            if (!TargetGone) _write(_lerp(startValue, endValue, EaseMath.Evaluate(ease, t)));
        }

        public override Tweener ChangeEndValue(object newEndValue, float newDuration, bool snapStartValue)
        {
            if (!active) return this;
            if (!started)
            {
                started = true;
                Startup();
            }
            endValue = (T2)newEndValue;
            if (newDuration > 0f) duration = newDuration;
            if (snapStartValue) startValue = _read();
            elapsed = 0f;
            version++;
            complete = false;
            Set(0f);
            return this;
        }
    }
}

namespace DG.Tweening.Plugins.Options
{
    public struct FloatOptions { }
    public struct VectorOptions { }
    public struct ColorOptions { }
    public struct QuaternionOptions { }
}
