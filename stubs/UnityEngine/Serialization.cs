// Stands in for the Unity engine: serialized fields, the serializer's defaults and Instantiate's copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using UnityEngine.Events;

namespace UnityEngine
{
    static class Serialization
    {
        const int MaxDepth = 10;
        static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();

        /// <summary>The fields Unity serializes: public or [SerializeField], not static, readonly or [NonSerialized].</summary>
        internal static FieldInfo[] Fields(Type type)
        {
            if (fields.TryGetValue(type, out var found)) return found;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly && !f.IsNotSerialized && IsSerializable(f.FieldType, false))
                        list.Add(f);
            return fields[type] = list.ToArray();
        }

        static bool IsSerializable(Type t, bool element)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || typeof(UnityEventBase).IsAssignableFrom(t)) return true;
            if (t.IsArray) return !element && t.GetArrayRank() == 1 && IsSerializable(t.GetElementType(), true);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return !element && IsSerializable(t.GetGenericArguments()[0], true);
            return t.IsSerializable && !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System");
        }

        static object New(Type t) => t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
            ? Activator.CreateInstance(t, true) : FormatterServices.GetUninitializedObject(t);

        /// <summary>What the serializer puts where a field holds null: Unity never leaves these null.</summary>
        static object Default(Type t, int depth)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (t.IsValueType || typeof(Object).IsAssignableFrom(t) || depth >= MaxDepth) return null;
            var o = New(t);
            FillDefaults(o, depth + 1);
            return o;
        }

        internal static void FillDefaults(object o, int depth = 0)
        {
            foreach (var f in Fields(o.GetType()))
                if (!f.FieldType.IsValueType && f.GetValue(o) == null) f.SetValue(o, Default(f.FieldType, depth));
        }

        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in Fields(from.GetType())) f.SetValue(to, Transfer(f.GetValue(from), f.FieldType, map, depth));
        }

        static object Transfer(object v, Type t, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return Default(t, depth);
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (v is UnityEventBase e) return e.CloneFor(map);
            if (t.IsValueType || v is string) return v;
            if (v is Array a)
            {
                var r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(Transfer(a.GetValue(i), t.GetElementType(), map, depth), i);
                return r;
            }
            if (v is IList list)
            {
                var r = (IList)Activator.CreateInstance(t);
                foreach (var x in list) r.Add(Transfer(x, t.GetGenericArguments()[0], map, depth));
                return r;
            }
            if (depth >= MaxDepth) return null;
            var copy = New(t);
            CopyFields(v, copy, map, depth + 1);
            return copy;
        }
    }

    /// <summary>Instantiate: copies a hierarchy as the engine does, remapping references into it.</summary>
    static class Cloner
    {
        internal static Object Clone(Object original, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                Serialization.CopyFields(so, copy, map, 0);
                copy.name = so.name + "(Clone)";
                Engine.objects.Add(copy);
                Engine.Send(copy, "Awake");
                Engine.Send(copy, "OnEnable");
                return copy;
            }
            var source = original as GameObject ?? ((Component)original).gameObject;
            var root = Build(source, map);
            root.m_IsActive = false;
            foreach (var pair in map)
                if (pair.Key is Component) Serialization.CopyFields(pair.Key, pair.Value, map, 0);
            root.name = source.name + "(Clone)";
            root.transform.SetParent(parent, false);
            root.SetActive(source.activeSelf);
            return map[original];
        }

        static GameObject Build(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            go.m_IsActive = false;
            map[source] = go;
            foreach (var c in source.components.Skip(1)) map[c] = Engine.Create(c.GetType(), go);
            map[source.transform] = go.transform;
            foreach (var child in source.transform.children)
            {
                var copy = Build(child.gameObject, map);
                copy.transform._parent = go.transform;
                go.transform.children.Add(copy.transform);
            }
            go.m_IsActive = source.activeSelf;
            return go;
        }
    }
}
