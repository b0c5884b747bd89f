/*
 * Holds the layer masks used to pick hit targets by side, and the 2D contact filters for
 * clickable, enemy, ally and cell colliders. The static fields are built once, when the class is
 * first used.
 */
using UnityEngine;
namespace Commons.Tools
{
    /// <summary>
    /// 物理层筛选器
    /// </summary>
    public static class LayerFilter
    {
        /// <summary>
        /// 获取可攻击对象掩码
        /// </summary>
        public static readonly LayerMask AllyHitMask = LayerMask.GetMask("Enemy", "Neutral");

        public static readonly LayerMask EnemyHitMask = LayerMask.GetMask("Ally", "Neutral");

        public static readonly LayerMask AllDamageOwnerMask = LayerMask.GetMask("Ally", "Neutral", "Enemy");

        /// <summary>
        /// These filters are mutable static struct fields, so changing a member through LayerFilter
        /// changes it for every later caller. A copy read into a local can be changed without
        /// affecting anyone else.
        /// </summary>
        public static ContactFilter2D CharacterClickableFilter = new()
        {
            layerMask = LayerMask.GetMask("Clickable"),
            useTriggers = true, // 包含触发器碰撞体
            useLayerMask = true // 启用图层过滤
        };
        
        public static ContactFilter2D EnemyFilter = new()
        {
            layerMask = LayerMask.GetMask("Enemy"),
            useTriggers = true,
            useLayerMask = true
        };
        
        public static ContactFilter2D AllyFilter = new()
        {
            layerMask = LayerMask.GetMask("Ally"),
            useTriggers = true,
            useLayerMask = true
        };
        
        public static ContactFilter2D CellFilter = new()
        {
            layerMask = LayerMask.GetMask("Cell"),
            useTriggers = true,
            useLayerMask = true
        };
    }
}
