using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Tools the scene builder lays objects with, and the one rule that fills what a scene leaves
/// unassigned.
/// </summary>
public static class Lay
{
    /// <summary>A new object under parent (or at the root) with the components.</summary>
    public static GameObject Obj(string name, Transform parent, params Type[] components)
    {
        GameObject go = new GameObject(name, components);
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>A new object carrying T, under parent.</summary>
    public static T Add<T>(string name, Transform parent = null, string tag = null) where T : Component
    {
        T c = Obj(name, parent).AddComponent<T>();
        if (tag != null) c.tag = tag;
        return c;
    }

    /// <summary>An object that starts inactive.</summary>
    public static GameObject Hidden(string name, Transform parent, params Type[] components)
    {
        GameObject go = Obj(name, parent, components);
        go.SetActive(false);
        return go;
    }

    /// <summary>Objects for each slot of an array field, named after it.</summary>
    public static GameObject[] Many(string name, int count, Transform parent, bool firstActive = true)
    {
        GameObject[] all = new GameObject[count];
        for (int i = 0; i < count; i++)
        {
            all[i] = Obj(name + "[" + i + "]", parent);
            all[i].SetActive(i == 0 ? firstActive : false);
        }
        return all;
    }

    public static T[] Many<T>(string name, int count, Transform parent) where T : Component
    {
        T[] all = new T[count];
        for (int i = 0; i < count; i++) all[i] = Add<T>(name + "[" + i + "]", parent);
        return all;
    }

    static readonly HashSet<GameObject> prefabs = new HashSet<GameObject>();

    /// <summary>A prefab: kept out of the scene, for Instantiate to copy.</summary>
    public static GameObject Prefab(string name, params Type[] components)
    {
        GameObject go = Engine.Prefab(name, components);
        prefabs.Add(go);
        return go;
    }

    static bool IsGame(Type t) { return t.Assembly == typeof(Manager).Assembly; }

    static bool Inspected(FieldInfo f)
    {
        return !f.IsStatic && !f.IsNotSerialized && !f.IsInitOnly && !f.IsDefined(typeof(HideInInspector), false)
            && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));
    }

    /// <summary>
    /// Fills every unassigned field of the scene's scripts by one rule: a field of a game class gets
    /// the scene's instance of that class (a prefab's own one, if any); a GameObject or engine
    /// component gets a new child named after the field; an asset a blank one; an array keeps the
    /// length the scene gave it (none: empty) with each empty slot filled the same way.
    /// </summary>
    public static void Fill()
    {
        MonoBehaviour[] scripts = Resources.FindObjectsOfTypeAll<MonoBehaviour>();
        Dictionary<Type, MonoBehaviour> sceneInstances = new Dictionary<Type, MonoBehaviour>();
        foreach (MonoBehaviour m in scripts)
        {
            if (!IsPrefab(m.gameObject) && !Nested(m.transform.parent) && !sceneInstances.ContainsKey(m.GetType())) sceneInstances[m.GetType()] = m;
        }
        foreach (MonoBehaviour m in scripts)
        {
            for (Type t = m.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (Inspected(f)) f.SetValue(m, Value(m, f.Name, f.FieldType, f.GetValue(m), sceneInstances));
                }
            }
        }
    }

    static bool IsPrefab(GameObject go) { return prefabs.Contains(go.transform.root.gameObject); }

    /// <summary>
    /// Whether the object or one above it carries a game script: what lies inside another scripted
    /// object, as a robot's parts do, is not the scene's instance of its class.
    /// </summary>
    static bool Nested(Transform t)
    {
        for (; t != null; t = t.parent) foreach (MonoBehaviour m in t.GetComponents<MonoBehaviour>()) if (IsGame(m.GetType())) return true;
        return false;
    }

    static object Value(MonoBehaviour owner, string name, Type type, object value, Dictionary<Type, MonoBehaviour> sceneInstances)
    {
        if (type.IsArray)
        {
            Array a = (Array)value ?? Array.CreateInstance(type.GetElementType(), 0);
            for (int i = 0; i < a.Length; i++) a.SetValue(Value(owner, name + "[" + i + "]", type.GetElementType(), a.GetValue(i), sceneInstances), i);
            return a;
        }
        if (value is UnityEngine.Object o ? o : value != null) return value;
        if (type == typeof(string)) return "";
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
        if (IsGame(type) && typeof(MonoBehaviour).IsAssignableFrom(type))
        {
            if (IsPrefab(owner.gameObject))
            {
                foreach (MonoBehaviour m in owner.transform.root.GetComponentsInChildren<MonoBehaviour>(true)) if (type.IsInstanceOfType(m)) return m;
                return null;
            }
            foreach (KeyValuePair<Type, MonoBehaviour> pair in sceneInstances) if (type.IsAssignableFrom(pair.Key)) return pair.Value;
            return null;
        }
        if (type == typeof(GameObject)) return Obj(name, owner.transform);
        if (type == typeof(Transform)) return Obj(name, owner.transform).transform;
        if (typeof(Component).IsAssignableFrom(type)) return Obj(name, owner.transform).AddComponent(type);
        if (type == typeof(Texture2D)) return new Texture2D(2, 2);
        if (type == typeof(Sprite)) return Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f));
        if (typeof(UnityEngine.Object).IsAssignableFrom(type))
        {
            UnityEngine.Object blank = (UnityEngine.Object)Activator.CreateInstance(type, true);
            blank.name = name;
            return blank;
        }
        if (type.IsClass && type.IsDefined(typeof(SerializableAttribute), false)) return Activator.CreateInstance(type, true);
        return value;
    }
}
