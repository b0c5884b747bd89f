// Stand-in for UnityEngine.Transform and UnityEngine.RectTransform (Unity engine): the hierarchy (parent, ordered
// children, Find by name or path) and local/world position, rotation and scale through the parent chain.
// RectTransform has no layout engine: anchoredPosition is the local position, rect comes from sizeDelta and pivot.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [SerializeField] Vector3 m_LocalPosition;
        [SerializeField] Quaternion m_LocalRotation = Quaternion.identity;
        [SerializeField] Vector3 m_LocalScale = Vector3.one;
        Transform _parent;
        List<Transform> _children = new();

        public Vector3 localPosition
        {
            get => m_LocalPosition;
            set => m_LocalPosition = value;
        }

        public Quaternion localRotation
        {
            get => m_LocalRotation;
            set => m_LocalRotation = value;
        }

        public Vector3 localScale
        {
            get => m_LocalScale;
            set => m_LocalScale = value;
        }

        public Vector3 position
        {
            get => _parent is null ? m_LocalPosition : _parent.TransformPoint(m_LocalPosition);
            set => m_LocalPosition = _parent is null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent is null ? m_LocalRotation : _parent.rotation * m_LocalRotation;
            set => m_LocalRotation = _parent is null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        /// <summary>The product of the scales up the chain (exact when rotations keep the axes aligned).</summary>
        public Vector3 lossyScale => _parent is null ? m_LocalScale : Vector3.Scale(_parent.lossyScale, m_LocalScale);

        public Vector3 eulerAngles => rotation.eulerAngles;

        public Vector3 TransformPoint(Vector3 p)
        {
            var local = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, p);
            return _parent is null ? local : _parent.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (!(_parent is null))
            {
                p = _parent.InverseTransformPoint(p);
            }
            return Divide(Quaternion.Inverse(m_LocalRotation) * (p - m_LocalPosition), m_LocalScale);
        }

        /// <summary>Component-wise a / b, 0 where b is 0.</summary>
        static Vector3 Divide(Vector3 a, Vector3 b) =>
            new(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);

        public void SetPositionAndRotation(Vector3 p, Quaternion r)
        {
            position = p;
            rotation = r;
        }

        public void SetLocalPositionAndRotation(Vector3 p, Quaternion r)
        {
            m_LocalPosition = p;
            m_LocalRotation = r;
        }

        public Transform parent => _parent;

        public Transform root => _parent is null ? this : _parent.root;
        public int childCount => _children.Count;
        public Transform GetChild(int index) => _children[index];

        public void SetParent(Transform p) => SetParent(p, true);

        /// <summary>With worldPositionStays the world position, rotation and scale are kept, else the local values.</summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, _parent))
            {
                return;
            }
            var wp = position;
            var wr = rotation;
            var ws = lossyScale;
            Link(p);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                m_LocalScale = p is null ? ws : Divide(ws, p.lossyScale);
            }
            _gameObject.Refresh();
        }

        /// <summary>Moves this transform to the end of p's children (p null: a root), keeping its local values.</summary>
        internal void Link(Transform p)
        {
            _parent?._children.Remove(this);
            _parent = p;
            p?._children.Add(this);
        }

        /// <summary>Puts another transform (a RectTransform) in this one's place: same values, parent slot and children.</summary>
        internal void ReplaceWith(Transform other)
        {
            other.m_LocalPosition = m_LocalPosition;
            other.m_LocalRotation = m_LocalRotation;
            other.m_LocalScale = m_LocalScale;
            if (!(_parent is null))
            {
                _parent._children[_parent._children.IndexOf(this)] = other;
                other._parent = _parent;
                _parent = null;
            }
            other._children = _children;
            foreach (var c in _children)
            {
                c._parent = other;
            }
            _children = new List<Transform>();
            destroyed = true;
        }

        public int GetSiblingIndex() => _parent is null ? 0 : _parent._children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            if (!(_parent is null))
            {
                var list = _parent._children;
                list.Remove(this);
                list.Insert(Math.Clamp(index, 0, list.Count), this);
            }
        }

        /// <summary>A child by name, or a descendant by path "A/B" (inactive ones included).</summary>
        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                t = t._children.Find(c => c.name == part);
                if (t is null)
                {
                    return null;
                }
            }
            return t;
        }

        /// <summary>Enumerates a snapshot of the children, so the hierarchy may change during a foreach.</summary>
        public IEnumerator GetEnumerator() => _children.ToArray().GetEnumerator();
    }

    public sealed class RectTransform : Transform
    {
        [SerializeField] Vector2 m_SizeDelta = new(100f, 100f);
        [SerializeField] Vector2 m_Pivot = new(0.5f, 0.5f);

        public Vector2 anchoredPosition
        {
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        public Vector2 sizeDelta
        {
            get => m_SizeDelta;
            set => m_SizeDelta = value;
        }

        public Vector2 pivot
        {
            get => m_Pivot;
            set => m_Pivot = value;
        }

        /// <summary>Kept only: there is no layout engine to use them.</summary>
        public Vector2 anchorMin { get; set; } = new(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new(0.5f, 0.5f);

        /// <summary>The local rectangle around the pivot.</summary>
        public Rect rect => new(-m_Pivot.x * m_SizeDelta.x, -m_Pivot.y * m_SizeDelta.y, m_SizeDelta.x, m_SizeDelta.y);
    }
}
