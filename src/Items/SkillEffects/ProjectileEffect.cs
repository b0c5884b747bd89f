/*
 * Runs a skill effect that, on a chosen owner event, rolls a chance and then, for each target,
 * spawns particles and either applies its policies at once or launches moving projectiles animated
 * by ProjectileMoveAnimator. Policies deal damage or add buffs, each with its own receiver,
 * probability and optional area spread with falloff. Each owner gets a Clone, which creates the
 * runtime list, buffer and counters; ApplyEffect then subscribes to the owner's event and
 * RemoveEffect unsubscribes. Each moving projectile carries a ProjectileContext through repeated
 * movement calls that track the target and follow one of three paths; on arrival the pooled object
 * is recycled and the policies are applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Characters.Common;
using Characters.Controller;
using Commons.Particles;
using Commons.Sounds;
using Commons.Tools;
using Core.ToolKits;
using DamageNumbersPro;
using Items.Projectiles;
using Spine;
using UnityEngine;
using Log = Core.ToolKits.Log;
using Random = UnityEngine.Random;

namespace Items.SkillEffects
{
    [Serializable]
    public partial class ProjectileEffect : ISkillEffect
    {
        /// <summary>
        /// Defaults to the tick count at construction, as a string; MemberwiseClone keeps the same
        /// id on clones.
        /// </summary>
        [HideInInspector] public string effectId = DateTime.Now.Ticks.ToString();

        /// <summary>
        /// Serialized settings for one damage or buff applied on hit; PolicyContext pairs it with a
        /// runtime probability that can grow.
        /// </summary>
        [Serializable]
        public class PolicyData
        {
            public PolicyType policyType;
            /// <summary>
            /// Chooses who receives the effect, while policyTarget below chooses whose stat feeds
            /// an Operation.Multiply value.
            /// </summary>
            public PolicyTarget modifierTarget = PolicyTarget.Target;
            public string modifierStatsName;
            /// <summary>
            /// For Multiply it scales the reference stat (0.3 on a Damage reference of 50 gives
            /// 15); for FixedValue it is the amount itself.
            /// </summary>
            public float value = 1f;
            public float duration;
            public Operation operation;
            public PolicyTarget policyTarget;
            public ReferenceStatType referenceStats;

            /// <summary>
            /// PowerUpEffect skips unique policies, so their chance never grows.
            /// </summary>
            public bool isUnique = true;
            /// <summary>
            /// Switches the area query to the damage-owner layer mask instead of the ally or enemy
            /// hit mask.
            /// </summary>
            public bool isDamageOwner;
            /// <summary>
            /// Only non-secondary damage may raise the owner's attack-end event.
            /// </summary>
            public bool isSecondaryDamage = true;
            public bool isRealDamage;
            public bool isDisableCrit;

            public bool isAreaEffect = true;

            /// <summary>
            /// Radius of the area overlap, and the base of the falloff multiplier.
            /// </summary>
            [Range(0f, 10f)] public float effectRadius = 0.25f;

            public bool hasFalloff = true;

            /// <summary>
            /// At 1 or more the roll is skipped entirely; below that, it seeds
            /// PolicyContext.currentProbability.
            /// </summary>
            [Range(0.01f, 1f)] public float probability = 1f;
            /// <summary>
            /// Added on each PowerUpEffect call to non-unique policies whose base probability is
            /// below 1.
            /// </summary>
            [Range(0f, 0.1f)] public float probabilityIncrease;
        }

        /// <summary>
        /// Visual and motion settings for one projectile or instant effect; each entry is processed
        /// for each target on a trigger.
        /// </summary>
        [Serializable]
        public class ProjectileData
        {
            public Sprite[] sprites;
            public SpriteSelected spriteSelected;

            /// <summary>
            /// Base z rotation of the sprite, also added as an offset to the spin and look-at
            /// angles.
            /// </summary>
            [Range(0f, 360f)] public float rotation;
            /// <summary>
            /// Body part that the tracked end point is measured from while a projectile flies.
            /// </summary>
            public BodyParts hitBodyPart;
            /// <summary>
            /// Side whose feet anchor the projectile start and whose position anchors the start
            /// particles.
            /// </summary>
            public PositionParent startPoint;
            public Vector2 startPointRelative;
            /// <summary>
            /// Chooses a launched projectile over applying the policies at once.
            /// </summary>
            public bool isMovement;

            public bool hasMovementDamage;

            public MotionPath motionPath;
            public Vector2 endPointRelative;

            public ParticleData[] startParticleDatas;
            public ParticleData[] moveParticleDatas;
            public ParticleData[] endParticleDatas;


            private string GetStartParticleFieldName()
            {
                return isMovement ? "开始特效" : "特效";
            }

            [Range(0f, 5f)] public float scale = 1;
            public bool hasSpin = true;
            public bool hasShadow = true;
            public bool lookAtTarget = true;
            /// <summary>
            /// OnHit applies policies on arrival, or at once for instant data; instant data with
            /// OnShoot applies nothing.
            /// </summary>
            public StatsPolicyMomentType applyPolicyMoment = StatsPolicyMomentType.OnHit;

            /// <summary>
            /// Base speed; each projectile adds a random offset in [-2, 2].
            /// </summary>
            [Range(0.1f, 100)] public float speed = 8f;

            /// <summary>
            /// Overwritten with 1 or 2 on every trigger, since the integer Random.Range excludes
            /// its maximum.
            /// </summary>
            [Range(0.5f, 3)] public float curveIntensity = 1f;
            /// <summary>
            /// Bounds the random roll whose sign picks which side the tracking curve bends to.
            /// </summary>
            [Range(0f, 45f)] public float maxAngleVariation = 30f;

            public PositionParent endPoint = PositionParent.Target;
        }

        [Serializable]
        public class ParticleData
        {
            public EffectName effectName;
            public BodyParts bodyPart;
            public Vector2 pointRelative;
        }

        /// <summary>
        /// Runtime state for one policy, mainly its probability as raised by PowerUpEffect.
        /// </summary>
        public class PolicyContext
        {
            public PolicyData policyData;
            public float currentProbability;
            public Character modifierTarget;
        }

        /// <summary>
        /// Passed by ref, so target changes made while applying policies reach the caller and the
        /// stored projectile context.
        /// </summary>
        public struct AttackContext
        {
            public Character target;
            public float damage;
        }

        /// <summary>
        /// When true, a trigger uses only the first non-null target.
        /// </summary>
        public bool onlySingleTarget = true;

        /// <summary>
        /// Created only in Clone, so an effect must be a clone before ApplyEffect reads it.
        /// </summary>
        [NonSerialized] private List<PolicyContext> _activePolicies;
        /// <summary>
        /// Set by ApplyEffect; used as the attacker, the crit source and the anchor for
        /// owner-relative positions.
        /// </summary>
        [NonSerialized] private Character _characterOwner;

        [Range(0.01f, 1f)] public float projectileProbability = 1f;

        /// <summary>
        /// Starts at projectileProbability in Clone and grows by projectileProbabilityIncrease on
        /// each PowerUpEffect.
        /// </summary>
        [NonSerialized] private float _currentProjectileProbability;

        public EffectEventMoment effectEventMoment;
        [Range(0f, 0.1f)] public float projectileProbabilityIncrease;

        public SoundGroup projectileStartSounds;
        public SoundGroup projectileMovingSounds;
        public SoundGroup projectileEndSounds;

        /// <summary>
        /// Failure streak shared by the projectile roll and every policy roll, capped at
        /// MaxAttempts.
        /// </summary>
        [NonSerialized] private int _attempts;
        private const int MaxAttempts = 100;

        /// <summary>
        /// These arrays and their entries are shared between clones, because MemberwiseClone copies
        /// only the references.
        /// </summary>
        public ProjectileData[] projectileDatas = new ProjectileData[1];

        public PolicyData[] policyDatas = new PolicyData[1];
        /// <summary>
        /// Holds up to 128 overlap hits; further colliders in the circle are not returned.
        /// </summary>
        [NonSerialized] private Collider2D[] _areaHitResults;
        /// <summary>
        /// Reset on each trigger, so the owner's attack-end event fires at most once per trigger.
        /// </summary>
        [NonSerialized] private bool _triggeredAttackHitEvent;

        /// <summary>
        /// Shared by all instances; fetched from ProjectileMoveAnimator on the first ApplyEffect
        /// that finds it unset.
        /// </summary>
        private static Projectile _projectilePrefab;

        public event Action<int> OnProjectileSpriteIndexSelected;

        public enum EffectEventMoment
        {
            OnAttackStart,
            OnAttackEnd,
            OnReceiveDamage
        }

        /// <summary>
        /// Makes a shallow copy with fresh runtime state; this is the only place the policy list
        /// and hit buffer are created.
        /// </summary>
        public ProjectileEffect Clone()
        {
            var clone = (ProjectileEffect)MemberwiseClone();
            // MemberwiseClone copies the delegate, so without this the source's subscribers would
            // follow the clone.
            clone.OnProjectileSpriteIndexSelected = null;
            clone._activePolicies = new List<PolicyContext>();
            clone._areaHitResults = new Collider2D[128];
            clone._currentProjectileProbability = projectileProbability;
            clone._triggeredAttackHitEvent = false;
            clone._attempts = 0;

            return clone;
        }

        public void ApplyEffect(in Character owner)
        {
            if (owner == null)
                return;

            _characterOwner = owner;

            // Subscribes TriggerEffect to the owner event selected by effectEventMoment;
            // RemoveEffect needs the same value to unsubscribe.
            switch (effectEventMoment)
            {
                case EffectEventMoment.OnAttackStart:
                    owner.eventManager.OnAttackStart += TriggerEffect;
                    break;
                case EffectEventMoment.OnAttackEnd:
                    owner.eventManager.OnAttackEnd += TriggerEffect;
                    break;
                case EffectEventMoment.OnReceiveDamage:
                    owner.eventManager.OnReceiveDamage += TriggerEffect;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            if (_projectilePrefab == null)
                _projectilePrefab = ProjectileMoveAnimator.Instance.projectileBase;
            // Filling the list only when it is empty keeps repeated ApplyEffect calls from
            // duplicating policies.
            if (_activePolicies.Count == 0)
                InitializePolicies();
        }

        private void InitializePolicies()
        {
            foreach (var data in policyDatas)
            {
                // Each policy starts at its configured probability, not yet raised.
                _activePolicies.Add(new PolicyContext
                {
                    policyData = data,
                    currentProbability = data.probability,
                });
            }
        }

        public void RemoveEffect(in Character owner)
        {
            switch (effectEventMoment)
            {
                case EffectEventMoment.OnAttackStart:
                    owner.eventManager.OnAttackStart -= TriggerEffect;
                    break;
                case EffectEventMoment.OnAttackEnd:
                    owner.eventManager.OnAttackEnd -= TriggerEffect;
                    break;
                case EffectEventMoment.OnReceiveDamage:
                    owner.eventManager.OnReceiveDamage -= TriggerEffect;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Raises chances: a policy at probability 0.2 with increase 0.05 becomes 0.25, and the
        /// projectile chance rises with no conditions.
        /// </summary>
        public void PowerUpEffect()
        {
            foreach (var policy in _activePolicies)
            {
                var policyData = policy.policyData;
                if (policyData.isUnique)
                    continue;

                // A policy at 1 or more never rolls, so growing its chance would change nothing.
                if (policyData.probability >= 1f)
                    continue;

                policy.currentProbability += policyData.probabilityIncrease;
            }
            _currentProjectileProbability += projectileProbabilityIncrease;
        }

        /// <summary>
        /// Wraps the single character from the event as the only target.
        /// </summary>
        private void TriggerEffect(Character attacker, float damage)
        {
            TriggerEffect(new[] { attacker }, damage);
        }

        /// <summary>
        /// Runs one trigger: a single roll gates all targets, then each ProjectileData, for each
        /// target, spawns start particles and either launches or applies at once.
        /// </summary>
        private void TriggerEffect(Character[] targets, float damage)
        {
            if (targets == null || targets.Length == 0)
            {
                Log.Warning("触发特效失败：无目标");
                return;
            }

            if (!IsTrigger(_currentProjectileProbability))
                return;

            _triggeredAttackHitEvent = false;

            SoundManager.Instance.PlaySound(projectileStartSounds);

            // Staggers launches, so each later target's projectiles wait 0.01 to 0.03 s longer
            // than the previous target's.
            float delayTimer = 0f;
            foreach (var target in targets)
            {
                if (target != null)
                {
                    foreach (var data in projectileDatas)
                    {
                        // Writes into the shared ProjectileData, so the value also changes for
                        // every clone using it.
                        data.curveIntensity = Random.Range(1, 3);
                        if (data.startParticleDatas.Length > 0)
                            SpawnParticles(target, data.startPoint, data.startParticleDatas);

                        // A fresh context per data entry, since applying policies rewrites its
                        // target.
                        var atkContext = new AttackContext { target = target, damage = damage };

                        if (data.isMovement)
                            HandleMovingProjectile(data, ref atkContext, delayTimer);
                        else
                            HandleInstantEffect(data, ref atkContext);
                    }

                    // Returning here skips all targets after the first non-null one.
                    if (onlySingleTarget)
                        return;

                    delayTimer += Random.Range(0.01f, 0.03f);
                }
            }
        }

        private void HandleInstantEffect(ProjectileData data, ref AttackContext atkContext)
        {
            switch (data.applyPolicyMoment)
            {
                case StatsPolicyMomentType.OnHit:
                    // Start particles were already spawned in TriggerEffect.
                    HandleHitTarget(ref atkContext);
                    break;
                case StatsPolicyMomentType.OnShoot:
                default:
                    return;
            }
        }

        /// <summary>
        /// Each policy decides its own target, the hit target or the owner; atkContext.target is set
        /// to it for that policy only.
        /// </summary>
        private void HandleHitTarget(ref AttackContext atkContext)
        {
            // Kept aside because the loop rewrites atkContext.target for each policy and area hit.
            var hitTarget = atkContext.target;
            // The end sound plays on hits of any effect with a moving entry, and only while the
            // original target is alive.
            if (HasMovementProjectile())
            {
                if (!atkContext.target.isDeath)
                {
                    SoundManager.Instance.PlaySound(projectileEndSounds);
                }
            }

            foreach (var policy in _activePolicies)
            {
                var target = policy.policyData.modifierTarget switch
                {
                    PolicyTarget.Owner => _characterOwner,
                    PolicyTarget.Target => hitTarget,
                    _ => throw new ArgumentOutOfRangeException()
                };

                // Dead or missing receivers are skipped before rolling, so the failure streak is
                // not touched.
                if (target == null || target.isDeath)
                    continue;

                if (!CheckProbability(policy))
                    continue;

                atkContext.target = target;

                if (policy.policyData.isAreaEffect)
                    ApplyAreaEffect(policy.policyData, ref atkContext);
                else
                    ApplySingleTargetEffect(policy.policyData, ref atkContext);
            }
        }

        /// <summary>
        /// The centre character gets the full value first; then every other living character found
        /// in the circle gets it scaled by falloff.
        /// </summary>
        public void ApplyAreaEffect(in PolicyData policyData, ref AttackContext atkContext)
        {
            ApplySingleTargetEffect(policyData, ref atkContext);

            var centerTarget = atkContext.target;
            var center = centerTarget.position2D;
            // Centre is the receiver's foot position; the filter picks layers by owner side or by
            // the damage-owner flag.
            var size = Physics2D.OverlapCircle(center, policyData.effectRadius, GetContactFilter(policyData),
                _areaHitResults);

            for (int i = 0; i < size; i++)
            {
                var target = _areaHitResults[i].GetComponentInParent<Character>();
                // Skips colliders with no Character parent, dead characters and the centre itself.
                if (!target || target.isDeath || target == centerTarget)
                    continue;

                var multiplier = 1f;
                if (policyData.hasFalloff)
                {
                    var distance = Vector2.Distance(target.position2D, center);
                    // Capping the distance at half the radius keeps the multiplier between 0.5 and
                    // 1: with radius 1, distance 0.8 gives 0.5 and distance 0.2 gives 0.8.
                    distance = Mathf.Min(distance, policyData.effectRadius * 0.5f);
                    multiplier = Mathf.Clamp01((policyData.effectRadius - distance) / policyData.effectRadius);
                }

                // The hit's damage is kept, and the falloff is applied once to the computed value.
                atkContext.target = target;
                ApplySingleTargetEffect(policyData, ref atkContext, multiplier);
            }
        }

        /// <summary>
        /// Computes the amount, scales it by the multiplier, then deals damage or adds a buff to
        /// atkContext.target.
        /// </summary>
        private void ApplySingleTargetEffect(in PolicyData policyData, ref AttackContext atkContext,
            float multiplier = 1f)
        {
            // Multiply takes the owner's or receiver's reference stat times value; for example, a
            // Damage reference of 50, value 0.3 and multiplier 0.5 give 7.5 before crit.
            var value = policyData.operation switch
            {
                Operation.Multiply => GetReferenceStatValue(policyData.policyTarget switch
                {
                    PolicyTarget.Owner => _characterOwner,
                    PolicyTarget.Target => atkContext.target,
                    _ => throw new ArgumentOutOfRangeException()
                }, atkContext.damage, policyData.referenceStats) * policyData.value,
                Operation.FixedValue => policyData.value,
                _ => throw new ArgumentOutOfRangeException()
            };

            value *= multiplier;

            switch (policyData.policyType)
            {
                case PolicyType.Damage:
                    bool crit = false;

                    if (!policyData.isDisableCrit)
                    {
                        // Crit is rolled from the owner's stats.
                        crit = _characterOwner.stats.GetCriticalDamage(out _);
                        // On a crit, the value already scaled by falloff is multiplied by the
                        // owner's CritMult.
                        if (crit)
                            value *= _characterOwner.stats.CritMult;
                    }

                    var attackInfo = new AttackInfo
                    {
                        Attacker = _characterOwner,
                        Damage = value,
                        IsCrit = crit,
                        IsRealDamage = policyData.isRealDamage,
                        IsSecondaryDamage = policyData.isSecondaryDamage
                    };

                    // Primary, non-secondary damage raises the owner's attack-end event once per
                    // trigger; an OnAttackEnd-bound effect raises none, as it would retrigger itself.
                    if (!_triggeredAttackHitEvent && !policyData.isSecondaryDamage &&
                        effectEventMoment != EffectEventMoment.OnAttackEnd)
                    {
                        _triggeredAttackHitEvent = true;
                        _characterOwner.eventManager.NotifyOnAttackEnd(new[] { atkContext.target }, value);
                    }

                    atkContext.target.combat.ReceiveDamage(attackInfo);
                    break;
                case PolicyType.Buff:
                    // Every buff uses the same fixed id, with the stat name, amount and duration
                    // taken from the policy.
                    atkContext.target.buff.AddBuff("default_buff_id", policyData.modifierStatsName, value,
                        policyData.duration);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void SpawnParticles(in Character target, PositionParent positionParent, in ParticleData[] particles)
        {
            foreach (var particle in particles)
            {
                var position = GetPosition(target, positionParent, particle.pointRelative, particle.bodyPart);
                EffectsManager.Instance.PlayEffect(particle.effectName, position, "Character");
            }
        }

        /// <summary>
        /// Includes trigger colliders; an owner that is neither Ally nor Enemy keeps the filter's
        /// default mask.
        /// </summary>
        protected ContactFilter2D GetContactFilter(in PolicyData policyData)
        {
            var filter = new ContactFilter2D();
            filter.useTriggers = true;
            filter.useLayerMask = true;

            if (policyData.isDamageOwner)
            {
                filter.layerMask = LayerFilter.AllDamageOwnerMask;
            }
            else
            {
                filter.layerMask = _characterOwner switch
                {
                    Ally _ => LayerFilter.AllyHitMask,
                    Enemy _ => LayerFilter.EnemyHitMask,
                    _ => filter.layerMask
                };
            }

            return filter;
        }


        /// <summary>
        /// Probability 1 or above passes without rolling and leaves the shared failure counter
        /// unchanged.
        /// </summary>
        private bool CheckProbability(in PolicyContext policy)
        {
            return policy.policyData.probability >= 1f || IsTrigger(policy.currentProbability);
        }

        /// <summary>
        /// Each consecutive failure adds 1% of the base chance, so 0.2 after 10 failures rolls at
        /// 0.22; after 100 failures the chance is doubled, and a success resets the streak.
        /// </summary>
        public bool IsTrigger(float probability)
        {
            // Brings a streak that grew past the cap back down before it is used.
            if (_attempts > MaxAttempts)
            {
                _attempts = MaxAttempts;
            }

            float adjustedProbability = probability + probability * 0.01f * _attempts;
            var result = Random.value < adjustedProbability;
            _attempts = result ? 0 : Mathf.Clamp(_attempts + 1, 0, MaxAttempts);
            return result;
        }

        /// <summary>
        /// Damage returns the hit damage passed in; the other types read the character's stats,
        /// with Health meaning max health.
        /// </summary>
        private float GetReferenceStatValue(in Character character, float attackPower, ReferenceStatType statType)
        {
            return statType switch
            {
                ReferenceStatType.AttackOrigin => character.stats.AttackOrigin,
                ReferenceStatType.AttackFloating => character.stats.AttackFloating,
                ReferenceStatType.Defense => character.stats.Defense,
                ReferenceStatType.Health => character.stats.MaxHealth,
                ReferenceStatType.AttSpeed => character.stats.AttSpeed,
                ReferenceStatType.AttRange => character.stats.AttRange,
                ReferenceStatType.CritRate => character.stats.CritRate,
                ReferenceStatType.CritMult => character.stats.CritMult,
                ReferenceStatType.Damage => attackPower,
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        /// <summary>
        /// Anchors on the owner or the target, then adds the relative offset; with no body part
        /// given, the feet are used.
        /// </summary>
        private Vector2 GetPosition(in Character target, in PositionParent positionParent, in Vector2 relative,
            in BodyParts bodyPart = BodyParts.Foot)
        {
            var owner = positionParent switch
            {
                PositionParent.Owner => _characterOwner,
                PositionParent.Target => target,
                _ => throw new ArgumentOutOfRangeException()
            };

            return GetBodyPartPosition(owner, bodyPart) + relative;
        }

        /// <summary>
        /// Head and chest positions come from the character; Foot is its 2D position.
        /// </summary>
        private static Vector2 GetBodyPartPosition(in Character character, in BodyParts bodyPart = BodyParts.Chest)
        {
            return bodyPart switch
            {
                BodyParts.Head => character.HeadPosition,
                BodyParts.Chest => character.ChestPosition,
                BodyParts.Foot => character.position2D,
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        /// <summary>
        /// True if any entry launches a projectile, whichever entry is being processed.
        /// </summary>
        private bool HasMovementProjectile()
        {
            foreach (var projectileData in projectileDatas)
            {
                if (projectileData.isMovement)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Builds the context for one projectile and registers HandleProjectileMovement with
        /// ProjectileMoveAnimator; nothing is spawned until the delay elapses.
        /// </summary>
        private void CreateProjectile(in Sprite sprite, in ProjectileData data, in AttackContext atkContext,
            float delayTime)
        {
            // No body part is passed, so the start is measured from the feet of the startPoint
            // side.
            var targetStartPosition = GetPosition(atkContext.target, data.startPoint, data.startPointRelative);

            // The end starts at the target's chest and is then pulled toward the tracked end
            // point; speed gets a random offset in [-2, 2].
            var projectileContext = new ProjectileContext
            {
                data = data,
                attackContext = atkContext,
                sprite = sprite,
                startPosition = targetStartPosition,
                currentPosition = targetStartPosition,
                endPosition = atkContext.target.ChestPosition,
                timer = 0f,
                speed = data.speed + Random.Range(-2f, 2f),
                delay = delayTime,
            };

            if (HasMovementProjectile())
                SoundManager.Instance.PlaySound(projectileMovingSounds);

            ProjectileMoveAnimator.Instance.Register(projectileContext, HandleProjectileMovement);
        }

        /// <summary>
        /// Each call advances the timer by Time.deltaTime, spawns the pooled sprite once the delay
        /// has passed, tracks the end point, moves along the chosen path, and finishes at progress
        /// 0.99.
        /// </summary>
        private void HandleProjectileMovement(ProjectileContext context)
        {
            context.timer += Time.deltaTime;
            if (context.timer < context.delay)
                return;

            var data = context.data;
            if (context.instance == null)
            {
                // Moves the timer's zero to the spawn time: delay 0.02 and timer 0.025 leave 0.005
                // s of flight, and a zero delay stops the wait check from returning again.
                context.timer -= context.delay;
                context.delay = 0;
                context.instance = PoolManager.Instance.Spawn(_projectilePrefab, PoolType.Projectile,
                    context.startPosition, $"Projectile_{context.sprite.name}");

                // Only the sprite child is rotated and scaled; the root stays at the start
                // position.
                context.instance.spriteRenderer.transform.localRotation = Quaternion.Euler(0f, 0f, data.rotation);
                context.instance.spriteRenderer.sprite = context.sprite;
                context.instance.spriteRenderer.transform.localScale = Vector2.one * data.scale;
                context.instance.shadow.gameObject.SetActive(data.hasShadow);
            }

            var target = context.attackContext.target;
            if (!context.isLoseTarget)
            {
                // Once the target is lost, the end point stays where it was last tracked.
                if (target == null || target.isDeath)
                    context.isLoseTarget = true;
                else
                {
                    var newPosition = GetPosition(target, data.endPoint, data.endPointRelative,
                        data.hitBodyPart);
                    // Eases toward the live point; at 60 frames per second each call closes about
                    // a third of the gap.
                    context.endPosition = Vector2.Lerp(context.endPosition, newPosition, Time.deltaTime * 20f);
                }
            }

            float duration, progress;
            Vector2 position;

            switch (data.motionPath)
            {
                case MotionPath.Line:
                    (position, duration, progress) = LineMovement(context);
                    break;
                case MotionPath.TrackingParabola:
                    (position, duration, progress) = TrackingParabolaMovement(context);
                    break;
                case MotionPath.TrackingCurve:
                    (position, duration, progress) = TrackingCurveMovement(context);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // On arrival, end particles spawn only if the target was still tracked; the object is
            // then recycled before the policies apply.
            if (progress >= 0.99f)
            {
                if (!context.isLoseTarget)
                {
                    if (data.endParticleDatas.Length > 0)
                        SpawnParticles(target, data.endPoint, data.endParticleDatas);
                }

                RemoveProjectile(context);

                // Passes the context's own AttackContext, so applying policies may rewrite its
                // target.
                if (data.applyPolicyMoment == StatsPolicyMomentType.OnHit)
                    HandleHitTarget(ref context.attackContext);

                return;
            }

            context.currentPosition = position;
            if (data.hasSpin)
            {
                // The spin angle is -540 degrees times duration times progress, about -540 degrees
                // per second of flight: duration 0.5 at progress 0.5 adds -135.
                var quaternion = Quaternion.Euler(0f, 0f, duration * -540f * progress + data.rotation);
                context.instance.spriteRenderer.transform.SetPositionAndRotation(position, quaternion);
            }
            else if (data.lookAtTarget)
            {
                // The direction runs from the sprite's last position to the new one, so the sprite
                // faces its heading; the offset flips sign when the curve bends to the positive
                // side.
                var direction = (position - (Vector2)context.instance.spriteRenderer.transform.position).normalized;
                var angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
                var rotationOffset = data.rotation * (context.randomParam > 0f ? -1 : 1);
                var quaternion = Quaternion.Euler(0f, 0f, angle + rotationOffset);
                context.instance.spriteRenderer.transform.SetPositionAndRotation(position, quaternion);
            }
            else
            {
                context.instance.spriteRenderer.transform.position = position;
            }

            // The shadow sits under the sprite at the target's foot height, or keeps its own
            // height when there is no target.
            var onGroundHeight = target != null
                ? target.position2D.y
                : context.instance.shadow.position.y;
            if (data.hasShadow)
                context.instance.shadow.position = new Vector2(position.x, onGroundHeight);
        }

        /// <summary>
        /// Unregisters the callback, resets the pooled object's transforms and the context fields,
        /// then recycles the instance.
        /// </summary>
        private void RemoveProjectile(in ProjectileContext context)
        {
            if (context.instance == null)
            {
                Log.Error("ProjectileContext is null");
                return;
            }

            ProjectileMoveAnimator.Instance.Remove(context);

            context.instance.transform.localRotation = Quaternion.identity;
            context.instance.spriteRenderer.transform.localPosition = Vector2.zero;
            context.instance.shadow.localPosition = Vector2.zero;

            context.timer = 0f;
            context.isLoseTarget = false;
            context.randomParam = 0f;

            PoolManager.Instance.Recycle(context.instance);
        }

        /// <summary>
        /// Follows a quadratic Bezier curve from the start, bent by a control point, to the tracked
        /// end.
        /// </summary>
        private static (Vector2 position, float duration, float progress) TrackingCurveMovement(
            ProjectileContext context)
        {
            var curveIntensity = context.data.curveIntensity;
            var maxAngleVariation = context.data.maxAngleVariation;
            var end = context.endPosition;
            var start = context.startPosition;
            var direction = (end - start).normalized;
            // Zero marks a curve not yet set up, and the roll's sign chooses the side; with
            // maxAngleVariation 0 the roll stays 0, so the control point is rebuilt on each call,
            // on the positive side.
            if (context.randomParam == 0f)
            {
                context.randomParam = Random.Range(-maxAngleVariation, maxAngleVariation);
                context.speedVariation = Random.Range(0.8f, 1.2f);
                var perpendicular = Vector2.Perpendicular(direction) * Mathf.Sign(context.randomParam);
                // The midpoint pushed sideways by curveIntensity: start (0,0), end (4,0), a
                // positive roll and intensity 2 give (2,2), and progress 0.5 lands at (2,1).
                context.curveControlPoint = start + (end - start) / 2 + perpendicular * curveIntensity;
            }

            var distance = Vector2.Distance(start, end);
            // Duration follows the live distance, so progress shifts as the end point moves.
            var duration = distance / (context.speed * context.speedVariation);
            var progress = duration > 0 ? Mathf.Clamp01(context.timer / duration) : 1f;

            var position =
                (1 - progress) * (1 - progress) * start +
                2 * progress * (1 - progress) * context.curveControlPoint +
                Mathf.Pow(progress, 2) * end;

            return (position, duration, progress);
        }

        /// <summary>
        /// Duration uses only the horizontal distance: x from 0 to 4 at speed 8 takes 0.5 s, and a
        /// purely vertical path finishes at once.
        /// </summary>
        private static (Vector2 position, float duration, float progress) LineMovement(in ProjectileContext context)
        {
            var duration = Mathf.Abs(context.endPosition.x - context.startPosition.x) / context.speed;
            var progress = duration > 0 ? Mathf.Clamp01(context.timer / duration) : 1f;
            var position = Vector2.Lerp(context.startPosition, context.endPosition, progress);
            return (position, duration, progress);
        }

        /// <summary>
        /// Horizontal motion is uniform and height is y0 + v t - 4 t²; v is chosen so the height
        /// reaches the end's when t equals the flight time.
        /// </summary>
        private static (Vector2 position, float duration, float progress) TrackingParabolaMovement(
            in ProjectileContext context)
        {
            const float initialGravity = 4f;
            const float peakHeightOffset = 1f;
            var dis = context.endPosition - context.startPosition;
            var speed = context.speed;
            var dx = dis.x;
            var flightTime = Mathf.Abs(dx) / speed;
            var height = dis.y;
            var initialVelocity = (height + initialGravity * flightTime * flightTime) / flightTime;
            // Apex height of that curve, reached at t = v / 8.
            var peakHeight = context.startPosition.y + initialVelocity * initialVelocity / (4f * initialGravity);

            // An arc lower than 1 unit is replaced by a fixed shape that rises for 0.5 s to a
            // 1-unit apex and then falls, with horizontal speed refitted; dx 2, dy 0 and speed 8
            // give time 0.25 and apex 0.0625, so time becomes 1, speed 2 and v 4.
            if (peakHeight < context.startPosition.y + peakHeightOffset)
            {
                var clampedPeakTime = Mathf.Sqrt(4f * initialGravity) / (2f * initialGravity);
                var clampedPeakHeight = initialGravity * clampedPeakTime * clampedPeakTime;
                var clampedFallTime = Mathf.Sqrt(2f * (clampedPeakHeight - height) / (2f * initialGravity));
                flightTime = clampedPeakTime + clampedFallTime;
                speed = Mathf.Abs(dx) / flightTime;
                initialVelocity = (height + initialGravity * flightTime * flightTime) / flightTime;
            }

            // Time is capped at the flight time, so progress reaches exactly 1 at the end.
            var currentTime = Mathf.Min(context.timer, flightTime);
            var currentX = context.startPosition.x + Mathf.Sign(dx) * speed * currentTime;
            var currentY = context.startPosition.y + initialVelocity * currentTime -
                           initialGravity * currentTime * currentTime;

            var position = new Vector2(currentX, currentY);
            var progress = flightTime > 0 ? currentTime / flightTime : 1f;
            return (position, flightTime, progress);
        }
    }
}
