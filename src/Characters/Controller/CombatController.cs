/*
 * Handles a character's targeting and the damage it takes. On throttled frames it casts a ray from
 * the shadow position along the facing, right for Ally and left otherwise, and caches the first
 * hit and its distance in cell widths. A target counts as in range only when it is left of the
 * row's defense line. AttackNearestTarget then passes an AttackInfo to that target's
 * ReceiveDamage, which applies defense, adds to LostHealth and triggers death. Spawn turns on
 * casting and the collider, and StopRaycasting clears the cache.
 */
using Characters.Common;
using Commons.CustomComponent;
using Commons.Tools;
using Core.ToolKits;
using DamageNumbersPro;
using JetBrains.Annotations;
using Manager;
using UI;
using UnityEngine;

namespace Characters.Controller
{
    public class CombatController : ICharacterController
    {
        public Vector2 RayPosition => _character.ShadowPosition + _rayOriginOffset;
        /// <summary>
        /// 射线起点偏移
        /// </summary>
        private readonly Vector2 _rayOriginOffset;
        /// <summary>
        /// 射线检查获取到的目标碰撞盒
        /// </summary>
        private Collider2D _rayCastHitCollider;
        /// <summary>
        /// 射线检查获取到的目标是否在击中线内
        /// </summary>
        public bool targetIsInHitLine
        {
            get
            {
                // With no cached hit nothing is in range; both StopRaycasting and a missed cast
                // leave the collider null.
                if (_rayCastHitCollider is null) return false;
                var targetPositionX = _rayCastHitCollider.transform.position.x;
                // 如果防线位置大于目标的位置 则视为在击中线内
                return GameManager.GetDefenseLinePositionX(_character.currentCell.row) > targetPositionX;
            }
        }
        /// <summary>
        /// 射线检查获取到的目标和角色的距离，以单位格子宽度为单位
        /// </summary>
        public float targetDistanceCellUnit { get; private set; } = float.PositiveInfinity;

        private readonly Character _character;
        private bool _isRaycasting;
        private const float DefenseConstant = 100;
        private readonly Vector2 _direction;
        private int _frameCount;

        public bool isDeath;

        public CombatController(in Character character)
        {
            _character = character;
            _character.SetColliderEnable(false);
            _direction = _character is Ally ? Vector2.right : Vector2.left;
            // Moves the ray origin one collider radius ahead in the facing direction, e.g. radius
            // 0.4 facing left gives an x offset of -0.4.
            _rayOriginOffset = new(_character.rayCollider.radius * _direction.x, 0);
        }

        public void Start()
        {
        }

        public void Spawn()
        {
            _isRaycasting = true;
            targetDistanceCellUnit = float.PositiveInfinity;
            isDeath = false;
            _character.SetColliderEnable(true);
        }

        public void StatsInitialized() {}

        public void Return() {}

        public void Update()
        {
            if (_isRaycasting)
            {
                UpdateRaycast();
            }
        }

        public void StopRaycasting()
        {
            _rayCastHitCollider = null;
            targetDistanceCellUnit = float.PositiveInfinity;
            _isRaycasting = false;
        }

        /// <summary>
        /// 更新射线检查获取到的目标碰撞盒和目标的距离
        /// </summary>
        private void UpdateRaycast()
        {
            // Casts only on frames Timer.IsActionFrame accepts for this counter and 10; in
            // between, the cached hit and distance stay as they were.
            if (!Timer.IsActionFrame(ref _frameCount, 10))
            {
                return;
            }
            // Reaches 20 units and returns only the first collider on attackTargetLayer, which
            // makes it the nearest target in line.
            var raycastHit = Physics2D.Raycast(RayPosition, _direction, 20f, _character.attackTargetLayer);
            _rayCastHitCollider = raycastHit.collider;
            if (!_rayCastHitCollider)
            {
                targetDistanceCellUnit = float.PositiveInfinity;
                return;
            }

            // Converts world distance to cells: 3 units in a row whose cells are 1.5 wide gives 2.
            targetDistanceCellUnit = raycastHit.distance * CellManager.GetCellWidthInverse(_character.currentCell.row);
        }

        public void ReceiveDamage(AttackInfo attackInfo)
        {
            // 通知受到伤害事件系统受伤事件。
            if (!attackInfo.IsSecondaryDamage)
            {
                // Listeners get the raw damage before defense, and secondary damage skips the
                // event entirely.
                _character.eventManager.NotifyOnReceiveDamage(attackInfo.Attacker, attackInfo.Damage);
            }

            // 如果不是真实伤害，则计算伤害数值
            var finalDamage = attackInfo.Damage;
            // Real damage skips both defense and the minimum of 1, so it is applied exactly as
            // given.
            if (!attackInfo.IsRealDamage)
            {
                // 计算防御力,最小值为0。
                var defense = Mathf.Max(_character.stats.Defense, 0);
                // 根据伤害计算公式计算伤害数值。
                finalDamage = CalculateDamage(attackInfo.Damage, defense);
            }

            _character.effector.FlashWhite();
            // 累加生命值损失。
            _character.stats.LostHealth += finalDamage;

            // 如果生命值损失大于等于最大生命值，则处理死亡。
            if (_character.stats.LostHealth >= _character.stats.MaxHealth)
            {
                // Triggered whenever LostHealth is at or above MaxHealth after this hit.
                _character.HandleDeath(true);
            }

            // 如果需要显示伤害数字，则调用显示伤害数字函数。
            if (SceneManager.DamageNumberVisible)
            {
                // AttackInfo is a struct passed by value, so overwriting Damage here changes only
                // this copy, which the damage number uses.
                attackInfo.Damage = finalDamage;
                ShowDamageNumber(in attackInfo);
            }
        }
        /// <summary>
        /// 选择最近目标并攻击
        /// </summary>
        /// <param name="attackInfo">攻击信息</param>
        /// <returns>被攻击的角色，如果没有目标在范围内则返回null</returns>
        [CanBeNull]
        public Character AttackNearestTarget(AttackInfo attackInfo)
        {
            var target = GetNearestTargetInAttackRange();
            if (target is null)
            {
                return null;
            }

            // Attack-start listeners receive the damage before defense, and nothing fires when
            // there is no target.
            _character.eventManager.NotifyOnAttackStart(new[] { target }, attackInfo.Damage);
            target.combat.ReceiveDamage(attackInfo);
            return target;
        }

        /// <summary>
        /// 计算伤害值
        /// </summary>
        private static float CalculateDamage(float attackPower, float defense)
        {
            // 防御公式：护甲值变换后系数x伤害
            var damageReductionMultiplier = DefenseConstant / (DefenseConstant + defense);
            // Reduction is 100/(100+defense): defense 50 gives about 0.667, so 30 attack deals 20.
            // Non-real hits deal at least 1, so 0.5 attack still removes 1.
            return Mathf.Max(attackPower * damageReductionMultiplier, 1f);
        }

        private void ShowDamageNumber(in AttackInfo attackInfo)
        {
            // Zero or negative damage can come only from real damage, and it shows no number.
            if (attackInfo.Damage <= 0)
            {
                return;
            }
            var damageNumber = GameManager.Instance.damageNumber;
            var characterType = _character.characterType;
            var position = _character.ChestPosition;

            damageNumber.Spawn(in characterType, in position, in attackInfo);
        }

        /// <summary>
        /// 获取攻击范围内的最近目标
        /// </summary>
        /// <returns>目标角色，如果没有则返回null</returns>
        [CanBeNull]
        public Character GetNearestTargetInAttackRange()
        {
            if (!targetIsInHitLine)
            {
                return null;
            }

            // The hit collider may sit on a child object, so the Character is searched for upward
            // from it; the result is null if none is found.
            return _rayCastHitCollider.GetComponentInParent<Character>();
        }
    }
}
