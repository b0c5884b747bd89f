// Stand-in for Unity.Collections (NativeArray, Allocator), UnityEngine.Rendering.VertexAttribute and
// UnityEngine.U2D.SpriteDataAccessExtensions (Unity engine): a managed array, and sprite vertex channels kept on
// the Sprite (Position replaces Sprite.vertices).
using System;

namespace Unity.Collections
{
    public enum Allocator
    {
        TempJob
    }

    public struct NativeArray<T> : IDisposable where T : struct
    {
        private T[] _items;

        public NativeArray(T[] array, Allocator allocator)
        {
            _items = (T[])array.Clone();
        }

        public T[] ToArray() => (T[])_items.Clone();
        public void Dispose() => _items = null;
    }
}

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Only three of Unity's attributes exist here, so Tangent and TexCoord1 have other numeric
    /// values than in Unity.
    /// </summary>
    public enum VertexAttribute
    {
        Position,
        Tangent,
        TexCoord1
    }
}

namespace UnityEngine.U2D
{
    public static class SpriteDataAccessExtensions
    {
        public static void SetVertexAttribute<T>(this Sprite sprite, Rendering.VertexAttribute channel, Unity.Collections.NativeArray<T> src)
            where T : struct
        {
            var data = src.ToArray();
            sprite.Channels[channel] = data;
            if (channel == Rendering.VertexAttribute.Position && data is Vector3[] positions)
            {
                sprite.vertices = Array.ConvertAll(positions, p => (Vector2)p);
            }
        }
    }
}
