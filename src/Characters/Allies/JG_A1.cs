/*
 * Runs a producing ally that, once at its cell or blocked, alternates between Prepare and Action.
 * In Prepare a timer counts toward the "生产时间" stat; in Action a one-shot completion clip plays.
 * The threshold frame notifies OnProduceBread with the "生产数量" stat, and this class handles that
 * event by spawning a counter popup. The completion callback resets the timer, sets
 * _isProductionCompletion and returns to Prepare.
 */
using Characters.Common;
using Commons.Tools;
using Core.ToolKits;
using UI;
using UI.Counter;
using UnityEngine;

namespace Characters.Allies
{
    /// <summary> 面包师 </summary>
    public class JG_A1 : Ally
    {
        /// <summary> 面包生成位置 </summary>
        public Vector2 breadSpawnLocalPos;
        
        private static class AnimName
        {
            public const string baker_squat_start   = "baker/squat/start";
            public const string baker_squat_idle_1  = "baker/squat/idle1";
            public const string baker_squat_idle_2  = "baker/squat/idle2";
            public const string baker_squat_death   = "baker/squat/death";
            public const string baker_squat_complete= "baker/squat/complete";
            public const string baker_stand_run     = "baker/stand/run";
            public const string baker_stand_death   = "baker/stand/death";
        }
        
        //可以预先定义动画播放队列，然后直接使用
        private static readonly string[] SquatBakerAnimQueue = {AnimName.baker_squat_idle_1, AnimName.baker_squat_idle_1, AnimName.baker_squat_idle_1, AnimName.baker_squat_idle_2};
        /// <summary>
        /// Used on the first Prepare entry: the start clip once, then idle1 three times and idle2.
        /// SquatBakerAnimQueue is the same queue without the start clip, used after a finished
        /// batch.
        /// </summary>
        private static readonly string[] SquatBakerStartAnimQueue = {AnimName.baker_squat_start, AnimName.baker_squat_idle_1, AnimName.baker_squat_idle_1, AnimName.baker_squat_idle_1, AnimName.baker_squat_idle_2};

        /// <summary> 生产计时器 </summary>
        private float _productionTimer;

        /// <summary>
        /// True only between a finished completion clip and the next Prepare entry, which clears
        /// it.
        /// </summary>
        private bool _isProductionCompletion;
        
        protected override void OnSpawn()
        {
            base.OnSpawn();
            _isProductionCompletion = false;
            eventManager.OnReceiveDamage += OnReceiveDamageAnim;
            eventManager.OnProduceBread += OnProduceBread;
            animator.SetAnimState(Controller.AnimState.Move);
        }

        protected override void OnStatsInitialized()
        {
            base.OnStatsInitialized();
            // Starting at half the production time makes the first batch come sooner: with a stat
            // of 20 the first bread appears after 10 seconds in Prepare, and later batches after
            // the full 20.
            _productionTimer = stats.GetValue("生产时间")*0.5f;
        }

        protected override string GetDeathAnimationName()
        {
            return animator.isReached ? AnimName.baker_squat_death : AnimName.baker_stand_death;
        }

        //================================================================================
        // State Transition
        //================================================================================
        
        protected override void TransitionToMove()
        {
            if(animator.ConsumeStateChange)
            {
                animator.MovePlay();
                animator.PlayAnimation(AnimName.baker_stand_run);
            }
            
            // Being blocked also sends the ally into Prepare, so it keeps producing while an enemy
            // stands in front of it.
            if(isEnemyInBlockedRange || animator.isReached)
            {
                animator.MoveStop();
                if(!animator.isReached) EnterCellCenter();
                animator.SetAnimState(Controller.AnimState.Prepare);
            }
        }

        protected override void TransitionToPrepare()
        {
            if(animator.ConsumeStateChange)
            {
                if (_isProductionCompletion)
                {
                    _isProductionCompletion = false;
                    animator.PlayAnimations(SquatBakerAnimQueue, true);
                }
                else
                {
                    animator.PlayAnimations(SquatBakerStartAnimQueue, true);
                }
                voice.TriggerIdleSoundCheck();
            }
            
            _productionTimer += Time.deltaTime;

            // Leaving takes priority over producing; the timer is not reset, so progress carries
            // over when the ally returns to Prepare.
            if (!isEnemyInBlockedRange && !animator.isReached)
            {
                LeaveCellCenter();
                animator.SetAnimState(Controller.AnimState.Move);
            }
            else if (_productionTimer >= stats.GetValue("生产时间"))
            {
                // The bread notification fires on the threshold frame, before the completion clip
                // plays, and a count stat of 2.7 truncates to 2 breads.
                eventManager.NotifyOnProduceBread((int)stats.GetValue("生产数量"));
                animator.SetAnimState(Controller.AnimState.Action);
            }
        }

        protected override void TransitionToAction()
        {
            if(animator.ConsumeStateChange)
            {
                animator.PlayAnimation(AnimName.baker_squat_complete, Controller.AnimCount.Once, OnProduceAnimComplete);
            }
        }
        
        private void OnProduceAnimComplete()
        {
            // The reset happens when the completion clip ends, and the flag makes the following
            // Prepare entry play the loop queue without the start clip.
            _productionTimer = 0f;
            _isProductionCompletion = true;
            animator.SetAnimState(Controller.AnimState.Prepare);
        }
        
        private void OnReceiveDamageAnim(Common.Character attacker, float damage)
        {
            animator.PlayMixedAnimation("default/mixed_hit", Controller.AnimCount.Once, 1, true);
        }

        private void OnProduceBread(int produceCount)
        {
            // 生产面包时，显示面包数量并播放动画
            BreadCounterPopup.Instance.SpawnBreadAndMove(position2D + breadSpawnLocalPos, produceCount, PositionType.WordPosition);
        }
    }
}
