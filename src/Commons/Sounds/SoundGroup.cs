using System;
using UnityEngine;

namespace Commons.Sounds
{
    /// <summary>
    /// A set of clips played as one sound: its type picks the mixer and the limits, playType picks
    /// the clip (one at random or all in order).
    /// </summary>
    [Serializable]
    public class SoundGroup
    {
        public SoundType soundType;
        /// <summary>
        /// Chance that a play request passes the probability check.
        /// </summary>
        [Range(0.01f, 1f)] public float probability = 1f;
        public Audio[] audios;
        public PlayType playType;
        public bool loop;

        /// <summary>
        /// Serialized, so copies of a prefab or asset share it; the counters of SoundManager limit
        /// concurrent plays per group by this id.
        /// </summary>
        [SerializeField, HideInInspector] private string uniqueId = Guid.NewGuid().ToString("N");

        public string UniqueId => uniqueId;
    }
}
