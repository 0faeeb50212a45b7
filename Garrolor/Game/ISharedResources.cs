using PrineFen.Foundation;
using UnityEngine;

namespace Garrolor.Game {

    /// <summary>
    /// Per-user lists kept apart from per-game assets. IGameResources inherits this interface, so
    /// they are reached through it.
    /// </summary>
    public interface ISharedResources {

        /// <summary>
        /// Used to draw user alliance icon. Should not be null after IUserCommon entities are inited.
        /// </summary>
        IReadOnlyList<Sprite> UserEmblems { get; }

        /// <summary>
        /// Used to draw user avatar. Should not be null after IUserCommon entities are inited.
        /// </summary>
        IReadOnlyList<Sprite> UserAvatars { get; }
        
        IReadOnlyList<Sprite> WorldIcons { get; }
        
    }

}
