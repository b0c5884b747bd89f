// Stand-in for Spine.Unity.SkeletonDataAsset (spine-unity): skeleton data read from JSON through Resources
// (src/Resources/Spine/<CharId>.json): the animations, each with a duration and timed events.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Spine.Unity
{
    [Serializable]
    public class SpineEventData
    {
        public string name;
        public float time;
    }

    [Serializable]
    public class SpineAnimationData
    {
        public string name;
        public float duration;
        public List<SpineEventData> events = new List<SpineEventData>();
    }

    public class SkeletonDataAsset : ScriptableObject
    {
        public List<SpineAnimationData> animations = new List<SpineAnimationData>();
        private Dictionary<string, Animation> _animations;

        /// <summary>The named animation, or null. Built from <see cref="animations"/> on first use.</summary>
        internal Animation FindAnimation(string animationName)
        {
            if (_animations == null)
            {
                _animations = new Dictionary<string, Animation>();
                var eventData = new Dictionary<string, EventData>();
                foreach (var a in animations)
                {
                    var events = new List<Event>();
                    foreach (var e in a.events ?? new List<SpineEventData>())
                    {
                        if (!eventData.TryGetValue(e.name, out var data)) eventData[e.name] = data = new EventData(e.name);
                        events.Add(new Event(e.time, data));
                    }
                    events.Sort((x, y) => x.Time.CompareTo(y.Time));
                    _animations[a.name] = new Animation(a.duration, events);
                }
            }
            // A null name gives null here, whereas spine-csharp's SkeletonData.FindAnimation
            // throws ArgumentNullException for a null name.
            return animationName != null && _animations.TryGetValue(animationName, out var found) ? found : null;
        }
    }
}
