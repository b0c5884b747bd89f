/*
 * Drives a character's Spine skeleton and its walk along a waypoint path, as one controller reused
 * through pooling: Spawn resets it and Return stops sound, clears the path and empties every
 * track. Update moves the character only between MovePlay and MoveStop. Each frame it takes
 * pathList from the front until the list is empty, then raises move-complete once. SetAnimState
 * records the logical state and raises a one-shot flag; state handlers read that flag through
 * ConsumeStateChange to run their entry step once. Track 0 holds the main animation, and the mixed
 * methods layer extra animations on other tracks that can fade out when done.
 */
using System;
using System.Collections.Generic;
using Characters.Common;
using Commons;
using Commons.Sounds;
using Commons.Tools;
using Items.Cards;
using Spine;
using UnityEngine;
using Spine.Unity;

namespace Characters.Controller
{
    /// <summary>
    /// A waypoint of the movement path. ProcessMovement walks to position and reads pointName only
    /// to play the door sound for HouseDoor.
    /// </summary>
    public struct MovePointInfo
    {
        public MovePointName pointName;
        public Vector2 position;

        public MovePointInfo(MovePointName pointName, Vector2 position) : this()
        {
            this.pointName = pointName;
            this.position = position;
        }
    }

    public class AnimationController : ICharacterController, IPoolable
    {
        private readonly Character _character;

        public readonly SkeletonAnimation skeletonAnimation;

        /// <summary>
        /// Raised by Spawn and by each real state change, and cleared by the first read of
        /// ConsumeStateChange. Only one reader per change sees true; a second read in the same tick
        /// gets false.
        /// </summary>
        private bool _stateChangeFlag;
        /// <summary>
        ///     当动画切换之后，会false
        /// </summary>
        public bool ConsumeStateChange
        {
            get
            {
                if (!_stateChangeFlag)
                    return false;
                _stateChangeFlag = false;
                return true;
            }
        }
        public const string StartingAnimationName = "starting";
        /// <summary>
        /// Name last started on track 0 by PlayAnimation or PlayAnimations. Return clears it, so a
        /// pooled character can replay the same first animation.
        /// </summary>
        private string _curAnimName;
        private float _enemyCellDistance;
        private TrackEntry _mainTrackEntry;
        private TrackEntry _mixTrackEntry;
        private bool _moveEnable;
        /// <summary>
        /// Waypoints still to visit, nearest first. MovePlay fills it unless a return path was
        /// already built, and ProcessMovement removes each point as it is reached.
        /// </summary>
        public LinkedList<MovePointInfo> pathList = new();
        private System.Action _gizmosDelegate;
        private bool _isReturnToSpawnPoint; // 结束后回到初始位置等待，角色会等待这个标识位为true
        /// <summary>
        /// Limits the door sound to one play per waypoint. It is set when heading to a HouseDoor
        /// point, and cleared on reaching that point and on each MovePlay.
        /// </summary>
        private bool _movePointCheck;
        /// <summary>
        /// True once the path has run out; reset on Spawn and whenever the state switches to Move.
        /// </summary>
        public bool isReached { get; private set; }
        public Spine.Unity.SkeletonDataAsset skeletonDataAsset => skeletonAnimation.skeletonDataAsset;
        public AnimState AnimState { get; private set; }
        public Skeleton spineSkeleton => skeletonAnimation.skeleton;
        private Sound _stepSound;

        /// <summary>
        /// 1 unless the skeleton starts flipped on X, then -1; effects use it as their facing.
        /// </summary>
        public int SkeletonDirection => skeletonAnimation.initialFlipX ? -1 : 1;

        public AnimationController(in Character character)
        {
            _character = character;
            skeletonAnimation = _character.GetComponentInChildren<SkeletonAnimation>(true);
        }

        public void Start()
        {
        }

        /// <summary>
        ///     构造时
        /// </summary>
        public void Spawn()
        {
            // Raised so the first state handler after spawning runs its entry step for Move.
            _stateChangeFlag = true;
            isReached = false;
            _isReturnToSpawnPoint = false;
            AnimState = AnimState.Move;
            _stepSound = null;
            // Allies face right; every other type is flipped.
            spineSkeleton.ScaleX = _character.characterType == CharacterType.Ally ? 1 : -1;
            skeletonAnimation.Skeleton.A = 0; // 将骨骼透明度设为0，不然会出现返回时角色会显示在上一个地图的bug
        }

        /// <summary>
        ///     数据初始化完成后
        /// </summary>
        public void StatsInitialized()
        {
        }

        /// <summary>
        ///     销毁前
        /// </summary>
        public void Return()
        {
            _moveEnable = false;
            _stepSound?.Stop();
            pathList.Clear();
            _curAnimName = null;
            // ClearTracks stops every track, and Update(0) applies that at once without advancing
            // time, so no pose of the old animation is left.
            skeletonAnimation.AnimationState.ClearTracks();
            skeletonAnimation.Update(0);
        }

        public void Update()
        {
            if (_moveEnable) ProcessMovement();
        }

        public void MovePlay()
        {
            // A path built by ReturnToSpawnPoint is kept; otherwise the character writes a new
            // path into pathList.
            if (!_isReturnToSpawnPoint) _character.GenerateMovePath(ref pathList);

            _moveEnable = true;
            _movePointCheck = false;
            if (_character is Ally)
            {
                _stepSound = SoundManager.Instance.PlaySound(SoundName.SFX_step_run_dirty, MixerType.SFX);
            }
            else if (_character is Enemy)
            {
                _stepSound = SoundManager.Instance.PlaySound(SoundName.SFX_step_walk_dirty, MixerType.SFX);
            }
        }

        public void MoveStop()
        {
            _moveEnable = false;
            _stepSound?.Stop();
            // Forgotten once stopped, since the sound pool may reuse it for another sound.
            _stepSound = null;
        }

        private readonly Dictionary<string, Spine.AnimationState.TrackEntryEventDelegate> _eventHandlers =
            new Dictionary<string, Spine.AnimationState.TrackEntryEventDelegate>();

        /// <summary>
        /// Spine raises Event for every event of every animation, so each listener filters by name.
        /// The dictionary is keyed by event name, so it holds one listener per name, and a later
        /// call for the same name replaces the callback.
        /// </summary>
        public void SetSpineEvent(string eventName, Callback action)
        {
            // 先清除已存在的注册（避免重复）
            RemoveSpineEvent(eventName);

            // 创建新函数
            Spine.AnimationState.TrackEntryEventDelegate newListener = (entry, e) =>
            {
                if (e.Data.Name == eventName)
                    action?.Invoke();
            };

            // 注册新函数
            skeletonAnimation.state.Event += newListener;
            _eventHandlers[eventName] = newListener;
        }

        /// <summary>
        ///     移除指定字典事件
        /// </summary>
        private void RemoveSpineEvent(string eventName)
        {
            if (_eventHandlers.TryGetValue(eventName, out var existingListener))
            {
                skeletonAnimation.state.Event -= existingListener;
                _eventHandlers.Remove(eventName);
            }
        }

        /// <summary>
        ///     设置动画状态机状态
        /// </summary>
        /// <param name="newState"></param>
        public void SetAnimState(AnimState newState)
        {
            // 不相同状态才能切换
            if (AnimState == newState)
                return;
            AnimState = newState;
            _stateChangeFlag = true;
            // Repeating the current state returns before this, so it neither notifies listeners
            // nor raises the flag.
            _character.eventManager.NotifyOnAnimationChanged(newState);

            // Clearing isReached lets a fresh walk report completion again.
            if (newState == AnimState.Move)
                isReached = false;
        }

        /// <summary>
        ///     播放单个动画，可循环或者非循环
        /// </summary>
        /// <param name="animationName"></param>
        /// <param name="playCount">播放次数，0为循环，大于0为循环多少次</param>
        /// <param name="completeCallback"></param>
        public TrackEntry PlayAnimation(string animationName, int playCount = 0,
            Callback completeCallback = null)
        {
            // Asking again for the animation already on track 0 returns null. It neither restarts
            // the animation nor attaches completeCallback.
            if (animationName == _curAnimName)
                return null;
            _curAnimName = animationName;

            // 动画开始时，显示骨骼
            if (skeletonAnimation.Skeleton.A == 0) // 如果角色隐藏了，那就显示，不能写其它动画逻辑是否判定骨骼透明
                skeletonAnimation.Skeleton.A = 1;

            // playCount 0 loops. Any other count starts one non-looping play, and counts below 2,
            // negatives included, add nothing more.
            var entry = skeletonAnimation.AnimationState.SetAnimation(0, animationName, playCount == 0);

            // Example: playCount 3 sets one play and queues two more with no delay. entry ends up
            // as the last one, so Complete fires after the third play.
            if (playCount > 1)
            {
                for (var i = 0; i < playCount - 1; i++)
                    entry = skeletonAnimation.AnimationState.AddAnimation(0, animationName, false, 0);
            }

            // On a looping entry Spine raises Complete at the end of every loop, so the callback
            // can run repeatedly.
            if (completeCallback != null) entry.Complete += _ => { completeCallback(); };

            return entry;
        }

        /// <summary>
        ///     播放多个动画并可指定哪个轨道是否循环
        /// </summary>
        /// <param name="animationNames"></param>
        /// <param name="isLoopLast"></param>
        /// <param name="completeCallback"></param>
        /// <returns></returns>
        public TrackEntry PlayAnimations(string[] animationNames, bool isLoopLast = false,
            Callback completeCallback = null)
        {
            if (animationNames.Length == 0)
                return null;

            // Only the first name is recorded, so a later PlayAnimation of that name is ignored;
            // this method never checks _curAnimName.
            _curAnimName = animationNames[0];

            var entry = skeletonAnimation.AnimationState.SetAnimation(0, animationNames[0], false);
            for (var i = 1; i < animationNames.Length; i++)
            {
                entry = skeletonAnimation.AnimationState.AddAnimation(0, animationNames[i], false, 0);
            }

            // Only the last entry can loop, and the callback is attached to it. With isLoopLast
            // set, the callback fires at the end of each loop of that last animation.
            entry.Loop = isLoopLast;
            if (completeCallback != null) entry.Complete += _ => { completeCallback(); };

            return entry;
        }

        /// <summary>
        ///     播放被攻击等额外动画，默认播放一次
        /// </summary>
        /// <param name="animationName"></param>
        /// <param name="playCount">播放次数，0为循环，大于0为循环多少次</param>
        /// <param name="trackIndex"></param>
        /// <param name="isClearTrack"></param>
        /// <returns></returns>
        public TrackEntry PlayMixedAnimation(string animationName, int playCount = 0, int trackIndex = 1,
            bool isClearTrack = true)
        {
            // Plays on its own track over track 0 and leaves _curAnimName untouched, so layering
            // never blocks a main-track change.
            var entry = skeletonAnimation.AnimationState.SetAnimation(trackIndex, animationName, playCount == 0);

            if (playCount > 1)
            {
                for (var i = 0; i < playCount - 1; i++)
                    entry = skeletonAnimation.AnimationState.AddAnimation(trackIndex, animationName, false, 0);
            }

            // entry is the last play, so the track is cleared after all of them. A looping mix
            // (playCount 0) is never cleared automatically; the 0.2 second fade lets the main track
            // show again.
            if (isClearTrack && playCount != 0)
                entry.Complete += _ =>
                {
                    skeletonAnimation.AnimationState.SetEmptyAnimation(trackIndex, 0.2f);
                };

            return entry;
        }

        /// <summary>
        ///     播放多个额外动画，可指定最后一个循环
        /// </summary>
        /// <param name="animationNames"></param>
        /// <param name="loopLast"></param>
        /// <param name="trackIndex"></param>
        /// <param name="isClearTrack"></param>
        /// <returns></returns>
        public TrackEntry SetMixedAnimations(string[] animationNames, bool loopLast = false, int trackIndex = 1,
            bool isClearTrack = true)
        {
            if (animationNames.Length == 0)
                return null;

            // A single name is also the last one, so it loops when loopLast is set.
            var entry = skeletonAnimation.AnimationState.SetAnimation(trackIndex, animationNames[0], animationNames.Length == 1 & loopLast);

            for (var i = 1; i < animationNames.Length; i++)
            {
                // With three names and loopLast set, only index 2 loops; the non-short-circuit &
                // on two bools gives the same result as && here.
                var looping = i == animationNames.Length - 1 & loopLast;
                entry = skeletonAnimation.AnimationState.AddAnimation(trackIndex, animationNames[i], looping, 0);
            }


            // A looping last animation never completes, so no fade is attached in that case.
            if (isClearTrack && !loopLast)
                entry.Complete += _ =>
                {
                    skeletonAnimation.AnimationState.SetEmptyAnimation(trackIndex, 0.2f);
                };

            return entry;
        }

        /// <summary>
        ///     （击晕、减速、禁锢、固定）
        /// </summary>
        /// <param name="isRestrain"></param>
        public void Restrained(bool isRestrain = true)
        {
            if (isRestrain)
            {
                // A Restrain resistance above 0.99 counts as immunity: state, movement and
                // selectability stay as they are.
                if (_character.stats.TryGetResistance(ResistanceType.Restrain) > 0.99f) // 对固定效果完全免疫
                    return;
                SetAnimState(AnimState.Restrained);
                MoveStop();
                _character.Selectable = false;
                PlayAnimation(DefaultAnimName.default_restrain, AnimCount.Once);
            }
            else
            {
                // Releasing only makes the character selectable again; the state stays Restrained
                // until other code changes it.
                _character.Selectable = true;
            }
        }

        /// <summary>
        ///     回到原点，还职业的时候使用
        /// </summary>
        public void ReturnToSpawnPoint()
        {
            if (_character is not Ally ally) return; // 只有我方角色才能执行这个动作
            pathList.Clear();
            // The return path replaces what was left of the old one. The flag set next stops
            // MovePlay from overwriting it.
            ally.GenerateReturnToSpawnPointMovePath(ref pathList);
            _isReturnToSpawnPoint = true;
            ally.combat.StopRaycasting();
            ally.SetColliderEnable(false);
            // ScaleX -1 faces the skeleton opposite to the Ally facing that Spawn sets.
            spineSkeleton.ScaleX = -1;
            SetAnimState(AnimState.Move);
            // The ally is destroyed once this walk completes. A new handler is added on each call.
            ally.eventManager.OnMoveComplete += () =>
            {
                ally.DestroyCharacter();
            };
            ally.currentCell = null; //清除在地图记录的listNode
        }

        private void ProcessMovement()
        {
            // 走到终点停止移动并广播通知小人发起攻击
            if (pathList.Count == 0)
            {
                // isReached limits the arrival work to a single run. An Enemy first calls
                // Wasted.Instance.Play, then move-complete is broadcast, and MoveStop turns off
                // the Update-driven movement.
                if (!isReached)
                {
                    if (_character is Enemy)
                        Wasted.Instance.Play(); // Wasted震荡广播

                    _character.eventManager.NotifyOnMoveComplete();
                    isReached = true;
                    MoveStop();
                }

                return;
            }

            var nextPoint = pathList.First.Value;

            // The door sound plays on the first frame spent heading to a HouseDoor point, not on
            // arrival.
            if (!_movePointCheck && nextPoint.pointName == MovePointName.HouseDoor)
            {
                _movePointCheck = true;
                SoundManager.Instance.PlaySound(SoundName.SFX_door_open, MixerType.SFX);
            }
            // Steps at most MoveSpeed * deltaTime toward the waypoint; for example, speed 2 at
            // 0.02 s per frame moves 0.04 units. Assigning a Vector2 to the position sets z to 0.
            _character.transform.position = Vector2.MoveTowards(_character.position2D, nextPoint.position,
                _character.stats.MoveSpeed * Time.deltaTime);
            // MoveTowards lands exactly on the target once it is within one step, so a squared
            // distance under 0.0001 (0.01 units) means arrival. The point is then dropped, and the
            // next frame heads for the following one.
            if (Vector2.SqrMagnitude(nextPoint.position - _character.position2D) < 0.0001f)
            {
                pathList.RemoveFirst();
                _movePointCheck = false;
            }
        }
    }
}
