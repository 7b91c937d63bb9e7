// Stand-in for Unity's UnityEngine object model: Object, GameObject, Component, Transform and
// MonoBehaviour, with the object tree and the lifecycle messages that Unity sends.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum HideFlags { None = 0, DontSave = 52 }

    public class Object
    {
        static int lastId;
        internal readonly int id = ++lastId;
        internal bool destroyed;

        public virtual string name { get; set; }
        public HideFlags hideFlags { get; set; }

        public static void Destroy(Object obj)
        {
            if (obj) obj.DestroyNow();
        }

        internal virtual void DestroyNow() { destroyed = true; }

        public static void DontDestroyOnLoad(Object target)
        {
            var root = (target as GameObject ?? (target as Component)?.gameObject).transform;
            while (root.parent) root = root.parent;
            root.gameObject.dontDestroy = true;
        }

        public static T FindObjectOfType<T>() where T : Object => World.Components<T>().FirstOrDefault();

        // A destroyed object compares equal to null and is false, as in Unity.
        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => id;
        public override string ToString() => name + " (" + GetType().FullName + ")";
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool dontDestroy;
        bool active = true;

        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public Transform transform { get; }
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name = "New Game Object", params Type[] components)
        {
            this.name = name;
            transform = (Transform)Activator.CreateInstance(components.FirstOrDefault(typeof(Transform).IsAssignableFrom) ?? typeof(Transform));
            transform.gameObject = this;
            this.components.Add(transform);
            World.roots.Add(this);
            foreach (var type in components.Where(t => !typeof(Transform).IsAssignableFrom(t))) AddComponent(type);
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            var was = activeInHierarchy;
            active = value;
            World.ActivationChanged(this, was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            var component = (Component)Activator.CreateInstance(componentType, true);
            component.gameObject = this;
            components.Add(component);
            World.InitSerializedFields(component);
            if (activeInHierarchy && !World.building) World.Wake(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public void SendMessage(string methodName, object value = null)
        {
            if (!activeInHierarchy) return;
            foreach (var behaviour in components.OfType<MonoBehaviour>().ToList()) World.Send(behaviour, methodName, value);
        }

        // Names, or "a/b" paths from any object named "a"; active objects only.
        public static GameObject Find(string name)
        {
            var parts = name.Trim('/').Split('/', 2);
            foreach (var go in World.ActiveObjects().Where(o => o.name == parts[0]))
            {
                var found = parts.Length == 1 ? go.transform : go.transform.Find(parts[1]);
                if (found && found.gameObject.activeInHierarchy) return found.gameObject;
            }
            return null;
        }

        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        public static GameObject FindGameObjectWithTag(string tag) => World.ActiveObjects().FirstOrDefault(o => o.tag == tag);
        public static GameObject[] FindGameObjectsWithTag(string tag) => World.ActiveObjects().Where(o => o.tag == tag).ToArray();

        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (activeInHierarchy) World.Deactivate(this);
            destroyed = true;
            foreach (var child in transform.children.ToList()) child.gameObject.DestroyNow();
            foreach (var component in components.ToList())
            {
                if (component.awoken) World.Send(component, "OnDestroy");
                component.destroyed = true;
            }
            transform.Detach();
        }
    }

    public class Component : Object
    {
        internal bool awoken;

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();

        internal override void DestroyNow()
        {
            if (this is Behaviour b && b.enabled && awoken && gameObject.activeInHierarchy) World.Send(this, "OnDisable");
            if (awoken) World.Send(this, "OnDestroy");
            gameObject.components.Remove(this);
            destroyed = true;
        }
    }

    public class Transform : Component, IEnumerable
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.position + localPosition;
            set => localPosition = parentTransform == null ? value : value - parentTransform.position;
        }
        public Transform parent
        {
            get => parentTransform;
            // Keeps the world position, as Unity's parent setter does.
            set
            {
                var was = gameObject.activeInHierarchy;
                var worldPosition = position;
                Detach();
                parentTransform = value;
                if (value) value.children.Add(this);
                else World.roots.Add(gameObject);
                position = worldPosition;
                World.ActivationChanged(gameObject, was);
            }
        }
        public int childCount => children.Count;

        internal void Detach()
        {
            if (parentTransform) parentTransform.children.Remove(this);
            else World.roots.Remove(gameObject);
            parentTransform = null;
        }

        public Transform GetChild(int index) => children[index];

        // A child's name, or an "a/b" path; inactive children are found too.
        public Transform Find(string n)
        {
            var current = this;
            foreach (var part in n.Split('/'))
            {
                current = current.children.FirstOrDefault(c => c.name == part);
                if (!current) return null;
            }
            return current;
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get; set; }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (awoken && gameObject.activeInHierarchy) World.Send(this, value ? "OnEnable" : "OnDisable");
            }
        }

        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) => World.StartCoroutine(routine, this);

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.stopped = true;
        }
    }
}
