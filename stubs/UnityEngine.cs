// Stand-in for the Unity engine (UnityEngine), which can't run here: only the members that
// QuanoDex, the other stand-ins, the example and the tests use, doing the work plainly.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>As Unity does, the new component's Awake runs before this returns.</summary>
        public Component AddComponent(Type componentType)
        {
            var component = (Component)Activator.CreateInstance(componentType);
            component.gameObject = this;
            components.Add(component);
            componentType.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)
                ?.Invoke(component, null);
            return component;
        }

        public T GetComponent<T>() where T : Component => (T)components.Find(c => c is T);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public class MonoBehaviour : Component
    {
        private static readonly List<IEnumerator> running = new List<IEnumerator>();

        /// <summary>Runs the coroutine to its first yield now; PassFrame runs it on, a step a frame.</summary>
        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                running.Add(routine);
            }
        }

        /// <summary>The host's part: lets one frame pass for every running coroutine.</summary>
        public static void PassFrame()
        {
            foreach (IEnumerator routine in running.ToArray())
            {
                if (!routine.MoveNext())
                {
                    running.Remove(routine);
                }
            }
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public class Sprite : Object
    {
    }

    public struct Color
    {
        public float r, g, b, a;

        public static Color red => new Color { r = 1f, a = 1f };
    }

    public struct Vector3
    {
    }

    /// <summary>
    /// A bundle in the placeholder format: one asset a line, the name it is loaded by, the object's
    /// name and, for a prefab, the component types of its GameObject; '#' starts a comment line.
    /// </summary>
    public class AssetBundle : Object
    {
        private readonly Dictionary<string, string[]> assets = new Dictionary<string, string[]>();

        public static AssetBundle LoadFromStream(Stream stream)
        {
            var bundle = new AssetBundle();
            using (var reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string[] fields = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (fields.Length >= 2 && !line.StartsWith("#"))
                    {
                        bundle.assets[fields[0]] = fields[1..];
                    }
                }
            }
            return bundle;
        }

        /// <summary>A fresh asset each call; null for a name the bundle lacks.</summary>
        public T LoadAsset<T>(string name) where T : Object
        {
            if (!assets.TryGetValue(name, out string[] fields))
            {
                return null;
            }
            if (typeof(T) == typeof(GameObject))
            {
                var gameObject = new GameObject(fields[0]);
                foreach (string component in fields[1..])
                {
                    gameObject.AddComponent(typeof(AssetBundle).Assembly.GetType(component, true));
                }
                return gameObject as T;
            }
            var asset = (T)Activator.CreateInstance(typeof(T));
            asset.name = fields[0];
            return asset;
        }
    }
}
