/*
 * Pooled base for every battlefield character. Awake builds one plain controller object per
 * concern, and each lifecycle step is then forwarded to those controllers in a fixed order.
 * Initialize loads card data into stats before the controllers and the subclass react to it. Spawn
 * and Return bracket each trip out of and back into the pool, and Update drives the controllers
 * each frame until death. The controllers all receive this character and reach one another through
 * its public fields, while the shared EventManager carries death news to subscribers. Subclasses
 * plug in through the On hooks, the per-state Transition hooks, the death animation name and the
 * move path.
 */
using System.Collections.Generic;
using Characters.Controller;
using Commons.Particles;
using Commons.Sounds;
using Commons.Tools;
using Core.ToolKits;
using DG.Tweening;
using UnityEngine;

namespace Characters.Common
{
    /// <summary>
    /// 所有角色的基类
    /// </summary>
    public abstract class Character : MonoBehaviour, IPoolable
    {
        /// <summary>
        /// 实际的模型
        /// </summary>
        public Transform SkeletonTransform => animator.skeletonAnimation.transform;
        /// <summary>
        /// 头顶位置，用于UI跟随
        /// </summary>
        public Vector3 HeadPosition
        {
            get => headFollower.position;
            // Moves the whole character so that the head follower lands on the given point,
            // keeping the root-to-head offset. With the root at (0,0) and the head at (0,1.5),
            // setting (3,4) puts the root at (3,2.5).
            set => transform.position = value + (transform.position - headFollower.position);
        }
        public Vector2 ChestPosition => chestFollower.position;
                     
        public Vector2 ShadowPosition => shadow.transform.parent.position;
        /// <summary>
        /// 角色编号
        /// </summary>
        [HideInInspector] public string charId;
        /// <summary>
        /// 角色名称
        /// </summary>
        [HideInInspector] public string charName;
        /// <summary>
        /// 胸部跟随者
        /// </summary>
        public Transform chestFollower { get; private set; }
        /// <summary>
        /// 头顶跟随者
        /// </summary>
        public Transform headFollower { get; private set; }
        /// <summary>
        /// 当前所在的格子
        /// </summary>
        [HideInInspector] public UI.Cell currentCell;
        /// <summary>
        /// 攻击目标层级，比如友方角色的攻击目标层级就是敌对角色层级。
        /// </summary>
        [HideInInspector] public int attackTargetLayer;
        /// <summary>
        /// 事件管理
        /// </summary>
        private EventManager _mediator;
        /// <summary>
        /// 角色数据
        /// </summary>
        public Items.Cards.CardData characterData { get; private set; }
        /// <summary>
        /// 角色的圆形范围
        /// </summary>
        [HideInInspector] public CircleCollider2D rayCollider;
        /// <summary>
        /// 角色的点击碰撞器范围
        /// </summary>
        [HideInInspector] public BoxCollider2D buttonCollider;
        [HideInInspector] public CombatController combat;
        [HideInInspector] public AnimationController animator;
        [HideInInspector] public EffectsController effector;
        [HideInInspector] public StatsController stats;
        [HideInInspector] public BuffController buff;
        [HideInInspector] public CharacterHealthBar healthBar;
        [HideInInspector] public EquipmentManager equipManager;
        [HideInInspector] public EventManager eventManager;
        [HideInInspector] public CharShadowFitter shadow;
        [HideInInspector] protected VoiceController voice;
        [HideInInspector] public MeshRenderer meshRenderer;
        private float _zRandomOffset;
        private bool _selectable;
        /// <summary>
        /// Death state lives in the combat controller, and HandleDeath is what sets it.
        /// </summary>
        public bool isDeath => combat.isDeath;
        /// <summary>
        /// 当前位置
        /// </summary>
        public Vector2 position2D => transform.position;
        /// <summary>
        /// 是否能被点击选中
        /// </summary>
        public bool Selectable
        {
            // Death overrides the flag, so a dead character is never selectable even while the
            // flag is still true.
            get => !isDeath && _selectable;
            set
            {
                _selectable = value;
                SetColliderEnable(value); // 同时更新碰撞体状态
            }
        }
        /// <summary>
        /// 角色类型
        /// </summary>
        public CharacterType characterType => this switch
        {
            Ally => CharacterType.Ally,
            Enemy => CharacterType.Enemy,
            _ => CharacterType.Neutral
        };

        /// <summary>
        /// 初始化角色，所有新生成的角色，包含：敌方，工人和武器
        /// </summary>
        /// <param name="data"></param>
        /// <param name="cell">角色所在的格子</param>
        /// <param name="position"></param>
        public virtual void Initialize<T>(T data, UI.Cell cell, Vector2 position = default) where T : Items.Cards.CardData
        {
            // Stats are loaded from the card first, so every controller's StatsInitialized, and
            // the subclass hook last, sees the new values.
            stats.Initialize(data);
            charId = data.charId;
            charName = data.charName;
            currentCell = cell;
            characterData = data;
            combat.StatsInitialized();
            animator.StatsInitialized();
            effector.StatsInitialized();
            stats.StatsInitialized();
            buff.StatsInitialized();
            voice.StatsInitialized();
            OnStatsInitialized();
        }

        /// <summary>
        /// 激活角色，每次角色从对象池中取出时，都会调用此方法
        /// </summary>
        public void Spawn()
        {
            _selectable = true;
            // Puts the skeleton back on the root, undoing offsets such as the launch arc in
            // CharacterHelper, which moves only the skeleton transform.
            SkeletonTransform.localPosition = Vector3.zero;
            // Listeners left from the previous pool trip are dropped before any controller or
            // OnSpawn subscribes again; Enemy re-adds its death handler in OnSpawn.
            eventManager.RemoveAllEvents();
            combat.Spawn();
            animator.Spawn();
            effector.Spawn();
            stats.Spawn();
            buff.Spawn();
            voice.Spawn();
            healthBar.Spawn();
            OnSpawn();
            // Buff card effects are applied after the subclass hook, once everything else is
            // reset.
            buff.AddAllBuffCardEffects();
        }
        /// <summary>
        /// 回收角色，每次角色回收到对象池时，都会调用此方法
        /// </summary>
        public void Return()
        {
            // Equipment comes off before the controllers are reset.
            equipManager.RemoveAllEquip();
            combat.Return();
            animator.Return();
            effector.Return();
            stats.Return();
            buff.Return();
            voice.Return();
            healthBar.Return();
            // The cell link is cleared so a pooled character keeps no board reference.
            currentCell = null;
            OnReturn();
            // Buff card effects are removed last, mirroring Spawn, which adds them last.
            buff.RemoveAllBuffCardEffects();
        }

        private void Awake()
        {
            // Parts are found first: the combat controller needs both colliders and the effects
            // controller the skeleton's renderer when they are built.
            rayCollider = GetComponentInChildren<CircleCollider2D>(true);
            buttonCollider = GetComponentInChildren<CharacterInteraction>(true).GetComponent<BoxCollider2D>();
            meshRenderer = GetComponentInChildren<Spine.Unity.SkeletonAnimation>(true).GetComponent<MeshRenderer>();
            healthBar = GetComponentInChildren<CharacterHealthBar>(true);
            shadow = GetComponentInChildren<CharShadowFitter>(true);
            headFollower = transform.Find("HeadFollower");
            chestFollower = transform.Find("ChestFollower");
            // The buff controller reads stats when built, so stats comes before it.
            eventManager = new EventManager();
            stats = new StatsController(this);
            combat = new CombatController(this);
            animator = new AnimationController(this);
            effector = new EffectsController(this);
            buff = new BuffController(this);
            voice = new VoiceController(this);
            equipManager = new EquipmentManager(this);
            // A per-instance z offset of up to 0.01 breaks depth ties between characters standing
            // at the same height in Update.
            _zRandomOffset = Random.Range(0f, 0.01f);
            OnAwake();
        }

        private void Start()
        {
            // Targets the opposing layer. A character that is neither Ally nor Enemy throws here,
            // so every concrete character must derive from one of them.
            attackTargetLayer = this switch
            {
                Ally => LayerMask.GetMask("Enemy"),
                Enemy => LayerMask.GetMask("Ally"),
                _ => throw new System.ArgumentOutOfRangeException()
            };
            // The subclass hook runs before the controllers' Start.
            OnStart();
            animator.Start();
            combat.Start();
            stats.Start();
            buff.Start();
            voice.Start();
        }

        /// <summary>
        /// 核心更新，负责组件状态的更新逻辑
        /// </summary>
        private void Update()
        {
            // The effects controller keeps updating after death so the fade-out started by the
            // death animation can run, while everything else stops.
            effector.Update();
            if (isDeath) return;
            animator.Update();
            combat.Update();
            stats.Update();
            buff.Update();
            voice.Update();
            OnUpdate();
            // The transition hook for the current animation state is called again every frame
            // while that state lasts. States not listed, such as Death or Restrained, call no
            // hook.
            switch (animator.AnimState)
            {
                case AnimState.Move:
                    TransitionToMove();
                    break;

                case AnimState.Idle:
                    TransitionToIdle();
                    break;

                case AnimState.Prepare:
                    TransitionToPrepare();
                    break;

                case AnimState.Action:
                    TransitionToAction();
                    break;

                case AnimState.GoBack:
                    TransitionToGoBack();
                    break;

                case AnimState.Shapeshift:
                    TransitionToShapeshift();
                    break;
            }

            // Depth follows height as z = y * 0.1 + offset. A character at y = 2 sits near z = 0.2
            // and one at y = -1 near z = -0.1, so lower characters end with smaller z.
            var currentPosition = transform.position;
            transform.position = new Vector3(currentPosition.x, currentPosition.y,
                currentPosition.y * 0.1f + _zRandomOffset);
        }

        /// <summary>
        /// 设置碰撞体开关
        /// </summary>
        public void SetColliderEnable(bool enable)
        {
            // The range circle and the click box are always switched together.
            rayCollider.enabled = enable;
            buttonCollider.enabled = enable;
        }

        /// <summary>
        /// 自杀
        /// </summary>
        public void KillSelf()
        {
            // A dead character is not killed twice, so death handling runs only once from here.
            if (isDeath) return;
            var attackInfo = new AttackInfo
            {
                Damage = stats.MaxHealth, IsRealDamage = true, IsSecondaryDamage = true // 斩杀伤害是真伤 且无视特殊减伤
            };
            // Damage equal to max health goes through the normal damage path, so death comes from
            // combat rather than being set here.
            combat.ReceiveDamage(attackInfo);
        }

        /// <summary>
        /// 销毁角色
        /// </summary>
        public void DestroyCharacter(float delay = 0f)
        {
            // Passing no animation and not natural means allies get no death effect and Enemy
            // skips its rewards.
            HandleDeath(false, false);
            if (delay > 0f)
            {
                // Recycling waits for the delay through a DOTween virtual call.
                DOVirtual.DelayedCall(delay, () => PoolManager.Instance.Recycle(this));
            }
            else
            {
                PoolManager.Instance.Recycle(this);
            }
        }
        
        private void OnDestroy()
        {
            // Destroying the object also runs the pool return path, which removes equipment and
            // resets every controller.
            Return();
        }

        public void HandleDeath(bool hasAnimation = true, bool isNaturalDeath = true)
        {
            // The flag is set first, so from the next Update on only the effects controller keeps
            // running.
            combat.isDeath = true;
            combat.StopRaycasting();
            SetColliderEnable(false);
            animator.MoveStop();

            animator.SetAnimState(AnimState.Death);
            if (this is Ally ally)
            {
                if (currentCell == null)
                {
                    Log.Warning("currentCell is null");
                }
                else
                {
                    // An ally frees its board cell on any death; a missing cell is only logged.
                    currentCell.RemoveCardOnCell();
                }

                if (isNaturalDeath)
                {
                    // The death effect plays only when an ally dies naturally.
                    EffectsManager.Instance.PlayEffect(EffectName.UI_CharacterDeath, transform.position, "Character");
                }
            }
            // With an animation the character fades out when it ends. Without one, the caller
            // (DestroyCharacter) recycles it.
            if (hasAnimation)
            {
                animator.PlayAnimation
                (
                    GetDeathAnimationName(),
                    AnimCount.Once,
                    new Callback(() =>
                        {
                            effector.FadeOut();
                        }
                    )
                );
            }
            // Listeners are notified last, before any recycle.
            OnDeath();
            eventManager.NotifyOnDeath(isNaturalDeath);
        }

        /// <summary>
        /// Subclasses name the animation that HandleDeath plays when asked for one.
        /// </summary>
        protected abstract string GetDeathAnimationName();
        /// <summary>
        /// Subclasses fill the given list with the route to walk; Enemy clears and rebuilds it.
        /// </summary>
        public abstract void GenerateMovePath(ref LinkedList<MovePointInfo> path);

        #region 生命周期

        /// <summary>
        /// Unity Awake生命周期
        /// </summary>
        protected virtual void OnAwake()
        {
        }

        /// <summary>
        /// 激活时执行
        /// </summary>
        protected virtual void OnSpawn()
        {
        }

        /// <summary>
        /// 初始化时执行
        /// </summary>
        protected virtual void OnStatsInitialized() { }

        /// <summary>
        /// Unity Start生命周期
        /// </summary>
        protected virtual void OnStart() { }
        
        /// <summary>
        /// 每一帧持续调用
        /// </summary>
        protected virtual void OnUpdate() { }

        /// <summary>
        /// 死亡时执行
        /// </summary>
        protected virtual void OnDeath() { }

        /// <summary>
        /// 回收时执行
        /// </summary>
        protected virtual void OnReturn() { }
        /// <summary>
        /// Called every frame while the character is in the matching animation state; see Update.
        /// </summary>
        protected virtual void TransitionToMove() { }
        protected virtual void TransitionToIdle() { }
        protected virtual void TransitionToPrepare() { }
        protected virtual void TransitionToAction() { }
        protected virtual void TransitionToGoBack() { }
        protected virtual void TransitionToShapeshift() { }

        #endregion

        #region 基础判断
        /// <summary>
        /// 敌人是否在阻挡范围内
        /// </summary>
        protected bool isEnemyInBlockedRange => combat.targetDistanceCellUnit < 2.5f;

        /// <summary>
        /// 敌人是否在攻击范围内（目标在攻击直线上且距离小于等于攻击范围）
        /// </summary>
        protected bool isEnemyInAttackRange => combat.targetIsInHitLine && combat.targetDistanceCellUnit <= stats.AttRange;

        #endregion
    }
}
