// Part of the plain stand-in for the Unity engine (not Unity's code).
using System;
using System.Collections.Generic;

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

        /// <summary>
        /// A destroyed object still gives and takes its name in this stub, while Unity throws
        /// MissingReferenceException there.
        /// </summary>
        public string name { get => GetName(); set => SetName(value); }

        internal virtual string GetName() => _name ?? string.Empty;

        internal virtual void SetName(string value)
        {
            _name = value;
        }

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

        // A copy as Unity makes it: a GameObject (or a component's GameObject) with its children and components at
        // the root of the active scene, named "<name>(Clone)", at the original's world position and rotation; the
        // components' serialized fields are copied, with references into the copied hierarchy turned to the copies.
        // Other objects are copied field by field.
        public static T Instantiate<T>(T original) where T : Object
        {
            if (IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            return (T)Instantiation.Clone(original);
        }

        internal Object CopyRaw()
        {
            var copy = (Object)MemberwiseClone();
            copy._instanceId = ++_nextInstanceId;
            return copy;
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
    }
}
