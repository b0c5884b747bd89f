/*
 * Keeps a per-frame list of projectile contexts, each with its own callback, and calls every
 * callback once per Update. ProjectileContext holds a projectile's data, instance, positions,
 * timing and curve values. Callers add a context with Register and take it out with Remove;
 * Instance is set in Awake.
 */
using System.Collections.Generic;
using Items.SkillEffects;
using UI;
using UnityEngine;
using Items.Projectiles;
using Manager;
using Core.ToolKits;

namespace Commons.Tools
{
    public class ProjectileContext
    {
        public ProjectileEffect.ProjectileData data;
        public Projectile instance;
        public ProjectileEffect.AttackContext attackContext;
        public Sprite sprite;
        public Vector2 startPosition;
        public Vector2 currentPosition;
        public Vector2 endPosition;
        public float timer;
        public bool isLoseTarget;
        public float speed;
        public float delay;
        public float randomParam;
        public float speedVariation;
        public Vector2 curveControlPoint; // 控制点
    }
    
    public class ProjectileMoveAnimator : MonoBehaviour
    {
        public static ProjectileMoveAnimator Instance { get; private set; }
        
        private readonly List<ProjectileContext> _processingList = new(2048);
        /// <summary>
        /// Keys are compared by reference, since ProjectileContext does not override equality.
        /// </summary>
        private readonly Dictionary<ProjectileContext, System.Action<ProjectileContext>> _callbacks = new(2048);
        public Projectile projectileBase;
        private void Awake()
        {
            Instance = this;
        }

        private void Update()
        {
            // The keys are copied into a list first, so callbacks can Register or Remove contexts
            // without changing the dictionary during enumeration, which would throw.
            _processingList.Clear();
            foreach (var kvp in _callbacks)
            {
                _processingList.Add(kvp.Key);
            }
            
            foreach (var context in _processingList)
            {
                // The lookup skips contexts that an earlier callback removed in the same frame.
                // Contexts registered during this pass first run on the next Update.
                if (_callbacks.TryGetValue(context, out var callback))
                {
                    callback?.Invoke(context);
                }
            }
        }

        public void Register(ProjectileContext context, System.Action<ProjectileContext> callback)
        {
            // A context that is already registered keeps its first callback; the new one is
            // ignored.
            _callbacks.TryAdd(context, callback);
        }

        public void Remove(ProjectileContext context)
        {
            _callbacks.Remove(context);
        }
    }
}
