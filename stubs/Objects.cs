// A plain stand-in for Unity's objects and components, not the real engine: objects live in
// Player's list, nothing is drawn, and Instantiate copies fields by reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        private static bool Alive(Object o) => o is not null && !o.destroyed;

        // A destroyed object counts as null, in == and in if (obj).
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b) => Alive(a) && Alive(b) ? ReferenceEquals(a, b) : Alive(a) == Alive(b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        /// <summary>
        /// This is reference equality, while Unity's Equals follows the same
        /// destroyed-counts-as-null rule as ==.
        /// </summary>
        public override bool Equals(object other) => base.Equals(other);
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Takes effect at the end of the frame.
        /// </summary>
        public static void Destroy(Object obj) => Player.Destroy(obj);

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        /// <summary>
        /// Copies the original's object and its children with their public and [SerializeField]
        /// fields; references to the original's own objects point at the copies. The copy comes
        /// out active, even from an inactive prefab.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var root = original as GameObject ?? ((Component)(Object)original).gameObject;
            var copies = new Dictionary<Object, Object>();
            var copy = Copy(root, copies);
            foreach (var pair in copies)
            {
                CopyFields(pair.Key, pair.Value, copies);
            }
            copy.name = root.name + "(Clone)";
            copy.transform.parent = parent;
            if (copy.GetComponent<SpriteRenderer>())
            {
                Console.WriteLine("+ " + copy.name);
            }
            // Unity keeps the original's active state, so an inactive prefab there gives an
            // inactive clone.
            copy.SetActive(true);
            return (T)copies[original];
        }

        private static GameObject Copy(GameObject source, Dictionary<Object, Object> copies)
        {
            var copy = new GameObject(source.name);
            copy.SetActive(false);
            copies[source] = copy;
            copies[source.transform] = copy.transform;
            foreach (var component in source.components.Where(x => x is not Transform))
            {
                var made = (Component)Activator.CreateInstance(component.GetType(), true);
                made.gameObject = copy;
                copy.components.Add(made);
                copies[component] = made;
            }
            foreach (var child in source.transform.children)
            {
                var childCopy = Copy(child.gameObject, copies);
                childCopy.transform.parent = copy.transform;
                childCopy.SetActive(child.gameObject.activeSelf);
            }
            return copy;
        }

        private static void CopyFields(Object source, Object copy, Dictionary<Object, Object> copies)
        {
            for (var type = source.GetType(); type != typeof(Component) && type != typeof(Object); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsPublic && !field.IsDefined(typeof(NonSerializedAttribute)) || field.IsDefined(typeof(SerializeField)))
                    {
                        var value = field.GetValue(source);
                        // Values that are not Objects are assigned as they are, so a list, array
                        // or plain class is shared by the original and the copy, whereas Unity
                        // clones them through serialization.
                        field.SetValue(copy, value is Object o && copies.TryGetValue(o, out var mapped) ? mapped : value);
                    }
                }
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Player.objects.Add(this);
        }

        public Transform transform { get; }

        public bool activeSelf { get; private set; } = true;

        public bool activeInHierarchy => activeSelf && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Becoming active wakes the object's behaviours and those of its active children: Awake the
        /// first time, OnEnable each time.
        /// </summary>
        public void SetActive(bool value)
        {
            // Deactivating calls no OnDisable in this stub, unlike Unity, which calls it on each
            // behaviour that stops being active.
            var was = activeInHierarchy;
            activeSelf = value;
            if (!was && activeInHierarchy)
            {
                Enable();
            }
        }

        private void Enable()
        {
            foreach (var behaviour in components.OfType<MonoBehaviour>().ToList())
            {
                behaviour.Enable();
            }
            foreach (var child in transform.children.Where(x => x.gameObject.activeSelf).ToList())
            {
                child.gameObject.Enable();
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        private Component AddComponent(Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (!components.Any(required.type.IsInstanceOfType))
                {
                    AddComponent(required.type);
                }
            }
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            if (activeInHierarchy && component is MonoBehaviour behaviour)
            {
                behaviour.Enable();
            }
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public static GameObject Find(string name) => Player.objects.FirstOrDefault(x => x.name == name && x.activeInHierarchy);

        /// <summary>
        /// Calls the method of that name, private ones too, on every behaviour of this object.
        /// </summary>
        public void SendMessage(string methodName, object value = null)
        {
            foreach (var behaviour in components.OfType<MonoBehaviour>().ToList())
            {
                Player.Call(behaviour, methodName, value);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    /// <summary>
    /// Plain values: no parent's position or rotation is composed in, so local and world angles are
    /// one value.
    /// </summary>
    public class Transform : Component
    {
        public Vector3 position;
        public Vector3 eulerAngles;
        public Vector3 localScale = Vector3.one;
        internal readonly List<Transform> children = new();
        private Transform _parent;

        public Vector3 localEulerAngles { get => eulerAngles; set => eulerAngles = value; }

        public Transform parent
        {
            get => _parent;
            set
            {
                _parent?.children.Remove(this);
                _parent = value;
                _parent?.children.Add(this);
            }
        }

        public void SetAsFirstSibling()
        {
            _parent?.children.Remove(this);
            _parent?.children.Insert(0, this);
        }
    }

    public class MonoBehaviour : Component
    {
        private bool awoken;

        internal void Enable()
        {
            if (!awoken)
            {
                awoken = true;
                Player.Call(this, "Awake");
            }
            Player.Call(this, "OnEnable");
        }

        /// <summary>
        /// Runs the routine at once up to its first yield; Player resumes it in later frames.
        /// </summary>
        public void StartCoroutine(IEnumerator routine) => Player.StartCoroutine(this, routine);
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// No Awake or OnEnable runs on the new instance here, unlike Unity, which calls both when
        /// it creates a ScriptableObject.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T { name = typeof(T).Name };
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type type;

        public RequireComponent(Type type) => this.type = type;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteAlways : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public readonly float min, max;

        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName, menuName;
    }
}
