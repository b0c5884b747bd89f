/*
 * Holds, for each character type, a global list of stat modifiers and a list of projectile skill
 * effects, reached through a static instance set in Awake; Start empties both.
 */
using System.Collections.Generic;
using Characters.Common;
using Core.ToolKits;
using Items.BuffCards;
using Items.SkillEffects;
using UnityEngine;

namespace Manager
{
    public class GlobalBuffManager : MonoBehaviour
    {
        public static GlobalBuffManager Instance { get; private set; }

        public readonly Dictionary<CharacterType, List<StatsModifier>> GlobalModifiers = new(EnumEqualityComparer);
        public readonly Dictionary<CharacterType, List<ProjectileEffect>> GlobalSkillEffects = new(EnumEqualityComparer);
        
        /// <summary>
        /// Being static, this is initialized before the instance dictionaries above use it, even
        /// though it is declared after them.
        /// </summary>
        private static readonly EnumEqualityComparer<CharacterType> EnumEqualityComparer = new();

        private void Awake()
        {
            Instance = this;
        }

        private void Start()
        {
            ClearAllGlobalEffect();
        }

        private void ClearAllGlobalEffect()
        {
            GlobalModifiers.Clear();
            GlobalSkillEffects.Clear();
        }
    }
}
