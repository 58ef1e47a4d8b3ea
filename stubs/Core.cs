// A stand-in for Unity's engine core, not Unity itself: objects, components, the hierarchy, the
// player loop and coroutines, with only the members that the game's scripts call, and one call of
// its own, Engine.RunFrame, with which a host runs one frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RequireComponent : Attribute
    {
        /// <summary>
        /// The required type is ignored here, so AddComponent adds no required component, unlike
        /// Unity, which adds it first.
        /// </summary>
        public RequireComponent(Type type) { }
    }

    public class WaitForEndOfFrame { }

    public class WaitForFixedUpdate { }

    public static class Debug
    {
        /// <summary>
        /// Writes to standard error, unlike Unity, which writes to its console and player log.
        /// </summary>
        public static void Log(object message) => Console.Error.WriteLine(message);
    }

    public static class Input
    {
        /// <summary>Set by the host, as the pointer moves.</summary>
        public static Vector3 mousePosition { get; set; }
    }

    public class Object
    {
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent)
        {
            var clones = new Dictionary<object, object>();
            var copy = Engine.CloneTree(original, clones);
            foreach (var pair in clones.Where(pair => pair.Key is Component))
                Engine.CopyFields(pair.Key, pair.Value, clones);
            copy.transform.SetParent(parent);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            Engine.AwakeTree(copy);
            return copy;
        }

        public static void Destroy(GameObject obj)
        {
            if (!Engine.Doomed.Contains(obj)) Engine.Doomed.Add(obj);
        }

        public static T[] FindObjectsOfType<T>() where T : Object =>
            Engine.Live.SelectMany(gameObject => gameObject.Components).OfType<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        public string name;
        public string tag = "Untagged";
        internal readonly List<Component> Components = new List<Component>();
        internal bool Destroyed;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = (Transform)Attach(components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
            Engine.Live.Add(this);
            foreach (var type in components.Where(type => !typeof(Transform).IsAssignableFrom(type)))
                AddComponent(type);
        }

        public Transform transform { get; }

        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => Engine.Live.FirstOrDefault(gameObject => gameObject.tag == tag);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = Attach(type);
            // Only Awake is sent here, unlike Unity, which also sends OnEnable to an enabled
            // behaviour.
            Engine.Call(component, "Awake");
            return component;
        }

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();

        internal Component Attach(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.Owner = this;
            // As Unity's serializer does: a serialized list or array is never null.
            foreach (var field in Engine.Serialized(type).Where(field => field.GetValue(component) == null))
            {
                if (field.FieldType.IsArray) field.SetValue(component, Array.CreateInstance(field.FieldType.GetElementType(), 0));
                else if (typeof(IList).IsAssignableFrom(field.FieldType)) field.SetValue(component, Activator.CreateInstance(field.FieldType));
            }
            Components.Add(component);
            return component;
        }
    }

    public class Component : Object
    {
        internal GameObject Owner;

        public GameObject gameObject => Owner;

        public Transform transform => Owner.transform;

        public T GetComponent<T>() => Owner.GetComponent<T>();

        public bool TryGetComponent<T>(out T component) => (component = Owner.GetComponent<T>()) != null;
    }

    public class MonoBehaviour : Component
    {
        internal bool Started;

        /// <summary>
        /// Returns nothing, unlike Unity, which returns a Coroutine that StopCoroutine can take.
        /// </summary>
        public void StartCoroutine(IEnumerator routine) => Engine.Step(this, routine);
    }

    public class Transform : Component
    {
        [SerializeField] private Vector3 localPosition;
        [SerializeField] private Quaternion localRotation;
        private Transform parentTransform;
        private readonly List<Transform> children = new List<Transform>();

        public Transform parent => parentTransform;

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public int GetSiblingIndex() => parentTransform == null ? 0 : parentTransform.children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            parentTransform.children.Remove(this);
            parentTransform.children.Insert(index, this);
        }

        public Vector3 position
        {
            // No scale enters the position here, unlike Unity, where a parent's scale stretches
            // the child's offset.
            get => parentTransform == null ? localPosition : parentTransform.position + parentTransform.rotation.Rotate(localPosition);
            set => localPosition = parentTransform == null ? value : new Quaternion(-parentTransform.rotation.Angle).Rotate(value - parentTransform.position);
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? localRotation : new Quaternion(parentTransform.rotation.Angle + localRotation.Angle);
            set => localRotation = parentTransform == null ? value : new Quaternion(value.Angle - parentTransform.rotation.Angle);
        }

        /// <summary>Keeps the world position and rotation, as Unity does by default.</summary>
        public void SetParent(Transform parent)
        {
            var (worldPosition, worldRotation) = (position, rotation);
            parentTransform?.children.Remove(this);
            parentTransform = parent;
            parent?.children.Add(this);
            (position, rotation) = (worldPosition, worldRotation);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;

        /// <summary>
        /// The rect's corner stays at the origin, unlike Unity, where it is offset by the pivot:
        /// (-50,-50) for a 100×100 rect with the default centre pivot.
        /// </summary>
        public Rect rect => new Rect { size = sizeDelta };
    }

    public class Camera : Component
    {
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(camera => camera.gameObject.tag == "MainCamera");

        /// <summary>One screen pixel is one world unit.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
    }

    /// <summary>
    /// The player loop: what Unity runs each frame, and what it does behind Instantiate and Destroy.
    /// </summary>
    public static class Engine
    {
        private enum Wait { NextFrame, EndOfFrame, FixedUpdate }

        internal static readonly List<GameObject> Live = new List<GameObject>();
        internal static readonly List<GameObject> Doomed = new List<GameObject>();
        private static readonly List<(MonoBehaviour owner, IEnumerator routine, Wait wait, int frame)> waiting = new List<(MonoBehaviour, IEnumerator, Wait, int)>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        private static int frame;
        private static bool ending;

        /// <summary>Runs one frame: Start, Update, the coroutines due and the destruction asked for.</summary>
        public static void RunFrame()
        {
            // Here WaitForFixedUpdate coroutines resume once per frame, and neither FixedUpdate
            // nor LateUpdate is ever sent. Unity runs fixed steps on their own timestep and calls
            // LateUpdate after Update.
            Resume(Wait.FixedUpdate);
            foreach (var behaviour in Behaviours().Where(behaviour => !behaviour.Started))
            {
                behaviour.Started = true;
                if (Call(behaviour, "Start") is IEnumerator routine) behaviour.StartCoroutine(routine);
            }
            foreach (var behaviour in Behaviours().Where(behaviour => behaviour.Started))
                Call(behaviour, "Update");
            Resume(Wait.NextFrame);
            DestroyDoomed();
            ending = true;
            Resume(Wait.EndOfFrame);
            ending = false;
            DestroyDoomed();
            frame++;
        }

        private static MonoBehaviour[] Behaviours() => Object.FindObjectsOfType<MonoBehaviour>();

        internal static void Step(MonoBehaviour owner, IEnumerator routine)
        {
            if (owner.gameObject.Destroyed || !routine.MoveNext()) return;
            var wait = routine.Current switch
            {
                WaitForEndOfFrame _ => Wait.EndOfFrame,
                WaitForFixedUpdate _ => Wait.FixedUpdate,
                _ => Wait.NextFrame
            };
            // A frame's end that is asked for while the frame ends is the next frame's.
            waiting.Add((owner, routine, wait, wait == Wait.EndOfFrame && !ending ? frame : frame + 1));
        }

        private static void Resume(Wait wait)
        {
            var due = waiting.Where(entry => entry.wait == wait && entry.frame <= frame).ToList();
            waiting.RemoveAll(due.Contains);
            foreach (var entry in due) Step(entry.owner, entry.routine);
        }

        private static void DestroyDoomed()
        {
            while (Doomed.Count > 0)
            {
                var gameObject = Doomed[0];
                Doomed.RemoveAt(0);
                Kill(gameObject);
            }
            waiting.RemoveAll(entry => entry.owner.gameObject.Destroyed);
        }

        private static void Kill(GameObject gameObject)
        {
            if (gameObject.Destroyed) return;
            gameObject.Destroyed = true;
            var transform = gameObject.transform;
            while (transform.childCount > 0) Kill(transform.GetChild(transform.childCount - 1).gameObject);
            // Only OnDestroy is sent here, unlike Unity, which sends OnDisable before it.
            foreach (var behaviour in gameObject.Components.OfType<MonoBehaviour>()) Call(behaviour, "OnDestroy");
            transform.SetParent(null);
            Live.Remove(gameObject);
        }

        /// <summary>Calls a message such as Awake by its name, whatever its access, in base classes too.</summary>
        internal static object Call(Component component, string message)
        {
            if (component is not MonoBehaviour) return null;
            var key = (component.GetType(), message);
            if (!messages.TryGetValue(key, out var method))
            {
                for (var type = key.Item1; method == null && type != typeof(MonoBehaviour); type = type.BaseType)
                    method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[key] = method;
            }
            try
            {
                return method?.Invoke(component, null);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        internal static void AwakeTree(GameObject gameObject)
        {
            foreach (var component in gameObject.Components.ToList()) Call(component, "Awake");
            for (int i = 0; i < gameObject.transform.childCount; i++) AwakeTree(gameObject.transform.GetChild(i).gameObject);
        }

        /// <summary>The fields that Unity serializes: public or [SerializeField], and no delegates.</summary>
        internal static IEnumerable<FieldInfo> Serialized(Type type)
        {
            for (; type != null && type != typeof(Object); type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((field.IsPublic || field.IsDefined(typeof(SerializeField))) && !typeof(Delegate).IsAssignableFrom(field.FieldType))
                        yield return field;
        }

        internal static GameObject CloneTree(GameObject original, Dictionary<object, object> clones)
        {
            var copy = new GameObject(original.name, original.transform.GetType()) { tag = original.tag };
            clones[original] = copy;
            clones[original.transform] = copy.transform;
            foreach (var component in original.Components.Where(component => component is not Transform))
                clones[component] = copy.Attach(component.GetType());
            for (int i = 0; i < original.transform.childCount; i++)
                CloneTree(original.transform.GetChild(i).gameObject, clones).transform.SetParent(copy.transform);
            return copy;
        }

        internal static void CopyFields(object from, object to, Dictionary<object, object> clones)
        {
            foreach (var field in Serialized(from.GetType())) field.SetValue(to, Copy(field.GetValue(from), clones));
        }

        /// <summary>
        /// Copies a serialized value: lists and arrays are new, references into the original point at
        /// the clone's own parts, and serializable classes are copied by value.
        /// </summary>
        private static object Copy(object value, Dictionary<object, object> clones)
        {
            switch (value)
            {
                case null:
                case string _:
                case ValueType _:
                    return value;
                case Object reference:
                    return clones.TryGetValue(reference, out var clone) ? clone : reference;
                case Array array:
                    var arrayCopy = (Array)array.Clone();
                    for (int i = 0; i < array.Length; i++) arrayCopy.SetValue(Copy(array.GetValue(i), clones), i);
                    return arrayCopy;
                case IList list:
                    var listCopy = (IList)Activator.CreateInstance(list.GetType());
                    foreach (var item in list) listCopy.Add(Copy(item, clones));
                    return listCopy;
                default:
                    var objectCopy = RuntimeHelpers.GetUninitializedObject(value.GetType());
                    CopyFields(value, objectCopy, clones);
                    return objectCopy;
            }
        }
    }
}
