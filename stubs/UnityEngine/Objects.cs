// Stand-in for the engine's scene objects (UnityEngine), not the real engine: objects, their
// components and the transform hierarchy, enough for a host to lay out what a prefab would.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        string m_name;

        public virtual string name
        {
            get { return m_name; }
            set { m_name = value; }
        }
    }

    public class GameObject : Object
    {
        readonly List<Component> m_components = new List<Component>();
        bool m_activeSelf = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; private set; }

        /// <summary>Like the engine, active only while every parent is active too.</summary>
        public bool activeInHierarchy
        {
            get { return m_activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            // Only the flag changes in this stub, while the engine also runs OnEnable and
            // OnDisable on the object's behaviours when it is switched on or off.
            m_activeSelf = value;
        }

        /// <summary>Adds the component without calling Awake: the host sets its fields first.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            m_components.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in m_components)
            {
                if (component is T found) return found;
            }
            return default(T);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform { get { return gameObject.transform; } }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        /// <summary>This object's component, else the nearest parent's.</summary>
        public T GetComponentInParent<T>()
        {
            // Inactive objects are searched too, while the engine's GetComponentInParent with no
            // arguments skips objects that are inactive in the hierarchy.
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        /// <summary>This object's components and all its children's, depth first.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            Collect(transform, includeInactive, found);
            return found.ToArray();
        }

        static void Collect<T>(Transform t, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            T component = t.gameObject.GetComponent<T>();
            if (component != null) found.Add(component);
            foreach (Transform child in t.children) Collect(child, includeInactive, found);
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field in this stub: changing it runs no OnEnable or OnDisable, as it would in
        /// the engine.
        /// </summary>
        public bool enabled = true;

        public bool isActiveAndEnabled { get { return enabled && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
    }

    /// <summary>Position and rotation, local to the parent. No scale.</summary>
    public class Transform : Component
    {
        Transform m_parent;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;

        /// <summary>Setting it keeps the world position and rotation, as the engine does.</summary>
        public Transform parent
        {
            get { return m_parent; }
            set
            {
                Vector3 worldPosition = position;
                Quaternion worldRotation = rotation;
                if (m_parent != null) m_parent.children.Remove(this);
                m_parent = value;
                if (m_parent != null) m_parent.children.Add(this);
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        public Vector3 position
        {
            get { return (m_parent != null) ? m_parent.position + m_parent.rotation * localPosition : localPosition; }
            set { localPosition = (m_parent != null) ? m_parent.InverseTransformPoint(value) : value; }
        }

        public Quaternion rotation
        {
            get { return (m_parent != null) ? m_parent.rotation * localRotation : localRotation; }
            set { localRotation = (m_parent != null) ? Quaternion.Inverse(m_parent.rotation) * value : value; }
        }

        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            return Quaternion.Inverse(rotation) * (point - position);
        }

        public Vector3 InverseTransformDirection(Vector3 direction)
        {
            return Quaternion.Inverse(rotation) * direction;
        }

        /// <summary>The same as InverseTransformDirection here, since nothing is scaled.</summary>
        public Vector3 InverseTransformVector(Vector3 vector)
        {
            return InverseTransformDirection(vector);
        }

        /// <summary>True for this transform itself and anything below parent.</summary>
        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t.m_parent)
            {
                if (t == parent) return true;
            }
            return false;
        }
    }
}
