// Plain stand-in for the Unity engine: objects in memory, nothing rendered.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    public string name;

    // A deep copy: the components with their fields, and the children.
    public static GameObject Instantiate(GameObject original)
    {
        var copy = (GameObject)original.MemberwiseClone();
        copy.components = original.components.Select(c =>
        {
            var component = (Component)c.MemberwiseClone();
            component.gameObject = copy;
            return component;
        }).ToList();
        copy.children = original.children.Select(Instantiate).ToList();
        return copy;
    }
}

public class GameObject : Object
{
    internal List<Component> components = new();
    internal List<GameObject> children = new();

    public GameObject(string name)
    {
        this.name = name;
        AddComponent<Transform>();
    }

    public Transform transform => GetComponent<Transform>();

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    // Attaches the component and runs its Awake, logging what it throws.
    public Component AddComponent(Type type)
    {
        var component = (Component)Activator.CreateInstance(type, true);
        component.gameObject = this;
        components.Add(component);
        MethodInfo awake = null;
        for (Type t = type; awake == null && t != null; t = t.BaseType)
            awake = t.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        try { awake?.Invoke(component, null); }
        catch (TargetInvocationException e) { Console.Error.WriteLine(e.InnerException); }
        return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    public T GetComponentInChildren<T>() => GetComponentsInChildren<T>(false).FirstOrDefault();

    /// <summary>
    /// includeInactive is ignored because stub objects have no active state, so inactive children
    /// are always included, unlike Unity with false.
    /// </summary>
    public T[] GetComponentsInChildren<T>(bool includeInactive) =>
        components.OfType<T>().Concat(children.SelectMany(c => c.GetComponentsInChildren<T>(includeInactive))).ToArray();
}

public class Component : Object
{
    public GameObject gameObject;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
}

public class MonoBehaviour : Component { }

public class Transform : Component { public Vector3 localPosition, localScale = Vector3.one; }

public class Renderer : Component { }

public class Animator : Component { public Avatar avatar; }

public class Avatar : Object { public bool isValid, isHuman; }

public struct Vector3
{
    public static readonly Vector3 zero, one = new(1, 1, 1);
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public static Vector3 operator *(Vector3 v, float f) => new(v.x * f, v.y * f, v.z * f);
}

public struct Quaternion { public static readonly Quaternion identity; }

public static class Mathf
{
    public static float Clamp(float value, float min, float max) => Math.Max(min, Math.Min(max, value));
}

// The stand-in's bundle is text, one object a line: its path, then its components.
public class AssetBundle : Object
{
    string[] lines;

    /// <summary>
    /// Reads a text file of lines, unlike Unity, which loads binary bundles; a missing file gives
    /// null, as Unity does when a bundle cannot load.
    /// </summary>
    public static AssetBundle LoadFromFile(string path) => File.Exists(path) ? new() { lines = File.ReadAllLines(path) } : null;

    public T LoadAsset<T>(string name) where T : Object
    {
        var made = new Dictionary<string, GameObject>();
        foreach (string[] parts in lines.Select(l => l.Split(' ')))
        {
            if (parts[0] != name && !parts[0].StartsWith(name + "/")) continue;
            int cut = parts[0].LastIndexOf('/');
            var obj = new GameObject(parts[0].Substring(cut + 1));
            if (cut > 0) made[parts[0].Substring(0, cut)].children.Add(obj);
            made[parts[0]] = obj;
            foreach (string[] kind in parts.Skip(1).Select(c => c.Split(':')))
                if (obj.AddComponent(Type.GetType("UnityEngine." + kind[0])) is Animator animator && kind.Length > 1)
                    animator.avatar = new() { name = kind[1], isValid = true, isHuman = true };
        }
        return made.TryGetValue(name, out GameObject root) ? root as T : null;
    }
}
