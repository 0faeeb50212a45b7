using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
    /// <summary>
    /// The frame for a capital with given information to players.
    /// </summary>
    public interface IUiCapitalFrame : IUnityUiFrame
    {
        /// <summary>
        /// Icon and name are set separately; the frame takes no user object.
        /// </summary>
        void SetUserIcon(Sprite icon);

        void SetUserName(string name);
    }
}
