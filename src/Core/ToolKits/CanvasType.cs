/*
 * Chooses between the UI canvas and the scene canvas.
 */
namespace Core.ToolKits
{
    public enum CanvasType
    {
        UICanvas,
        SceneCanvas,
    }
}
