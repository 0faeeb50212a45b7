/*
 * Exposes the emblem and avatar sprite sets as read-only lists, plus a separate bandit avatar.
 * RegisterResourcesToMap adds nothing to the dictionary; it only wraps the serialized arrays.
 * Until it has run, UserEmblems and UserAvatars return null.
 */
using System.Collections.Generic;
using PrineFen.Foundation;
using UnityEngine;

namespace Garrolor.Game
{
    public class GameProfileResources:GameObjectsResourcesBase
    {
        #region Fields
        [SerializeField]
        private Sprite[] _emblems;
        [SerializeField]
        private Sprite[] _avatars;
        [SerializeField]
        private Sprite _banditsAvatar;
        /// <summary>
        /// Filled only by RegisterResourcesToMap; null before that call.
        /// </summary>
        private PrineFen.Foundation.IReadOnlyList<Sprite> _cachedEmblems;
        private PrineFen.Foundation.IReadOnlyList<Sprite> _cachedAvatars;
        #endregion

        #region Properties
        public PrineFen.Foundation.IReadOnlyList<Sprite> UserEmblems
        {
            get { return _cachedEmblems; }
        }

        public PrineFen.Foundation.IReadOnlyList<Sprite> UserAvatars
        {
            get { return _cachedAvatars; }
        }

        public Sprite BanditsAvatar
        {
            get { return _banditsAvatar; }
        }

        public static string FileName { get { return ("Profile"); } }
        #endregion

        #region Methods
        public override void RegisterResourcesToMap(Dictionary<int, GameObject> resourceMap, IGameResources gameResources)
        {
            // Builds the wrappers on every call, so a repeated registration replaces the cached
            // lists with new ones over the current arrays.
            _cachedEmblems = new ReadOnlyArray<Sprite>(_emblems);
            _cachedAvatars = new ReadOnlyArray<Sprite>(_avatars);
        }
        #endregion
    }
}
