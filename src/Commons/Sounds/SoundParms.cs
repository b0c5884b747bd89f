/*
 * Options for playing a sound: mixer group, looping, random pitch, automatic recycling and a
 * volume factor.
 */
using UnityEngine.Audio;

namespace Commons.Sounds
{
    public struct SoundParms
    {
        public AudioMixerGroup mixer;
        public bool loop;
        public bool randomPitch;
        public bool autoRecycle;
        public float volumeFactor;
    }

}
