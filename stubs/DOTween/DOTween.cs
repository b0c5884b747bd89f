// Stand-in for DOTween's static entry points (DG.Tweening.DOTween, DOVirtual): creating tweens and sequences, and
// the per-frame update of every running tween, which EngineHost runs after Update and coroutines.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        static readonly List<Tween> Tweens = new List<Tween>();
        static readonly Action Ticker = Update;

        // Every new tween is tracked; it gets its first update on the frame after its creation, so setup
        // calls chained after creation (SetEase, SetRelative, SetDelay...) apply before it reads its start value.
        internal static void Track(Tween t)
        {
            Sync();
            t.createdFrame = Time.frameCount;
            Tweens.Add(t);
        }

        // Registers the update with the engine; if the engine was reset since, the old world's tweens die with it.
        internal static void Sync()
        {
            if (EngineHost.Tickers.Contains(Ticker)) return;
            foreach (var t in Tweens) t.KillNow();
            Tweens.Clear();
            EngineHost.Tickers.Add(Ticker);
        }

        static void Update()
        {
            foreach (var t in Tweens.ToArray())
            {
                if (!t.active || t.parent != null || t.createdFrame >= Time.frameCount) continue;
                try
                {
                    t.Tick(t.independent ? Time.unscaledDeltaTime : Time.deltaTime);
                }
                catch (Exception e)
                {
                    // Safe mode: an error in a getter, setter or callback is reported and the tween dropped.
                    EngineHost.Report(e);
                    t.KillNow();
                }
            }
            Tweens.RemoveAll(t => !t.active || t.parent != null);
        }

        public static Sequence Sequence() => new Sequence();

        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => Make.Float(null, () => getter(), v => setter(v), endValue, duration);

        public static TweenerCore<Vector3, Vector3, VectorOptions> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
            => Make.V3(null, () => getter(), v => setter(v), endValue, duration);

        public static TweenerCore<Color, Color, ColorOptions> To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
            => Make.Col(null, () => getter(), v => setter(v), endValue, duration);
    }

    public static class DOVirtual
    {
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
            => new Sequence { duration = delay, onComplete = callback, independent = ignoreTimeScale };

        public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
            => Make.Float(null, () => from, v => onVirtualUpdate(v), to, duration);
    }

    // Builders of value tweens for the types the game tweens.
    internal static class Make
    {
        public static TweenerCore<float, float, FloatOptions> Float(object target, Func<float> read, Action<float> write, float end, float duration)
            => new TweenerCore<float, float, FloatOptions>(target, duration, end, read, write, (a, b, t) => a + (b - a) * t, (a, b) => a + b);

        public static TweenerCore<Vector2, Vector2, VectorOptions> V2(object target, Func<Vector2> read, Action<Vector2> write, Vector2 end, float duration)
            => new TweenerCore<Vector2, Vector2, VectorOptions>(target, duration, end, read, write, Vector2.LerpUnclamped, (a, b) => a + b);

        public static TweenerCore<Vector3, Vector3, VectorOptions> V3(object target, Func<Vector3> read, Action<Vector3> write, Vector3 end, float duration)
            => new TweenerCore<Vector3, Vector3, VectorOptions>(target, duration, end, read, write, Vector3.LerpUnclamped, (a, b) => a + b);

        public static TweenerCore<Color, Color, ColorOptions> Col(object target, Func<Color> read, Action<Color> write, Color end, float duration)
            => new TweenerCore<Color, Color, ColorOptions>(target, duration, end, read, write, Color.LerpUnclamped, (a, b) => a + b);

        // Tweens only the alpha of a colour; the rest of the colour is left as the target has it each frame.
        public static TweenerCore<Color, Color, ColorOptions> Alpha(object target, Func<Color> read, Action<Color> write, float end, float duration)
            => Col(target, read, c =>
            {
                var cur = read();
                cur.a = c.a;
                write(cur);
            }, new Color(0f, 0f, 0f, end), duration);
    }
}
