// Stand-in for Unity's scene objects: game objects, their components and transforms, and behaviours.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public static GameObject Instantiate(GameObject original)
        {
            return Instantiate(original, original.transform.position, original.transform.rotation);
        }

        // Copies the object with its components into the scene, and wakes its behaviours.
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject copy = new GameObject(original.name + "(Clone)") { tag = original.tag };
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            // Only the object's own components are copied, each shallowly, and none of its
            // children, whereas Unity's Instantiate copies the whole hierarchy.
            foreach (Component component in original.components.Where(c => !(c is Transform)))
            {
                copy.components.Add(component.CopyTo(copy));
            }
            Engine.Awake(copy);
            return copy;
        }

        // The object leaves the scene at the end of the frame.
        public static void Destroy(GameObject obj)
        {
            Engine.destroyed.Add(obj);
        }

        public static void DontDestroyOnLoad(GameObject target)
        {
            target.keptOnLoad = true;
        }
    }

    public class GameObject : Object
    {
        public string name;
        public string tag = "Untagged";
        public bool activeSelf = true;
        public bool keptOnLoad;
        public readonly Transform transform;
        internal readonly List<Component> components = new List<Component>();

        // A new object is in the scene; Engine.Prefab takes a prefab out of it.
        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        public void SetActive(bool value)
        {
            // Only this flag changes: children keep their own activeSelf and go on being updated,
            // whereas in Unity hiding a parent deactivates its children too.
            activeSelf = value;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        // Calls the method of that name on each component that has one.
        public void SendMessage(string methodName)
        {
            foreach (Component component in components.ToList())
            {
                component.Call(methodName);
            }
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            return Engine.objects.FirstOrDefault(o => o.activeSelf && o.tag == tag);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string name => gameObject.name;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public void SendMessage(string methodName)
        {
            gameObject.SendMessage(methodName);
        }

        internal void Call(string methodName)
        {
            GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
        }

        internal Component CopyTo(GameObject owner)
        {
            Component copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            return copy;
        }
    }

    // Positions and rotations are in the world; a child moves along with its parent but does not turn with it.
    public class Transform : Component
    {
        Vector3 place;
        public Quaternion rotation = Quaternion.identity;
        public readonly List<Transform> children = new List<Transform>();

        public Vector3 position
        {
            get { return place; }
            set
            {
                foreach (Transform child in children)
                {
                    child.position += value - place;
                }
                place = value;
            }
        }

        public Vector3 eulerAngles => rotation.eulerAngles;

        public Vector3 localEulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value.x, value.y, value.z); }
        }

        public Vector3 up => rotation * new Vector3(0, 1, 0);
        public Vector3 forward => rotation * new Vector3(0, 0, 1);

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            rotation = rotation * Quaternion.Euler(xAngle, yAngle, zAngle);
        }

        public Transform Find(string name)
        {
            // Only a direct child's exact name matches; Unity's Find also takes a path such as
            // "a/b".
            return children.FirstOrDefault(c => c.name == name);
        }

        public void SetParent(Transform parent)
        {
            // The object is only added to the new parent's list. It is not removed from an old
            // parent, and a null parent throws, whereas Unity's SetParent moves it and null
            // unparents it.
            parent.children.Add(this);
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool awake;
        internal bool started;

        public void Invoke(string methodName, float time)
        {
            Engine.Invoke(this, methodName, time);
        }
    }

    public class Renderer : Component
    {
        public Material material;
    }

    public class Animator : Component
    {
        public string state;

        public void Play(string stateName)
        {
            state = stateName;
        }
    }

    public class Material
    {
        public string name;
    }

    public class Texture2D
    {
    }

    public class Collision
    {
        public Transform transform;
        public ContactPoint[] contacts;
    }

    public struct ContactPoint
    {
    }
}
