using System;
using Random = UnityEngine.Random;

namespace Items.SkillEffects
{
    public partial class ProjectileEffect
    {
        /// <summary>
        /// Launches the flying projectile(s) of one entry: RandomOne throws one random sprite,
        /// Each throws every sprite in order, slightly staggered. Every chosen index is raised
        /// before its projectile is created; OnShoot policies apply at launch.
        /// </summary>
        private void HandleMovingProjectile(ProjectileData data, ref AttackContext atkContext, float delay)
        {
            switch (data.spriteSelected)
            {
                case SpriteSelected.RandomOne:
                {
                    var index = Random.Range(0, data.sprites.Length);
                    OnProjectileSpriteIndexSelected?.Invoke(index);
                    CreateProjectile(data.sprites[index], data, atkContext, delay);
                    break;
                }
                case SpriteSelected.Each:
                    for (var i = 0; i < data.sprites.Length; i++)
                    {
                        OnProjectileSpriteIndexSelected?.Invoke(i);
                        CreateProjectile(data.sprites[i], data, atkContext, delay);
                        delay += Random.Range(0.01f, 0.03f);
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Projectiles are created first, as HandleHitTarget may point atkContext at another
            // character.
            if (data.applyPolicyMoment == StatsPolicyMomentType.OnShoot)
                HandleHitTarget(ref atkContext);
        }
    }
}
