/*
 * Base for game resources that adds lookups of children by name and a helper that disposes
 * resources found under pivot transforms. Each lookup scans only direct children in order,
 * lowercases each name and tests for a substring, so keys must be written in lowercase to match.
 */
namespace Garrolor.Game
{
    using System.Collections.Generic;

    using PrineFen.Foundation.Unity;

    using UnityEngine;

    public class GameResourceBehaviour : UnityResourceBehaviour
    {
        /// <summary>
        /// Returns the children whose name contains key and, when key2 is not empty, also contains
        /// key2. Returns an empty array when nothing matches.
        /// </summary>
        protected Transform[] FindTransformsByName(string key, string key2 = null)
        {
            var result = new List<Transform>();

            for (int i = 0; i < transform.childCount; i++)
            {
                var child = transform.GetChild(i);

                if (child.name.ToLower().Contains(key))
                {
                    if (string.IsNullOrEmpty(key2) || child.name.ToLower().Contains(key2))
                    {
                        result.Add(child);
                    }
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Returns the first matching child or null. For example, key "pivot" matches
        /// "Building_Pivot", and also any earlier child that has "pivot" in its name.
        /// </summary>
        protected Transform FindTransformByName(string key)
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                var child = transform.GetChild(i);

                if (child.name.ToLower().Contains(key))
                {
                    return child;
                }
            }

            return null;
        }

        protected GameObject FindGameObjectByName(string key)
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                var child = transform.GetChild(i);

                if (child.name.ToLower().Contains(key))
                {
                    return child.gameObject;
                }
            }

            return null;
        }

        /// <summary>
        /// Disposes at most one resource per pivot: the first UnityResourceBehaviour found on the
        /// pivot or below it, inactive ones included.
        /// </summary>
        protected static void ReleasePivotResources(Transform[] pivots)
        {
            foreach (var pivot in pivots)
            {
                var resource = pivot.GetComponentInChildren<UnityResourceBehaviour>(true);

                if (resource != null)
                {
                    resource.Dispose();
                }
            }
        }
    }
}
