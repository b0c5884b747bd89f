/*
 * Wraps a ParticleSystem for pooled effects. It plays its sound group on each enable and on Reset,
 * can trail a transform at a fixed offset, and when the system stops it raises OnFinished and
 * returns itself to the pool.
 */
using System;
using Commons.Sounds;
using Commons.Tools;
using UnityEngine;
using UnityEngine.Rendering;

namespace Commons.Particles
{
    [RequireComponent(typeof(SortingGroup))]
    public class Particle : MonoBehaviour
    {
        public SortingGroup SortingGroup { get; private set; }
        
        [SerializeField] private SoundGroup sounds;
        
        public event Action OnFinished;
        
        private ParticleSystem _particleSystem;
        
        private Transform _followTarget;
        private Vector3 _followOffset;
        
        private void Awake()
        {
            _particleSystem = GetComponent<ParticleSystem>();
            var mainModule = _particleSystem.main;
            // The Callback stop action makes Unity call OnParticleSystemStopped, which drives the
            // recycling.
            mainModule.stopAction = ParticleSystemStopAction.Callback;
            
            SortingGroup = GetComponent<SortingGroup>();
            // These defaults are applied only once, in Awake. Sorting values a spawner sets later
            // stay on the pooled object.
            SortingGroup.sortingLayerName = "Character";
            SortingGroup.sortingOrder = 10;
        }

        private void OnEnable()
        {
            // Clears a target left over from an earlier use so a reused particle does not keep
            // following it.
            _followTarget = null;
            SoundManager.Instance.PlaySound(sounds);
        }

        public void Follow(Transform target, Vector3 position)
        {
            _followTarget = target;
            // The offset runs from the target to the spawn point. A target at (1, 0) and a spawn
            // at (1, 2) keep the effect 2 units above the target.
            _followOffset = position - _followTarget.transform.position;
        }

        public void Reset()
        {
            // Rewinding to time 0 restarts playback without spawning a new effect.
            _particleSystem.time = 0;
            SoundManager.Instance.PlaySound(sounds);
        }
        
        private void OnParticleUpdateJobScheduled()
        {
            if (_followTarget is not null)
            {
                _particleSystem.transform.position = _followTarget.position + _followOffset;
            }
        }
        
        // 当粒子系统停止时触发
        private void OnParticleSystemStopped()
        {
            // 触发回调
            OnFinished?.Invoke();
            // Listeners run before the object goes back to the pool.
            PoolManager.Instance.Recycle(this);
        }
    }
}
