/*
 * Two mask color kinds, for cards that are unclickable or unessential.
 */
namespace Items.Cards
{
    public enum MaskColor
    {
        Unclickable,
        Unessential,
    }
}
