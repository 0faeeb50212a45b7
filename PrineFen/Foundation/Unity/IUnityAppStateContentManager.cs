/*
 * Describes a manager for an app state's content. It holds a root GameObject plus the scenes and
 * GameObjects added to it, has an Enabled switch, and gets component lookups from
 * IUnityComponentContainer.
 */
using UnityEngine;

namespace PrineFen.Foundation.Unity
{
    public interface IUnityAppStateContentManager : IUnityComponentContainer
    {
        bool Enabled { get; set; }
        GameObject Root { get; }
        GameObject[] Content { get; }
        IUnityScene[] Scenes { get; }

        // Content

        void Add(IUnityScene scene);
        void Add(GameObject go);
        bool Remove(IUnityScene scene);
        bool Remove(GameObject go);
        bool RemoveAll();
        bool Contains(IUnityScene scene);
    }
}
