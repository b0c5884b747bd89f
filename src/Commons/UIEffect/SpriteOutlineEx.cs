/*
 * Pushes a sprite's mesh vertices outward by a width given in pixels, so an outline shader can
 * draw past the sprite's edge. Awake swaps in the shader and stores the original vertices, the UV
 * bounds and the units per pixel. Refresh then writes the pushed-out positions, the width in
 * TexCoord1 and the UV rectangle in Tangent to each vertex. OnValidate reruns Refresh when the
 * width is edited, and OnDestroy writes the original positions back.
 */
using Unity.Collections;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.U2D;

namespace Commons.UIEffect {
    public class SpriteOutlineEx : MonoBehaviour {
        [Range(0, 10f)] public float outlineWidth = 0f;

        private SpriteRenderer _spriteRenderer;
        private Sprite _sprite;
        private Vector2[] _originalVertices;
        private float _unitsPerPixel;
        private Material _material;
        private Vector4 _bound;

        private void Awake() {
            _spriteRenderer = GetComponent<SpriteRenderer>();
            _material = _spriteRenderer.material;
            // 获取 SpriteRenderer 组件和 material
            Shader shader = Shader.Find("UI/Shader/SpriteOutlineEx");
            _material.shader = shader;

            // 获取原始的顶点数据
            _sprite = _spriteRenderer.sprite;
            _bound = CalculateBound(_sprite.uv);
            _originalVertices = _sprite.vertices;
            // This is local units per texture pixel: at 100 pixels per unit it is 0.01, so a width
            // of 4 moves each vertex 0.04 units.
            _unitsPerPixel = 1 / _sprite.pixelsPerUnit;

            Refresh();
        }
        
        /// <summary>
        /// The null check skips edits made before Awake has set up the material and sprite.
        /// </summary>
        protected void OnValidate() {
            // 编辑时刷新
            if (_material != null) {
                Refresh();
            }
        }

        private void Refresh() {
            // Positions are rebuilt from the stored originals each time, so repeated refreshes
            // don't add up.
            Vector3[] expandedVertices = System.Array.ConvertAll(ExpandVertices(_originalVertices, outlineWidth), v => (Vector3)v);
            // Each NativeArray is disposed right after its SetVertexAttribute call, so no TempJob
            // allocation outlives Refresh.
            NativeArray<Vector3> vertices = new(expandedVertices, Allocator.TempJob);
            _sprite.SetVertexAttribute(VertexAttribute.Position, vertices);

            vertices.Dispose();
            
            Vector2[] managedCoords = new Vector2[expandedVertices.Length];
            for (int i = 0; i < managedCoords.Length; i++) {
                // Every vertex carries the same outline width in the x of TexCoord1.
                managedCoords[i] = new Vector2(outlineWidth, 0);
            }
            NativeArray<Vector2> coords = new(managedCoords, Allocator.TempJob);
            _sprite.SetVertexAttribute(VertexAttribute.TexCoord1, coords);
            coords.Dispose();

            // Tangent carries the UV rectangle (min x, min y, max x, max y) on every vertex.
            Vector4[] bounds = new Vector4[expandedVertices.Length];
            for (int i = 0; i < bounds.Length; i++) {
                bounds[i] = _bound;
            }
            NativeArray<Vector4> nativeBounds = new(bounds, Allocator.TempJob);
            _sprite.SetVertexAttribute(VertexAttribute.Tangent, nativeBounds);
            nativeBounds.Dispose();
        }

        private void OnDestroy() {
            Vector3[] originalPositions = System.Array.ConvertAll(_originalVertices, v => (Vector3)v);
            NativeArray<Vector3> vertices = new(originalPositions, Allocator.TempJob);
            _sprite.SetVertexAttribute(VertexAttribute.Position, vertices);
            vertices.Dispose();
        }


        /// <summary>
        /// Starts from the inverted box (1,1,0,0) so the first UV sets both ends; UVs (0.25,0.5)
        /// and (0.75,1) give (0.25,0.5,0.75,1).
        /// </summary>
        private static Vector4 CalculateBound(Vector2[] uvs) {
            Vector4 bound = new Vector4(1f, 1f, 0f, 0f);
            foreach (Vector2 uv in uvs) {
                bound.x = Mathf.Min(bound.x, uv.x);
                bound.y = Mathf.Min(bound.y, uv.y);
                bound.z = Mathf.Max(bound.z, uv.x);
                bound.w = Mathf.Max(bound.w, uv.y);
            }

            return bound;
        }

        // 计算顶点的法线并扩展
        private Vector2[] ExpandVertices(Vector2[] vertices, float len) {
            // 创建一个新的顶点数组
            Vector2[] expandedVertices = new Vector2[vertices.Length];

            // Neighbours are taken in angle order around the mesh centre, not the pivot, which may
            // sit at a corner or outside. Sorting a copy keeps the original indices for the
            // write-back.
            Vector2 centre = Vector2.zero;
            foreach (Vector2 v in vertices) centre += v / vertices.Length;
            Vector2[] hull = (Vector2[])vertices.Clone();
            System.Array.Sort(hull, (a, b) => CompareByAngle(a - centre, b - centre));

            for (int i = 0; i < hull.Length; i++) {
                Vector2 vert = hull[i];
                // Finds the sorted vertex's slot in the original array by position, so the output
                // keeps the original vertex order.
                int originIndex = FindIndex(vertices, vert);

                // Neighbours wrap around: the last sorted vertex's next is the first, and the
                // first's previous is the last.
                Vector2 toNext = hull[(i + 1) % hull.Length] - hull[i];
                int prevIndex = ((i - 1) + hull.Length) % hull.Length;
                Vector2 toPrev = hull[prevIndex] - hull[i];
                
                toNext.Normalize();
                toPrev.Normalize();
                // Bisector of the two edges, flipped to point away from the centre. Vertex (1,1)
                // with neighbours (-1,1) and (1,-1) around centre (0,0) gives (-0.71,-0.71), which
                // is flipped to (0.71,0.71).
                Vector2 middle = (toNext + toPrev).normalized;
                int inOut = Vector2.Dot(middle, vert - centre) > 0 ? 1 : -1;
                middle *= inOut;
                // The offset is len pixels converted to local units and applied along the outward
                // bisector.
                expandedVertices[originIndex] = hull[i] + middle * len * _unitsPerPixel;
            }

            return expandedVertices;
        }

        // 自定义角度比较函数
        private static int CompareByAngle(Vector2 a, Vector2 b) {
            // 计算角度
            float angleA = Mathf.Atan2(a.y, a.x);
            // Atan2 returns values from -π to π, so the sort runs counter-clockwise, starting from
            // the negative x direction.
            float angleB = Mathf.Atan2(b.y, b.x);

            // 比较角度
            if (Mathf.Abs(angleA - angleB) < 0.00001f) {
                return 0;
            }

            return angleA.CompareTo(angleB);
        }
        
        /// <summary>
        /// Searches linearly and returns the first vertex within 0.01 units of target, or -1 if
        /// none is that close.
        /// </summary>
        private static int FindIndex(Vector2[] vertices, Vector2 target) {
            for (int i = 0; i < vertices.Length; i++) {
                if (Vector2.Distance(vertices[i], target) < 0.01f) {
                    return i;
                }
            }
            return -1;
        }
    }
}
