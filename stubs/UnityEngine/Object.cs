// Stand-in for the Unity engine's base object: registry of live objects, null semantics, Instantiate and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public partial class Object
    {
        // Every live object in creation order; destroyed objects leave it.
        internal static readonly List<Object> live = new List<Object>();
        internal bool destroyed;
        internal bool destroyPending;
        private string objectName = "";

        public Object() { Register(this); }

        internal static void Register(Object obj)
        {
            live.Add(obj);
            if (obj is MonoBehaviour behaviour) EngineHost.behaviours.Add(behaviour);
        }

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => objectName;
        internal virtual void SetName(string value) => objectName = value;

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = x is null || x.destroyed, yNull = y is null || y.destroyed;
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object exists) => !(exists is null) && !exists.destroyed;
        public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed;
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
        public override string ToString() => (destroyed ? "null" : name) + " (" + GetType().FullName + ")";

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, true);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        /// <summary>
        /// Nothing here renames the clone, so it keeps the original's name, whereas Unity's
        /// Instantiate appends "(Clone)".
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            if (original is null || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original is GameObject go ? go : original is Component c ? c.gameObject : null;
            if (source == null) return (T)Cloner.CloneAsset(original);
            var map = Cloner.CloneHierarchy(source);
            var root = (GameObject)map[source];
            root.transform.SetParent(parent, worldPositionStays);
            EngineHost.RefreshActivation(root);
            return (T)map[original];
        }

        public static void Destroy(Object obj)
        {
            if (obj is null || obj.destroyed || obj.destroyPending) return;
            obj.destroyPending = true;
            EngineHost.pendingDestroys.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            obj.DestroyNow();
        }

        // Runs the destroy callbacks, detaches the object and takes it out of the registry.
        internal virtual void DestroyNow()
        {
            destroyed = true;
            live.Remove(this);
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>(false).FirstOrDefault();
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => FindObjectsOfType<T>(includeInactive).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
        // Searches the scene: GameObjects and their components, active ones unless includeInactive.
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object =>
            live.OfType<T>().Where(o => !o.destroyed && (o is GameObject g ? includeInactive || g.activeInHierarchy
                : o is Component c && (includeInactive || c.gameObject.activeInHierarchy))).ToArray();
    }

    // Copies objects field by field for Instantiate.
    internal static partial class Cloner
    {
        private static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();

        private static FieldInfo[] Fields(Type type)
        {
            if (fields.TryGetValue(type, out var result)) return result;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
            return fields[type] = list.ToArray();
        }

        internal static Object CloneAsset(Object original)
        {
            var clone = (Object)RuntimeHelpers.GetUninitializedObject(original.GetType());
            Copy(original, clone, new Dictionary<object, object>());
            Fresh(clone);
            return clone;
        }

        // Clones the GameObject, its components and all descendants; returns original -> clone.
        internal static Dictionary<object, object> CloneHierarchy(GameObject root)
        {
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var objects = new List<Object>();
            Collect(root, objects);
            foreach (var original in objects) map[original] = RuntimeHelpers.GetUninitializedObject(original.GetType());
            foreach (var original in objects) Copy(original, (Object)map[original], map);
            foreach (var original in objects) Fresh((Object)map[original]);
            return map;
        }

        private static void Collect(GameObject go, List<Object> objects)
        {
            objects.Add(go);
            objects.AddRange(go.components);
            foreach (var child in go.transform.children) Collect(child.gameObject, objects);
        }

        private static void Copy(object source, object target, Dictionary<object, object> map)
        {
            // Every instance field is copied, including private fields without SerializeField and
            // dictionaries, whereas Unity's Instantiate copies only serialized fields and leaves
            // the others at their defaults.
            foreach (var field in Fields(source.GetType())) field.SetValue(target, Map(field.GetValue(source), map));
        }

        // References inside the cloned hierarchy point to their clones; collections become new ones.
        private static object Map(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object obj: return map.TryGetValue(obj, out var clone) ? clone : obj;
                case Array array:
                    var copy = (Array)array.Clone();
                    if (!array.GetType().GetElementType().IsValueType)
                        for (int i = 0; i < copy.Length; i++) copy.SetValue(Map(array.GetValue(i), map), i);
                    return copy;
                case Events.UnityEventBase unityEvent: return unityEvent.Copy();
            }
            var type = value.GetType();
            if (!type.IsGenericType) return value;
            var definition = type.GetGenericTypeDefinition();
            if (definition == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value) list.Add(Map(item, map));
                return list;
            }
            if (definition == typeof(Dictionary<,>))
            {
                var dictionary = (IDictionary)Activator.CreateInstance(type);
                foreach (DictionaryEntry entry in (IDictionary)value) dictionary[Map(entry.Key, map)] = Map(entry.Value, map);
                return dictionary;
            }
            // An instance of a plain class is shared between original and clone in this stub,
            // whereas Unity gives the clone its own copy of a Serializable class field.
            return value;
        }

        // Gives a clone its own engine state, as a newly created object.
        private static void Fresh(Object clone)
        {
            clone.destroyed = false;
            clone.destroyPending = false;
            if (clone is MonoBehaviour behaviour) behaviour.ResetRuntime();
            Object.Register(clone);
        }
    }
}
