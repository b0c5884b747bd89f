namespace Items.Cards
{
    /// <summary>
    /// 卡牌的状态
    /// </summary>
    public enum CardState
    {
        /// <summary>
        /// 冷却中
        /// </summary>
        Cooling,
        /// <summary>
        /// 等待面包
        /// </summary>
        Waiting,
        /// <summary>
        /// 可出战
        /// </summary>
        Ready,
    }
}
