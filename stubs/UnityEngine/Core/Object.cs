// Stand-in for Unity's engine (UnityEngine): Object, GameObject, Component, Behaviour, MonoBehaviour, attributes.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool destroyed;
        [NonSerialized] private string _name;

        public virtual string name { get => _name; set => _name = value; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;

        public override string ToString() => name + " (" + GetType().FullName + ")";

        /// <summary>Copy made by Instantiate for objects that are neither GameObjects nor Components.</summary>
        protected internal virtual Object CloneObject() => (Object)MemberwiseClone();

        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null, true);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Engine.Clone(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)Engine.Clone(original, parent, worldPositionStays);

        public static void Destroy(Object obj, float t = 0f) => Engine.Destroy(obj, t);
        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);

        /// <summary>
        /// Only the engine's component list is searched, so a GameObject type argument always gives
        /// null here, whereas Unity also finds GameObjects.
        /// </summary>
        public static T FindObjectOfType<T>() where T : Object =>
            Engine.components.Find(c => c is T && !c.destroyed && c.go.activeInHierarchy) as T;
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        public string tag = "Untagged";
        public int layer;
        public bool isStatic;

        public GameObject() : this("New Game Object")
        {
        }

        /// <summary>With RectTransform among the types, the object's transform is a RectTransform.</summary>
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            transform.go = this;
            this.components.Add(transform);
            Engine.objects.Add(this);
            Engine.components.Add(transform);
            Array.ForEach(components, t => AddComponent(t));
        }

        public Transform transform { get; private set; }
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parentNode == null || transform.parentNode.go.activeInHierarchy);

        public void SetActive(bool value) => Engine.SetActive(this, value);
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Adds what [RequireComponent] asks first; RectTransform replaces the Transform.</summary>
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var t in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                {
                    if (t != null && !t.IsAbstract && GetComponent(t) == null)
                        AddComponent(t);
                }
            }
            if (typeof(Transform).IsAssignableFrom(type))
                return type == typeof(RectTransform) && !(transform is RectTransform) ? UseRect() : transform;
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            Engine.Attached(c);
            return c;
        }

        private Transform UseRect()
        {
            var old = transform;
            var r = new RectTransform { go = this, parentNode = old.parentNode };
            (r.localPosition, r.localRotation, r.localScale) = (old.localPosition, old.localRotation, old.localScale);
            if (old.parentNode != null)
                old.parentNode.children[old.parentNode.children.IndexOf(old)] = r;
            r.children.AddRange(old.children);
            r.children.ForEach(c => c.parentNode = r);
            components[0] = transform = r;
            Engine.components[Engine.components.IndexOf(old)] = r;
            old.destroyed = true;
            return r;
        }

        public Component GetComponent(Type type) => components.Find(type.IsInstanceOfType);
        public T GetComponent<T>() => (T)(object)components.Find(c => c is T);
        public T[] GetComponents<T>() => Collect<T>(true, false, false).ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var list = Collect<T>(includeInactive, true, true);
            return list.Count > 0 ? list[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Collect<T>(includeInactive, false, true).ToArray();

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = transform; t != null; t = t.parentNode)
            {
                var c = t.go.GetComponent<T>();
                if (c != null && (includeInactive || t.go.active))
                    return c;
            }
            return default;
        }

        /// <summary>
        /// Depth first from this object; inactive children only with includeInactive. Activity is judged below this
        /// object (not from its own or its parents' state), so prefabs kept under an inactive holder, and inactive
        /// templates, answer as Unity's prefab assets do.
        /// </summary>
        private List<T> Collect<T>(bool inactive, bool first, bool deep, List<T> list = null)
        {
            if (list != null && !inactive && !active)
                return list;
            list ??= new List<T>();
            foreach (var c in components)
            {
                if (c is T t && (list.Count == 0 || !first))
                    list.Add(t);
            }
            for (int i = 0; deep && i < transform.children.Count && (list.Count == 0 || !first); i++)
                transform.children[i].go.Collect(inactive, first, true, list);
            return list;
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject go;

        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }
        public string tag { get => go.tag; set => go.tag = value; }

        /// <summary>
        /// Only the strings are compared. There is no tag list here, so a tag that is not defined
        /// just gives false, where Unity reports an error for it.
        /// </summary>
        public bool CompareTag(string tag) => go.tag == tag;
        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => go.GetComponentInParent<T>(includeInactive);

        /// <summary>Called right after the component joins a GameObject (AddComponent, or a clone before its fields are copied).</summary>
        protected internal virtual void OnAttached()
        {
        }

        /// <summary>Called once a frame after the Updates while the object is active (and the Behaviour enabled).</summary>
        internal virtual void EngineUpdate()
        {
        }
    }

    public class Behaviour : Component
    {
        [NonSerialized] internal bool on = true;

        public bool enabled
        {
            get => on;
            set
            {
                if (on == value)
                    return;
                on = value;
                Engine.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled => on && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, enableCalled, started;

        public void Invoke(string methodName, float time) => Engine.AddInvoke(this, methodName, time, 0f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Engine.AddInvoke(this, methodName, time, repeatRate);
        public void CancelInvoke(string methodName) => Engine.CancelInvoke(this, methodName);
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public Coroutine StartCoroutine(string methodName) => Engine.StartCoroutine(this, Engine.Call(this, methodName) as IEnumerator);
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;

        public RequireComponent(Type requiredComponent, Type requiredComponent2 = null, Type requiredComponent3 = null) =>
            (m_Type0, m_Type1, m_Type2) = (requiredComponent, requiredComponent2, requiredComponent3);
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        /// <summary>
        /// The header text is dropped, while Unity's HeaderAttribute keeps it in a public header
        /// field for the inspector.
        /// </summary>
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        /// <summary>
        /// Min and max are dropped, while Unity's RangeAttribute keeps them as public min and max
        /// fields.
        /// </summary>
        public RangeAttribute(float min, float max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class ContextMenu : Attribute
    {
        public ContextMenu(string itemName)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }
}
