namespace Commons.Tools
{
    /// <summary>
    /// 排序层
    /// </summary>
    public static class SortingLayer
    {
        /// <summary>
        /// 隐藏层，不显示任何对象
        /// </summary>
        public const string Hide = "Hide";
        /// <summary>
        /// 背景层
        /// </summary>
        public const string Background = "Background";
        /// <summary>
        /// 阴影层
        /// </summary>
        public const string Shadow = "Shadow";
        /// <summary>
        /// 角色层
        /// </summary>
        public const string Character = "Character";
        /// <summary>
        /// 前景层
        /// </summary>
        public const string Foreground = "Foreground";
        /// <summary>
        /// UI层，包括鼠标
        /// </summary>
        public const string UI = "UI";
    }
}
