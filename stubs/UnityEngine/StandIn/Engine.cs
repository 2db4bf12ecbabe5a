// Engine stand-in: the driver that plays Unity's part. It keeps the live objects, calls their
// lifecycle, runs coroutines, loads the registered scenes and steps frames at 60 a second.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace StandIn
{
    public static class Engine
    {
        public const float FrameTime = 1f / 60f;

        private static readonly List<GameObject> _objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly List<KeyValuePair<Object, float>> _destroys = new List<KeyValuePair<Object, float>>();
        private static readonly List<KeyValuePair<string, Action>> _scenes = new List<KeyValuePair<string, Action>>();
        private static readonly List<AsyncOperation> _loads = new List<AsyncOperation>();
        private static readonly List<KeyValuePair<float, Action>> _timed = new List<KeyValuePair<float, Action>>();
        private static readonly Dictionary<string, MethodInfo> _methods = new Dictionary<string, MethodInfo>();
        private static List<MonoBehaviour> _pendingAwake;
        private static float _fixedTime;

        internal static bool CreatingAsset;

        /// <summary>Rethrow exceptions from the game's code instead of logging them (for tests).</summary>
        public static bool ThrowExceptions { get; set; }

        public static bool QuitRequested { get; internal set; }

        public static void Reset()
        {
            // Objects made while others are destroyed (a manager looked up in an OnDestroy) are
            // destroyed in turn, so that none outlives the reset.
            List<GameObject> roots;
            while ((roots = _objects.FindAll(go => go.transform.parent == null)).Count > 0)
            {
                foreach (GameObject go in roots)
                {
                    DestroyNow(go);
                }
            }
            _objects.Clear();
            _behaviours.Clear();
            _coroutines.Clear();
            _destroys.Clear();
            _scenes.Clear();
            _loads.Clear();
            _timed.Clear();
            _pendingAwake = null;
            _fixedTime = 0f;
            QuitRequested = false;
            Time.Reset();
            Input.Reset();
            RenderState.Reset();
            Simulation.Reset();
            SceneManager.SetActive(new Scene(null, -1));
        }

        /// <summary>Adds a scene to the build settings, in build order, with what builds it.</summary>
        public static void AddScene(string name, Action build)
        {
            _scenes.Add(new KeyValuePair<string, Action>(name, build));
        }

        internal static int SceneIndex(string name)
        {
            return _scenes.FindIndex(s => s.Key == name);
        }

        internal static string SceneName(int index)
        {
            return index >= 0 && index < _scenes.Count ? _scenes[index].Key : null;
        }

        /// <summary>Registers what Resources.Load returns for a path; it is made on the first load.</summary>
        public static void AddResource(string path, Func<Object> make)
        {
            Resources.Add(path, make);
        }

        /// <summary>Loads the first scene in build order, as the player does at its start.</summary>
        public static void LoadFirstScene()
        {
            LoadNow(0);
        }

        /// <summary>Builds objects that are assets (prefabs and the like): they live in no scene.</summary>
        public static T Asset<T>(Func<T> make)
        {
            bool was = CreatingAsset;
            CreatingAsset = true;
            try
            {
                return make();
            }
            finally
            {
                CreatingAsset = was;
            }
        }

        /// <summary>Steps frames until the given seconds of game time have passed or Quit was called.</summary>
        public static void Run(float seconds)
        {
            int frames = Mathf.RoundToInt(seconds / FrameTime);
            for (int i = 0; i < frames && !QuitRequested; i++)
            {
                Step();
            }
        }

        /// <summary>One frame: input, timed actions, loads, Start, FixedUpdate with the physics step, Update, coroutines, falling particles, LateUpdate, end of frame, destroys.</summary>
        public static void Step()
        {
            // Game time moves by a fixed 1/60 s, scaled by timeScale, on every frame, however long
            // the frame really took, where Unity measures each frame; so Run(1.5f) is always 90
            // frames.
            Time.Advance(FrameTime);
            Input.Advance();
            foreach (KeyValuePair<float, Action> due in _timed.FindAll(t => t.Key <= Time.time))
            {
                _timed.Remove(due);
                due.Value();
            }
            ProgressLoads();
            CallStarts();
            _fixedTime += Time.deltaTime;
            while (_fixedTime >= Time.fixedDeltaTime)
            {
                _fixedTime -= Time.fixedDeltaTime;
                CallAll("FixedUpdate");
                Simulation.Step(Time.fixedDeltaTime);
            }
            CallAll("Update");
            ResumeCoroutines(Coroutine.Wait.Frame);
            ParticleSystem.Fall(Time.deltaTime);
            CallAll("LateUpdate");
            ResumeCoroutines(Coroutine.Wait.EndOfFrame);
            ProcessDestroys();
        }

        /// <summary>A finger put down at a screen point at the given time and lifted 0.1 s later.</summary>
        public static void Tap(Vector2 point, float time)
        {
            Input.AddGesture(point, point, time, 0.1f);
        }

        /// <summary>A finger put down at one point at the given time, moved to another over half a second and lifted after the given seconds.</summary>
        public static void Drag(Vector2 from, Vector2 to, float time, float seconds = 0.5f)
        {
            Input.AddGesture(from, to, time, seconds);
        }

        public static void PressKey(KeyCode key, float time)
        {
            Input.AddKey(key, time);
        }

        /// <summary>The app goes to the background at the given time and comes back a second later, each live behaviour told as Unity tells it.</summary>
        public static void Pause(float time)
        {
            At(time, () =>
            {
                CallAll("OnApplicationFocus", false);
                CallAll("OnApplicationPause", true);
            });
            At(time + 1f, () =>
            {
                CallAll("OnApplicationPause", false);
                CallAll("OnApplicationFocus", true);
            });
        }

        /// <summary>Does something at the start of the first frame at or after the given time.</summary>
        public static void At(float time, Action action)
        {
            _timed.Add(new KeyValuePair<float, Action>(time, action));
        }

        internal static void Register(GameObject go)
        {
            _objects.Add(go);
        }

        internal static IEnumerable<GameObject> LiveObjects()
        {
            return new List<GameObject>(_objects);
        }

        internal static void ComponentAdded(Component component)
        {
            MonoBehaviour mb = component as MonoBehaviour;
            if (mb == null || component.gameObject._isAsset)
            {
                return;
            }
            _behaviours.Add(mb);
            if (_pendingAwake != null)
            {
                _pendingAwake.Add(mb);
            }
            else if (mb.gameObject.activeInHierarchy)
            {
                Wake(mb);
            }
        }

        private static void Wake(MonoBehaviour mb)
        {
            if (!mb._awoken && !mb._destroyed)
            {
                mb._awoken = true;
                Call(mb, "Awake");
            }
            if (mb.enabled && !mb._onEnableCalled && !mb._destroyed && mb.gameObject.activeInHierarchy)
            {
                mb._onEnableCalled = true;
                Call(mb, "OnEnable");
            }
        }

        private static void Disable(MonoBehaviour mb)
        {
            if (mb._onEnableCalled)
            {
                mb._onEnableCalled = false;
                Call(mb, "OnDisable");
            }
        }

        /// <summary>Holds Awake back while a scene or a clone is built, then wakes all of it in order.</summary>
        internal static void Deferred(Action build)
        {
            if (_pendingAwake != null)
            {
                build();
                return;
            }
            _pendingAwake = new List<MonoBehaviour>();
            List<MonoBehaviour> pending;
            try
            {
                build();
            }
            finally
            {
                pending = _pendingAwake;
                _pendingAwake = null;
            }
            foreach (MonoBehaviour mb in pending)
            {
                if (!mb._destroyed && mb.gameObject.activeInHierarchy)
                {
                    Wake(mb);
                }
            }
        }

        internal static List<GameObject> ActiveTree(GameObject go)
        {
            List<GameObject> active = new List<GameObject>();
            CollectActive(go.transform, active);
            return active;
        }

        private static void CollectActive(Transform t, List<GameObject> active)
        {
            if (!t.gameObject.activeInHierarchy)
            {
                return;
            }
            active.Add(t.gameObject);
            foreach (Transform child in t._children)
            {
                CollectActive(child, active);
            }
        }

        internal static void ActiveChanged(List<GameObject> before, List<GameObject> after)
        {
            if (_pendingAwake != null)
            {
                return;
            }
            foreach (GameObject go in before)
            {
                if (!after.Contains(go))
                {
                    foreach (Component c in go._components.ToArray())
                    {
                        if (c is MonoBehaviour mb)
                        {
                            Disable(mb);
                            StopAllCoroutines(mb);
                        }
                    }
                }
            }
            foreach (GameObject go in after)
            {
                if (!before.Contains(go))
                {
                    foreach (Component c in go._components.ToArray())
                    {
                        if (c is MonoBehaviour mb && _behaviours.Contains(mb))
                        {
                            Wake(mb);
                        }
                    }
                }
            }
        }

        internal static void EnabledChanged(Behaviour behaviour)
        {
            MonoBehaviour mb = behaviour as MonoBehaviour;
            if (mb == null || _pendingAwake != null || !mb._awoken || !mb.gameObject.activeInHierarchy)
            {
                return;
            }
            if (mb.enabled)
            {
                Wake(mb);
            }
            else
            {
                Disable(mb);
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            _destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        private static void ProcessDestroys()
        {
            List<KeyValuePair<Object, float>> due = _destroys.FindAll(d => d.Value <= Time.time);
            _destroys.RemoveAll(d => d.Value <= Time.time);
            foreach (KeyValuePair<Object, float> d in due)
            {
                if (d.Key)
                {
                    DestroyNow(d.Key);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform._children.ToArray())
                {
                    DestroyNow(child.gameObject);
                }
                foreach (Component c in go._components.ToArray())
                {
                    DestroyComponent(c);
                }
                go.transform.OnDestroyed();
                go._destroyed = true;
                _objects.Remove(go);
            }
            else if (obj is Transform t)
            {
                DestroyNow(t.gameObject);
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.gameObject._components.Remove(c);
            }
            else
            {
                obj._destroyed = true;
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                Disable(mb);
                StopAllCoroutines(mb);
                if (mb._awoken)
                {
                    Call(mb, "OnDestroy");
                }
                _behaviours.Remove(mb);
            }
            c._destroyed = true;
        }

        internal static void RequestQuit()
        {
            QuitRequested = true;
        }

        private static void CallStarts()
        {
            foreach (MonoBehaviour mb in _behaviours.ToArray())
            {
                if (!mb._started && mb._awoken && !mb._destroyed && mb.isActiveAndEnabled)
                {
                    mb._started = true;
                    Call(mb, "Start");
                }
            }
        }

        private static void CallAll(string method, params object[] args)
        {
            foreach (MonoBehaviour mb in _behaviours.ToArray())
            {
                if (mb._started && !mb._destroyed && mb.isActiveAndEnabled)
                {
                    Call(mb, method, args);
                }
            }
        }

        /// <summary>A message to the behaviours on an object.</summary>
        internal static void Send(GameObject go, string method, object arg)
        {
            foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
            {
                if (!mb._destroyed && mb.isActiveAndEnabled)
                {
                    Call(mb, method, arg);
                }
            }
        }

        private static MethodInfo Find(Type type, string method, Type[] parameters)
        {
            string key = type.FullName + "." + method;
            if (_methods.TryGetValue(key, out MethodInfo found))
            {
                return found;
            }
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, parameters, null);
                if (found != null)
                {
                    break;
                }
            }
            _methods[key] = found;
            return found;
        }

        internal static void Call(MonoBehaviour mb, string method, params object[] args)
        {
            Type[] parameters = Array.ConvertAll(args, a => a.GetType());
            MethodInfo info = Find(mb.GetType(), method, parameters);
            if (info == null)
            {
                return;
            }
            object result = Guard(() => info.Invoke(mb, args));
            if (result is IEnumerator routine && mb.gameObject.activeInHierarchy)
            {
                StartCoroutine(mb, routine);
            }
        }

        private static object Guard(Func<object> action)
        {
            try
            {
                return action();
            }
            catch (Exception e)
            {
                Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                if (ThrowExceptions)
                {
                    // With ThrowExceptions set, the game code's exception is rethrown out of Step
                    // with its own stack trace. Otherwise it is logged and the call counts as
                    // returning nothing, so a coroutine that throws is ended, as Unity logs and
                    // carries on.
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(inner).Throw();
                }
                Debug.LogException(inner);
                return null;
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine(owner, routine);
            _coroutines.Add(co);
            Resume(co);
            return co;
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in _coroutines)
            {
                if (co.Owner == owner)
                {
                    co.Done = true;
                }
            }
        }

        private static void Resume(Coroutine co)
        {
            co.LastFrame = Time.frameCount;
            bool more = (bool)(Guard(() => co.Routine.MoveNext()) ?? false);
            if (!more)
            {
                co.Done = true;
                return;
            }
            object current = co.Routine.Current;
            co.Until = 0f;
            co.Target = current;
            if (current is WaitForSeconds seconds)
            {
                co.Kind = Coroutine.Wait.Frame;
                co.Until = Time.time + seconds.Seconds;
            }
            else if (current is WaitForEndOfFrame)
            {
                co.Kind = Coroutine.Wait.EndOfFrame;
            }
            else if (current is IEnumerator nested)
            {
                co.Kind = Coroutine.Wait.Frame;
                co.Target = StartCoroutine(co.Owner, nested);
            }
            else
            {
                co.Kind = Coroutine.Wait.Frame;
            }
        }

        private static bool Waiting(Coroutine co)
        {
            if (co.Target is Coroutine other)
            {
                return !other.Done;
            }
            if (co.Target is AsyncOperation operation)
            {
                return !operation.isDone;
            }
            return Time.time < co.Until;
        }

        private static void ResumeCoroutines(Coroutine.Wait kind)
        {
            foreach (Coroutine co in _coroutines.ToArray())
            {
                if (co.Done || co.Kind != kind || !co.Owner || !co.Owner.gameObject.activeInHierarchy)
                {
                    co.Done |= !co.Owner || !co.Owner.gameObject.activeInHierarchy;
                    continue;
                }
                if ((kind == Coroutine.Wait.Frame && co.LastFrame == Time.frameCount) || Waiting(co))
                {
                    continue;
                }
                Resume(co);
            }
            _coroutines.RemoveAll(co => co.Done);
        }

        internal static AsyncOperation LoadAsync(int index)
        {
            AsyncOperation operation = new AsyncOperation(index);
            _loads.Add(operation);
            return operation;
        }

        private static void ProgressLoads()
        {
            foreach (AsyncOperation operation in _loads.ToArray())
            {
                // A load takes a fixed number of frames here, not the scene's real loading time as
                // in Unity. Progress reads 0.3, 0.6 and 0.9 over three frames, and the scene is
                // built on the next frame in which allowSceneActivation is true.
                if (operation.progress < 0.9f)
                {
                    operation.progress = Mathf.Min(0.9f, operation.progress + 0.3f);
                }
                else if (operation.allowSceneActivation)
                {
                    _loads.Remove(operation);
                    LoadNow(operation.SceneIndex);
                    operation.progress = 1f;
                    operation.isDone = true;
                }
            }
        }

        internal static void LoadNow(int index)
        {
            string name = SceneName(index);
            foreach (GameObject go in new List<GameObject>(_objects))
            {
                if (go.transform.parent == null && !go._dontDestroyOnLoad && !go._destroyed)
                {
                    DestroyNow(go);
                }
            }
            SceneManager.SetActive(new Scene(name, index));
            Output.Line("Scene loaded: " + name);
            Time.LevelLoaded();
            Deferred(_scenes[index].Value);
        }
    }
}
