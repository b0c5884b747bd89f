/*
 * Two play orders for a set of clips: one random pick, or in queue order.
 */
namespace Commons.Sounds
{
    public enum PlayType
    {
        RandomOne,
        Queue,
    }
}
