// Stand-in for DOTween's TweenSettingsExtensions (settings, callbacks, sequence building) and TweenExtensions
// (controls and queries) in DG.Tweening.
namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        // loops -1: forever. A Sequence loops its whole timeline.
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            if (t.started) return t;
            t.loops = loops < 0 ? -1 : (loops == 0 ? 1 : loops);
            t.loopType = loopType;
            return t;
        }

        // The end value becomes an offset from the start value read when the tween starts.
        public static T SetRelative<T>(this T t) where T : Tween
        {
            if (!t.started) t.relative = true;
            return t;
        }

        // true: runs on unscaled time (ignores Time.timeScale).
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            t.independent = isIndependentUpdate;
            return t;
        }

        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween
        {
            t.autoKill = autoKillOnCompletion;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onUpdate = action;
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t) => s.Append(t);

        // Runs in parallel with the item added last.
        public static Sequence Join(this Sequence s, Tween t) => s.Join(t);

        public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback) => s.Add(atPosition, null, callback);
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t)
        {
            if (t != null && t.active && t.parent == null) t.KillNow();
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (t != null && t.active) t.playing = false;
            return t;
        }

        public static T Play<T>(this T t) where T : Tween
        {
            if (t != null && t.active) t.playing = true;
            return t;
        }

        // Back to the start values and playing from the beginning.
        public static void Restart(this Tween t) => t?.DoRestart();

        public static bool IsPlaying(this Tween t) => t != null && Live(t) && t.playing && !t.complete;

        public static bool IsComplete(this Tween t) => t != null && Live(t) && t.complete;

        static bool Live(Tween t)
        {
            DOTween.Sync();
            return t.active;
        }
    }
}
