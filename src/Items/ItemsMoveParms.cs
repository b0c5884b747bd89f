/*
 * Settings for moving an item: scale, duration, animation type, completion action, and whether to
 * skip recycling.
 */
using System;

namespace Items
{
    /// <summary>
    /// 物品移动时的参数
    /// </summary>
    public struct ItemsMoveParms
    {
        public float scale;
        public float duration;
        public ItemsMoveAnimateType animateType;
        public Action onComplete;
        public bool doNotRecycle;
    }
}
