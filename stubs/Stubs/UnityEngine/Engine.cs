/*
 * Stand-in for the Unity engine's player loop, time, input, cursor, application and debug log
 * (UnityEngine.Time, Input, KeyCode, Cursor, Application, Debug). Engine is the stand-in's own
 * entry point: the host (or a test) calls Step to run one frame. A frame advances unscaled time by
 * a fixed step, runs Start, Update, the coroutines waiting for the next frame, LateUpdate, the
 * coroutines waiting for the end of the frame, and then the deferred destroys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameStep = 1f / 60f;
        internal static readonly List<GameObject> Roots = new List<GameObject>();
        private static readonly List<Behaviour> Behaviours = new List<Behaviour>();
        private static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        private static readonly List<Object> PendingDestroy = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> Methods = new Dictionary<(Type, string), MethodInfo>();

        public static int RunningCoroutines => Coroutines.Count(c => !c.Done);

        /// <summary>
        /// Runs one frame.
        /// </summary>
        public static void Step()
        {
            Time.Advance(FrameStep);
            foreach (Behaviour behaviour in Behaviours.ToArray())
                if (!behaviour.Started && behaviour.isActiveAndEnabled)
                {
                    behaviour.Started = true;
                    Call(behaviour, "Start");
                }
            Each("Update");
            Resume(waiting => !(waiting is WaitForEndOfFrame));
            Each("LateUpdate");
            Resume(waiting => waiting is WaitForEndOfFrame);
            FlushDestroys();
            Input.EndFrame();
        }

        public static void Step(int frames)
        {
            for (int frame = 0; frame < frames; frame++) Step();
        }

        /// <summary>
        /// Destroys every object at once and restores time, input and cursor, as a fresh start of
        /// the player.
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject root in Roots.ToArray()) DestroyNow(root);
            foreach (Object leftover in Object.Live.ToArray()) leftover.MarkDestroyed();
            Object.Live.Clear();
            Behaviours.Clear();
            Coroutines.Clear();
            PendingDestroy.Clear();
            Roots.Clear();
            Time.Reset();
            Input.Reset();
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            RenderTexture.active = null;
        }

        private static void Each(string method)
        {
            foreach (Behaviour behaviour in Behaviours.ToArray())
                if (behaviour.Started && behaviour.isActiveAndEnabled) Call(behaviour, method);
        }

        internal static void Register(Behaviour behaviour, bool awaken = true)
        {
            Behaviours.Add(behaviour);
            if (awaken && behaviour.gameObject.activeInHierarchy) Awaken(behaviour);
        }

        private static void Awaken(Behaviour behaviour)
        {
            if (behaviour.Destroyed) return;
            if (!behaviour.Awoken)
            {
                behaviour.Awoken = true;
                Call(behaviour, "Awake");
            }
            if (behaviour.enabled && !behaviour.Enabled && !behaviour.Destroyed && behaviour.gameObject.activeInHierarchy)
            {
                behaviour.Enabled = true;
                Call(behaviour, "OnEnable");
            }
        }

        internal static void Activate(GameObject root) => Propagate(root, root.activeInHierarchy);

        /// <summary>
        /// Runs Awake/OnEnable or OnDisable through a hierarchy whose active state changed. A child
        /// that is inactive itself is left alone, with its subtree. Deactivation stops the
        /// coroutines of the behaviours it reaches.
        /// </summary>
        internal static void Propagate(GameObject root, bool active)
        {
            foreach (Component component in root.Components.ToArray())
            {
                if (!(component is Behaviour behaviour)) continue;
                if (active) Awaken(behaviour);
                else if (behaviour.Enabled)
                {
                    behaviour.Enabled = false;
                    Call(behaviour, "OnDisable");
                }
                if (!active && behaviour is MonoBehaviour mono) StopCoroutines(c => c.Owner == mono);
            }
            foreach (Transform child in root.transform.ChildrenSnapshot)
                if (child.gameObject.activeSelf) Propagate(child.gameObject, active);
        }

        internal static void Call(Behaviour behaviour, string name)
        {
            Type type = behaviour.GetType();
            if (!Methods.TryGetValue((type, name), out MethodInfo method))
            {
                for (Type current = type; current != null && method == null; current = current.BaseType)
                    method = current.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                Methods[(type, name)] = method;
            }
            if (method == null) return;
            // A Start declared to return IEnumerator is invoked here and its result is dropped, so
            // its body never runs, unlike Unity, which runs such a Start as a coroutine.
            try { method.Invoke(behaviour, null); }
            catch (TargetInvocationException error) { Debug.LogException(error.InnerException); }
        }

        internal static void QueueDestroy(Object target)
        {
            if (!target.Destroyed && !PendingDestroy.Contains(target)) PendingDestroy.Add(target);
        }

        private static void FlushDestroys()
        {
            while (PendingDestroy.Count > 0)
            {
                Object[] batch = PendingDestroy.ToArray();
                PendingDestroy.Clear();
                foreach (Object target in batch) DestroyNow(target);
            }
            Object.Live.RemoveAll(o => o.Destroyed);
            Behaviours.RemoveAll(b => b.Destroyed);
        }

        internal static void DestroyNow(Object target)
        {
            if (target.Destroyed) return;
            switch (target)
            {
                case GameObject gameObject:
                    if (gameObject.activeInHierarchy) Propagate(gameObject, false);
                    DestroyTree(gameObject);
                    if (gameObject.transform.parent != null) gameObject.transform.parent.Children.Remove(gameObject.transform);
                    else Roots.Remove(gameObject);
                    break;
                case Transform transform:
                    DestroyNow(transform.gameObject);
                    break;
                case Component component:
                    DestroyComponent(component);
                    component.gameObject.Components.Remove(component);
                    break;
                default:
                    target.MarkDestroyed();
                    break;
            }
        }

        private static void DestroyTree(GameObject gameObject)
        {
            foreach (Component component in gameObject.Components.ToArray()) DestroyComponent(component);
            foreach (Transform child in gameObject.transform.ChildrenSnapshot) DestroyTree(child.gameObject);
            gameObject.MarkDestroyed();
        }

        private static void DestroyComponent(Component component)
        {
            if (component.Destroyed) return;
            if (component is Behaviour behaviour)
            {
                if (behaviour.Enabled)
                {
                    behaviour.Enabled = false;
                    Call(behaviour, "OnDisable");
                }
                if (behaviour is MonoBehaviour mono) StopCoroutines(c => c.Owner == mono);
                if (behaviour.Awoken) Call(behaviour, "OnDestroy");
            }
            component.MarkDestroyed();
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            // This stub throws when the owner is inactive or disabled, while Unity logs this
            // message as an error and returns null without throwing.
            if (!owner.isActiveAndEnabled) throw new InvalidOperationException($"Coroutine couldn't be started because the game object '{owner.name}' is inactive!");
            var coroutine = new Coroutine { Owner = owner, Routine = routine };
            Coroutines.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        internal static void StopCoroutines(Func<Coroutine, bool> match)
        {
            foreach (Coroutine coroutine in Coroutines.Where(match).ToArray())
            {
                coroutine.Done = true;
                Coroutines.Remove(coroutine);
            }
        }

        private static void Advance(Coroutine coroutine)
        {
            try
            {
                if (!coroutine.Routine.MoveNext())
                {
                    Finish(coroutine);
                    return;
                }
            }
            catch (Exception error)
            {
                Finish(coroutine);
                Debug.LogException(error);
                return;
            }
            coroutine.Waiting = coroutine.Routine.Current;
            coroutine.YieldFrame = Time.frameCount;
            if (coroutine.Waiting is IEnumerator nested) coroutine.Inner = StartCoroutine(coroutine.Owner, nested);
            else if (coroutine.Waiting is Coroutine inner) coroutine.Inner = inner;
            else coroutine.Inner = null;
        }

        private static void Finish(Coroutine coroutine)
        {
            coroutine.Done = true;
            Coroutines.Remove(coroutine);
        }

        /// <summary>
        /// Resumes each coroutine whose wait is over. A coroutine that yielded null resumes on a
        /// later frame than the one it yielded in; one waiting for the end of the frame resumes in
        /// that phase of the current frame.
        /// </summary>
        private static void Resume(Func<object, bool> phase)
        {
            foreach (Coroutine coroutine in Coroutines.ToArray())
            {
                if (coroutine.Done || !phase(coroutine.Waiting)) continue;
                bool ready = coroutine.Waiting switch
                {
                    null => coroutine.YieldFrame < Time.frameCount,
                    WaitForEndOfFrame _ => true,
                    CustomYieldInstruction custom => !custom.keepWaiting,
                    Coroutine _ => coroutine.Inner.Done,
                    IEnumerator _ => coroutine.Inner.Done,
                    _ => coroutine.YieldFrame < Time.frameCount
                };
                if (ready) Advance(coroutine);
            }
        }
    }

    public static class Time
    {
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        /// <summary>
        /// realtimeSinceStartup here equals unscaledTime, so it grows only by one fixed step per
        /// Step call and stands still between calls, unlike Unity, where it reads the real clock.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;

        /// <summary>
        /// Every frame advances by the caller's fixed step, which Step always passes as FrameStep,
        /// whatever real time has passed, while Unity measures each frame's duration.
        /// </summary>
        internal static void Advance(float step)
        {
            frameCount++;
            unscaledDeltaTime = step;
            unscaledTime += step;
            deltaTime = step * timeScale;
            time += deltaTime;
        }

        internal static void Reset()
        {
            unscaledTime = unscaledDeltaTime = time = deltaTime = 0f;
            timeScale = 1f;
            frameCount = 0;
        }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2
    }

    /// <summary>
    /// Key and mouse-button state is set by the host or a test and holds until changed. A key
    /// counts as pressed down in the frames where it is held and was not held at the end of the
    /// previous frame; inputString and the scroll delta last one frame.
    /// </summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        private static HashSet<KeyCode> _previous = new HashSet<KeyCode>();
        public static string inputString { get; set; } = "";
        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta { get; set; }

        public static void SetKey(KeyCode key, bool held)
        {
            if (held) Held.Add(key); else Held.Remove(key);
        }

        public static void SetMouseButton(int button, bool held) => SetKey(KeyCode.Mouse0 + button, held);

        public static bool GetKey(KeyCode key) => Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => Held.Contains(key) && !_previous.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);

        internal static void EndFrame()
        {
            _previous = new HashSet<KeyCode>(Held);
            inputString = "";
            mouseScrollDelta = Vector2.zero;
        }

        internal static void Reset()
        {
            Held.Clear();
            _previous.Clear();
            inputString = "";
            mouseScrollDelta = Vector2.zero;
        }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application
    {
        /// <summary>
        /// True when the player runs without graphics, as a dedicated server does; the host sets it.
        /// </summary>
        public static bool isBatchMode { get; set; }
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void Log(string message, string stackTrace, LogType type) => logMessageReceived?.Invoke(message, stackTrace, type);
    }

    public static class Debug
    {
        /// <summary>
        /// LogError passes an empty stack trace and only raises logMessageReceived, unlike Unity,
        /// which passes the caller's stack trace and also writes the message to the log.
        /// </summary>
        public static void LogError(object message) => Application.Log(message?.ToString(), "", LogType.Error);
        public static void LogException(Exception error) => Application.Log(error.GetType().Name + ": " + error.Message, error.StackTrace ?? "", LogType.Exception);
    }
}
