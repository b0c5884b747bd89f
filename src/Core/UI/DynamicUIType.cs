namespace Core.UI
{
    /// <summary>
    /// 动态生成的UI移动动画类型
    /// </summary>
    public enum DynamicUIType
    {
        /// <summary>
        /// 漂浮
        /// </summary>
        Fly,
        /// <summary>
        /// 渐变
        /// </summary>
        Fade,
    }
}
