// Stand-in for UnityEngine.Rendering (Unity SRP core): SortingGroup, Volume, VolumeProfile, VolumeComponent and the
// volume parameters. Plain values: nothing is rendered, the game's reads and writes are kept.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Profiles hold their overrides in a plain list, and a parameter's overrideState changes only
    /// through SetAllOverridesTo or its setter.
    /// </summary>
    public class SortingGroup : Behaviour
    {
        public string sortingLayerName = "Default";
        public int sortingOrder;
    }

    public class Volume : MonoBehaviour
    {
        public VolumeProfile sharedProfile;

        /// <summary>
        /// Returns the shared profile itself, making one only when it is null, while Unity's
        /// Volume.profile hands out a per-volume copy; edits here reach every volume sharing that
        /// profile.
        /// </summary>
        public VolumeProfile profile => sharedProfile ??= ScriptableObject.CreateInstance<VolumeProfile>();
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        /// <summary>Adds a new override of type T; overrides sets the overrideState of all its parameters.</summary>
        public T Add<T>(bool overrides = false) where T : VolumeComponent
        {
            // Adding a type that is already present gives a second entry here and TryGet returns
            // the first, while Unity's VolumeProfile.Add throws.
            var component = ScriptableObject.CreateInstance<T>();
            component.SetAllOverridesTo(overrides);
            components.Add(component);
            return component;
        }

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (var c in components)
            {
                if (c is T t)
                {
                    component = t;
                    return true;
                }
            }
            component = null;
            return false;
        }
    }

    public class VolumeComponent : ScriptableObject
    {
        public void SetAllOverridesTo(bool state)
        {
            foreach (var f in GetType().GetFields())
            {
                if (f.GetValue(this) is VolumeParameter p) p.overrideState = state;
            }
        }
    }

    public abstract class VolumeParameter
    {
        [SerializeField] protected bool m_OverrideState;

        public bool overrideState
        {
            get => m_OverrideState;
            set => m_OverrideState = value;
        }
    }

    public class VolumeParameter<T> : VolumeParameter
    {
        [SerializeField] protected T m_Value;

        public VolumeParameter(T value)
        {
            m_Value = value;
        }

        public virtual T value
        {
            get => m_Value;
            set => m_Value = value;
        }
    }

    public class MinFloatParameter : VolumeParameter<float>
    {
        public float min;

        public MinFloatParameter(float value, float min) : base(value)
        {
            this.min = min;
        }

        public override float value
        {
            get => m_Value;
            set => m_Value = Mathf.Max(value, min);
        }
    }

    public class ClampedFloatParameter : VolumeParameter<float>
    {
        public float min;
        public float max;

        public ClampedFloatParameter(float value, float min, float max) : base(value)
        {
            this.min = min;
            this.max = max;
        }

        public override float value
        {
            get => m_Value;
            set => m_Value = Mathf.Clamp(value, min, max);
        }
    }

    public class ColorParameter : VolumeParameter<Color>
    {
        public ColorParameter(Color value) : base(value)
        {
        }
    }
}
