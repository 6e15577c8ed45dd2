// Stand-in for Unity's player loop, used by the host and the tests in place of the engine:
//   Runner.AddScene(name, buildIndex, build)  registers a scene; build() makes its root objects
//   Runner.Add(path, params Type[] components) inside build(): a blank object at a '/' path from a root
//                                               of the scene (made when missing), carrying those components
//   Runner.LoadScene(name)                    as SceneManager.LoadScene: done at the start of the next frame
//   Runner.Frame(deltaTime)                   one frame, no sleeping: scene load, Start, Update, coroutines,
//                                               LateUpdate, then the Destroy calls of the frame
//   Runner.Run(seconds)                       frames in real time at Application.targetFrameRate (30 when
//                                               -1/0) until Application.Quit() or seconds pass; true on quit
//   Runner.QuitRequested                      Application.Quit() was called
//   Runner.SendPause(paused), Runner.SendQuit() OnApplicationPause(paused) / OnApplicationQuit to all
//                                               live MonoBehaviours
// An exception thrown by a lifecycle message or a coroutine goes to Debug.LogException, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Runner
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static Scene activeScene = new Scene(null, -1);
        internal static string pendingScene;
        private static readonly List<Tuple<string, int, Action>> scenes = new List<Tuple<string, int, Action>>();
        private static readonly Dictionary<string, MethodInfo> messages = new Dictionary<string, MethodInfo>();
        private static bool building;

        public static bool QuitRequested
        {
            get { return Application.quitRequested; }
        }

        public static void AddScene(string name, int buildIndex, Action build)
        {
            scenes.Add(Tuple.Create(name, buildIndex, build));
        }

        public static GameObject Add(string path, params Type[] components)
        {
            var parts = path.Split(new[] { '/' }, 2);
            var root = roots.FirstOrDefault(r => r.name == parts[0] && !r.dontDestroy) ?? new GameObject(parts[0]) { blank = true };
            var go = parts.Length > 1 ? root.transform.Find(parts[1]).gameObject : root;
            foreach (var type in components)
            {
                go.AddComponent(type);
            }
            return go;
        }

        public static void LoadScene(string name)
        {
            SceneManager.LoadScene(name);
        }

        public static void Frame(float deltaTime)
        {
            Time.frameCount++;
            // Time.timeScale is not applied here, so deltaTime always equals unscaledDeltaTime; in
            // Unity, deltaTime is the unscaled delta multiplied by timeScale.
            Time.deltaTime = Time.unscaledDeltaTime = deltaTime;
            Time.now += deltaTime;
            if (pendingScene != null) LoadPendingScene();
            foreach (var behaviour in behaviours.ToArray())
            {
                if (!behaviour.live || behaviour.started) continue;
                behaviour.started = true;
                if (Call(behaviour, "Start") is IEnumerator routine) behaviour.StartCoroutine(routine);
            }
            Send("Update", true);
            foreach (var coroutine in coroutines.ToArray())
            {
                if (coroutine.owner.destroyed) coroutine.done = true;
                if (!coroutine.done && Ready(coroutine)) Step(coroutine);
            }
            coroutines.RemoveAll(c => c.done);
            Send("LateUpdate", true);
            while (destroyQueue.Count > 0)
            {
                var obj = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                DestroyNow(obj);
            }
        }

        public static bool Run(float seconds)
        {
            var clock = Stopwatch.StartNew();
            double last = 0, next = 0;
            bool first = true;
            while (!Application.quitRequested && clock.Elapsed.TotalSeconds < seconds)
            {
                double frame = 1.0 / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 30);
                double now = clock.Elapsed.TotalSeconds;
                Frame((float)(first ? frame : Math.Min(now - last, 1.0 / 3)));
                first = false;
                last = now;
                next = Math.Max(next + frame, now);
                var wait = next - clock.Elapsed.TotalSeconds;
                if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
            return Application.quitRequested;
        }

        public static void SendPause(bool paused)
        {
            Send("OnApplicationPause", false, paused);
        }

        public static void SendQuit()
        {
            Send("OnApplicationQuit", false);
        }

        private static void Send(string message, bool startedOnly, params object[] args)
        {
            foreach (var behaviour in behaviours.ToArray())
            {
                if (behaviour.live && (behaviour.started || !startedOnly)) Call(behaviour, message, args);
            }
        }

        private static void LoadPendingScene()
        {
            var scene = scenes.FirstOrDefault(s => s.Item1 == pendingScene);
            pendingScene = null;
            if (scene == null)
            {
                Debug.LogError("Scene couldn't be loaded because it has not been registered");
                return;
            }
            foreach (var root in roots.ToArray())
            {
                if (!root.dontDestroy) DestroyNow(root);
            }
            activeScene = new Scene(scene.Item1, scene.Item2);
            building = true;
            try
            {
                scene.Item3();
            }
            finally
            {
                building = false;
            }
            foreach (var root in roots.ToArray())
            {
                SyncTree(root);
            }
            SceneManager.RaiseLoaded(activeScene);
        }

        internal static string SceneName(int buildIndex)
        {
            var scene = scenes.FirstOrDefault(s => s.Item2 == buildIndex);
            return scene == null ? string.Empty : scene.Item1;
        }

        internal static void Created(GameObject go)
        {
            roots.Add(go);
        }

        internal static GameObject RootOf(GameObject go)
        {
            var transform = go.transform;
            while (transform.parent is object) transform = transform.parent;
            return transform.gameObject;
        }

        // Brings a component's messages in line with its state: Awake on the first activation, then
        // OnEnable/OnDisable as its object's activeInHierarchy and its enabled flag change.
        internal static void Sync(Component component)
        {
            var behaviour = component as MonoBehaviour;
            if (behaviour is null || behaviour.destroyed || behaviour.owner.asset || building) return;
            if (!behaviour.owner.activeInHierarchy)
            {
                if (!behaviour.awoken) return;
                behaviour.StopAllCoroutines();
                if (!behaviour.live) return;
                behaviour.live = false;
                Call(behaviour, "OnDisable");
                return;
            }
            if (!behaviour.awoken)
            {
                behaviour.awoken = true;
                behaviours.Add(behaviour);
                Call(behaviour, "Awake");
                if (behaviour.destroyed || !behaviour.owner.activeInHierarchy) return;
            }
            if (behaviour.enabled == behaviour.live) return;
            behaviour.live = behaviour.enabled;
            Call(behaviour, behaviour.live ? "OnEnable" : "OnDisable");
        }

        internal static void SyncTree(GameObject go)
        {
            foreach (var component in go.components.ToArray())
            {
                Sync(component);
            }
            foreach (var child in go.rectTransform.children.ToArray())
            {
                SyncTree(child.gameObject);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            // A Transform is silently skipped here; Unity logs an error saying a Transform can't
            // be destroyed and that the GameObject should be destroyed instead.
            if (obj.destroyed || obj is Transform) return;
            if (obj is GameObject go)
            {
                go.dying = true;
                SyncTree(go);
                var all = go.GetComponentsInChildren<Component>(true);
                foreach (var behaviour in all.OfType<MonoBehaviour>())
                {
                    if (behaviour.awoken && !behaviour.destroyed) Call(behaviour, "OnDestroy");
                }
                foreach (var component in all)
                {
                    Forget(component);
                    component.owner.destroyed = true;
                }
                go.rectTransform.Detach();
            }
            else if (obj is Component component)
            {
                if (component is MonoBehaviour behaviour)
                {
                    behaviour.StopAllCoroutines();
                    if (behaviour.live) Call(behaviour, "OnDisable");
                    if (behaviour.awoken) Call(behaviour, "OnDestroy");
                }
                component.owner.components.Remove(component);
                Forget(component);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        private static void Forget(Component component)
        {
            component.destroyed = true;
            if (!(component is MonoBehaviour behaviour)) return;
            behaviour.live = false;
            behaviour.StopAllCoroutines();
            behaviours.Remove(behaviour);
        }

        private static bool Ready(Coroutine coroutine)
        {
            if (coroutine.waitFor is Coroutine inner) return inner.done;
            if (coroutine.stepFrame >= Time.frameCount) return false;
            // Any other yielded value resumes on the next frame's coroutine pass, so a
            // WaitForEndOfFrame or WaitForFixedUpdate also waits just one frame here; Unity
            // resumes those after rendering or at the next physics step.
            return !(coroutine.waitFor is WaitForSeconds) || Time.now >= coroutine.resumeTime;
        }

        internal static void Step(Coroutine coroutine)
        {
            while (!coroutine.done)
            {
                var routine = coroutine.stack.Peek();
                bool more;
                try
                {
                    more = routine.MoveNext();
                }
                catch (Exception e)
                {
                    coroutine.done = true;
                    Debug.LogException(e);
                    return;
                }
                if (coroutine.done) return;
                if (!more)
                {
                    coroutine.stack.Pop();
                    if (coroutine.stack.Count > 0) continue;
                    coroutine.done = true;
                    foreach (var waiter in coroutines.ToArray())
                    {
                        if (ReferenceEquals(waiter.waitFor, coroutine) && !waiter.done) Step(waiter);
                    }
                    return;
                }
                var current = routine.Current;
                if (current is IEnumerator nested)
                {
                    coroutine.stack.Push(nested);
                    continue;
                }
                coroutine.waitFor = current;
                coroutine.stepFrame = Time.frameCount;
                if (current is WaitForSeconds wait) coroutine.resumeTime = Time.now + wait.seconds;
                return;
            }
        }

        // Instantiate: copies the hierarchy with new components of the same types, their public and
        // [SerializeField] fields (all fields of engine types) holding values, strings or Objects
        // (references inside the copied hierarchy point to the copies), then wakes the copy.
        internal static Object Clone(Object original, Transform parent)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var source = original as GameObject ?? (original as Component)?.gameObject;
            if (source is null)
            {
                var copy = original.CloneAsset();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var clone = CloneTree(source, map);
            foreach (var pair in map)
            {
                if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map);
            }
            clone.name = source.name + "(Clone)";
            if (parent is null) roots.Add(clone);
            else clone.rectTransform.Attach(parent, parent.childCount);
            foreach (var go in map.Values.OfType<GameObject>())
            {
                go.asset = false;
            }
            SyncTree(clone);
            return map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, true) { blank = source.blank, prefabRoot = source.prefabRoot, active = source.active };
            map[source] = copy;
            map[source.rectTransform] = copy.rectTransform;
            copy.rectTransform.CopyFrom(source.rectTransform);
            foreach (var component in source.components)
            {
                if (component is Transform || component.destroyed) continue;
                var added = (Component)Activator.CreateInstance(component.GetType(), true);
                added.owner = copy;
                copy.components.Add(added);
                map[component] = added;
            }
            foreach (var child in source.rectTransform.children)
            {
                CloneTree(child.gameObject, map).rectTransform.Attach(copy.rectTransform, copy.rectTransform.childCount);
            }
            return copy;
        }

        private static void CopyFields(Object source, Object target, Dictionary<Object, Object> map)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            if (source is Behaviour behaviour) ((Behaviour)target).isEnabled = behaviour.isEnabled;
            for (var type = source.GetType(); type != typeof(MonoBehaviour) && type != typeof(Behaviour) && type != typeof(Component); type = type.BaseType)
            {
                bool engine = type.Namespace != null && type.Namespace.StartsWith("UnityEngine");
                foreach (var field in type.GetFields(flags))
                {
                    if (field.IsInitOnly || !(engine || field.IsPublic || field.IsDefined(typeof(SerializeField), false))) continue;
                    var value = field.GetValue(source);
                    if (value is Object obj)
                    {
                        if (map.TryGetValue(obj, out var mapped)) value = mapped;
                    }
                    else if (!field.FieldType.IsValueType && field.FieldType != typeof(string))
                    {
                        // Arrays, lists and other reference-type fields are not copied, so the
                        // clone keeps what its own constructor and field initializers set; Unity
                        // copies serialized arrays, lists and serializable classes into the clone.
                        continue;
                    }
                    field.SetValue(target, value);
                }
            }
        }

        private static object Call(MonoBehaviour behaviour, string message, params object[] args)
        {
            var type = behaviour.GetType();
            var key = type.FullName + "." + message;
            if (!messages.TryGetValue(key, out var method))
            {
                for (var t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
                }
                messages[key] = method;
            }
            if (method == null) return null;
            try
            {
                return method.Invoke(behaviour, args.Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }
    }
}
