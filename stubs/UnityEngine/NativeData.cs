// Stand-in for Unity.Collections (NativeArray, Allocator), UnityEngine.Rendering.VertexAttribute and
// UnityEngine.U2D.SpriteDataAccessExtensions (Unity engine): a managed array, and sprite vertex channels kept on
// the Sprite (Position replaces Sprite.vertices).
using System;

namespace Unity.Collections
{
    public enum Allocator
    {
        Invalid,
        None,
        Temp,
        TempJob,
        Persistent
    }

    public struct NativeArray<T> : IDisposable where T : struct
    {
        private T[] _items;

        public NativeArray(T[] array, Allocator allocator)
        {
            _items = (T[])array.Clone();
        }

        public NativeArray(int length, Allocator allocator)
        {
            _items = new T[length];
        }

        public int Length => _items.Length;
        public bool IsCreated => _items != null;

        public T this[int index]
        {
            get => _items[index];
            set => _items[index] = value;
        }

        public T[] ToArray() => (T[])_items.Clone();
        public void Dispose() => _items = null;
    }
}

namespace UnityEngine.Rendering
{
    public enum VertexAttribute
    {
        Position,
        Normal,
        Tangent,
        Color,
        TexCoord0,
        TexCoord1,
        TexCoord2,
        TexCoord3,
        TexCoord4,
        TexCoord5,
        TexCoord6,
        TexCoord7,
        BlendWeight,
        BlendIndices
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
