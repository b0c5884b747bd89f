/*
 * Names the kind of position a value is given as: UI, WordPosition or screen.
 */
namespace Core.ToolKits
{
    public enum PositionType
    {
        UIPosition,
        WordPosition,
        ScreenPosition
    }
}
