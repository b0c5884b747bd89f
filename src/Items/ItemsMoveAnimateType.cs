namespace Items
{
    /// <summary>
    /// 面包移动时的动画类型
    /// </summary>
    public enum ItemsMoveAnimateType
    {
        /// <summary>
        /// How an item is animated while it moves.
        /// </summary>
        ZoomInOut,
        None,
    }
}
