/*
 * After the normal Image mesh is built, moves the vertices at index 1 and 2 sideways by offset. A
 * positive offset shifts them right and a negative one left, skewing the drawn shape.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Commons.CustomComponent
{
    public class ShapeImage : Image
    {
        public float offset;

        protected override void OnPopulateMesh(VertexHelper toFill)
        {
            base.OnPopulateMesh(toFill);

            var vertex1 = new UIVertex();
            // Each vertex is read, shifted and written back, so only these two vertices change.
            toFill.PopulateUIVertex(ref vertex1, 1);
            vertex1.position += Vector3.right * offset;
            toFill.SetUIVertex(vertex1, 1);

            // 修改另一个顶点
            var vertex2 = new UIVertex();
            toFill.PopulateUIVertex(ref vertex2, 2);
            vertex2.position += Vector3.right * offset;
            toFill.SetUIVertex(vertex2, 2);
        }
    }
}
