using System;
using UnityEngine;

namespace PrineFen.Foundation.Unity
{
    /// <summary>
    /// Extension helpers for strings, game objects, components and rect transforms.
    /// </summary>
    public static class UnityExtensions
    {
        // Localized text of the given text id.
        public static string Localized(this string textId)
        {
            // With no localization service registered, the id itself is returned, so callers
            // always get a non-null string for a non-null id.
            var localization = UnityUtility.ResolveService<ILocalizationManager>();
            return localization != null ? localization.GetText(textId) : textId;
        }

        /// <summary>
        /// Creates a named object with the given components under the parent.
        /// </summary>
        public static GameObject CreateChild(this GameObject parent, string name, params Type[] components)
        {
            var child = new GameObject(name, components);
            // Passing false keeps the new object's local position, rotation and scale, so it sits
            // at the parent's origin rather than keeping world values.
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        // The first T on the component's object or its parents; inactive objects only when asked; when required, none is an error.
        public static T GetComponentInParent<T>(this Component component, bool includeInactive, bool required) where T : class
        {
            T result = component.GetComponentInParent<T>(includeInactive);
            if (result != null)
            {
                return result;
            }
            if (required)
            {
                // The message names both the missing type and the object the search started from.
                throw new InvalidOperationException(typeof(T).Name + " not found in the parents of " + component.name);
            }
            return null;
        }

        // Puts the object and all its children on the given layer.
        public static void SetLayer(this GameObject gameObject, int layer)
        {
            gameObject.layer = layer;
            Transform transform = gameObject.transform;
            for (int n = 0; n < transform.childCount; n++)
            {
                // Recurses through the whole hierarchy; every descendant gets the layer, not only
                // the direct children.
                transform.GetChild(n).gameObject.SetLayer(layer);
            }
        }

        // The rect's centre and size as parts of the screen (0..1): from its corners, through the canvas's camera
        // if it has one, else the corners are screen points already.
        public static void GetVieportCoordinates(this RectTransform rect, out Vector2 center, out Vector2 size)
        {
            var corners = new Vector3[4];
            // Corner 0 is bottom-left and corner 2 is top-right, so these two span the rect.
            rect.GetWorldCorners(corners);
            Vector2 min = corners[0];
            Vector2 max = corners[2];
            Canvas canvas = rect.GetComponentInParent<Canvas>();
            if (canvas != null && canvas.worldCamera != null)
            {
                min = canvas.worldCamera.WorldToViewportPoint(corners[0]);
                max = canvas.worldCamera.WorldToViewportPoint(corners[2]);
            }
            else
            {
                // Example: a 1920x1080 screen and corners (480,270) and (1440,810) give min
                // (0.25,0.25), max (0.75,0.75), centre (0.5,0.5) and size (0.5,0.5).
                min = new Vector2(min.x / Screen.width, min.y / Screen.height);
                max = new Vector2(max.x / Screen.width, max.y / Screen.height);
            }
            center = new Vector2((min.x + max.x) * 0.5f, (min.y + max.y) * 0.5f);
            size = new Vector2(max.x - min.x, max.y - min.y);
        }

        /// <summary>
        /// Destroys every child object but keeps the parent.
        /// </summary>
        public static void DestroyChildren(this GameObject parent)
        {
            Transform transform = parent.transform;
            for (int n = transform.childCount - 1; n >= 0; n--)
            {
                // Destroy takes effect at the end of the frame, so the children stay counted until
                // then; going backwards keeps the indices valid either way.
                UnityEngine.Object.Destroy(transform.GetChild(n).gameObject);
            }
        }
    }

    // Shows a serialized field read-only in the inspector.
    public class ReadOnlyFieldAttribute : PropertyAttribute
    {
        public ReadOnlyFieldAttribute()
        {
        }

        /// <summary>
        /// Label stays null when the parameterless constructor is used.
        /// </summary>
        public ReadOnlyFieldAttribute(string label)
        {
            Label = label;
        }

        public string Label { get; private set; }
    }
}
