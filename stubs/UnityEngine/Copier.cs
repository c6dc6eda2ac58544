// Stand-in for the Unity engine's serializer as Instantiate uses it: copies a component's serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Copier
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Object CopyAsset(Object original) { return original.CloneAsset(); }

        /// <summary>
        /// Scripts keep what the engine serializes (public or [SerializeField] fields of serializable
        /// types); the engine's own components keep all their state.
        /// </summary>
        internal static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            bool script = from is MonoBehaviour;
            for (Type t = from.GetType(); t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (f.IsNotSerialized || f.IsInitOnly) continue;
                    if (script && !Serialized(f)) continue;
                    object v = f.GetValue(from);
                    if (Copy(v, f.FieldType, map, script, 0, out object c)) f.SetValue(to, c);
                }
            }
            if (from is Behaviour b) ((Behaviour)to).m_Enabled = b.m_Enabled;
        }

        static bool Serialized(FieldInfo f)
        {
            return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
        }

        static bool Copy(object v, Type type, Dictionary<Object, Object> map, bool script, int depth, out object copy)
        {
            copy = v;
            if (depth > 7) return false;
            if (v == null) return !script || Serializable(type);
            if (v is Object o)
            {
                copy = map.TryGetValue(o, out Object mapped) ? mapped : o;
                return true;
            }
            Type vt = v.GetType();
            if (vt.IsPrimitive || vt.IsEnum || v is string || v is decimal) return true;
            if (v is Events.UnityEventBase)
            {
                // The copied event is a fresh, empty event of the same type. Unity's Instantiate
                // keeps the persistent listeners set on the original.
                copy = Activator.CreateInstance(vt);
                return true;
            }
            if (v is Array a)
            {
                Type et = vt.GetElementType();
                Array na = Array.CreateInstance(et, a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    if (Copy(a.GetValue(i), et, map, script, depth + 1, out object e)) na.SetValue(e, i);
                }
                copy = na;
                return !script || Serializable(et);
            }
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type et = vt.GetGenericArguments()[0];
                IList nl = (IList)Activator.CreateInstance(vt);
                foreach (object item in (IList)v)
                {
                    nl.Add(Copy(item, et, map, script, depth + 1, out object e) ? e : null);
                }
                copy = nl;
                return !script || Serializable(et);
            }
            if (vt.IsValueType && (!script || (vt.Namespace ?? "").StartsWith("UnityEngine"))) return true;
            if (!Serializable(vt)) return !script;
            object n = vt.IsValueType ? Activator.CreateInstance(vt) : Activator.CreateInstance(vt, true);
            for (Type t = vt; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (f.IsNotSerialized || f.IsInitOnly || (script && !Serialized(f))) continue;
                    if (Copy(f.GetValue(v), f.FieldType, map, script, depth + 1, out object c)) f.SetValue(n, c);
                }
            }
            copy = n;
            return true;
        }

        /// <summary>Whether the engine would serialize a field of this type inside a script.</summary>
        static bool Serializable(Type t)
        {
            if (t.IsArray) return Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.Namespace != null && t.Namespace.StartsWith("UnityEngine") && t.IsValueType) return true;
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract;
        }
    }
}
