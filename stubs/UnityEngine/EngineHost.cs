// Stand-in for the Unity engine's player loop: the host-side frame call, Time, coroutines, messages and Debug.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    // Host side: drives frames, resets the world and delivers pointer events.
    public static partial class EngineHost
    {
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> pendingDestroys = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        // Exceptions thrown by Unity messages, coroutines and event handlers (logged, not rethrown, as in Unity).
        public static readonly List<Exception> Errors = new List<Exception>();

        // One frame: Time advances, then Start, Update, coroutines, LateUpdate, canvas rebuild, deferred Destroys.
        public static void Frame(float deltaTime = 0.1f)
        {
            Time.Advance(deltaTime);
            var snapshot = behaviours.ToArray();
            foreach (var b in snapshot)
                if (!b.destroyed && b.enabledNotified && !b.started) { b.started = true; Send(b, "Start"); }
            // No FixedUpdate message is sent in this stub, unlike Unity, which calls FixedUpdate
            // on behaviours at a fixed time step.
            foreach (var b in snapshot)
                if (!b.destroyed && b.enabledNotified && b.started) Send(b, "Update");
            foreach (var b in snapshot)
                foreach (var routine in b.routines.ToArray()) routine.Step();
            foreach (var b in snapshot)
                if (!b.destroyed && b.enabledNotified && b.started) Send(b, "LateUpdate");
            Canvas.ForceUpdateCanvases();
            FlushDestroys();
        }

        // Destroys every object, scene and assets alike, and zeroes Time.
        public static void Reset()
        {
            foreach (var root in Object.live.OfType<GameObject>().Where(g => g.transform.parent == null).ToArray()) root.DestroyNow();
            foreach (var obj in Object.live) obj.destroyed = true;
            Object.live.Clear();
            behaviours.Clear();
            pendingDestroys.Clear();
            RenderTexture.active = null;
            Time.Reset();
            Errors.Clear();
        }

        public static void PointerEnter(GameObject target) => Pointer<IPointerEnterHandler>(target, PointerEventData.InputButton.Left, (h, d) => h.OnPointerEnter(d));
        public static void PointerExit(GameObject target) => Pointer<IPointerExitHandler>(target, PointerEventData.InputButton.Left, (h, d) => h.OnPointerExit(d));
        public static void PointerDown(GameObject target, PointerEventData.InputButton button = PointerEventData.InputButton.Left) => Pointer<IPointerDownHandler>(target, button, (h, d) => h.OnPointerDown(d));
        public static void PointerUp(GameObject target, PointerEventData.InputButton button = PointerEventData.InputButton.Left) => Pointer<IPointerUpHandler>(target, button, (h, d) => h.OnPointerUp(d));
        public static void PointerClick(GameObject target, PointerEventData.InputButton button = PointerEventData.InputButton.Left) => Pointer<IPointerClickHandler>(target, button, (h, d) => h.OnPointerClick(d));
        // A full click: down, up, click.
        public static void Click(GameObject target, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
        {
            PointerDown(target, button);
            PointerUp(target, button);
            PointerClick(target, button);
        }

        // Like Unity's event system: the first object from the target upward with a handler receives the event.
        private static void Pointer<T>(GameObject target, PointerEventData.InputButton button, Action<T, PointerEventData> call)
        {
            // The target is used as given and no raycast is made. So an object lying over it, or a
            // CanvasGroup that blocks raycasts, does not stop the event here as it can in Unity.
            if (target == null || !target.activeInHierarchy) return;
            var data = new PointerEventData(EventSystem.current) { button = button };
            for (var t = target.transform; t != null; t = t.parent)
            {
                var handlers = t.gameObject.GetComponents<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled).ToArray();
                if (handlers.Length == 0) continue;
                foreach (var handler in handlers)
                {
                    try { call(handler, data); }
                    catch (Exception e) { Report(e); }
                }
                return;
            }
        }

        internal static void FlushDestroys()
        {
            while (pendingDestroys.Count > 0)
            {
                var batch = pendingDestroys.ToArray();
                pendingDestroys.Clear();
                foreach (var obj in batch) if (!obj.destroyed) obj.DestroyNow();
            }
        }

        // Brings one behaviour's Awake/OnEnable/OnDisable up to date with its GameObject and enabled flag.
        internal static void Refresh(MonoBehaviour b)
        {
            if (b.destroyed) return;
            bool active = b.gameObject.activeInHierarchy;
            if (active && !b.awoken) { b.awoken = true; Send(b, "Awake"); }
            if (b.destroyed) return;
            active = b.gameObject.activeInHierarchy;
            bool on = active && b.enabled;
            if (on && !b.enabledNotified) { b.enabledNotified = true; Send(b, "OnEnable"); }
            else if (!on && b.enabledNotified) { b.enabledNotified = false; Send(b, "OnDisable"); }
            if (!active) b.StopAllCoroutines();
        }

        internal static void RefreshActivation(GameObject go)
        {
            if (go.destroyed) return;
            foreach (var component in go.components.ToArray())
                if (component is MonoBehaviour b) Refresh(b);
            foreach (var child in go.transform.children.ToArray()) RefreshActivation(child.gameObject);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var component in go.components.ToArray())
                if (component is MonoBehaviour b && b.enabledNotified)
                {
                    b.enabledNotified = false;
                    Send(b, "OnDisable");
                    b.StopAllCoroutines();
                }
            foreach (var child in go.transform.children.ToArray()) Deactivate(child.gameObject);
        }

        // Calls a Unity message found by name on the runtime type or its bases, private included.
        internal static void Send(MonoBehaviour target, string message)
        {
            var method = FindMessage(target.GetType(), message);
            if (method == null) return;
            try
            {
                if (method.Invoke(target, null) is IEnumerator routine) target.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { Report(e.InnerException ?? e); }
        }

        private static MethodInfo FindMessage(Type type, string message)
        {
            if (messages.TryGetValue((type, message), out var found)) return found;
            for (var t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == 0);
            return messages[(type, message)] = found;
        }

        internal static void Report(Exception e)
        {
            Errors.Add(e);
            Debug.LogException(e);
        }

        internal static bool NeedsRectTransform(Type type)
        {
            for (var t = type; t != null; t = t.BaseType)
                if (t.Namespace == "UnityEngine.UI" || t.Namespace == "TMPro" || t == typeof(Canvas) || t == typeof(CanvasGroup)) return true;
            return false;
        }
    }

    public static partial class Time
    {
        private static double timeValue, unscaledTimeValue;
        public static float time => (float)timeValue;
        public static float unscaledTime => (float)unscaledTimeValue;
        /// <summary>
        /// This is the sum of the deltas passed to Frame, not wall-clock time as in Unity, so it
        /// stands still between frames.
        /// </summary>
        public static float realtimeSinceStartup => (float)unscaledTimeValue;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// Any value is stored here. Unity rejects a timeScale below zero or above 100 and logs an
        /// error.
        /// </summary>
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void Advance(float delta)
        {
            frameCount++;
            unscaledDeltaTime = delta;
            unscaledTimeValue += delta;
            deltaTime = delta * timeScale;
            timeValue += deltaTime;
        }

        internal static void Reset()
        {
            timeValue = unscaledTimeValue = 0;
            deltaTime = unscaledDeltaTime = 0f;
            timeScale = 1f;
            frameCount = 0;
        }
    }

    public partial class YieldInstruction { }

    public partial class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public partial class WaitForSecondsRealtime
    {
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
    }

    // A running coroutine: a stack of nested iterators and what the top one waits for.
    public partial class Coroutine : YieldInstruction
    {
        private readonly MonoBehaviour owner;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private object wait;
        private int waitFrame = -1;
        private double resumeAt;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        private bool Ready => wait switch
        {
            WaitForSeconds _ => Time.time >= resumeAt,
            WaitForSecondsRealtime _ => Time.unscaledTime >= resumeAt,
            Coroutine other => other.done,
            _ => Time.frameCount > waitFrame,
        };

        internal void Step()
        {
            if (done || !Ready) return;
            while (!done)
            {
                if (stack.Count == 0) { Finish(); return; }
                var top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { EngineHost.Report(e); Finish(); return; }
                if (!moved) { stack.Pop(); continue; }
                if (top.Current is IEnumerator nested) { stack.Push(nested); continue; }
                wait = top.Current;
                waitFrame = Time.frameCount;
                if (wait is WaitForSeconds seconds) resumeAt = Time.time + seconds.seconds;
                else if (wait is WaitForSecondsRealtime realtime) resumeAt = Time.unscaledTime + realtime.waitTime;
                return;
            }
        }

        private void Finish()
        {
            done = true;
            owner.routines.Remove(this);
        }
    }

    public static partial class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);
    }
}
