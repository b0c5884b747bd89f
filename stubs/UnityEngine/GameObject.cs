// Stand-in for UnityEngine.GameObject (Unity engine): components, active state, tag, layer, Find; adding a
// RectTransform replaces the Transform. Objects created while the host builds an asset are assets: never live.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new();
        internal Transform _transform;
        internal bool activeSelfValue = true;
        internal bool registered;   // a live scene object (not an asset): gets messages, found by Find
        internal bool keepOnLoad;
        internal bool dying;
        string _tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, Array.Empty<Type>())
        {
        }

        public GameObject(string name, params Type[] components)
        {
            Init(name, typeof(Transform));
            Register();
            foreach (var t in components)
            {
                AddComponent(t);
            }
        }

        GameObject(string name, Type transformType, bool raw)
        {
            Init(name, transformType);
        }

        /// <summary>An unregistered object (for Instantiate): no messages until Register and Refresh.</summary>
        internal static GameObject CreateRaw(string name, Type transformType) => new GameObject(name, transformType, true);

        void Init(string n, Type transformType)
        {
            name = n;
            _transform = (Transform)AddRaw(transformType);
        }

        internal void Register()
        {
            if (EngineHost.assetDepth > 0 || registered)
            {
                return;
            }
            registered = true;
            EngineHost.objects.Add(this);
            foreach (var c in components)
            {
                EngineHost.Track(c);
            }
        }

        internal Component AddRaw(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c._gameObject = this;
            c.msgs = EngineHost.MessagesOf(type);
            components.Add(c);
            return c;
        }

        public Transform transform => _transform;
        public GameObject gameObject => this;
        public int layer { get; set; }

        public string tag
        {
            get => _tag;
            set => _tag = value;
        }

        public bool CompareTag(string t) => _tag == t;

        public bool activeSelf => activeSelfValue;

        public bool activeInHierarchy => activeSelfValue && (_transform.parent is null || _transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelfValue != value)
            {
                activeSelfValue = value;
                Refresh();
            }
        }

        /// <summary>Brings Awake/OnEnable/OnDisable of this object and its children in line with the active state.</summary>
        internal void Refresh()
        {
            if (!registered || destroyed || dying || EngineHost.buildDepth > 0)
            {
                return;
            }
            foreach (var c in components.ToArray())
            {
                c.Sync();
            }
            foreach (Transform child in _transform)
            {
                child.gameObject.Refresh();
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform))
            {
                if (_transform is not RectTransform)
                {
                    var rt = new RectTransform { _gameObject = this, msgs = EngineHost.MessagesOf(type) };
                    _transform.ReplaceWith(rt);
                    components[components.IndexOf(_transform)] = rt;
                    _transform = rt;
                }
                return _transform;
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                return _transform;
            }
            foreach (var req in type.GetCustomAttributes<RequireComponent>(true))
            {
                foreach (var r in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (r != null && !r.IsAbstract && GetComponent(r) is null)
                    {
                        AddComponent(r);
                    }
                }
            }
            var c = AddRaw(type);
            if (registered)
            {
                EngineHost.Track(c);
                c.Sync();
            }
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components)
            {
                if (c is T t)
                {
                    return t;
                }
            }
            return default;
        }

        public Component GetComponent(Type type) => components.Find(type.IsInstanceOfType);

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in components)
            {
                if (c is T t)
                {
                    list.Add(t);
                }
            }
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return default;
            }
            var own = GetComponent<T>();
            if (own != null)
            {
                return own;
            }
            foreach (Transform child in _transform)
            {
                var found = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            CollectInChildren(list, includeInactive);
            return list.ToArray();
        }

        void CollectInChildren<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            list.AddRange(GetComponents<T>());
            foreach (Transform child in _transform)
            {
                child.gameObject.CollectInChildren(list, includeInactive);
            }
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = _transform; t is not null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    var c = t.gameObject.GetComponent<T>();
                    if (c != null)
                    {
                        return c;
                    }
                }
            }
            return default;
        }

        /// <summary>The first active live object with this name; "A/B" matches B whose parent is A ("/A/B": A is a root).</summary>
        public static GameObject Find(string name)
        {
            var parts = name.Split('/');
            foreach (var go in EngineHost.objects)
            {
                if (!go.destroyed && go.activeInHierarchy && go.Matches(parts))
                {
                    return go;
                }
            }
            return null;
        }

        bool Matches(string[] parts)
        {
            var t = _transform;
            for (int i = parts.Length - 1; i >= 0; i--)
            {
                if (i == 0 && parts[0] == "")
                {
                    return t is null;
                }
                if (t is null || t.name != parts[i])
                {
                    return false;
                }
                t = t.parent;
            }
            return true;
        }

        /// <summary>Destroys the object and its children: OnDisable on all, then OnDestroy on all, then Unity-null.</summary>
        internal override void DestroyNow()
        {
            if (destroyed || dying)
            {
                return;
            }
            var all = new List<GameObject>();
            Collect(all);
            foreach (var g in all)
            {
                g.dying = true;
            }
            foreach (var g in all)
            {
                foreach (var c in g.components.ToArray())
                {
                    c.Disable();
                }
            }
            foreach (var g in all)
            {
                foreach (var c in g.components.ToArray())
                {
                    if (c.awoken && !c.destroyed)
                    {
                        EngineHost.Send(c, EngineHost.OnDestroy);
                    }
                }
            }
            foreach (var g in all)
            {
                foreach (var c in g.components)
                {
                    c.Kill();
                }
                g.destroyed = true;
            }
            _transform.Unlink();
        }

        void Collect(List<GameObject> all)
        {
            all.Add(this);
            foreach (Transform child in _transform)
            {
                child.gameObject.Collect(all);
            }
        }
    }
}
