// Part of the plain stand-in for the Unity engine (not Unity's code).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextInstanceId;
        private int _instanceId;
        private string _name;
        internal bool IsDestroyed;

        public Object()
        {
            _instanceId = ++_nextInstanceId;
        }

        public string name { get => GetName(); set => SetName(value); }

        internal virtual string GetName() => _name ?? string.Empty;

        internal virtual void SetName(string value)
        {
            _name = value;
        }

        public int GetInstanceID() => _instanceId;

        public override string ToString() => name + " (" + GetType().FullName + ")";

        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);

        public override int GetHashCode() => _instanceId;

        private static bool IsNull(Object o) => (object)o == null || o.IsDestroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a);
            bool bNull = IsNull(b);
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o) => !IsNull(o);

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (!IsNull(obj))
            {
                Engine.PendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + Math.Max(0f, t)));
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            Engine.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (IsNull(go))
            {
                return;
            }
            if ((object)go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects: " + go.name);
                return;
            }
            SceneManagement.SceneManager.MoveRoot(go, SceneManagement.SceneManager.DontDestroyScene);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Clone(original, null, false);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Clone(original, parent, false);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Clone(original, parent, worldPositionStays);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T clone = (T)Clone(original, null, false);
            Transform t = (clone as GameObject)?.transform ?? (clone as Component)?.transform;
            if (t != null)
            {
                t.position = position;
                t.rotation = rotation;
            }
            return clone;
        }

        public static Object Instantiate(Object original) => Clone(original, null, false);

        public static Object Instantiate(Object original, Transform parent) => Clone(original, parent, false);

        private static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            if (IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = (Object)original.MemberwiseClone();
                copy._instanceId = ++_nextInstanceId;
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject clone = CloneTree(source, map);
            clone.name = source.name + "(Clone)";
            foreach (var pair in map)
            {
                if (pair.Key is Component c && !(c is Transform && !(c is RectTransform)))
                {
                    CopyFields(c, (Component)pair.Value, map);
                }
            }
            clone.IsAsset = false;
            if ((object)parent != null)
            {
                clone.transform.Attach(parent);
                if (worldPositionStays)
                {
                    clone.transform.position = source.transform.position;
                    clone.transform.rotation = source.transform.rotation;
                }
            }
            else
            {
                SceneManagement.SceneManager.AddRoot(clone, null);
            }
            clone.RefreshActivation();
            return original is Component ? map[original] : clone;
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, true, null);
            go.IsPlaceholder = source.IsPlaceholder;
            go.PlaceholderDepth = source.PlaceholderDepth;
            go.layer = source.layer;
            go.tag = source.tag;
            go.SetActiveSelfRaw(source.activeSelf);
            if (source.transform is RectTransform)
            {
                go.AddComponent(typeof(RectTransform));
            }
            Transform st = source.transform;
            go.transform.SetLocalRaw(st.localPosition, st.localRotation, st.localScale);
            map[source] = go;
            map[st] = go.transform;
            foreach (Component c in source.Components)
            {
                if (c is Transform || c.IsDestroyed)
                {
                    continue;
                }
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.AttachComponent(copy);
                map[c] = copy;
            }
            foreach (Transform child in st.Children)
            {
                GameObject childClone = CloneTree(child.gameObject, map);
                childClone.IsAsset = false;
                childClone.transform.Attach(go.transform);
            }
            return go;
        }

        private static void CopyFields(Component source, Component target, Dictionary<Object, Object> map)
        {
            if (source is Behaviour sb)
            {
                ((Behaviour)target).EnabledFlag = sb.EnabledFlag;
            }
            for (Type t = source.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Transform) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    object value = f.GetValue(source);
                    if (value is Object o && map.TryGetValue(o, out Object mapped))
                    {
                        value = mapped;
                    }
                    f.SetValue(target, value);
                }
            }
        }
    }
}
