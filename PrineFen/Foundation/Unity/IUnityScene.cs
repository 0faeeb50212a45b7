/*
 * Describes a scene with its owner, path, build index, load and active status and root content,
 * and calls to make it active or unload it.
 */
using UnityEngine;

namespace PrineFen.Foundation.Unity
{
    public interface IUnityScene : IUnityComponentContainer, INamedContext
    {
        object Owner { get; }
        string Path { get; }
        int BuildIndex { get; }
        bool IsLoaded { get; }
        bool IsActive { get; }
        GameObject[] Content { get; }

        bool SetActive();
        bool Unload();
    }
}
