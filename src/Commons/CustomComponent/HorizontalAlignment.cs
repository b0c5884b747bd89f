/*
 * Three-way horizontal alignment choice: left, center or right.
 */
namespace Commons.CustomComponent
{
    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right
    }
}
