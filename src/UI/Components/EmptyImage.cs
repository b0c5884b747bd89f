/*
 * Image whose mesh is always emptied, so it draws nothing while keeping its rect.
 */
using UnityEngine.UI;

namespace UI.Components
{
    public class EmptyImage : Image
    {
        protected override void OnPopulateMesh(VertexHelper toFill)
        {
            toFill.Clear();
        }
    }
}
