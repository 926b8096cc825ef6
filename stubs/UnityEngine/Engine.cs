// Stand-in for the Unity player loop: the registry of live objects, the lifecycle messages
// (Awake, OnEnable, Start, Update, OnDisable, OnDestroy, application events), coroutines and
// Invoke on game time, deferred Destroy and scene loading. Not a Unity API: the host program
// (Player/) drives it frame by frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<(MonoBehaviour target, MethodInfo method, double time)> invokes = new List<(MonoBehaviour, MethodInfo, double)>();
        private static readonly List<Object> pendingDestroy = new List<Object>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        private static int silent;
        private static string pendingScene;

        /// <summary>Fixed length of one frame in game seconds.</summary>
        public static float deltaTime = 0.05f;
        public static double time;
        public static long frame;
        public static string sceneName = string.Empty;
        public static bool quitRequested;

        /// <summary>Builds the named scene's objects; set by the host.</summary>
        public static Action<string> sceneBuilder;

        /// <summary>Exceptions thrown by game code inside engine callbacks, logged and survived as Unity does.</summary>
        public static readonly List<Exception> exceptions = new List<Exception>();
        public static readonly List<string> logs = new List<string>();
        public static readonly List<string> openedUrls = new List<string>();

        public static IEnumerable<GameObject> Objects => objects.Where(o => !o.destroyed);

        public static IEnumerable<MonoBehaviour> Behaviours => behaviours.Where(b => !b.destroyed);

        #region Registry
        internal static void Register(GameObject go)
        {
            objects.Add(go);
        }

        /// <summary>Host-side: the hierarchy becomes a prefab asset, outside the scene's life cycle.</summary>
        public static void MarkAsset(GameObject root)
        {
            foreach (GameObject go in root.Subtree())
                go.isAsset = true;
        }

        public static bool IsAsset(GameObject go)
        {
            return go.isAsset;
        }

        /// <summary>While silent, new objects and components get no lifecycle calls (scene building, cloning).</summary>
        public static void BeginSilent()
        {
            silent++;
        }

        public static void EndSilent()
        {
            silent--;
        }

        internal static void ComponentAdded(Component component)
        {
            if (component is MonoBehaviour mb)
            {
                behaviours.Add(mb);

                if (silent == 0 && mb.gameObject.activeInHierarchy)
                {
                    mb.awoken = true;
                    SendMessage(mb, "Awake");
                    if (mb.enabled)
                        SendMessage(mb, "OnEnable");
                }
            }
        }

        /// <summary>Wakes every active object under root that has not woken yet (parents first).</summary>
        public static void Awaken(GameObject root)
        {
            if (root.activeInHierarchy)
                ActivationChanged(root, true);
        }

        internal static void ActivationChanged(GameObject root, bool active)
        {
            if (silent > 0)
                return;

            Walk(root, true, go =>
            {
                foreach (Component c in go.components.ToArray())
                {
                    if (!(c is MonoBehaviour mb) || mb.destroyed)
                        continue;

                    if (active)
                    {
                        if (!mb.awoken)
                        {
                            mb.awoken = true;
                            SendMessage(mb, "Awake");
                        }
                        else if (!mb.enabled)
                            continue;

                        if (mb.enabled && go.activeInHierarchy)
                            SendMessage(mb, "OnEnable");
                    }
                    else
                    {
                        StopCoroutines(mb);
                        if (mb.awoken && mb.enabled)
                            SendMessage(mb, "OnDisable");
                    }
                }
            });
        }

        private static void Walk(GameObject go, bool isRoot, Action<GameObject> visit)
        {
            if (!isRoot && !go.activeSelf)
                return;

            visit(go);

            foreach (Transform child in go.transform.children.ToArray())
                Walk(child.gameObject, false, visit);
        }
        #endregion

        #region Messages
        public static MethodInfo FindMethod(Type type, string name, int parameters = 0)
        {
            if (methods.TryGetValue((type, name, parameters), out MethodInfo found))
                return found;

            for (Type t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameters);

            methods[(type, name, parameters)] = found;
            return found;
        }

        /// <summary>Calls a message method by name if the script defines it; exceptions are logged, not thrown.</summary>
        public static object SendMessage(MonoBehaviour target, string name, params object[] args)
        {
            MethodInfo method = FindMethod(target.GetType(), name, args.Length);
            if (method == null)
                return null;

            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                LogException(e.InnerException);
            }

            return null;
        }

        public static void LogException(Exception e)
        {
            exceptions.Add(e);
            Console.Error.WriteLine("Exception: " + e);
        }

        /// <summary>Sends an application event (OnApplicationPause, OnApplicationQuit) to every live script.</summary>
        public static void SendToAll(string name, params object[] args)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (!mb.destroyed && mb.awoken)
                    SendMessage(mb, name, args);

            Flush();
        }
        #endregion

        #region Frame
        /// <summary>Runs one frame: pending Starts, Updates, coroutines and Invokes, then end-of-frame work.</summary>
        public static void Frame()
        {
            frame++;
            // Game time advances by the fixed deltaTime every frame, whereas Unity's Time.time and
            // Time.deltaTime follow real elapsed time.
            time += deltaTime;

            RunStarts();

            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.destroyed || !mb.started || !mb.enabled || !mb.gameObject.activeInHierarchy)
                    continue;

                if (FindMethod(mb.GetType(), "Update") != null)
                    SendMessage(mb, "Update");
            }

            foreach (Coroutine co in coroutines.ToArray())
                if (co.Due)
                    co.Step();

            coroutines.RemoveAll(c => c.finished || c.stopped);

            foreach (var invoke in invokes.Where(i => i.time <= time + 1e-6).ToArray())
            {
                invokes.Remove(invoke);
                if (invoke.target.destroyed)
                    continue;

                try
                {
                    invoke.method.Invoke(invoke.target, null);
                }
                catch (TargetInvocationException e)
                {
                    LogException(e.InnerException);
                }
            }

            Input.EndFrame();
            Flush();
        }

        public static void RunStarts()
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.destroyed || mb.started || !mb.awoken || !mb.enabled || !mb.gameObject.activeInHierarchy)
                    continue;

                mb.started = true;
                if (SendMessage(mb, "Start") is IEnumerator routine)
                    mb.StartCoroutine(routine);
            }
        }

        /// <summary>End-of-frame work: deferred destroys, then a requested scene load.</summary>
        public static void Flush()
        {
            while (pendingDestroy.Count > 0)
            {
                Object[] list = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object o in list)
                    DestroyNow(o);
            }

            if (pendingScene != null)
            {
                string name = pendingScene;
                pendingScene = null;
                LoadSceneNow(name);
            }
        }
        #endregion

        #region Coroutines and Invoke
        internal static void AddCoroutine(Coroutine coroutine)
        {
            coroutines.Add(coroutine);
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in coroutines)
                if (co.owner == owner)
                    co.stopped = true;
        }

        internal static void AddInvoke(MonoBehaviour target, MethodInfo method, float delay)
        {
            invokes.Add((target, method, time + delay));
        }
        #endregion

        #region Destroy and scenes
        internal static void ScheduleDestroy(Object obj)
        {
            if (!pendingDestroy.Contains(obj))
                pendingDestroy.Add(obj);
        }

        private static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
                return;

            if (obj is GameObject go)
            {
                if (go.activeInHierarchy)
                    ActivationChanged(go, false);

                foreach (GameObject g in go.Subtree().ToArray())
                {
                    foreach (Component c in g.components.ToArray())
                    {
                        if (c is MonoBehaviour mb && mb.awoken)
                            SendMessage(mb, "OnDestroy");
                        c.destroyed = true;
                    }
                    g.destroyed = true;
                }

                go.transform.parent?.children.Remove(go.transform);
                objects.RemoveAll(o => o.destroyed);
                behaviours.RemoveAll(b => b.destroyed);
            }
            else if (obj is MonoBehaviour mb)
            {
                StopCoroutines(mb);
                if (mb.awoken && mb.enabled && mb.gameObject.activeInHierarchy)
                    SendMessage(mb, "OnDisable");
                if (mb.awoken)
                    SendMessage(mb, "OnDestroy");
                mb.destroyed = true;
                mb.gameObject.components.Remove(mb);
                behaviours.Remove(mb);
            }
            else
                obj.destroyed = true;
        }

        internal static void RequestScene(string name)
        {
            pendingScene = name;
        }

        /// <summary>
        /// Destroys the current scene (but DontDestroyOnLoad objects), builds the named one through
        /// the host, wakes all of its objects and then runs their Starts.
        /// </summary>
        public static void LoadSceneNow(string name)
        {
            foreach (GameObject go in objects.Where(o => !o.destroyed && o.transform.parent == null && !o.dontDestroyOnLoad).ToArray())
                DestroyNow(go);

            sceneName = name;
            List<GameObject> before = objects.ToList();

            BeginSilent();
            try
            {
                sceneBuilder(name);
            }
            finally
            {
                EndSilent();
            }

            foreach (GameObject go in objects.Except(before).Where(o => !o.destroyed && o.transform.parent == null).ToArray())
                Awaken(go);

            RunStarts();
            Flush();
        }

        /// <summary>Destroys everything, persistent objects included, and clears the loop (a new run of the player).</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.Where(o => !o.destroyed && o.transform.parent == null).ToArray())
                DestroyNow(go);

            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            pendingDestroy.Clear();
            exceptions.Clear();
            logs.Clear();
            openedUrls.Clear();
            pendingScene = null;
            quitRequested = false;
            sceneName = string.Empty;
            time = 0;
            frame = 0;
        }
        #endregion
    }
}
