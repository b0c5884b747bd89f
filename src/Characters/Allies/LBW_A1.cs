/*
 * Runs a card-throwing ally whose life is a bean count. The count starts at DefaultBeanCount, and
 * each attack gains or loses BeanChangeCount depending on whether a joker sprite index was
 * reported; the ally kills itself at 0. Targeting is its own scan of active enemies, refreshed
 * only on frames Timer.IsActionFrame accepts and kept in _targetEnemy between scans. The
 * "throw-card" spine event only sets _isAttackEvent, and the next Action update consumes it and
 * runs AttackHandle.
 */
using Characters.Common;
using Commons.CustomComponent;
using Commons.Particles;
using Commons.Tools;
using Core.ToolKits;
using Items.Projectiles;
using Items.SkillEffects;
using UnityEngine;
using Object = UnityEngine.Object;
using Timer = Core.ToolKits.Timer;

namespace Characters.Allies
{
    /// <summary> 拉布文 </summary>
    public class LBW_A1 : Ally
    {
        private static class Anim
        {
            public const string playing_card_attack = "playing_card/attack";
        }
        private static class Event
        {
            public const string throw_card = "throw-card";
        }
        
        [SerializeField] private ProjectileSO projectile;
        [SerializeField] private SpriteNumber beanNumberText;
        [SerializeField] private BuffModifier luckyBuff;
        
        private const int DefaultBeanCount = 20;
        private const int BeanChangeCount = 5;

        private bool _hasJoker;
        private bool _hasBlackJoker;
        private bool _isAttackEvent;
        private float _timer;
        private int _beanCount;
        
        /// <summary>
        /// Reused buffer: AttackHandle fills all 17 slots with the current target on each attack
        /// instead of allocating a new array.
        /// </summary>
        private readonly Character[] _targetEnemies = new Character[17];
        
        private Enemy _targetEnemy;
        
        private int _frameCount;

        
        protected override void OnStart()
        {
            base.OnStart();
        }

        protected override void OnSpawn()
        {
            base.OnSpawn();
            foreach (var effect in projectile.effects)
            {
                var cloneEffect = effect.Clone();
                cloneEffect.ApplyEffect(this);
                
                // Each clone is applied to this character and also reports its selected sprite
                // index back here, which sets the joker flags that AttackHandle reads.
                cloneEffect.OnProjectileSpriteIndexSelected += OnProjectileSpriteIndexSelected;
            }

            eventManager.OnReceiveDamage += OnReceiveDamageAnim;
            animator.SetSpineEvent(Event.throw_card, OnSpineAttackEvent);
            animator.SetAnimState(Controller.AnimState.Move);

            SetBeanCount(DefaultBeanCount);
        }
        
        protected override string GetDeathAnimationName()
        {
            return "default/death";
        }

        //================================================================================
        // State Transition
        //================================================================================
        
        protected override void TransitionToMove()
        {
            if(animator.ConsumeStateChange)
            {
                animator.MovePlay();
                animator.PlayAnimation("default/run");
            }
            
            if(isEnemyInBlockedRange)
            {
                animator.MoveStop();
                if(!animator.isReached) EnterCellCenter();
                animator.SetAnimState(Controller.AnimState.Action);
            }
            else if(animator.isReached) animator.SetAnimState(Controller.AnimState.Idle);
        }

        protected override void TransitionToIdle()
        {
            if(animator.ConsumeStateChange)
            {
                animator.PlayAnimation("default/idle");
                voice.TriggerIdleSoundCheck();
            }

            // TryGetNearestEnemy also returns false on frames it skips, so Idle moves to Action
            // only on a scanning frame that finds a target.
            if (TryGetNearestEnemy())
            {
                animator.SetAnimState(Controller.AnimState.Action);
            }
            else
            {
                if (!isEnemyInBlockedRange && !animator.isReached)
                {
                    LeaveCellCenter();
                    animator.SetAnimState(Controller.AnimState.Move);
                }
            }
        }

        protected override void TransitionToAction()
        {
            if(animator.ConsumeStateChange)
            {
                animator.PlayAnimation(Anim.playing_card_attack);
            }
            
            // The return value is ignored here; Action relies on _targetEnemy, which keeps its
            // last value on skipped frames.
            TryGetNearestEnemy();
            
            if (!isEnemyInBlockedRange && !animator.isReached)
            {
                LeaveCellCenter();
                animator.SetAnimState(Controller.AnimState.Move);
            }
            else if (_isAttackEvent)
            {
                _isAttackEvent = false;

                // If the last scan cleared the target, the throw event passes with no attack and
                // no change in beans.
                if (_targetEnemy) AttackHandle();
            }
            else if(_targetEnemy is null) animator.SetAnimState(Controller.AnimState.Idle);
        }

        private void AttackHandle()
        {
            // The flags are cleared before notifying, so only sprite indexes reported during this
            // attack's NotifyOnAttackStart count when they are read right after.
            _hasJoker = false;
            _hasBlackJoker = false;
               
            for(var i = 0; i < 17; ++i) _targetEnemies[i] = _targetEnemy;

            eventManager.NotifyOnAttackStart(_targetEnemies, stats.AttackFloating);
            
            // 判断是否攻击到了JOKER
            if (_hasJoker || _hasBlackJoker)
            {
                // Both jokers in one throw play the double-joker effect and add luckyBuff under a
                // fixed id as well as 5 beans; either joker alone adds only 5 beans, with its own
                // effect.
                if (_hasJoker && _hasBlackJoker)
                {
                    EffectsManager.Instance.PlayEffect(EffectName.Skill_LbwDoubleJokerCard, ChestPosition, new EffectParams()
                    {
                        followTarget = chestFollower,
                    });
                    
                    ChangeBeanCount(BeanChangeCount);
                    
                    buff.AddBuff("default_buff_id", luckyBuff);
                }
                else if (_hasJoker)
                {
                    EffectsManager.Instance.PlayEffect(EffectName.Skill_LbwJokerCard, ChestPosition, new EffectParams()
                    {
                        followTarget = chestFollower,
                    });
                    
                    ChangeBeanCount(BeanChangeCount);
                }
                else
                {
                    EffectsManager.Instance.PlayEffect(EffectName.Skill_LbwBlackJokerCard, ChestPosition, new EffectParams()
                    {
                        followTarget = chestFollower,
                    });
                    
                    ChangeBeanCount(BeanChangeCount);
                }
            }
            else
            {
                // A throw with no joker costs 5 beans: from the starting 20, four such throws in a
                // row give 15, 10, 5 and then 0, which kills the ally.
                ChangeBeanCount(-BeanChangeCount);
            }
        }

        private void OnReceiveDamageAnim(Common.Character attacker, float damage)
        {
            animator.PlayMixedAnimation("default/mixed_hit", Controller.AnimCount.Once, 1, true);
        }

        private void OnSpineAttackEvent()
        {
            _isAttackEvent = true;
        }
        
        private void OnProjectileSpriteIndexSelected(int index)
        {
            switch (index)
            {   
                // Only indexes 52 and 53 matter here; any other index leaves both flags as they
                // are.
                case 52: _hasBlackJoker = true; break;
                case 53: _hasJoker = true; break;
            }
        }
        
        private bool TryGetNearestEnemy()
        {
            if (!Timer.IsActionFrame(ref _frameCount, 10)) return false;
            
            var poolManager = PoolManager.Instance;
            var enemies = poolManager.ActiveEnemies;
            var count = enemies.Count;
            if (count == 0)
            {
                _targetEnemy = null;
                return false;
            }

            var attackRange = stats.AttRange;
            var sqrAttackRange = attackRange * attackRange;
            var minSqrDistance = float.MaxValue;
            Enemy selectedTarget = null;

            foreach (var enemy in enemies)
            {
                if (!enemy.Selectable) continue;
                
                var currentCell = enemy.currentCell;
                if (currentCell is null) continue;

                // Skips enemies whose x is greater than the defense-line x of their cell's row, so
                // only enemies at or before that line are considered.
                if(Manager.GameManager.GetDefenseLinePositionX(currentCell.row) < enemy.position2D.x)
                    continue;

                var direction = enemy.position2D - position2D;
                var xDistance = direction.x;

                // Only enemies strictly to the right of this ally count; one at the same x or
                // behind it is ignored.
                if(xDistance <= 0) continue;
                // Squared distances avoid a square root: with AttRange 3 the limit is 9, so an
                // enemy offset by (2, 1) has 5 and is in range.
                var sqrDistance = Vector2.SqrMagnitude(direction);
                
                if (sqrDistance > sqrAttackRange) continue;
                
                // The check uses greater-than, so an enemy at an equal distance replaces the
                // earlier one, and the last of a tie wins.
                if(sqrDistance > minSqrDistance) continue;
                
                minSqrDistance = sqrDistance;
                selectedTarget = enemy;
            }
            _targetEnemy = selectedTarget;
            return _targetEnemy != null;
        }
        
        private void ChangeBeanCount(int change) => SetBeanCount(_beanCount + change);
        private void SetBeanCount(int count)
        {
            // Clamps at 0, so a drop below zero still ends at 0 and triggers KillSelf below.
            _beanCount = Mathf.Max(count, 0);
            // For a positive count the label is the number with the suffix from the format string,
            // so 25 gives "25万"; at 0 it is just "0".
            beanNumberText.Number = _beanCount <= 0 
                ? "0"
                : $"{count}万";

            if (_beanCount <= 0)
            {
                KillSelf();
            }
        }
    }
}
