/*
 * Names two sprite materials: a filled outline and a gray version.
 */
namespace Commons
{
    public enum MaterialName
    {
        SpriteFillOutline,
        SpriteGray,
    }
}
