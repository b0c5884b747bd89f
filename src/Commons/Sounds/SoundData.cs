/*
 * Maps each SoundName to a SoundGroup for lookup by name. Initialize copies the serialized
 * soundsMappings list into a dictionary, and GetSoundList reads only that dictionary, so it
 * returns default until Initialize has run.
 */
using System;
using System.Collections.Generic;
using Commons.Tools;
using Core;
using UnityEngine;
using UnityEngine.Audio;
using Random = UnityEngine.Random;

namespace Commons.Sounds
{
    public class SoundData : ScriptableObject
    {
        [Serializable]
        public class SoundMapping
        {
            public SoundName name;
            public SoundGroup sounds;
        }
        
        [SerializeField] private string[] searchFolders;
        [SerializeField] private string OutputPath;
        
        public List<SoundMapping> soundsMappings = new List<SoundMapping>();
        
        private readonly Dictionary<SoundName, SoundGroup> _soundsLookup = new Dictionary<SoundName, SoundGroup>();
        
        public SoundGroup GetSoundList(SoundName soundName) => _soundsLookup.GetValueOrDefault(soundName);
        
        public void Initialize()
        {
            foreach (var mapping in soundsMappings)
            {
                // A name listed twice keeps its later mapping. Entries already in the dictionary
                // stay there across repeated calls.
                _soundsLookup[mapping.name] = mapping.sounds;
            }
        }
    }
}
