namespace Items.Cards
{
    /// <summary>
    /// The popup that shows a card.
    /// </summary>
    public enum CardOwner
    {
        /// <summary>
        /// 手牌弹窗
        /// </summary>
        CardHandPopup,
        /// <summary>
        /// 卡包弹窗
        /// </summary>
        CardDeckPopup,
        /// <summary>
        /// 卡片引导弹窗
        /// </summary>
        CardGuidePopup,
    }
}
