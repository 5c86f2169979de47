// Stand-in for the Unity engine's GameObject, Component, Behaviour, MonoBehaviour and ScriptableObject.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform transformComponent;
        private bool active = true;
        /// <summary>
        /// Any int is accepted here. Unity's layer setter rejects values outside 0 to 31 and logs
        /// an error.
        /// </summary>
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transformComponent = new Transform();
            Attach(transformComponent);
            foreach (var type in components) AddComponent(type);
        }

        public Transform transform => transformComponent;
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transformComponent.parent is null || transformComponent.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            EngineHost.RefreshActivation(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType)) return ReplaceTransform(componentType);
            if (EngineHost.NeedsRectTransform(componentType) && !(transformComponent is RectTransform)) ReplaceTransform(typeof(RectTransform));
            var component = (Component)Activator.CreateInstance(componentType, true);
            Attach(component);
            if (component is MonoBehaviour behaviour) EngineHost.Refresh(behaviour);
            return component;
        }

        private void Attach(Component component)
        {
            component.owner = this;
            components.Add(component);
        }

        // A GameObject has one Transform; adding a RectTransform takes its place and its links.
        private Transform ReplaceTransform(Type type)
        {
            var old = transformComponent;
            if (old.GetType() == type) return old;
            var replacement = (Transform)Activator.CreateInstance(type, true);
            replacement.owner = this;
            replacement.TakeOver(old);
            components[components.IndexOf(old)] = replacement;
            transformComponent = replacement;
            old.destroyed = true;
            live.Remove(old);
            return replacement;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            CollectInChildren(result, includeInactive);
            return result.ToArray();
        }
        private void CollectInChildren<T>(List<T> result, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            result.AddRange(components.OfType<T>());
            foreach (var child in transformComponent.children.ToArray()) child.gameObject.CollectInChildren(result, includeInactive);
        }
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = transformComponent; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    var found = t.gameObject.GetComponent<T>();
                    if (found != null) return found;
                }
            return default;
        }

        internal bool dying;
        internal override void DestroyNow()
        {
            if (destroyed || dying) return;
            dying = true;
            EngineHost.Deactivate(this);
            foreach (var child in transformComponent.children.ToArray()) child.gameObject.DestroyNow();
            foreach (var component in components.ToArray()) component.DestroyNow();
            transformComponent.Detach();
            base.DestroyNow();
        }
    }

    public partial class Component : Object
    {
        internal GameObject owner;
        public GameObject gameObject => owner;
        public Transform transform => owner?.transform;
        internal override string GetName() => owner.name;
        internal override void SetName(string value) => owner.name = value;
        public T GetComponent<T>() => owner.GetComponent<T>();
        public Component GetComponent(Type type) => owner.GetComponent(type);
        public T[] GetComponents<T>() => owner.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => owner.GetComponentInParent<T>(includeInactive);

        internal override void DestroyNow()
        {
            if (destroyed) return;
            // Destroying a Transform on its own is silently ignored here. Unity also refuses it,
            // but it logs an error telling the caller to destroy the GameObject instead.
            if (this is Transform && !owner.dying) return;
            if (this is MonoBehaviour behaviour) behaviour.Shutdown();
            owner.components.Remove(this);
            base.DestroyNow();
            EngineHost.behaviours.Remove(this as MonoBehaviour);
        }
    }

    public partial class Behaviour : Component
    {
        private bool enabledValue = true;
        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                if (this is MonoBehaviour behaviour && owner != null) EngineHost.Refresh(behaviour);
            }
        }
        public bool isActiveAndEnabled => enabledValue && owner != null && owner.activeInHierarchy;
    }

    public partial class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, enabledNotified;
        internal List<Coroutine> routines = new List<Coroutine>();

        internal void ResetRuntime()
        {
            awoken = started = enabledNotified = false;
            routines = new List<Coroutine>();
        }

        // OnDisable if enabled, OnDestroy if awoken, and the coroutines end.
        internal void Shutdown()
        {
            if (enabledNotified) { enabledNotified = false; EngineHost.Send(this, "OnDisable"); }
            StopAllCoroutines();
            if (awoken) EngineHost.Send(this, "OnDestroy");
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(this, routine);
            routines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.done = true;
            routines.Remove(routine);
        }

        public void StopAllCoroutines()
        {
            foreach (var routine in routines) routine.done = true;
            routines.Clear();
        }
    }

    public partial class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        /// <summary>
        /// The instance is only constructed in this stub. Unity also sends Awake and OnEnable to a
        /// newly created ScriptableObject.
        /// </summary>
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
    }
}
