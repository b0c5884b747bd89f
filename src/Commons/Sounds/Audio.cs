using System;
using UnityEngine;

namespace Commons.Sounds
{
    /// <summary>
    /// One clip of a sound group, with its own volume.
    /// </summary>
    [Serializable]
    public class Audio
    {
        public AudioClip clip;
        [Range(0f, 1f)] public float volume = 1f;
    }
}
