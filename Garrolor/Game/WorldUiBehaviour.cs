/*
 * Forwards world map UI actions (leaving the map, returning to the capital and opening tile
 * search) to the parent WorldMapState.
 */
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    public class WorldUiBehaviour : GarrolorBehaviour<WorldMapState>
    {
        public void SetGameView()
        {
            ParentState.DismissWorldMap();
        }

        public void SetHomeCapetal()
        {
            ParentState.MoveCameraToCapitalTile();
        }

        public void OpenSearchTileWindow()
        {
            ParentState.OpenSearchTileWindow();
        }
    }
}
