/*
 * Carries one hit's attacker, damage amount and flags from the attacking code to the receiver.
 * Scaling by a float multiplies only Damage and copies every other field unchanged, and it works
 * with the float on either side.
 */
using Characters.Common;

namespace Characters.Controller
{
    public struct AttackInfo
    {
        public Character Attacker;
        public float Damage;
        public bool IsCrit;
        public bool IsRealDamage;
        /// <summary>
        /// 次级伤害，该属性会使得伤害不触发反伤
        /// </summary>
        public bool IsSecondaryDamage;

        public static AttackInfo operator *(AttackInfo info, float multiplier)
        {
            return new AttackInfo
            {
                Attacker = info.Attacker,
                Damage = info.Damage * multiplier,
                IsCrit = info.IsCrit,
                IsRealDamage = info.IsRealDamage,
                IsSecondaryDamage = info.IsSecondaryDamage
            };
        }

        /// <summary>
        /// Forwards to the other overload, so 0.5f * info and info * 0.5f both halve Damage, e.g.
        /// 40 becomes 20.
        /// </summary>
        public static AttackInfo operator *(float multiplier, AttackInfo info)
        {
            return info * multiplier;
        }
    }
}
