// Stand-in for UnityEngine.Object (Unity engine): Unity's null for destroyed objects, Instantiate (deep copy of a
// GameObject hierarchy with references into the copy remapped), Destroy (end of frame or delayed), DestroyImmediate,
// DontDestroyOnLoad and FindObjectsOfType.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        string _name = "";
        internal bool destroyed;

        public virtual string name
        {
            get => _name;
            set => _name = value ?? "";
        }

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        public override string ToString() => $"{name} ({GetType().FullName})";

        public static T Instantiate<T>(T original) where T : Object => Clone(original, null, null, default);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent, null, default);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Clone(original, null, position, rotation);

        /// <summary>Copies the GameObject (or the component's GameObject): at pos, else under parent, else where it was.</summary>
        static T Clone<T>(T original, Transform parent, Vector3? pos, Quaternion rot) where T : Object
        {
            if (IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            // Only GameObjects and components can be copied here; any other Object fails this
            // cast, whereas Unity also instantiates assets such as ScriptableObjects or materials.
            var srcGo = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var root = CloneTree(srcGo, map);
            foreach (var pair in map)
            {
                if (pair.Key is Component c)
                {
                    Serializer.CopyFields(c, pair.Value, map);
                }
            }
            root.name = srcGo.name + "(Clone)";
            var src = srcGo.transform;
            var t = root.transform;
            if (parent != null)
            {
                t.Link(parent);
            }
            if (pos.HasValue)
            {
                t.position = pos.Value;
                t.rotation = rot;
            }
            else if (parent == null)
            {
                t.position = src.position;
                t.rotation = src.rotation;
            }
            foreach (var o in map.Values)
            {
                if (o is GameObject g)
                {
                    g.Register();
                }
            }
            root.Refresh();
            return (T)(original is GameObject ? root : map[original]);
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var go = GameObject.CreateRaw(src.name, src.transform.GetType());
            go.activeSelfValue = src.activeSelf;
            go.layer = src.layer;
            go.tag = src.tag;
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (var c in src.components)
            {
                if (c is not Transform)
                {
                    map[c] = go.AddRaw(c.GetType());
                }
            }
            foreach (Transform child in src.transform)
            {
                CloneTree(child.gameObject, map).transform.Link(go.transform);
            }
            return go;
        }

        public static void Destroy(Object obj, float t = 0f)
        {
            if (!IsNull(obj))
            {
                EngineHost.destroyQueue.Add((obj, Time.time + t));
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!IsNull(obj))
            {
                obj.DestroyNow();
            }
        }

        internal virtual void DestroyNow()
        {
            destroyed = true;
        }

        /// <summary>
        /// A component passed here fails the cast, whereas Unity accepts a component and keeps its
        /// GameObject.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) => ((GameObject)target).transform.root.gameObject.keepOnLoad = true;

        public static T FindObjectOfType<T>() where T : Object
        {
            var all = FindObjectsOfType<T>();
            return all.Length > 0 ? all[0] : null;
        }

        /// <summary>Active live (scene) GameObjects or components of type T, in creation order.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var result = new List<T>();
            foreach (var go in EngineHost.objects)
            {
                if (go.destroyed || !go.activeInHierarchy)
                {
                    continue;
                }
                if (go is T g)
                {
                    result.Add(g);
                }
                foreach (var c in go.components)
                {
                    if (c is T tc)
                    {
                        result.Add(tc);
                    }
                }
            }
            return result.ToArray();
        }
    }
}
