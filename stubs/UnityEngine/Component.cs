// Stand-in for UnityEngine.Component and UnityEngine.Behaviour (Unity engine): access to the GameObject and its
// components, and the message state (Awake once when first active, OnEnable/OnDisable as active & enabled change).
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject _gameObject;
        internal MethodInfo[] msgs;
        internal bool awoken, live, started;

        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject._transform;

        public override string name
        {
            get => _gameObject?.name;
            set => _gameObject.name = value;
        }

        public bool CompareTag(string t) => _gameObject.CompareTag(t);
        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => _gameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => _gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => _gameObject.GetComponentInParent<T>(includeInactive);

        internal virtual bool Enabled => true;

        /// <summary>Sends Awake / OnEnable / OnDisable as the object's active state and the enabled flag require.</summary>
        internal void Sync()
        {
            var go = _gameObject;
            if (destroyed || !go.registered || go.dying || EngineHost.buildDepth > 0)
            {
                return;
            }
            if (!awoken && go.activeInHierarchy)
            {
                awoken = true;
                EngineHost.Send(this, EngineHost.Awake);
            }
            bool active = go.activeInHierarchy;
            bool want = awoken && !destroyed && !go.dying && Enabled && active;
            if (want != live)
            {
                live = want;
                if (want && !started)
                {
                    EngineHost.starting.Add(this);
                }
                EngineHost.Send(this, want ? EngineHost.OnEnable : EngineHost.OnDisable);
            }
            if (!active && this is MonoBehaviour mb)
            {
                mb.StopAllCoroutines();
            }
        }

        internal void Disable()
        {
            if (live)
            {
                live = false;
                EngineHost.Send(this, EngineHost.OnDisable);
            }
        }

        internal void Kill()
        {
            destroyed = true;
            (this as MonoBehaviour)?.StopAllCoroutines();
        }

        internal override void DestroyNow()
        {
            // Destroying a Transform is ignored here with no message; Unity also keeps the
            // Transform but logs an error.
            if (destroyed || this is Transform)
            {
                return;
            }
            Disable();
            if (awoken)
            {
                EngineHost.Send(this, EngineHost.OnDestroy);
            }
            Kill();
            _gameObject.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled != value)
                {
                    m_Enabled = value;
                    Sync();
                }
            }
        }

        public bool isActiveAndEnabled => m_Enabled && _gameObject.activeInHierarchy;

        internal override bool Enabled => m_Enabled;
    }
}
