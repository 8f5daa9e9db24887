// Stand-in for the Unity engine (UnityEngine and its Addressables): GameObjects, components,
// frames and placeholder asset bundles, enough for the plug-ins' code to run outside the game.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// Only null gives false here; Unity's operator also gives false for an object that has
        /// been destroyed.
        /// </summary>
        public static implicit operator bool(Object o) => o is object;

        public static GameObject Instantiate(GameObject original) => Instantiate(original, null);

        /// <summary>Copies the whole hierarchy with its components; a copied field that points into
        /// the hierarchy points to the copy, and lists and arrays are new.</summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var copies = new Dictionary<object, object>();
            GameObject copy = Copy(original, copies);
            copy.name = original.name + "(Clone)";
            copy.transform.SetParent(parent);
            foreach (Component component in copies.Values.OfType<Component>().Where(c => !(c is Transform)))
                for (Type type = component.GetType(); type != typeof(Component); type = type.BaseType)
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        field.SetValue(component, Remap(field.GetValue(component), copies));
            return copy;
        }

        static GameObject Copy(GameObject original, Dictionary<object, object> copies)
        {
            var copy = new GameObject(original.name);
            copy.SetActive(original.activeSelf);
            copies[original] = copy;
            copies[original.transform] = copy.transform;
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localEulerAngles = original.transform.localEulerAngles;
            copy.transform.localScale = original.transform.localScale;
            foreach (Component component in original.components.Skip(1))
            {
                // MemberwiseClone copies every field, private and non-serialized ones included,
                // and the clone is never sent Awake. Unity's Instantiate copies only serialized
                // fields and calls Awake on active copies.
                var clone = (Component)component.MemberwiseClone();
                clone.gameObject = copy;
                copy.components.Add(clone);
                copies[component] = clone;
                if (clone is MonoBehaviour behaviour) MonoBehaviour.Register(behaviour);
            }
            foreach (Transform child in original.transform.children)
                Copy(child.gameObject, copies).transform.SetParent(copy.transform);
            return copy;
        }

        static object Remap(object value, Dictionary<object, object> copies)
        {
            if (value == null || value is string) return value;
            if (copies.TryGetValue(value, out object copy)) return copy;
            if (value is Array array)
            {
                var newArray = (Array)array.Clone();
                for (int i = 0; i < array.Length; i++) newArray.SetValue(Remap(array.GetValue(i), copies), i);
                return newArray;
            }
            if (!(value is IList list)) return value;
            var newList = (IList)Activator.CreateInstance(value.GetType());
            foreach (object item in list) newList.Add(Remap(item, copies));
            return newList;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            components.Add(new Transform { gameObject = this });
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (!transform.parent || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            var component = (Component)Activator.CreateInstance(componentType);
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                MonoBehaviour.Register(behaviour);
                // Only Awake is sent. Unity also sends OnEnable. A behaviour added while its
                // object is inactive never gets Awake here, because SetActive sends nothing.
                if (activeInHierarchy) behaviour.Send("Awake");
            }
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>(false).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            (includeInactive || activeInHierarchy ? components.OfType<T>() : Enumerable.Empty<T>())
            .Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t; t = t.parent)
            {
                T component = t.gameObject.GetComponent<T>();
                if (component != null) return component;
            }
            return default;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localPosition;
        public Vector3 localEulerAngles;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);

        /// <summary>
        /// Local position, rotation and scale stay unchanged. Unity's SetParent(Transform) keeps
        /// the world pose by default and changes the local values instead.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        /// <summary>
        /// Unity throws a UnityException with this message, not an ArgumentOutOfRangeException.
        /// </summary>
        public Transform GetChild(int index) =>
            index >= 0 && index < children.Count ? children[index] : throw new ArgumentOutOfRangeException(nameof(index), "Transform child out of bounds");

        public Transform Find(string path)
        {
            Transform found = this;
            foreach (string childName in path.Split('/'))
            {
                found = found.children.FirstOrDefault(child => child.name == childName);
                if (!found) return null;
            }
            return found;
        }
    }

    public class MonoBehaviour : Component
    {
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        bool started;

        internal static void Register(MonoBehaviour behaviour)
        {
            behaviour.started = false;
            behaviours.Add(behaviour);
        }

        internal void Send(string message)
        {
            try
            {
                GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        /// <summary>Stand-in only: runs one frame: Start once, then Update, on each active behaviour;
        /// then the keys pressed for this frame are released.</summary>
        public static void RunFrame()
        {
            foreach (MonoBehaviour behaviour in behaviours.Where(b => b.gameObject.activeInHierarchy).ToArray())
            {
                if (!behaviour.started)
                {
                    behaviour.started = true;
                    behaviour.Send("Start");
                }
                behaviour.Send("Update");
            }
            Input.pressed.Clear();
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Unity's CreateInstance also calls Awake and OnEnable on the new object; here only the
        /// constructor runs.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public class Shader : Object { }

    public class Material : Object
    {
        public Shader shader;
    }

    public class Mesh : Object { }

    public class Sprite : Object { }

    public class Renderer : Component
    {
        public Material sharedMaterial;
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones = new Transform[0];
        public Mesh sharedMesh;
    }

    public class Light : Component { }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public static class Debug
    {
        public static void LogError(object message) => Console.WriteLine($"[Error:Unity] {message}");
    }

    public enum KeyCode { None, F1, F2, F3 }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();

        /// <summary>Stand-in only: the key is down on the next frame.</summary>
        public static void Press(KeyCode key) => pressed.Add(key);

        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
    }

    /// <summary>Reads the placeholder format: one asset a line, "Type name"; a GameObject line may
    /// end with the root's component types and is followed by its hierarchy, indented one space a
    /// level, "name component...".</summary>
    public class AssetBundle : Object
    {
        readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static AssetBundle LoadFromStream(Stream stream)
        {
            if (stream == null) return null;
            var bundle = new AssetBundle();
            var parents = new List<Transform>();
            using var reader = new StreamReader(stream);
            for (string line; (line = reader.ReadLine()) != null;)
            {
                int depth = line.Length - line.TrimStart(' ').Length;
                string[] words = line.Trim().Split(' ');
                GameObject gameObject;
                if (depth == 0)
                {
                    Type type = typeof(Object).Assembly.GetType("UnityEngine." + words[0]);
                    Object asset = type == typeof(GameObject) ? new GameObject(null) : (Object)Activator.CreateInstance(type);
                    asset.name = Path.GetFileNameWithoutExtension(words[1].Replace('\\', '/'));
                    bundle.assets[words[1]] = asset;
                    gameObject = asset as GameObject;
                    words = words.Skip(1).ToArray();
                }
                else
                {
                    gameObject = new GameObject(words[0]);
                    gameObject.transform.SetParent(parents[depth - 1]);
                }
                if (!gameObject) continue;
                parents.RemoveRange(depth, parents.Count - depth);
                parents.Add(gameObject.transform);
                foreach (string component in words.Skip(1))
                    gameObject.AddComponent(typeof(Object).Assembly.GetTypes().First(t => t.Name == component));
            }
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object => assets.TryGetValue(name, out Object asset) ? asset as T : null;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    public interface IResourceLocation { }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<T>
    {
        readonly T result;

        public AsyncOperationHandle(T result) => this.result = result;

        public T WaitForCompletion() => result;
    }
}

namespace UnityEngine.AddressableAssets
{
    using UnityEngine.ResourceManagement.AsyncOperations;

    public static class Addressables
    {
        static readonly Dictionary<object, object> assets = new Dictionary<object, object>();

        /// <summary>Stand-in only: the host registers the game's assets by key.</summary>
        public static void Register(object key, object asset) => assets[key] = asset;

        /// <summary>
        /// A key that was never registered gives default here, where Addressables fails the
        /// operation with an InvalidKeyException.
        /// </summary>
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) =>
            new AsyncOperationHandle<T>(assets.TryGetValue(key, out object asset) ? (T)asset : default);
    }
}
