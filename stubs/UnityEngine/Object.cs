// Plain stand-in for the Unity engine's object model: objects, game objects, components and
// behaviours, as far as the project's scripts, the host and the tests use them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public partial class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        /// <summary>
        /// A destroyed object compares equal to null, as in Unity.
        /// </summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return o != null;
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && destroyed;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return name + " (" + GetType().Name + ")";
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            if (original is GameObject gameObject)
            {
                return (T)(Object)gameObject.Copy(null, true);
            }
            if (original is Component component)
            {
                return (T)(Object)component.gameObject.Copy(null, true).GetComponent(component.GetType());
            }
            Object copy = original.CopyObject();
            copy.name = original.name + "(Clone)";
            return (T)copy;
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject gameObject = original as GameObject ?? (original as Component).gameObject;
            GameObject copy = gameObject.Copy(null, false);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            copy.Awaken();
            return original is GameObject ? (T)(Object)copy : (T)(Object)copy.GetComponent(original.GetType());
        }

        internal virtual Object CopyObject()
        {
            return (Object)MemberwiseClone();
        }

        /// <summary>
        /// Takes effect at the end of the frame; a game object's children go with it.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!(obj is null))
            {
                Engine.destroyQueue.Add(obj);
            }
        }

    }

    public partial class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            // Gives the new instance its type's name as its name, whereas Unity's
            // ScriptableObject.CreateInstance leaves the name empty.
            return new T { name = typeof(T).Name };
        }
    }

    public partial class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool isPrefab;
        internal bool awoken;
        private bool _activeSelf = true;

        public string tag = "Untagged";
        public int layer;
        public bool isStatic;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            AddInternal(typeof(Transform));
            scene = SceneManager.sceneForNewObjects;
            Engine.objects.Add(this);
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        public Transform transform => (Transform)components[0];

        public GameObject gameObject => this;

        public Scene scene { get; internal set; }

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    if (!t.gameObject._activeSelf)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Scripts run only on active objects in a scene: not on prefabs, and not while the scene
        /// that holds them is still being built.
        /// </summary>
        internal bool live => !destroyed && !isPrefab && !Engine.IsDeferred(this) && activeInHierarchy;

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
            {
                return;
            }
            List<Behaviour> before = LiveBehaviours();
            _activeSelf = value;
            Engine.SendEnableChanges(this, before);
        }

        internal List<Behaviour> LiveBehaviours()
        {
            return GetComponentsInChildren<Behaviour>(true).Where(b => b.isLive).ToList();
        }

        public bool CompareTag(string tag)
        {
            // Only compares the strings, so a tag that was never defined simply gives false,
            // whereas Unity reports an undefined tag as an error.
            return this.tag == tag;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(require.m_Type0) == null)
                {
                    AddComponent(require.m_Type0);
                }
            }
            Component component = AddInternal(type);
            if (component is Behaviour behaviour)
            {
                Engine.Awaken(behaviour);
            }
            return component;
        }

        private Component AddInternal(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            return components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        }

        public T[] GetComponents<T>()
        {
            return components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray();
        }

        /// <summary>
        /// Depth first, this object first; inactive objects are skipped unless asked for.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool includeInactive)
        {
            if (destroyed || (!includeInactive && !_activeSelf))
            {
                return;
            }
            found.AddRange(GetComponents<T>());
            foreach (Transform child in transform.children)
            {
                child.gameObject.Collect(found, includeInactive);
            }
        }

        /// <summary>
        /// Copies this object, its components and its children. Awake waits for Awaken, so the
        /// caller can place the copy first.
        /// </summary>
        internal GameObject Copy(Transform parent, bool awaken)
        {
            GameObject copy = (GameObject)MemberwiseClone();
            copy.destroyed = false;
            copy.isPrefab = false;
            copy.awoken = false;
            copy.components = new List<Component>();
            foreach (Component component in components)
            {
                Component clone = component.CopyComponent();
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            Transform copyTransform = copy.transform;
            copyTransform.children = new List<Transform>();
            copyTransform.parentTransform = null;
            if (parent == null)
            {
                copy.name = name + "(Clone)";
                copy.scene = SceneManager.sceneForNewObjects;
                Engine.objects.Add(copy);
                copyTransform.localPosition = transform.position;
                copyTransform.localRotation = transform.rotation;
            }
            else
            {
                copy.scene = parent.gameObject.scene;
                Engine.objects.Add(copy);
                copyTransform.parentTransform = parent;
                parent.children.Add(copyTransform);
            }
            foreach (Transform child in transform.children)
            {
                child.gameObject.Copy(copyTransform, false);
            }
            if (awaken)
            {
                copy.Awaken();
            }
            return copy;
        }

        internal void Awaken()
        {
            foreach (Behaviour behaviour in GetComponentsInChildren<Behaviour>(true))
            {
                Engine.Awaken(behaviour);
            }
        }

        /// <summary>
        /// Takes this object and its children out of every scene: a prefab's scripts never run
        /// and rays never hit it.
        /// </summary>
        public void MakePrefab()
        {
            isPrefab = true;
            Engine.objects.Remove(this);
            scene = default;
            foreach (Transform child in transform.children)
            {
                child.gameObject.MakePrefab();
            }
        }
    }

    public partial class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public string tag
        {
            get => gameObject.tag;
            set => gameObject.tag = value;
        }

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public bool CompareTag(string tag)
        {
            return gameObject.CompareTag(tag);
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return gameObject.GetComponent(type);
        }

        public T[] GetComponents<T>()
        {
            return gameObject.GetComponents<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        internal virtual Component CopyComponent()
        {
            Component copy = (Component)MemberwiseClone();
            copy.destroyed = false;
            return copy;
        }
    }

    public partial class Behaviour : Component
    {
        private bool _enabled = true;
        internal bool awoken;
        internal bool started;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value)
                {
                    return;
                }
                bool wasLive = isLive;
                _enabled = value;
                Engine.SendEnableChange(this, wasLive);
            }
        }

        public bool isActiveAndEnabled => isLive;

        internal bool isLive => _enabled && !destroyed && gameObject.live;

        internal override Component CopyComponent()
        {
            Behaviour copy = (Behaviour)base.CopyComponent();
            copy.awoken = false;
            copy.started = false;
            return copy;
        }
    }

    public partial class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// The routine starts even when the object is inactive or the behaviour is disabled,
        /// whereas Unity refuses to start a coroutine on an inactive game object and logs an error.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(this, routine);
            Engine.coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        private readonly IEnumerator routine;
        internal bool done;
        private Func<bool> waitUntil;
        private int waitFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        /// <summary>
        /// Runs the routine to its next yield and notes what it waits for: null or any other
        /// object waits a frame, WaitUntil its condition, WaitForSeconds its time.
        /// </summary>
        internal void Step()
        {
            waitUntil = null;
            try
            {
                done = !routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                done = true;
            }
            if (done)
            {
                return;
            }
            waitFrame = Engine.frameCount + 1;
            // A yielded Coroutine has no case of its own, so it only waits one frame here, whereas
            // Unity waits until that coroutine has finished.
            if (routine.Current is WaitUntil until)
            {
                waitUntil = until.predicate;
            }
            else if (routine.Current is WaitForSeconds seconds)
            {
                float end = Time.time + seconds.seconds;
                waitUntil = () => Time.time >= end - 1e-4f;
            }
        }

        internal bool Ready => Engine.frameCount >= waitFrame && (waitUntil == null || waitUntil());
    }

    public sealed class WaitUntil : YieldInstruction
    {
        internal readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        /// <summary>
        /// The header text is dropped, whereas Unity's HeaderAttribute keeps it in a public header
        /// field.
        /// </summary>
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        /// <summary>
        /// The bounds are dropped, whereas Unity's RangeAttribute keeps them in public min and max
        /// fields.
        /// </summary>
        public RangeAttribute(float min, float max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        /// <summary>
        /// Only one required type is accepted, whereas Unity's RequireComponent also has
        /// constructors for two and three types, kept in m_Type1 and m_Type2.
        /// </summary>
        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }
}
