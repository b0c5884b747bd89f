/*
 * Asset describing one piece of equipment: name, sprite, description, a uniqueness flag, stat
 * modifiers and projectile effects. The modifiers default to one entry per stat name, and
 * GetStatsDesc writes them out one per line as the stat name followed by a signed value.
 * GetEffectsClone returns a new array filled with each effect's Clone(), so the serialized array
 * itself is never handed out.
 */
using System;
using System.Text;
using Characters.Common;
using Items.SkillEffects;
using UnityEngine;

namespace Items.Equipments
{
    [CreateAssetMenu(menuName = "Characters/EquipData")]
    [Serializable]
    public class EquipmentData : ScriptableObject
    {
        public string equipId = DateTime.Now.Ticks.ToString();
        public string equipName;
        public Sprite sprite;
        [TextArea(4, 10)] public string equipDesc;
        public bool isUnique = true;
        /// <summary>
        /// Seven defaults, one for each stat name GetStatsDesc accepts; move speed is not among
        /// them.
        /// </summary>
        public EquipmentModifier[] modifiers = new[]
        {
            new EquipmentModifier() { statsName = "攻击力" },
            new EquipmentModifier() { statsName = "防御力" },
            new EquipmentModifier() { statsName = "生命值" },
            new EquipmentModifier() { statsName = "攻击速度" },
            new EquipmentModifier() { statsName = "攻击范围" },
            new EquipmentModifier() { statsName = "暴击率" },
            new EquipmentModifier() { statsName = "暴击倍率" },
        };

        [SerializeField] private ProjectileEffect[] effects;
        
        public ProjectileEffect[] GetEffectsClone()
        {
            var result = new ProjectileEffect[effects.Length];

            // effects must not be null; an empty array gives an empty result.
            for (int i = 0; i < effects.Length; i++)
            {
                result[i] = effects[i].Clone();
            }

            return result;
        }
        
        public string GetStatsDesc()
        {
            var desc = new StringBuilder();

            foreach (var modifier in modifiers)
            {
                // A stat name outside the seven cases throws ArgumentOutOfRangeException and
                // aborts the whole description.
                switch (modifier.statsName)
                {
                    case "攻击力":
                        desc.Append("攻击力 ");
                        break;
                    case "防御力":
                        desc.Append("防御力 ");
                        break;
                    case "生命值":
                        desc.Append("生命值 ");
                        break;
                    case "攻击速度":
                        desc.Append("攻击速度 ");
                        break;
                    case "攻击范围":
                        desc.Append("攻击范围 ");
                        break;
                    case "暴击率":
                        desc.Append("暴击率 ");
                        break;
                    case "暴击倍率":
                        desc.Append("暴击倍率 ");
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // Values above 1 are shown as flat amounts, and values in (0, 1] or [-1, 0) as
                // percentages: 5 gives "+5", 0.25 gives "+25%", -0.1 gives "-10%" and -3 gives
                // "-3". Exactly 0 matches no case, so only the name is written on that line.
                switch (modifier.value)
                {
                    case > 1f:
                        desc.Append($"+{modifier.value}");
                        break;
                    case > 0f:
                        desc.Append($"+{modifier.value * 100f:0.##}%");
                        break;
                    case >= -1f and < 0f:
                        desc.Append($"-{-modifier.value * 100f:0.##}%");
                        break;
                    case < -1f:
                        desc.Append($"-{-modifier.value}");
                        break;
                }

                desc.Append("\n");
            }

            return desc.ToString();
        }
    }
}
