// Stand-in for the Spine runtime's Spine.AnimationState, TrackEntry, Animation, Event, EventData and Skeleton
// (Esoteric Software spine-csharp): animation tracks that play each animation for its duration, fire its events
// and Complete (every loop when looping), queue, clear and empty. No bones: Skeleton keeps only alpha and X scale.
using System;
using System.Collections.Generic;

namespace Spine
{
    public class Skeleton
    {
        public float A { get; set; } = 1;
        public float ScaleX { get; set; } = 1;
    }

    public class EventData
    {
        public EventData(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class Event
    {
        public Event(float time, EventData data)
        {
            Time = time;
            Data = data;
        }

        public float Time { get; }
        public EventData Data { get; }
    }

    public class Animation
    {
        internal static readonly Animation Empty = new Animation(0, new List<Event>());
        internal readonly List<Event> Events;

        public Animation(float duration, List<Event> events)
        {
            Duration = duration;
            Events = events;
        }

        public float Duration { get; }
    }

    public class TrackEntry
    {
        internal TrackEntry Next;
        internal float Last = -1; // track time already applied; -1 before the first update so time-0 events fire

        internal TrackEntry(int trackIndex, Animation animation, bool loop)
        {
            TrackIndex = trackIndex;
            Animation = animation;
            Loop = loop;
        }

        public int TrackIndex { get; }
        public Animation Animation { get; }
        public bool Loop { get; set; }
        public float TrackTime { get; set; }
        public float TrackEnd { get; set; } = float.MaxValue;
        public float Delay { get; set; }

        public event AnimationState.TrackEntryDelegate Complete;

        internal void OnComplete() => Complete?.Invoke(this);
    }

    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);
        public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Event e);

        private readonly Spine.Unity.SkeletonDataAsset _data;
        private readonly List<TrackEntry> _tracks = new List<TrackEntry>();

        public AnimationState(Spine.Unity.SkeletonDataAsset data)
        {
            _data = data;
        }

        public event TrackEntryEventDelegate Event;

        public TrackEntry GetCurrent(int trackIndex) => trackIndex < _tracks.Count ? _tracks[trackIndex] : null;

        /// <summary>Replaces the track's current entry and its queue; throws ArgumentException for an unknown name.</summary>
        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop) =>
            SetAnimation(trackIndex, Find(animationName), loop);

        /// <summary>Queues after the track's last entry; delay &lt;= 0 starts it when the previous one completes (+delay).</summary>
        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            var entry = new TrackEntry(trackIndex, Find(animationName), loop);
            var last = GetCurrent(trackIndex);
            if (last == null)
            {
                Set(trackIndex, entry);
                entry.Delay = delay;
                return entry;
            }
            while (last.Next != null) last = last.Next;
            last.Next = entry;
            var d = last.Animation.Duration;
            var complete = last.Loop && d > 0 ? d * (1 + (int)(last.TrackTime / d)) : Math.Max(d, last.TrackTime);
            entry.Delay = delay <= 0 ? Math.Max(delay + complete, 0) : delay;
            return entry;
        }

        /// <summary>Plays the empty animation, which clears the track after mixDuration.</summary>
        public TrackEntry SetEmptyAnimation(int trackIndex, float mixDuration)
        {
            var entry = SetAnimation(trackIndex, Animation.Empty, false);
            entry.TrackEnd = mixDuration;
            return entry;
        }

        public void ClearTrack(int trackIndex)
        {
            var current = GetCurrent(trackIndex);
            if (current == null) return;
            _tracks[trackIndex] = null;
            current.Next = null;
        }

        public void ClearTracks()
        {
            for (var i = 0; i < _tracks.Count; i++) ClearTrack(i);
            _tracks.Clear();
        }

        /// <summary>Advances every track by delta seconds, firing events and Complete on the way.</summary>
        public void Update(float delta)
        {
            for (var i = 0; i < _tracks.Count; i++)
            {
                var dt = delta;
                for (var e = _tracks[i]; e != null; e = _tracks[i])
                {
                    if (e.Delay > 0)
                    {
                        e.Delay -= dt;
                        if (e.Delay > 0) break;
                        dt = -e.Delay;
                        e.Delay = 0;
                    }
                    var next = e.Next;
                    var to = e.TrackTime + dt;
                    e.TrackTime = next != null ? Math.Min(to, next.Delay) : to;
                    Apply(e, e.Last, e.TrackTime, next != null && to >= next.Delay);
                    e.Last = e.TrackTime;
                    if (GetCurrent(i) != e) break; // a listener replaced or cleared it
                    if (e.TrackTime >= e.TrackEnd)
                    {
                        ClearTrack(i);
                        break;
                    }
                    if (next == null || to < next.Delay) break;
                    dt = to - next.Delay;
                    next.Delay = 0;
                    _tracks[i] = next;
                }
            }
        }

        private Animation Find(string name) =>
            _data.FindAnimation(name) ?? throw new ArgumentException("Animation not found: " + name, nameof(name));

        private TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
        {
            ClearTrack(trackIndex);
            var entry = new TrackEntry(trackIndex, animation, loop);
            Set(trackIndex, entry);
            return entry;
        }

        private void Set(int trackIndex, TrackEntry entry)
        {
            while (_tracks.Count <= trackIndex) _tracks.Add(null);
            _tracks[trackIndex] = entry;
        }

        // Fires what lies in track time (from, to]: events, then Complete at each loop end. When the entry ends at
        // `to`, a loop that would start exactly there is not begun.
        private void Apply(TrackEntry e, float from, float to, bool ending)
        {
            var d = e.Animation.Duration;
            if (!e.Loop || d <= 0)
            {
                Fire(e, 0, from, to);
                return;
            }
            for (var k = Math.Max(0, (int)(from / d)); k * d < to || k * d <= to && !ending; k++)
            {
                if (!Fire(e, k * d, from, to)) return;
            }
        }

        private bool Fire(TrackEntry e, float offset, float from, float to)
        {
            foreach (var ev in e.Animation.Events)
            {
                var t = offset + ev.Time;
                if (t <= from || t > to) continue;
                Event?.Invoke(e, ev);
                if (GetCurrent(e.TrackIndex) != e) return false;
            }
            var end = offset + e.Animation.Duration;
            if (from < end && end <= to)
                e.OnComplete();
            return GetCurrent(e.TrackIndex) == e;
        }
    }
}
