/*
 * View of a tile building that exposes its tile view, the roof offset used to place objects above
 * it, and a collect-resources animation.
 */
namespace Garrolor.Game
{
    using PrineFen.Foundation;
    using PrineFen.Foundation.Unity;
    using UnityEngine;

    public interface IGarrolorSubtileView : IUnityGameView, IMvcView<ITileBuilding>
    {
        IGarrolorTileView TileView { get; }
        float RoofOffset { get; }

        void PlayCollectResourcesAnimation(ResourceArray resources);
    }
}
