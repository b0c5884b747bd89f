/*
 * Drives an ally that waits in its cell and, each time its attack-speed cooldown runs out, turns
 * into an eagle, flies at the nearest target in range, carries it off and drops it for damage. The
 * animator state picks which TransitionTo method runs, and each one does its one-time setup when
 * ConsumeStateChange is true. An attack goes through Idle, then Prepare (shapeshift, start
 * position saved), then Action (homing flight), then a carry tween that drags the target's head,
 * then GoBack to the saved spot. Both tweens are kept in fields so death, return and GoBack can
 * kill them. _attackTarget is shared by every step of the flight and the carry.
 */
using Commons.Sounds;
using Commons.Tools;
using Characters.Common;
using Characters.Controller;
using Core.Animation;
using DG.Tweening;
using DamageNumbersPro;
using Manager;
using UnityEngine;

namespace Characters.Allies
{
    public class SYG_A1 : Ally
    {
        /// <summary>
        /// Carry offset at zero knockback resistance. StartFollowTween scales both axes by one
        /// minus the resistance.
        /// </summary>
        private static readonly Vector2 MoveOffset = new Vector2(5f, 2f);
        [SerializeField] private SoundGroup shapeshiftSound;
        [SerializeField] private SoundGroup eagleFlySound;

        private static class Anim
        {
            public const string eagle_idle_curse = "eagle/idle_curse";
            public const string eagle_fly = "eagle/fly";
            public const string eagle_go_back = "eagle/go_back";
            public const string eagle_shapeshift = "eagle/shapeshift";
        }

        private const float EagleFlySpeed = 8f;

        private bool _isAttacked;
        /// <summary>
        /// Skeleton position saved when Prepare starts. GoBack flies back to it.
        /// </summary>
        private Vector3 _originalPosition;
        /// <summary>
        /// Attack cooldown in seconds. Idle counts it up and compares it with 1 / AttSpeed.
        /// </summary>
        private float _timer;
        private Character _attackTarget;
        private Vector2 _attackTargetPosition;
        /// <summary>
        /// Seconds since the last idle voice check, counted while an enemy is in range but the
        /// cooldown is still running.
        /// </summary>
        private float _triggeredIdleSoundTimer;
        private Tweener _movementTweener;
        private Tweener _followTweener;

        /// <summary>
        /// Limits OnMoveUpdate retargeting to one pass per 0.1 s of Time.time. The same 0.1 is also
        /// the catch-up distance and an extra lift on the carry end point.
        /// </summary>
        private float _lastUpdateTimestamp = 0f;
        private const float UpdateInterval = 0.1f;

        protected override void OnSpawn()
        {
            base.OnSpawn();
            _isAttacked = false;
            _attackTarget = null;
            animator.SetAnimState(AnimState.Move);
            // Ties shapeshiftSound to this Spine event, so the sound plays at the frame the
            // animation marks.
            animator.SetSpineEvent("audio_mario_grow", () =>
            {
                SoundManager.Instance.PlaySound(shapeshiftSound, true);
            });
        }

        protected override void OnStatsInitialized()
        {
            base.OnStatsInitialized();
            // The cooldown starts at 80% of one attack period. With AttSpeed 2, the timer starts
            // at 0.4 and passes the 0.5 threshold after 0.1 s in Idle.
            _timer = 1f / stats.AttSpeed * 0.8f;
        }

        /// <summary>
        /// Both tweens are killed so callbacks do not run on a dead or pooled unit; a target still
        /// being carried is dropped to its row and released.
        /// </summary>
        protected override void OnDeath()
        {
            base.OnDeath();
            _movementTweener?.Kill();
            if (_followTweener.IsPlaying())
            {
                // Copied to a local so the fall callback still releases this character even if
                // _attackTarget is reassigned before it lands.
                var target = _attackTarget;
                // Drops the target straight down to its cell's y, keeping its x.
                CharacterHelper.FallCharacter(target, new Vector2(target.position2D.x, target.currentCell.pointPos.y), () =>
                {
                    target.shadow.LockedY = false;
                    target.animator.Restrained(false);
                });
            }
            _followTweener?.Kill();
        }

        protected override void OnReturn()
        {
            base.OnReturn();
            _movementTweener?.Kill();
            _followTweener?.Kill();
        }

        protected override string GetDeathAnimationName() => DefaultAnimName.default_death;

        private static float GetFlyDuration(Vector2 position1, Vector2 position2)
        {
            // Flight time at 8 units per second, with a 0.2 s floor. 4 units gives 0.5 s. 1 unit
            // gives 0.2 s instead of 0.125 s.
            return Mathf.Max(Vector3.Distance(position1, position2) / EagleFlySpeed, 0.2f);
        }

        private static float GetFlyDuration(float distance)
        {
            // A negative distance counts as zero, so the result falls to the 0.2 s floor.
            distance = Mathf.Max(distance, 0);
            return Mathf.Max(distance / EagleFlySpeed, 0.2f);
        }

        protected override void TransitionToMove()
        {
            if (animator.ConsumeStateChange)
            {
                animator.MovePlay();
                animator.PlayAnimation(DefaultAnimName.default_run);
            }

            // Stops when an enemy blocks the way or the path end is reached. Only a blocked stop
            // re-enters the cell center.
            if (isEnemyInBlockedRange || animator.isReached)
            {
                animator.MoveStop();
                if (!animator.isReached) EnterCellCenter();
                animator.SetAnimState(AnimState.Idle);
            }
        }

        protected override void TransitionToIdle()
        {
            if (animator.ConsumeStateChange)
            {
                animator.PlayAnimation(_isAttacked ? Anim.eagle_idle_curse : DefaultAnimName.default_idle);
                // Set to the 3 s threshold so the first cooling tick with an enemy in range runs
                // the voice check at once, and then once every 3 s.
                _triggeredIdleSoundTimer = 3;
            }

            if (isEnemyInAttackRange)
            {
                // The check is strictly greater, so a timer set exactly to 1 / AttSpeed fires on
                // the next tick, once deltaTime has been added.
                if (_timer > 1f / stats.AttSpeed)
                {
                    _timer = 0f;
                    animator.SetAnimState(AnimState.Prepare);
                }
                else
                {
                    animator.PlayAnimation(Anim.eagle_idle_curse);

                    _triggeredIdleSoundTimer += Time.deltaTime;
                    if (_triggeredIdleSoundTimer > 3)
                    {
                        _triggeredIdleSoundTimer = 0;
                        voice.TriggerIdleSoundCheck();
                    }
                }
            }
            else if (!isEnemyInBlockedRange && !animator.isReached)
            {
                // No enemy in range and the way is clear, so the unit walks on.
                LeaveCellCenter();
                animator.SetAnimState(AnimState.Move);
            }
            else
            {
                animator.PlayAnimation(DefaultAnimName.default_idle);
            }

            // Runs on every Idle tick, including the one that reset it, so the new cooldown starts
            // from this frame's deltaTime.
            _timer += Time.deltaTime;
        }

        protected override void TransitionToPrepare()
        {
            if (animator.ConsumeStateChange)
            {
                animator.PlayAnimation(Anim.eagle_shapeshift, AnimCount.Once, OnPrepareAnimComplete);
                // Must be saved before Action, because GoBack returns here after the flight.
                _originalPosition = SkeletonTransform.position;
            }
        }

        protected override void TransitionToAction()
        {
            if (animator.ConsumeStateChange)
            {
                animator.PlayAnimation(Anim.eagle_fly);
                // The target is picked only when the flight starts. TryGetValidTarget replaces it
                // later if it dies.
                _attackTarget = combat.GetNearestTargetInAttackRange();
                if (_attackTarget is null)
                {
                    animator.SetAnimState(AnimState.GoBack);
                    // Setting the timer to the threshold lets Idle retry on its next tick instead
                    // of waiting a full cooldown.
                    _timer = 1f / stats.AttSpeed;
                    return;
                }
                eventManager.NotifyOnAttackStart(new[] { _attackTarget }, stats.AttackFloating);
                // Shadow Y stays held and the unit stays unselectable until the go_back animation
                // ends.
                shadow.LockedY = true;
                Selectable = false;
                if (!StartMoveTween())
                {
                    animator.SetAnimState(AnimState.GoBack);
                    _timer = 1f / stats.AttSpeed;
                }
            }
        }

        protected override void TransitionToGoBack()
        {
            if (animator.ConsumeStateChange)
            {
                _movementTweener?.Kill();
                _followTweener?.Kill();
                // Mirrors the skeleton for the return flight. OnComplete sets it back to 1.
                animator.spineSkeleton.ScaleX = -1;
                float flyDuration = GetFlyDuration(SkeletonTransform.position, _originalPosition);
                // Kept like the flight, so death or return kills it before its callbacks run.
                _movementTweener = SkeletonTransform.DOMove(_originalPosition, flyDuration).OnComplete(() =>
                {
                    animator.spineSkeleton.ScaleX = 1;
                    animator.PlayAnimation(Anim.eagle_go_back, AnimCount.Once, () =>
                    {
                        shadow.LockedY = false;
                        Selectable = true;
                        // After landing, the unit walks on if the way is clear, otherwise it waits
                        // in Idle.
                        if (!isEnemyInBlockedRange && !animator.isReached)
                        {
                            LeaveCellCenter();
                            animator.SetAnimState(AnimState.Move);
                        }
                        else
                        {
                            animator.SetAnimState(AnimState.Idle);
                        }
                    });
                });
            }
        }

        private bool StartMoveTween()
        {
            if (!TryGetValidTarget()) return false;

            SoundManager.Instance.PlaySound(eagleFlySound, true);
            var targetPosition = _attackTarget.HeadPosition;
            var flyDuration = GetFlyDuration(targetPosition, SkeletonTransform.position);
            _movementTweener?.Kill();
            // Linear tween toward the target's head. OnMoveUpdate keeps retargeting it, and
            // reaching the end starts the carry.
            _movementTweener = SkeletonTransform.DOMove(targetPosition, flyDuration)
                .SetEase(Ease.Linear)
                .OnUpdate(OnMoveUpdate) // 位置改变时，会调用OnMoveUpdate
                .OnComplete(StartFollowTween);
            return true;
        }

        private void StartFollowTween()
        {
            if (!TryGetValidTarget())
            {
                animator.SetAnimState(AnimState.GoBack);
                return;
            }

            // A target that is already Restrained is not lifted again. It takes the hit at once
            // and the eagle returns.
            if (_attackTarget.animator.AnimState == AnimState.Restrained)
            {
                _attackTarget?.combat.ReceiveDamage(stats.AttackData);
                animator.SetAnimState(AnimState.GoBack);
                return;
            }
            _attackTarget.shadow.LockedY = true;
            _attackTarget.animator.Restrained(true);
            eventManager.NotifyOnAttackEnd(new[] { _attackTarget }, stats.AttackFloating);
            
            float resistance = _attackTarget.stats.TryGetResistance(Items.Cards.ResistanceType.Knockback);
            // Knockback resistance, clamped to 0..1, scales both offset and duration. Resistance
            // 0.25 keeps 0.75 of each. Resistance 1 leaves only the 0.1 lift, with zero duration.
            float resistanceProportion = 1 - Mathf.Clamp01(resistance);

            float x = SkeletonTransform.position.x + MoveOffset.x * resistanceProportion;
            float y = SkeletonTransform.position.y + MoveOffset.y * resistanceProportion + UpdateInterval;
            // The clamp's min equals the value, so it only caps x at the row's defense line. From
            // (0,0) at proportion 0.75, the end point is (3.75, 1.6) unless the line is nearer.
            Vector2 endValue = new Vector2(Mathf.Clamp(x, x, GameManager.GetDefenseLinePositionX(currentCell.row)), y);
            // That end point is about 4.08 units away, which gives 0.51 s, then about 0.38 s after
            // scaling by 0.75.
            float flyDuration = GetFlyDuration(endValue, SkeletonTransform.position);
            _followTweener?.Kill();
            _followTweener = SkeletonTransform.DOMove(endValue, flyDuration * resistanceProportion)
                .SetEase(Ease.Linear)
                .OnUpdate(OnFollowUpdate)
                .OnComplete(OnFollowComplete);
        }

        private void OnMoveUpdate()
        {
            if (Time.time - _lastUpdateTimestamp < UpdateInterval) return;
            _lastUpdateTimestamp = Time.time;

            if (!TryGetValidTarget()) return;

            var targetPosition = _attackTarget.HeadPosition;
            float distance = Vector3.Distance(targetPosition, SkeletonTransform.position);
            // Within 0.1 units counts as caught. The carry starts first, and the move tween is
            // killed afterwards without completing, so its OnComplete does not start a second
            // carry.
            if (distance < UpdateInterval)
            {
                StartFollowTween();
                _movementTweener.Kill();
                return;
            }

            float flyDuration = GetFlyDuration(distance);
            // Retargets to the head's current position, with a duration based on the remaining
            // distance (2.4 units gives 0.3 s), restarting from where the eagle is now.
            _movementTweener.ChangeEndValue(targetPosition, flyDuration ,true);
        }

        private bool TryGetValidTarget()
        {
            // A null or dead target is replaced by the nearest one in range. If none is left, the
            // eagle returns and the cooldown is set so Idle can retry at once.
            if (_attackTarget is null || _attackTarget.isDeath)
            {
                _attackTarget = combat.GetNearestTargetInAttackRange();
                if (_attackTarget is null)
                {
                    animator?.SetAnimState(AnimState.GoBack);
                    _timer = 1f / stats.AttSpeed;
                    return false;
                }
            }
            return true;
        }

        private void OnFollowUpdate()
        {
            if (_attackTarget is null)
            {
                animator.SetAnimState(AnimState.GoBack);
                _followTweener.Kill();
                return;
            }

            // Pins the carried target's head to the eagle on each tween update.
            _attackTarget.HeadPosition = SkeletonTransform.position;
        }

        

        private void OnFollowComplete()
        {
            // The return is requested first. The target is then dropped to its cell's y, keeping
            // its current x and z.
            animator.SetAnimState(AnimState.GoBack);
            if (_attackTarget is null) return;
            Vector3 position = new Vector3(_attackTarget.transform.position.x, _attackTarget.currentCell.pointPos.y, _attackTarget.transform.position.z);
            CharacterHelper.FallCharacter(_attackTarget, position, OnFallCharacterComplete);
        }

        private void OnFallCharacterComplete()
        {
            _attackTarget.shadow.LockedY = false;
            _attackTarget.animator.Restrained(false);
            // Damage is dealt only after the fall ends and the restraint is lifted.
            _attackTarget.combat.ReceiveDamage(stats.AttackData);
        }

        private void OnPrepareAnimComplete()
        {
            // If the way cleared during the shapeshift, the attack is dropped and the unit walks
            // on. The cooldown reset in Idle stays used up.
            if (!isEnemyInBlockedRange && !animator.isReached)
            {
                LeaveCellCenter();
                animator.SetAnimState(AnimState.Move);
            }
            else
            {
                animator.SetAnimState(AnimState.Action);
            }
        }
    }

}
