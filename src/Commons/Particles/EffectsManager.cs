/*
 * Spawns particle effects by name from a registry asset and limits crowding. Each effect name gets
 * its own spatial hash grid. If three or more of that effect already sit within 0.3 units of the
 * new position, the first one found is restarted and nothing new is spawned. Spawned particles
 * come from the shared pool, take the optional follow, scale, sorting and direction settings, and
 * leave their grid when they report finished. Awake sets the static Instance and fills the
 * registry, so calls have to come after it.
 */
using System;
using System.Collections.Generic;
using Commons.Tools;
using Core;
using Core.ToolKits;
using UnityEngine;

namespace Commons.Particles
{
    [CreateAssetMenu(fileName = "EffectManager", menuName = "EffectManager")]
    public class EffectsData : ScriptableObject
    {
        public List<EffectMapping> effectMappings = new List<EffectMapping>();
        /// <summary>
        /// Filled only by Initialize and empty until then.
        /// </summary>
        public Dictionary<EffectName, Particle> Map { get; } = new Dictionary<EffectName, Particle>();
        
        [SerializeField] private string[] searchFolders;

        public void Initialize()
        {
            foreach (var mapping in effectMappings)
            {
                // Uses indexer assignment, so a name listed twice keeps the later prefab instead
                // of throwing.
                Map[mapping.name] = mapping.prefab;
            }
        }
    }

    [Serializable]
    public class EffectMapping
    {
        public EffectName name;
        public Particle prefab;
    }
    
    public class EffectsManager : MonoBehaviour
    {
        public static EffectsManager Instance;
        
        public EffectsData effectsDataSO;
        
        private const float CheckRadius = 0.3f;
        private const float CellSize = 0.6f;
        
        // 使用字典来管理每种特效的空间哈希网格
        private readonly Dictionary<EffectName, SpatialHashGrid2D<Particle>> _spatialGrids = new Dictionary<EffectName, SpatialHashGrid2D<Particle>>(64);
        /// <summary>
        /// A result buffer reused across plays and cleared before each query.
        /// </summary>
        private List<Particle> _existingParticles = new List<Particle>(5);
        
        private float _nextCleanupTime;

        private void Awake()
        {
            Instance = this;
            effectsDataSO.Initialize();
        }

        public Particle PlayEffect(EffectName effectName, Vector3 position, EffectParams effectParams)
        {
            return Play(effectName, position, effectParams);
        }

        /// <summary>
        /// A null layer and a sorting order of 0 both mean the prefab's own setting is kept.
        /// </summary>
        public Particle PlayEffect(EffectName effectName, Vector3 position, string sortingLayerName = null, int sortingOrder = 0)
        {
            return Play(effectName, position, new EffectParams
            {
                sortingLayerName = sortingLayerName,
                sortingOrder = sortingOrder,
            });
        }
        
        
        private Particle Play(EffectName effectName, Vector3 position, EffectParams effectParams)
        {
            // An unregistered name logs an error and returns null. Callers also get null in the
            // crowding case below.
            if (!effectsDataSO.Map.TryGetValue(effectName, out var prefab))
            {
                Log.Error($"特效 {effectName} 未注册！");
                return null;
            }
            

            // 获取或创建该特效的空间网格
            if (!_spatialGrids.TryGetValue(effectName, out var grid))
            {
                grid = new SpatialHashGrid2D<Particle>(CellSize);
                _spatialGrids[effectName] = grid;
            }
            
            _existingParticles.Clear();
            var count = grid.QueryCount(position, CheckRadius, ref _existingParticles);
            // With 3 of the same effect within 0.3 units, the first one found is rewound and
            // replays its sound instead of a fourth being added.
            if (count >= 3)
            {
                _existingParticles[0].Reset();
                return null;  // 拒绝生成新特效
            }

            var particle = PoolManager.Instance.Spawn<Particle>(prefab, PoolType.ParticleSystem, prefab.name, prefab.name);
            
            
            // The handler captures this grid and the spawn position, which is where the particle
            // was added to the grid. Removal therefore targets that spot even if the particle has
            // followed a target elsewhere.
            particle.OnFinished += () =>
            {
                grid.Remove(particle, position);
            };
        
            particle.transform.position = position;
            if (effectParams.followTarget is not null)
            {
                particle.Follow(effectParams.followTarget, position);
            }
            // A scale of 0 is treated as unset and leaves the prefab's scale in place.
            if(effectParams.scale != 0f)
            {
                particle.transform.localScale = effectParams.scale * Vector3.one;
            }
            if (effectParams.sortingLayerName != null)
            {
                particle.SortingGroup.sortingLayerName = effectParams.sortingLayerName;
            }
            if(effectParams.sortingOrder != 0)
            {
                particle.SortingGroup.sortingOrder = effectParams.sortingOrder;
            }

            // Direction -1 sets only the z scale to -1; x and y keep their values.
            if (effectParams.direction == -1)
            {
                var localScale = particle.transform.localScale;
                particle.transform.localScale = new Vector3(localScale.x, localScale.y, -1);
            }
            
            // The particle is registered at the spawn position, after all setup is done.
            grid.Add(particle, position);
            return particle;
        }
    }
}
