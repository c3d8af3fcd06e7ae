// A plain stand-in for the game engine, which these machines don't have: objects, components and
// the hierarchy, with only the members that the scripts and the start call.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {

    public enum SendMessageOptions { DontRequireReceiver }

    public class SerializeField : Attribute { }

    public class HideInInspector : Attribute { }

    public class Object {

        public string name;

        // a destroyed object compares equal to null, as in the engine
        internal bool destroyed;

        public static bool operator ==(Object a, Object b) {

            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;

            return aNull || bNull ? aNull == bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) {

            return !(a == b);
        }

        public override bool Equals(object other) {

            return this == other as Object;
        }

        public override int GetHashCode() {

            return base.GetHashCode();
        }

        /// <summary>
        /// Removal happens at once here, and only GameObjects are handled; Unity defers destruction
        /// to the end of the frame and also destroys a component passed in, which this stub
        /// ignores.
        /// </summary>
        public static void Destroy(Object obj) {

            GameObject gameObject = obj as GameObject;

            if (gameObject != null) {

                gameObject.transform.SetParent(null);
                gameObject.Remove();
            }
        }

        public static void DestroyObject(Object obj) {

            Destroy(obj);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {

            GameObject copy = ((GameObject)original).Copy(null);

            copy.transform.position = position;

            Engine.Awake(copy);

            return copy;
        }

        // active objects only
        public static Object[] FindObjectsOfType(Type type) {

            return Engine.objects.Where(g => g.activeInHierarchy && type.IsInstanceOfType(g)).ToArray();
        }
    }

    public class GameObject : Object {

        public string tag = "Untagged";

        public bool activeSelf = true;

        internal List<Component> components = new List<Component>();

        public GameObject(string name) {

            this.name = name;

            components.Add(new Transform { gameObject = this });

            Engine.objects.Add(this);
        }

        public Transform transform {

            get { return (Transform)components[0]; }
        }

        public bool activeInHierarchy {

            get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        // the first activation awakes the components
        public void SetActive(bool value) {

            // Unlike Unity, this stub sends no OnEnable or OnDisable when the active state
            // changes.
            activeSelf = value;

            Engine.Awake(this);
        }

        public T AddComponent<T>() where T : Component, new() {

            T component = new T { gameObject = this };

            components.Add(component);

            Engine.Awake(this);

            return component;
        }

        public T GetComponent<T>() where T : Component {

            return components.OfType<T>().FirstOrDefault();
        }

        public T[] GetComponents<T>() where T : Component {

            return components.OfType<T>().ToArray();
        }

        // active objects only, this one first
        public T GetComponentInChildren<T>() where T : Component {

            if (!activeInHierarchy) {
                return null;
            }

            T found = GetComponent<T>();

            foreach (Transform child in transform.children) {

                found = found ?? child.gameObject.GetComponentInChildren<T>();
            }

            return found;
        }

        // each component's method of that name, with or without its one argument
        public void SendMessage(string methodName, SendMessageOptions options) {

            if (activeInHierarchy) {

                Engine.Send(this, methodName, null);
            }
        }

        public static GameObject Find(string name) {

            return Engine.objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        public static GameObject FindGameObjectWithTag(string tag) {

            return FindGameObjectsWithTag(tag).FirstOrDefault();
        }

        public static GameObject[] FindGameObjectsWithTag(string tag) {

            return Engine.objects.Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
        }

        // a copy with its children and components, none of them awake yet
        internal GameObject Copy(Transform parent) {

            GameObject copy = new GameObject(name) { tag = tag, activeSelf = activeSelf };

            copy.transform.position = transform.position;
            copy.transform.SetParent(parent);

            foreach (Component component in components.Skip(1)) {

                Component clone = component.Copy();

                clone.gameObject = copy;

                copy.components.Add(clone);
            }

            foreach (Transform child in transform.children.ToList()) {

                child.gameObject.Copy(copy.transform);
            }

            return copy;
        }

        internal void Remove() {

            destroyed = true;

            Engine.objects.Remove(this);

            foreach (Component component in components) {

                component.destroyed = true;
            }

            foreach (Transform child in transform.children) {

                child.gameObject.Remove();
            }
        }
    }

    public class Component : Object {

        public GameObject gameObject { get; internal set; }

        internal bool awoken, started;

        public Transform transform {

            get { return gameObject.transform; }
        }

        public new string name {

            get { return gameObject.name; }
        }

        public T GetComponent<T>() where T : Component {

            return gameObject.GetComponent<T>();
        }

        public T[] GetComponents<T>() where T : Component {

            return gameObject.GetComponents<T>();
        }

        public T GetComponentInChildren<T>() where T : Component {

            return gameObject.GetComponentInChildren<T>();
        }

        internal virtual Component Copy() {

            Component copy = (Component)MemberwiseClone();

            copy.awoken = copy.started = false;

            return copy;
        }
    }

    // world positions: a parent only groups its children
    public class Transform : Component {

        public Vector3 position;

        internal Transform parent;

        internal List<Transform> children = new List<Transform>();

        // a child by name, hidden or not
        public Transform Find(string name) {

            // Only a direct child's name is matched here, while Unity's Transform.Find also
            // accepts a path with slashes.
            return children.FirstOrDefault(child => child.name == name);
        }

        public void SetParent(Transform parent) {

            this.parent?.children.Remove(this);

            this.parent = parent;

            parent?.children.Add(this);
        }
    }

    public class Behaviour : Component {

        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour {
    }
}
