/*
 * An asset that holds a projectile id and its projectile effects. On first enable, the serialized
 * initialized flag is set and the effect list is emptied, so later loads keep the effects edited
 * since.
 */
using System;
using Items.SkillEffects;
using UnityEngine;

namespace Items.Projectiles
{
    [Serializable]
    [CreateAssetMenu(menuName = "Characters/Projectile/ProjectileSO")]
    public class ProjectileSO : ScriptableObject
    {
        [SerializeField, HideInInspector] private bool initialized;

        public string projectileId = DateTime.Now.Ticks.ToString();
        public ProjectileEffect[] effects = new ProjectileEffect[1];

        private void OnEnable()
        {
            if (initialized)
                return;
            effects = Array.Empty<ProjectileEffect>();
            initialized = true;
        }
    }
}
