using B = Build;

/// <summary>
/// GameScene built in code. For now a placeholder that loads: the main camera and nothing else.
/// </summary>
public static class GameSceneBuilder
{
    public static void Build()
    {
        B.Camera();
    }
}
