/*
 * Asset describing a buff card: its name, sprite and description, the character type it targets,
 * and the projectile effects and stat modifiers it carries.
 */
using System;
using Characters.Common;
using Items.SkillEffects;
using UnityEngine;

namespace Items.BuffCards
{
    [System.Serializable]
    [CreateAssetMenu(menuName = "Characters/BuffCardSO")]
    public class BuffCardSO : ScriptableObject
    {
        public string buffCardId = DateTime.Now.Ticks.ToString();
        public string buffCardName;
        public Sprite sprite;
        public CharacterType buffTarget;
        [TextArea(4, 10)] public string buffCardDesc;
        public ProjectileEffect[] effects;
        public StatsModifier[] modifiers;
    }
}
