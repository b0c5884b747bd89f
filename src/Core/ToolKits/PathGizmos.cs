/*
 * Static method taking 2D path points and a color, callable without an instance.
 */
using UnityEngine;

namespace Core.ToolKits
{
    public class PathGizmos : MonoBehaviour
    {
        public static void DrawPathGizmos(Vector2[] pathPoints, Color color)
        {
        }
    }
}
