/*
 * Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component,
 * Behaviour, MonoBehaviour, Resources): components on game objects, activation with
 * Awake/OnEnable/OnDisable, deferred Destroy with OnDestroy, the Unity null rule for destroyed
 * objects, and coroutines. The frame loop that drives them is in Engine.cs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>
        /// Every live object in creation order, so Resources.FindObjectsOfTypeAll finds assets
        /// and inactive objects alike.
        /// </summary>
        internal static readonly List<Object> Live = new List<Object>();
        private static int _nextId;
        private readonly int _id = ++_nextId;
        internal bool Destroyed;
        private string _name = "";

        public Object() { Live.Add(this); }

        public virtual string name { get => _name; set => _name = value ?? ""; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.Destroyed, bNull = b is null || b.Destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object value) => value != null;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && Destroyed;
        public override int GetHashCode() => _id;
        public override string ToString() => $"{name} ({GetType().Name})";

        /// <summary>
        /// Takes effect at the end of the current frame.
        /// </summary>
        public static void Destroy(Object target)
        {
            if (target is null) return;
            Engine.QueueDestroy(target);
        }

        public static void DestroyImmediate(Object target)
        {
            if (target is null) return;
            Engine.DestroyNow(target);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            // Any other object, such as a texture, is refused here, unlike Unity, which can
            // instantiate any Object.
            if (source == null) throw new ArgumentException("Only game objects and components can be instantiated.");
            var map = new Dictionary<Object, Object>();
            GameObject copy = Clone(source, map);
            foreach (Object cloned in map.Values.ToArray())
                cloned.RemapReferences(map);
            copy.transform.SetParent(parent, worldPositionStays);
            Engine.Activate(copy);
            return original is GameObject ? (T)(Object)copy : (T)map[original];
        }

        /// <summary>
        /// Copies a hierarchy component by component. Each component keeps a field-by-field copy
        /// of its source, one level deep; fields that point into the copied hierarchy are moved
        /// to the copies.
        /// </summary>
        private static GameObject Clone(GameObject source, Dictionary<Object, Object> map)
        {
            // The copy keeps the source's name, unlike Unity, which appends "(Clone)" to the name
            // of an instantiated root.
            var copy = new GameObject(source.name, source.transform.GetType()) { layer = source.layer };
            copy.SetActiveSilently(source.activeSelf);
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.CopyFrom(source.transform);
            foreach (Component component in source.Components.Where(c => !(c is Transform)))
            {
                // MemberwiseClone leaves the copy sharing every list, array or other
                // reference-type field with its source, unlike Unity, which copies serialized
                // lists and arrays into new ones.
                var clone = (Component)component.MemberwiseClone();
                clone.ResetForClone(copy);
                copy.Components.Add(clone);
                map[component] = clone;
            }
            foreach (Transform child in source.transform.Children)
                Clone(child.gameObject, map).transform.SetParentSilently(copy.transform);
            return copy;
        }

        internal virtual void ResetForClone(GameObject owner) { }

        private void RemapReferences(Dictionary<Object, Object> map)
        {
            for (Type type = GetType(); type != typeof(Object) && type != null; type = type.BaseType)
                foreach (var field in type.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                    if (typeof(Object).IsAssignableFrom(field.FieldType) && field.GetValue(this) is Object value && map.TryGetValue(value, out Object mapped))
                        field.SetValue(this, mapped);
        }

        internal void MarkDestroyed()
        {
            Destroyed = true;
        }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live.OfType<T>().Where(o => !o.Destroyed).ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        private bool _activeSelf = true;
        public int layer { get; set; }
        public Transform transform { get; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Type transformType = components.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            transform = (Transform)Activator.CreateInstance(transformType, true);
            transform.gameObject = this;
            Components.Add(transform);
            Engine.Roots.Add(this);
            foreach (Type type in components.Where(t => !typeof(Transform).IsAssignableFrom(t)))
                AddComponent(type);
        }

        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            if (was != activeInHierarchy) Engine.Propagate(this, !was);
        }

        internal void SetActiveSilently(bool value) => _activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// A type marked [DisallowMultipleComponent] (such as every UI Graphic) is refused, with an
        /// error in the log, when the object already has one of its kind.
        /// </summary>
        public Component AddComponent(Type type)
        {
            for (Type kind = type; kind != null; kind = kind.BaseType)
                if (kind.IsDefined(typeof(DisallowMultipleComponent), false) && Components.Any(kind.IsInstanceOfType))
                {
                    Debug.LogError($"Can't add component '{type.Name}' to {name} because it already has a component of type '{kind.Name}'.");
                    return null;
                }
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            Components.Add(component);
            if (component is Behaviour behaviour) Engine.Register(behaviour);
            return component;
        }

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => Components.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => Components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            transform.Hierarchy(includeInactive).SelectMany(t => t.gameObject.Components.OfType<T>()).ToArray();

        /// <summary>
        /// Inactive parents are searched too, unlike Unity, whose overload without includeInactive
        /// returns only components on active game objects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform current = transform; current != null; current = current.parent)
            {
                T found = current.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        public override string name { get => base.name; set => base.name = value; }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();

        internal override void ResetForClone(GameObject owner)
        {
            gameObject = owner;
            Live.Add(this);
        }
    }

    /// <summary>
    /// The lifecycle methods (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy)
    /// are found by name on the runtime type, whatever their visibility, as the engine does.
    /// </summary>
    public class Behaviour : Component
    {
        private bool _enabled = true;
        internal bool Awoken, Started, Enabled;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (Awoken && !Destroyed && gameObject.activeInHierarchy)
                {
                    if (value && !Enabled) { Enabled = true; Engine.Call(this, "OnEnable"); }
                    else if (!value && Enabled) { Enabled = false; Engine.Call(this, "OnDisable"); }
                }
            }
        }

        public bool isActiveAndEnabled => !Destroyed && _enabled && gameObject.activeInHierarchy;

        internal override void ResetForClone(GameObject owner)
        {
            base.ResetForClone(owner);
            Awoken = Started = Enabled = false;
            Engine.Register(this, false);
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public void StopCoroutine(Coroutine routine) => Engine.StopCoroutines(c => c == routine);
        public void StopAllCoroutines() => Engine.StopCoroutines(c => c.Owner == this);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute { }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour Owner;
        internal IEnumerator Routine;
        internal Coroutine Inner;
        internal object Waiting;
        internal int YieldFrame;
        internal bool Done;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float _until;
        /// <summary>
        /// Timing starts when the object is made, and an instance that has finished never waits
        /// again, unlike Unity, which starts the wait on the first keepWaiting check and resets it
        /// once it ends.
        /// </summary>
        public WaitForSecondsRealtime(float seconds) { _until = Time.realtimeSinceStartup + seconds; }
        public override bool keepWaiting => Time.realtimeSinceStartup < _until;
    }

}
