/*
 * Contract for a skill effect that is applied to an owner, removed from it, and powered up.
 */
using Characters.Common;

namespace Items.SkillEffects
{
    public interface ISkillEffect
    {
        void ApplyEffect(in Character owner);
        void RemoveEffect(in Character owner);
        void PowerUpEffect();
    }
}
