/*
 * An async operation yielding T from a remote resource, with its URL, hash and part count.
 */
#region Using Directives

using PrineFen.Foundation;
using UnityEngine;

#endregion

namespace Garrolor.Game
{
    public interface IRemoteResourceLoader<T> : IAsyncOperation<T>
    {
        int PartsCount { get; }

        string Url { get; }
        string Hash { get; }

        /// <summary>
        /// Needs a MonoBehaviour owner to start.
        /// </summary>
        void Start(MonoBehaviour owner);
    }
}
