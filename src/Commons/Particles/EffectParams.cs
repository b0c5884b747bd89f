using UnityEngine;

namespace Commons.Particles
{
    /// <summary>
    /// 特效传递的参数
    /// </summary>
    public struct EffectParams
    {
        /// <summary>
        /// 跟随物体
        /// </summary>
        public Transform followTarget;
        /// <summary>
        /// 特效缩放比例（0.8f, 1.2f）
        /// </summary>
        public float scale;
        /// <summary>
        /// 朝向（1，-1）
        /// </summary>
        public int direction;
        /// <summary>
        /// 排序层级名称
        /// </summary>
        public string sortingLayerName;
        /// <summary>
        /// 排序层级值
        /// </summary>
        public int sortingOrder;
    }
}
