using System;
using System.Collections;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Small helpers to build scenes and prefabs in code, leaving objects as Unity's deserializer would:
/// names, layers, components and their serialized fields (private and base-class ones by reflection).
/// </summary>
public static class Build
{
    public const int UILayer = 5;
    public static readonly Vector2 ScreenSize = new Vector2(1920f, 1080f);

    private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    /// <summary>A GameObject under parent (null: a root), with a layer.</summary>
    public static GameObject Object(string name, Transform parent = null, int layer = 0)
    {
        var go = new GameObject(name) { layer = layer };
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>A UI object: RectTransform at an anchored position with a size, on the UI layer.</summary>
    public static GameObject UI(string name, Transform parent, Vector2 position, Vector2 size)
    {
        var rt = Object(name, parent, UILayer).AddComponent<RectTransform>();
        rt.anchoredPosition = position;
        rt.sizeDelta = size;
        return rt.gameObject;
    }

    /// <summary>Adds a component, fills its serialized defaults as Unity would, then sets the given fields.</summary>
    public static T Add<T>(GameObject go, params (string field, object value)[] fields) where T : Component
    {
        var component = go.GetComponent<T>();
        if (component == null)
        {
            component = go.AddComponent<T>();
            FillDefaults(component);
        }
        foreach (var (field, value) in fields) Set(component, field, value);
        return component;
    }

    /// <summary>Sets a field (any visibility, declared on the type or a base type) by name.</summary>
    public static void Set(object target, string name, object value)
    {
        for (var type = target.GetType(); type != null; type = type.BaseType)
        {
            var field = type.GetField(name, Fields);
            if (field != null)
            {
                field.SetValue(target, value);
                return;
            }
        }
        throw new MissingMemberException(target.GetType().Name, name);
    }

    /// <summary>
    /// A deserialized object never holds null in a serialized string, array, list or [Serializable] class field.
    /// Only the game's own types: the stand-ins set their own defaults.
    /// </summary>
    private static void FillDefaults(object target)
    {
        for (var type = target.GetType(); type != null && type.Assembly != typeof(Component).Assembly; type = type.BaseType)
        {
            foreach (var field in type.GetFields(Fields))
            {
                var t = field.FieldType;
                if (field.IsInitOnly || field.GetValue(target) != null || field.IsDefined(typeof(NonSerializedAttribute))
                    || !(field.IsPublic || field.IsDefined(typeof(SerializeField))) || typeof(Delegate).IsAssignableFrom(t)
                    || typeof(UnityEngine.Object).IsAssignableFrom(t))
                {
                    continue;
                }
                object value = null;
                if (t == typeof(string)) value = "";
                else if (t.IsArray) value = Array.CreateInstance(t.GetElementType(), 0);
                else if (typeof(IList).IsAssignableFrom(t) && t.IsGenericType) value = Activator.CreateInstance(t);
                else if (t.IsClass && t.IsDefined(typeof(SerializableAttribute)) && !t.IsAbstract)
                {
                    value = Activator.CreateInstance(t, true);
                    FillDefaults(value);
                }
                if (value != null) field.SetValue(target, value);
            }
        }
    }

    public static Camera Camera(float orthographicSize = 5f)
    {
        var go = Object("Main Camera");
        go.tag = "MainCamera";
        go.transform.position = new Vector3(0f, 0f, -10f);
        var camera = Add<Camera>(go);
        camera.orthographicSize = orthographicSize;
        return camera;
    }

    public static EventSystem EventSystem()
    {
        return Add<EventSystem>(Object("EventSystem"));
    }

    /// <summary>A screen-space canvas the size of the screen, with its scaler and raycaster.</summary>
    public static Canvas Canvas(string name, int sortingOrder = 0)
    {
        var go = UI(name, null, Vector2.zero, ScreenSize);
        var canvas = Add<Canvas>(go);
        canvas.sortingOrder = sortingOrder;
        Add<CanvasScaler>(go);
        Add<GraphicRaycaster>(go);
        return canvas;
    }

    public static Image Image(string name, Transform parent, Vector2 position, Vector2 size, Color? color = null)
    {
        var image = Add<Image>(UI(name, parent, position, size));
        image.color = color ?? Color.white;
        return image;
    }

    public static TextMeshProUGUI Text(string name, Transform parent, string text, Vector2 position, Vector2 size)
    {
        var tmp = Add<TextMeshProUGUI>(UI(name, parent, position, size));
        tmp.text = text;
        return tmp;
    }

    /// <summary>A button with its CanvasGroup, Image (the target graphic) and, given a label, a "Text" child.</summary>
    public static Button Button(string name, Transform parent, string label, Vector2 position, Vector2 size)
    {
        var go = UI(name, parent, position, size);
        Add<CanvasGroup>(go);
        var button = Add<Button>(go);
        button.targetGraphic = Add<Image>(go);
        if (label != null) Text("Text", go.transform, label, Vector2.zero, size);
        return button;
    }

    /// <summary>Shows or hides a CanvasGroup the way the game's SetCanvasActive does.</summary>
    public static CanvasGroup Group(GameObject go, bool visible)
    {
        var group = Add<CanvasGroup>(go);
        group.alpha = visible ? 1f : 0f;
        group.interactable = group.blocksRaycasts = visible;
        return group;
    }
}
