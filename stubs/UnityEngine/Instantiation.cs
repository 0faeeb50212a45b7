// Part of the plain stand-in for the Unity engine (not Unity's code).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    // Object.Instantiate's copying. A field is copied as Unity's serializer would: public or [SerializeField], not
    // static, readonly or [NonSerialized], of a serializable type (primitives, enums, strings, structs, engine objects,
    // arrays and lists of these, [Serializable] classes, copied deeply); the stand-in's own components copy all their
    // fields of such types but their events (only listeners added from code, which Unity does not copy either).
    internal static class Instantiation
    {
        private const int MaxDepth = 10;
        private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Object Clone(Object original)
        {
            if (original is GameObject go)
            {
                return CloneHierarchy(go, new Dictionary<Object, Object>());
            }
            if (original is Component c)
            {
                var map = new Dictionary<Object, Object>();
                CloneHierarchy(c.gameObject, map).CopiedForOneKind = true;
                return map[c];
            }
            Object copy = original.CopyRaw();
            copy.name = original.name + "(Clone)";
            return copy;
        }

        private static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject root = CopyObjects(source, null, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component from && !(from is Transform))
                {
                    CopyComponent(from, (Component)pair.Value, map);
                }
            }
            // A copy of a blank prefab is a blank object of its own: it fills what the prefab left empty at its depth.
            foreach (Object copy in new List<Object>(map.Values))
            {
                if (copy is Component component && !(component is Transform) && component.gameObject.IsPlaceholder)
                {
                    Placeholders.Fill(component, 0);
                }
            }
            root.name = source.name + "(Clone)";
            root.transform.localPosition = source.transform.position;
            root.transform.localRotation = source.transform.rotation;
            root.IsAsset = false;
            SceneManagement.SceneManager.AddRoot(root, null);
            root.RefreshActivation();
            return root;
        }

        private static GameObject CopyObjects(GameObject source, GameObject parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, true, null)
            {
                IsPlaceholder = source.IsPlaceholder,
                PlaceholderDepth = source.PlaceholderDepth,
                tag = source.tag,
                layer = source.layer
            };
            go.SetActiveRaw(source.activeSelf);
            if (source.transform is RectTransform)
            {
                go.AddComponent(typeof(RectTransform));
            }
            if (parent != null)
            {
                go.IsAsset = false;
                go.transform.Attach(parent.transform);
            }
            go.transform.SetLocalRaw(source.transform);
            if (source.transform is RectTransform rt)
            {
                CopyFields(typeof(RectTransform), rt, go.transform, map, true, 0);
            }
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (Component c in source.Components.ToArray())
            {
                if (c is Transform || c.IsDestroyed)
                {
                    continue;
                }
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                if (c is Behaviour b)
                {
                    ((Behaviour)copy).EnabledFlag = b.EnabledFlag;
                }
                go.AttachComponent(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.Children.ToArray())
            {
                CopyObjects(child.gameObject, go, map);
            }
            return go;
        }

        private static void CopyComponent(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                CopyFields(t, from, to, map, t.Assembly == typeof(Object).Assembly, 0);
            }
        }

        private static void CopyFields(Type type, object from, object to, Dictionary<Object, Object> map, bool allFields, int depth)
        {
            foreach (FieldInfo f in type.GetFields(Fields))
            {
                if (f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(UnityEventBase).IsAssignableFrom(f.FieldType)
                    || !IsSerializable(f.FieldType))
                {
                    continue;
                }
                if (!allFields && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))))
                {
                    continue;
                }
                f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
            }
        }

        private static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializable(t.GetGenericArguments()[0]);
            }
            // Any struct is accepted here, marked [Serializable] or not, while Unity's serializer
            // takes a custom struct only when it is marked.
            if (t.IsValueType)
            {
                return true;
            }
            return t.IsClass && !t.IsAbstract && !t.IsGenericType && t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t);
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                // A null field stays null in the copy, while Unity's serializer gives an empty
                // array or list, or a new instance of a [Serializable] class, for such a field.
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out Object copy) ? copy : o;
                case string _:
                    return value;
                case Array array:
                {
                    Array result = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                    {
                        result.SetValue(CopyValue(array.GetValue(i), map, depth), i);
                    }
                    return result;
                }
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                {
                    var result = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list)
                    {
                        result.Add(CopyValue(item, map, depth));
                    }
                    return result;
                }
            }
            // The copy takes the value's runtime type, so a subclass instance stays a subclass;
            // Unity copies a plain [Serializable] field as its declared type. A struct is returned
            // whole, so any engine object inside it still refers to the original rather than to
            // its copy in map.
            Type t = value.GetType();
            if (t.IsValueType)
            {
                return value;
            }
            if (depth >= MaxDepth)
            {
                return null;
            }
            object instance;
            try
            {
                instance = Activator.CreateInstance(t, true);
            }
            catch (MissingMethodException)
            {
                instance = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
            }
            for (Type b = t; b != null && b != typeof(object); b = b.BaseType)
            {
                CopyFields(b, value, instance, map, b.Assembly == typeof(Object).Assembly, depth + 1);
            }
            return instance;
        }
    }
}
