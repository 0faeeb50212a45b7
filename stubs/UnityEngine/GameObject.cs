// Part of the plain stand-in for the Unity engine (not Unity's code).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        internal SceneData OwnerScene;
        internal bool IsPlaceholder;
        internal int PlaceholderDepth;
        internal bool IsAsset;
        internal bool CopiedForOneKind;
        internal bool BeingDestroyed;
        private bool _activeSelf = true;
        private Transform _transform;

        public GameObject(string name, params Type[] components) : this(name, false, components)
        {
        }

        internal GameObject(string name, bool asset, Type[] components)
        {
            this.name = name;
            IsAsset = asset;
            _transform = new Transform();
            _transform.Owner = this;
            Components.Add(_transform);
            if (!asset)
            {
                SceneManager.AddRoot(this, null);
            }
            if (components != null)
            {
                foreach (Type t in components)
                {
                    AddComponent(t);
                }
            }
        }

        public Transform transform => _transform;

        public GameObject gameObject => this;

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (!_activeSelf || IsAsset || BeingDestroyed || IsDestroyed)
                {
                    return false;
                }
                Transform p = _transform.parent;
                return (object)p == null || p.gameObject.activeInHierarchy;
            }
        }

        internal bool ActiveIgnoringAsset
        {
            get
            {
                Transform p = _transform.parent;
                return _activeSelf && ((object)p == null || p.gameObject.ActiveIgnoringAsset);
            }
        }

        public string tag { get; set; } = "Untagged";

        // See LayerMask for the layer names.
        public int layer { get; set; }

        public void SetActive(bool value)
        {
            if (IsDestroyed || _activeSelf == value)
            {
                return;
            }
            _activeSelf = value;
            RefreshActivation();
        }

        // Sets activeSelf without activating anything (for a copy being made).
        internal void SetActiveRaw(bool value)
        {
            _activeSelf = value;
        }

        internal void RefreshActivation()
        {
            foreach (Component c in Components.ToArray())
            {
                if (c is Behaviour b && !b.IsDestroyed)
                {
                    if (!b.Awoken && activeInHierarchy)
                    {
                        b.Awoken = true;
                        Engine.Send(b, "Awake");
                    }
                    b.RefreshEnabledState();
                }
                if (c is MonoBehaviour mb && !activeInHierarchy)
                {
                    mb.StopAllCoroutines();
                }
            }
            foreach (Transform child in _transform.Children.ToArray())
            {
                child.gameObject.RefreshActivation();
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.ContainsGenericParameters)
            {
                Debug.LogError("AddComponent: invalid component type " + type);
                return null;
            }
            if (IsDestroyed)
            {
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(_transform is RectTransform))
                {
                    SwapTransform(new RectTransform());
                }
                return type.IsInstanceOfType(_transform) ? _transform : null;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type required in req.Required)
                {
                    if (FindComponent(required) == null)
                    {
                        AddComponent(required);
                    }
                }
            }
            Component c;
            try
            {
                c = (Component)Activator.CreateInstance(type, true);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
            AttachComponent(c);
            if (IsPlaceholder)
            {
                Placeholders.Fill(c, PlaceholderDepth);
            }
            if (c is Behaviour b && activeInHierarchy && !b.IsDestroyed)
            {
                b.Awoken = true;
                Engine.Send(b, "Awake");
                b.RefreshEnabledState();
            }
            return c;
        }

        internal void AttachComponent(Component c)
        {
            c.Owner = this;
            Components.Add(c);
            if (c is Behaviour b)
            {
                Engine.Behaviours.Add(b);
                if (!IsPlaceholder)
                {
                    Engine.LiveBehaviours.Add(b);
                }
            }
        }

        private void SwapTransform(Transform replacement)
        {
            Transform old = _transform;
            replacement.Owner = this;
            replacement.SetLocalRaw(old);
            replacement.ReplaceFrom(old);
            Components[Components.IndexOf(old)] = replacement;
            _transform = replacement;
            old.IsDestroyed = true;
        }

        internal Component FindComponent(Type type)
        {
            foreach (Component c in Components)
            {
                if (!c.IsDestroyed && type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        internal T[] FindComponents<T>()
        {
            var result = new List<T>();
            foreach (Component c in Components)
            {
                if (!c.IsDestroyed && c is T t)
                {
                    result.Add(t);
                }
            }
            return result.ToArray();
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        /// <summary>
        /// Unity's GetComponent never adds a component and gives null when none matches; here a
        /// placeholder object can instead add a blank component of the asked type and return it.
        /// </summary>
        public Component GetComponent(Type type)
        {
            Component c = FindComponent(type);
            // a prefab's copy made for one component kind holds that kind and the engine's parts: no other game component, as in Unity
            if (c == null && CopiedForOneKind && type.Assembly != typeof(Object).Assembly)
            {
                return null;
            }
            Type blank = c == null && IsPlaceholder ? Placeholders.BlankType(type) : null;
            bool sceneRoot = OwnerScene != null && (object)_transform.parent == null;
            // a scene's blank root: the scene's view is the implementing component named after the scene
            if (c == null && IsPlaceholder && blank == null && sceneRoot)
            {
                blank = Placeholders.BlankType(type, name);
            }
            // a scene's blank root: a scene's view (GameUiBehaviour, named after its scene) that a loaded scene of another name holds is given once
            if (blank != null && sceneRoot && blank.Name.EndsWith("Behaviour", StringComparison.Ordinal)
                && Placeholders.SceneView(blank.Name.Substring(0, blank.Name.Length - "Behaviour".Length)) == blank && SceneManager.HeldElsewhere(blank, OwnerScene))
            {
                blank = null;
            }
            if (blank != null)
            {
                c = AddComponent(blank);
                // a scene's view was there from the scene's load: it has started by the time its state asks for it
                if (sceneRoot && c is Behaviour view)
                {
                    Engine.Start(view);
                }
            }
            return c;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);

        /// <summary>
        /// Unity gives null when nothing in the hierarchy matches; this stub can instead add a
        /// blank component to a placeholder object and return it.
        /// </summary>
        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            var result = new List<Component>();
            Collect(type, includeInactive, result);
            if (result.Count > 0)
            {
                return result[0];
            }
            // none: the first placeholder of the hierarchy stands for the object that has it
            Type blank = Placeholders.BlankType(type);
            GameObject placeholder = blank != null ? FindPlaceholder(includeInactive) : null;
            return placeholder != null ? placeholder.AddComponent(blank) : null;
        }

        private GameObject FindPlaceholder(bool includeInactive)
        {
            if (!includeInactive && !ActiveIgnoringAsset)
            {
                return null;
            }
            if (IsPlaceholder)
            {
                return this;
            }
            foreach (Transform child in _transform.Children)
            {
                GameObject placeholder = child.gameObject.FindPlaceholder(includeInactive);
                if (placeholder != null)
                {
                    return placeholder;
                }
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            Collect(typeof(T), includeInactive, result);
            return result.ToArray();
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            var result = new List<Component>();
            Collect(type, includeInactive, result);
            return result.ToArray();
        }

        /// <summary>
        /// Unity gives null (default) when no object up the chain has a match; here a miss can add
        /// and return a blank component, so the result may be a component Unity would never create.
        /// </summary>
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = _transform; (object)t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.ActiveIgnoringAsset)
                {
                    Component c = t.gameObject.FindComponent(typeof(T));
                    if (c != null)
                    {
                        return (T)(object)c;
                    }
                }
            }
            // none: the outermost placeholder above stands for the object that has it
            GameObject placeholder = null;
            for (Transform t = _transform; (object)t != null && t.gameObject.IsPlaceholder; t = t.parent)
            {
                placeholder = t.gameObject;
            }
            Type blank = Placeholders.BlankType(typeof(T));
            return placeholder != null && blank != null ? (T)(object)placeholder.AddComponent(blank) : default(T);
        }

        private void Collect<T>(Type type, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !ActiveIgnoringAsset)
            {
                return;
            }
            foreach (Component c in Components)
            {
                if (!c.IsDestroyed && type.IsInstanceOfType(c))
                {
                    result.Add((T)(object)c);
                }
            }
            foreach (Transform child in _transform.Children)
            {
                child.gameObject.Collect(type, includeInactive, result);
            }
        }
    }
}
