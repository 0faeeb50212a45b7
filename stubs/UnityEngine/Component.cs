// Part of the plain stand-in for the Unity engine (not Unity's code).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject Owner;
        internal bool Dying;

        public GameObject gameObject => Owner;

        public Transform transform => Owner?.transform;

        internal override string GetName() => (object)Owner != null ? Owner.name : base.GetName();

        internal override void SetName(string value)
        {
            if ((object)Owner != null)
            {
                Owner.name = value;
            }
            else
            {
                base.SetName(value);
            }
        }

        public T GetComponent<T>() => Owner.GetComponent<T>();

        public T GetComponentInParent<T>(bool includeInactive = false) => Owner.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool EnabledFlag = true;
        internal bool Awoken;
        internal bool EnabledState;
        internal bool Started;

        public bool enabled
        {
            get { return EnabledFlag; }
            set
            {
                if (EnabledFlag != value)
                {
                    EnabledFlag = value;
                    RefreshEnabledState();
                }
            }
        }

        public bool isActiveAndEnabled => EnabledFlag && !Dying && !IsDestroyed && Owner.activeInHierarchy;

        internal void RefreshEnabledState()
        {
            bool want = Awoken && isActiveAndEnabled;
            if (want == EnabledState)
            {
                return;
            }
            EnabledState = want;
            if (want)
            {
                Engine.Send(this, "OnEnable");
                if (!Started)
                {
                    Engine.PendingStarts.Add(this);
                }
            }
            else
            {
                Engine.Send(this, "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> Coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                Debug.LogError("StartCoroutine: routine is null");
                return null;
            }
            if (IsDestroyed || !Owner.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            c.Step();
            return c;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.Owner == this)
            {
                routine.Stop(true);
            }
        }

        public void StopAllCoroutines()
        {
            Coroutine[] all = Coroutines.ToArray();
            foreach (Coroutine c in all)
            {
                c.Stop(false);
            }
            foreach (Coroutine c in all)
            {
                c.NotifyWaiters();
            }
        }
    }

    public class Transform : Component
    {
        private Transform _parent;
        internal List<Transform> Children = new List<Transform>();
        private Vector3 _localPosition;
        private Quaternion _localRotation = Quaternion.identity;

        internal Transform()
        {
        }

        public Vector3 localPosition { get => _localPosition; set => _localPosition = value; }

        public Quaternion localRotation { get => _localRotation; set => _localRotation = value; }

        public Vector3 position { get => (object)_parent == null ? _localPosition : _parent.TransformPoint(_localPosition); set => _localPosition = (object)_parent == null ? value : _parent.InverseTransformPoint(value); }

        public Quaternion rotation { get => (object)_parent == null ? _localRotation : _parent.rotation * _localRotation; set => _localRotation = (object)_parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 v = _localPosition + _localRotation * point;
            return (object)_parent == null ? v : _parent.TransformPoint(v);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 v = (object)_parent == null ? point : _parent.InverseTransformPoint(point);
            return Quaternion.Inverse(_localRotation) * (v - _localPosition);
        }

        public Transform parent => _parent;

        public Transform root => (object)_parent == null ? this : _parent.root;

        public int childCount => Children.Count;

        public Transform GetChild(int index) => Children[index];

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, _parent) || IsDestroyed)
            {
                return;
            }
            if ((object)parent != null && (parent == this || parent.IsChildOf(this)))
            {
                Debug.LogError("SetParent: the new parent is a child of " + name);
                return;
            }
            GameObject go = Owner;
            bool wasActive = go.activeInHierarchy;
            Vector3 p = position;
            Quaternion r = rotation;
            SceneManagement.SceneData scene = root.Owner.OwnerScene;
            Detach();
            if ((object)parent != null)
            {
                Attach(parent);
            }
            else
            {
                SceneManagement.SceneManager.AddRoot(go, scene);
            }
            if (worldPositionStays)
            {
                position = p;
                rotation = r;
            }
            if (go.activeInHierarchy != wasActive)
            {
                go.RefreshActivation();
            }
        }

        internal void Detach()
        {
            if ((object)_parent != null)
            {
                _parent.Children.Remove(this);
                _parent = null;
            }
            else
            {
                Owner.OwnerScene?.Roots.Remove(Owner);
                Owner.OwnerScene = null;
            }
        }

        internal void Attach(Transform parent)
        {
            _parent = parent;
            parent.Children.Add(this);
        }

        internal void SetLocalRaw(Vector3 p, Quaternion r)
        {
            _localPosition = p;
            _localRotation = r;
        }

        internal void ReplaceFrom(Transform old)
        {
            _parent = old._parent;
            if ((object)_parent != null)
            {
                _parent.Children[_parent.Children.IndexOf(old)] = this;
            }
            Children = old.Children;
            foreach (Transform c in Children)
            {
                c._parent = this;
            }
            old.Children = new List<Transform>();
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; (object)t != null; t = t._parent)
            {
                if (ReferenceEquals(t, parent))
                {
                    return true;
                }
            }
            return false;
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
    }
}
