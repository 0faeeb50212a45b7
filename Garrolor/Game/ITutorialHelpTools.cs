/*
 * Game access for tutorials: the map, group view, UI and map object managers, map movement
 * locking, group view toggling, and tile selection through an awaitable handle.
 */
using PrineFen.Foundation;

namespace Garrolor.Game
{
    public interface ITutorialHelpTools : IGameAppTools
    {
        ITileMapView MapView { get; }
        IUnitMapViewManager GroupViewManager { get; }
        IGameUi GameUi { get; }
        IGarrolorMapObjectManager MapObjectsManager { get; }

        void LockMapMovement();
        void UnlockMapMovement();

        IAsyncWaitHandle SelectTile(TileId tileId);

        void DeselectTile();

        void EnableUnitMapGroupViewManager(bool isEnabled);
    }
}
