using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    /// <summary>
    /// Interface of in-game UI services in world state.
    /// </summary>
    public interface IWorldMapUi : IUnityUiController, ISharedGameUi
    {
        /// <summary>
        /// World-state frames; IGameUi uses IGameUi_Frames for its MapFrames.
        /// </summary>
        IWorldUi_Frames WorldMapFrames { get; }

        void ShowTileInfo(TileId tileId);
    }
}
