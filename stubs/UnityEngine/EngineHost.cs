// Host-facing part of the engine stand-in (not Unity API): what the Unity player does. Registers scenes (built in
// code) and prefabs (built as assets), runs frames (the player loop with the messages sent by reflection), loads
// scenes at the end of a frame, and keeps the objects, coroutines and destroy queue the core stand-ins share.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        internal const int Awake = 0, OnEnable = 1, Start = 2, Update = 3, LateUpdate = 4, OnDisable = 5, OnDestroy = 6;
        static readonly string[] s_msgNames = { "Awake", "OnEnable", "Start", "Update", "LateUpdate", "OnDisable", "OnDestroy" };
        static readonly Dictionary<Type, MethodInfo[]> s_msgCache = new();

        internal static readonly List<GameObject> objects = new();
        internal static readonly List<Component> updaters = new(), lateUpdaters = new(), starting = new();
        internal static readonly List<Coroutine> coroutines = new();
        internal static readonly List<(Object obj, double due)> destroyQueue = new();
        internal static readonly Dictionary<string, GameObject> prefabs = new();
        static readonly Dictionary<string, Action> s_scenes = new();
        internal static int assetDepth, buildDepth;
        internal static string activeScene;
        static string s_pendingScene;
        static bool s_initialized;

        /// <summary>Per-frame ticks of stand-ins that are not components (DOTween): after coroutines, before LateUpdate.</summary>
        internal static readonly List<Action> Tickers = new();

        /// <summary>Exceptions thrown by game code inside messages and coroutines (Unity logs them and goes on).</summary>
        public static readonly List<Exception> Exceptions = new();

        public static string PersistentDataPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "PersistentData");
        public static bool QuitRequested { get; set; }

        public static void RegisterScene(string name, Action build) => s_scenes[name] = build;

        public static void RegisterPrefab(string path, Func<GameObject> build) => prefabs[path] = CreateAsset(build);

        /// <summary>Runs build in asset mode: the GameObjects it creates never get messages and are in no scene.</summary>
        public static T CreateAsset<T>(Func<T> build) where T : Object
        {
            assetDepth++;
            try
            {
                return build();
            }
            finally
            {
                assetDepth--;
            }
        }

        /// <summary>One frame: Time, Start, Update, coroutines, Tickers, LateUpdate, then destroys and a pending scene load.</summary>
        public static void Step(float dt = 1f / 60f)
        {
            Time.Advance(dt);
            for (int round = 0; round < 10 && starting.Count > 0; round++)
            {
                var batch = starting.ToArray();
                starting.Clear();
                foreach (var c in batch)
                {
                    if (!c.started && c.live && !c.destroyed)
                    {
                        c.started = true;
                        // A Start declared as IEnumerator is only invoked here and its enumerator
                        // is dropped, so its body never runs; Unity runs such a Start as a
                        // coroutine.
                        Send(c, Start);
                    }
                }
            }
            Dispatch(updaters, Update);
            foreach (var co in coroutines.ToArray())
            {
                if (!co.done && co.Ready)
                {
                    co.Advance();
                }
            }
            foreach (var tick in Tickers.ToArray())
            {
                try
                {
                    tick();
                }
                catch (Exception e)
                {
                    Report(e);
                }
            }
            Dispatch(lateUpdaters, LateUpdate);
            EndOfFrame();
        }

        public static void Run(float seconds, float dt = 1f / 60f)
        {
            for (double t = 0; t < seconds - 1e-6; t += dt)
            {
                Step(dt);
            }
        }

        static void Dispatch(List<Component> list, int msg)
        {
            foreach (var c in list.ToArray())
            {
                if (c.live && c.started && !c.destroyed)
                {
                    Send(c, msg);
                }
            }
        }

        static void EndOfFrame()
        {
            var now = Time.timeAsDouble + 1e-6;
            for (int i = 0; i < destroyQueue.Count; i++)
            {
                var (obj, due) = destroyQueue[i];
                if (due <= now)
                {
                    destroyQueue.RemoveAt(i--);
                    obj.DestroyNow();
                }
            }
            objects.RemoveAll(g => g.destroyed);
            updaters.RemoveAll(c => c.destroyed);
            lateUpdaters.RemoveAll(c => c.destroyed);
            coroutines.RemoveAll(c => c.done);
            Input.EndFrame();
            if (s_pendingScene != null)
            {
                var name = s_pendingScene;
                s_pendingScene = null;
                LoadSceneNow(name);
            }
        }

        internal static void RequestScene(string name)
        {
            if (!s_scenes.ContainsKey(name))
            {
                throw new ArgumentException($"Scene '{name}' is not registered with EngineHost.RegisterScene.");
            }
            s_pendingScene = name;
        }

        /// <summary>Destroys all but DontDestroyOnLoad objects, builds the scene, then Awake/OnEnable its objects.</summary>
        static void LoadSceneNow(string name)
        {
            foreach (var go in objects.ToArray())
            {
                if (!go.destroyed && go.transform.parent is null && !go.keepOnLoad)
                {
                    go.DestroyNow();
                }
            }
            objects.RemoveAll(g => g.destroyed);
            activeScene = name;
            buildDepth++;
            try
            {
                s_scenes[name]();
            }
            finally
            {
                buildDepth--;
            }
            foreach (var go in objects.ToArray())
            {
                if (go.transform.parent is null)
                {
                    go.Refresh();
                }
            }
            if (!s_initialized)
            {
                s_initialized = true;
                RunInitializers();
            }
        }

        /// <summary>Runs the static [RuntimeInitializeOnLoadMethod] methods of the loaded assemblies.</summary>
        static void RunInitializers()
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                var n = asm.GetName().Name ?? "";
                if (asm.IsDynamic || n.StartsWith("System") || n.StartsWith("Microsoft") || n.StartsWith("xunit") || n == "netstandard" || n == "mscorlib")
                {
                    continue;
                }
                Type[] types;
                try
                {
                    types = asm.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (var t in types)
                {
                    foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        // Each such method runs once, after the first scene has been built and
                        // sent Awake and OnEnable, whatever load type its attribute names. Unity
                        // runs BeforeSceneLoad methods before that scene's Awake and the earlier
                        // load types sooner still.
                        if (m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false))
                        {
                            Invoke(m, null);
                        }
                    }
                }
            }
        }

        internal static MethodInfo[] MessagesOf(Type type)
        {
            if (!s_msgCache.TryGetValue(type, out var result))
            {
                result = new MethodInfo[s_msgNames.Length];
                for (int i = 0; i < result.Length; i++)
                {
                    for (var t = type; t != null && t != typeof(Object) && result[i] == null; t = t.BaseType)
                    {
                        result[i] = t.GetMethod(s_msgNames[i], BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public
                            | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                    }
                }
                s_msgCache[type] = result;
            }
            return result;
        }

        internal static void Track(Component c)
        {
            if (c.msgs[Update] != null)
            {
                updaters.Add(c);
            }
            if (c.msgs[LateUpdate] != null)
            {
                lateUpdaters.Add(c);
            }
        }

        internal static void Send(Component c, int msg)
        {
            if (c.msgs[msg] is MethodInfo m)
            {
                Invoke(m, c);
            }
        }

        internal static void Invoke(MethodInfo m, object target)
        {
            try
            {
                m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
            catch (Exception e)
            {
                Report(e);
            }
        }

        internal static void Report(Exception e)
        {
            Exceptions.Add(e);
            Debug.LogException(e);
        }

        /// <summary>For tests: destroys every object and registered prefab, forgets scenes, prefabs, loaded resources,
        /// Tickers (stand-ins re-register theirs) and time.</summary>
        public static void Reset()
        {
            foreach (var go in objects.ToArray())
            {
                if (!go.destroyed && go.transform.parent is null)
                {
                    go.DestroyNow();
                }
            }
            foreach (var go in prefabs.Values)
            {
                go.DestroyNow();
            }
            foreach (var co in coroutines)
            {
                co.done = true;
            }
            objects.Clear();
            updaters.Clear();
            lateUpdaters.Clear();
            starting.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            Tickers.Clear();
            prefabs.Clear();
            s_scenes.Clear();
            Resources.ClearCache();
            Exceptions.Clear();
            Time.Reset();
            assetDepth = buildDepth = 0;
            activeScene = s_pendingScene = null;
            s_initialized = false;
            QuitRequested = false;
        }
    }
}
