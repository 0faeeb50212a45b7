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
