/*
 * Serializable data for one character card: prefab, name, description, sprite, voice sounds and
 * stats. GetStats builds named entries for the eight common stats and then appends extraStats.
 * GetStats(string) looks up one common stat by its display name and returns 0 for any other name,
 * extra stats included. Card.Initialize copies charId and cardSprite from here.
 */
using System;
using System.Collections.Generic;
using Characters.Common;
using Commons.Sounds;
using UnityEngine;

namespace Items.Cards
{
    [Serializable]
    public class CardData
    {
        public Character prefab;
        [HideInInspector]
        public string charId = DateTime.Now.Ticks.ToString();
        public string charName;
        [TextArea(2, 8)]
        public string description;
        [SerializeField]
        protected CommonStats commonStats;
        [Range(0, 1f)]  
        public float resistance;
        public ResistanceList[] resistanceList;
        public BaseStats[] extraStats;
        public Sprite cardSprite;
        public VoiceGroup voiceGroup;
        
        /// <summary>
        /// Once a prefab is assigned it makes no changes. Otherwise idle, attack, death and damage
        /// sounds become scene voice with play probabilities 0.1, 0.1, 0.5 and 0.5, and guide-click
        /// sounds become UI voice at probability 1.
        /// </summary>
        private void OnSoundTypeChange()
        {
            if (prefab != null)
            {
                return;
            }
            
            voiceGroup.idleSounds.soundType = SoundType.Scene_Voice;
            voiceGroup.attackSounds.soundType = SoundType.Scene_Voice;
            voiceGroup.deathSounds.soundType = SoundType.Scene_Voice;
            voiceGroup.receiveDamageSounds.soundType = SoundType.Scene_Voice;
            voiceGroup.guideClickedSounds.soundType = SoundType.UI_Voice;
            
            voiceGroup.idleSounds.probability = 0.1f;
            voiceGroup.attackSounds.probability = 0.1f;
            voiceGroup.deathSounds.probability = 0.5f;
            voiceGroup.receiveDamageSounds.probability = 0.5f;
            voiceGroup.guideClickedSounds.probability = 1f;
        }

        [Serializable]
        protected struct CommonStats
        {
            [Range(0, 114514)]
            public float attack;
            [Range(0, 114514)]
            public float defense;
            [Range(0, 1919810)]
            public float health;
            [Range(0, 10)]
            public float attSpeed;
            [Range(0.6f, 20)]
            public float attRange;
            [Range(0, 1)]
            public float critRate;
            [Range(1, 10)]
            public float critMult;
            [Range(0.1f, 10)]
            public float moveSpeed;
        }
        
        [Serializable]
        public struct VoiceGroup
        {
            public SoundGroup idleSounds;
            public SoundGroup attackSounds;
            public SoundGroup receiveDamageSounds;
            public SoundGroup deathSounds;
            public SoundGroup guideClickedSounds;
        }
        
        public List<BaseStats> GetStats()
        {
            // The capacity of 7 is only a starting size; eight entries are added, so the list
            // grows as needed.
            var result = new List<BaseStats>(7)
            {
                new BaseStats("攻击力", commonStats.attack),
                new BaseStats("防御力", commonStats.defense),
                new BaseStats("生命值", commonStats.health),
                new BaseStats("攻击速度", commonStats.attSpeed),
                new BaseStats("攻击范围", commonStats.attRange),
                new BaseStats("暴击率", commonStats.critRate),
                new BaseStats("暴击倍率", commonStats.critMult),
                new BaseStats("移动速度", commonStats.moveSpeed)
            };

            // extraStats is iterated directly, so it must not be null; each entry is copied into a
            // new BaseStats.
            foreach (var stats in extraStats)
            {
                result.Add(new BaseStats(stats.StatsName, stats.Value));
            }

            return result;
        }

        public float GetStats(string statsType)
        {
            // Only the eight common stat names match; the name of an extra stat or any other
            // string gives 0.
            return statsType switch
            {
                "攻击力" => commonStats.attack,
                "防御力" => commonStats.defense,
                "生命值" => commonStats.health,
                "攻击速度" => commonStats.attSpeed,
                "攻击范围" => commonStats.attRange,
                "暴击率" => commonStats.critRate,
                "暴击倍率" => commonStats.critMult,
                "移动速度" => commonStats.moveSpeed,
                _ => 0
            };
        }
        
        private void UpdateCharId()
        {
            // Uses the prefab's name as the id when a prefab exists, otherwise a new tick-based
            // id.
            charId = prefab != null ? prefab.name : DateTime.Now.Ticks.ToString();
        }
    }
}
