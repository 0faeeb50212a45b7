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

        public T GetComponentInChildren<T>(bool includeInactive = false) => Owner.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponents<T>() => Owner.FindComponents<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Owner.GetComponentsInChildren<T>(includeInactive);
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
            // In this stub a null routine is only logged as an error and gives null. Unity throws
            // a NullReferenceException.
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

    // Local position, rotation and scale; world values through the parents (scale applies before rotation).
    public class Transform : Component, IEnumerable
    {
        private Transform _parent;
        internal List<Transform> Children = new List<Transform>();
        private Vector3 _localPosition;
        private Quaternion _localRotation = Quaternion.identity;
        private Vector3 _localScale = Vector3.one;

        internal Transform()
        {
        }

        public Vector3 localPosition { get => _localPosition; set => _localPosition = value; }

        public Quaternion localRotation { get => _localRotation; set => _localRotation = value; }

        public Vector3 localScale { get => _localScale; set => _localScale = value; }

        public Vector3 localEulerAngles { get => _localRotation.eulerAngles; set => _localRotation = Quaternion.Euler(value); }

        public Vector3 eulerAngles => rotation.eulerAngles;

        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 position { get => (object)_parent == null ? _localPosition : _parent.TransformPoint(_localPosition); set => _localPosition = (object)_parent == null ? value : _parent.InverseTransformPoint(value); }

        public Quaternion rotation { get => (object)_parent == null ? _localRotation : _parent.rotation * _localRotation; set => _localRotation = (object)_parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }

        // The product of the scales up the hierarchy (exact without rotated non-uniform scales).
        internal Vector3 LossyScale => (object)_parent == null ? _localScale : Vector3.Scale(_parent.LossyScale, _localScale);

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 v = _localPosition + _localRotation * Vector3.Scale(_localScale, point);
            return (object)_parent == null ? v : _parent.TransformPoint(v);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 v = (object)_parent == null ? point : _parent.InverseTransformPoint(point);
            return Vector3.Scale(Inverse(_localScale), Quaternion.Inverse(_localRotation) * (v - _localPosition));
        }

        // A zero scale component maps to zero.
        private static Vector3 Inverse(Vector3 s) => new Vector3(s.x == 0f ? 0f : 1f / s.x, s.y == 0f ? 0f : 1f / s.y, s.z == 0f ? 0f : 1f / s.z);

        // Turns the forward axis to the point and the up axis as near to worldUp as it can.
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 forward = worldPosition - position;
            if (forward.sqrMagnitude > 0f)
            {
                rotation = Quaternion.LookRotation(forward, worldUp);
            }
        }

        // Turns position and rotation by angle degrees about the world axis through point.
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        // Setting it keeps the world position, rotation and scale, as SetParent(value) does.
        public Transform parent { get => _parent; set => SetParent(value); }

        public Transform root => (object)_parent == null ? this : _parent.root;

        public int childCount => Children.Count;

        /// <summary>
        /// An index out of range throws the list's ArgumentOutOfRangeException in this stub. Unity
        /// throws a UnityException ("Transform child out of bounds").
        /// </summary>
        public Transform GetChild(int index) => Children[index];

        public void SetAsFirstSibling()
        {
            SetSiblingIndex(0);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        // Moves this transform among its parent's children (a root among its scene's roots); the index is clamped.
        public void SetSiblingIndex(int index)
        {
            if ((object)_parent != null)
            {
                MoveInList(_parent.Children, this, index);
            }
            else if (Owner.OwnerScene != null)
            {
                MoveInList(Owner.OwnerScene.Roots, Owner, index);
            }
        }

        private static void MoveInList<T>(List<T> list, T item, int index)
        {
            list.Remove(item);
            list.Insert(Mathf.Clamp(index, 0, list.Count), item);
        }

        // The children in order (foreach (Transform child in transform)).
        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < Children.Count; i++)
            {
                yield return Children[i];
            }
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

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
            Vector3 s = LossyScale;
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
                _localScale = (object)_parent == null ? s : Vector3.Scale(Inverse(_parent.LossyScale), s);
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

        internal void SetLocalRaw(Transform from)
        {
            _localPosition = from._localPosition;
            _localRotation = from._localRotation;
            _localScale = from._localScale;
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

    // The rectangle's size is sizeDelta plus the anchors' share of the parent's rectangle; anchoredPosition is the
    // pivot's local position from the anchors' reference point (Unity's layout rules, without any layout components).
    public sealed class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal,
            Vertical
        }

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        private Rect ParentRect => parent is RectTransform p ? p.rect : default(Rect);

        public Rect rect
        {
            get
            {
                Rect p = ParentRect;
                float w = p.width * (anchorMax.x - anchorMin.x) + sizeDelta.x;
                float h = p.height * (anchorMax.y - anchorMin.y) + sizeDelta.y;
                return new Rect(-pivot.x * w, -pivot.y * h, w, h);
            }
        }

        private Vector2 AnchorReference
        {
            get
            {
                Rect p = ParentRect;
                float ax = anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x;
                float ay = anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y;
                return new Vector2(p.x + p.width * ax, p.y + p.height * ay);
            }
        }

        public Vector2 anchoredPosition
        {
            get { return (Vector2)localPosition - AnchorReference; }
            set
            {
                Vector2 p = AnchorReference + value;
                localPosition = new Vector3(p.x, p.y, localPosition.z);
            }
        }

        // Sets the rectangle's width or height (the anchors stay).
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Rect p = ParentRect;
            Vector2 d = sizeDelta;
            if (axis == Axis.Horizontal)
            {
                d.x = size - p.width * (anchorMax.x - anchorMin.x);
            }
            else
            {
                d.y = size - p.height * (anchorMax.y - anchorMin.y);
            }
            sizeDelta = d;
        }

        // The rectangle's corners in world space: bottom left, top left, top right, bottom right.
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4)
            {
                Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements.");
                return;
            }
            Rect r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.x, r.y, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.x, r.y + r.height, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.x + r.width, r.y + r.height, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.x + r.width, r.y, 0f));
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - new Vector2(sizeDelta.x * pivot.x, sizeDelta.y * pivot.y); }
            set
            {
                Vector2 d = value - offsetMin;
                sizeDelta = sizeDelta - d;
                anchoredPosition = anchoredPosition + new Vector2(d.x * (1f - pivot.x), d.y * (1f - pivot.y));
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + new Vector2(sizeDelta.x * (1f - pivot.x), sizeDelta.y * (1f - pivot.y)); }
            set
            {
                Vector2 d = value - offsetMax;
                sizeDelta = sizeDelta + d;
                anchoredPosition = anchoredPosition + new Vector2(d.x * pivot.x, d.y * pivot.y);
            }
        }
    }
}
