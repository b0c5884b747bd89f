// Stand-in for UnityEngine.GameObject (Unity engine): components, active state, tag, layer, Find; adding a
// RectTransform replaces the Transform. Objects created while the host builds an asset are assets: never live.
using System;
using System.Collections.Generic;
using System.Linq;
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

        public GameObject(string name, params Type[] components) : this(typeof(Transform), name)
        {
            Register();
            foreach (var t in components)
            {
                AddComponent(t);
            }
        }

        GameObject(Type transformType, string name)
        {
            this.name = name;
            _transform = (Transform)AddRaw(transformType);
        }

        /// <summary>An unregistered object (for Instantiate): no messages until Register and Refresh.</summary>
        internal static GameObject CreateRaw(string name, Type transformType) => new(transformType, name);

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
        /// <summary>
        /// Any int is stored as the layer here, whereas Unity accepts only 0 to 31 and logs an
        /// error for other values.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag here, whereas Unity throws when a tag not defined in the
        /// tag manager is set.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool CompareTag(string t) => tag == t;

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
            foreach (var req in type.GetCustomAttributes<RequireComponent>(true))
            {
                // Only the first type each RequireComponent names is added here, whereas Unity
                // also adds the second and third types the attribute can name.
                if (!req.m_Type0.IsAbstract && GetComponent(req.m_Type0) is null)
                {
                    AddComponent(req.m_Type0);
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

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public Component GetComponent(Type type) => components.Find(type.IsInstanceOfType);

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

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

        /// <summary>The first active live object with this name.</summary>
        public static GameObject Find(string name) =>
            EngineHost.objects.Find(go => !go.destroyed && go.activeInHierarchy && go.name == name);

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
            _transform.Link(null);
        }

        /// <summary>Marks this object and its children dying and lists them.</summary>
        void Collect(List<GameObject> all)
        {
            dying = true;
            all.Add(this);
            foreach (Transform child in _transform)
            {
                child.gameObject.Collect(all);
            }
        }
    }
}
