using System;
using UnityEngine;

namespace PrineFen.Foundation.Unity
{
    public static class UnityExtensions
    {
        // Localized text of the given text id.
        public static string Localized(this string textId)
        {
            var localization = UnityUtility.ResolveService<ILocalizationManager>();
            return localization != null ? localization.GetText(textId) : textId;
        }

        public static GameObject CreateChild(this GameObject parent, string name, params Type[] components)
        {
            var child = new GameObject(name, components);
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        // The first T on the component's object or its parents; inactive objects only when asked; when required, none is an error.
        public static T GetComponentInParent<T>(this Component component, bool includeInactive, bool required) where T : class
        {
            for (Transform t = component.transform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    T result = t.GetComponent<T>();
                    if (result != null)
                    {
                        return result;
                    }
                }
            }
            if (required)
            {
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
                transform.GetChild(n).gameObject.SetLayer(layer);
            }
        }

        public static void DestroyChildren(this GameObject parent)
        {
            Transform transform = parent.transform;
            for (int n = transform.childCount - 1; n >= 0; n--)
            {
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

        public ReadOnlyFieldAttribute(string label)
        {
            Label = label;
        }

        public string Label { get; private set; }
    }
}
