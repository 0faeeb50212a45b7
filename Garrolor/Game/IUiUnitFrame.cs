using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
    /// <summary>
    /// Interface of the unit frame.
    /// </summary>
    public interface IUiUnitFrame : IUnityUiFrame
    {
        /// <summary>
        /// Each axis can be mirrored independently of the other.
        /// </summary>
        bool FlipX { get; set; }

        bool FlipY { get; set; }

        void SetUserIcon(Sprite icon);
    }
}
