/*
 * Places a garrison frame view over each tile whose building is a garrison of level above zero.
 * This happens only in world-map display mode and only while the player is not in the Shadow
 * state. Each view is created as a frame component bound to this map view.
 */
using UnityEngine;

using PrineFen.Foundation;

namespace Garrolor.Game
{
    /// <summary>
    /// Коллекция отрисовки ресурсной рамки для гарнизонов на карте.
    /// </summary>
    internal class GarrolorMapGarrisonFrameCollection : GarrolorMapObjectCollection<IMapObject>
    {
        protected override string GetName()
        {
            return "GarrisonFrames";
        }

        protected override bool IsObjectVisible(TileInfo tile)
        {
            var building = tile.Building;
            var users = GameInfo.Instance.Users;
            // Every condition must hold at once. A garrison at level 0, a missing building, a
            // Shadow player or any other display mode means no frame.
            return (building != null && building.Type == TileBuildingId.Garrison && building.Level > 0 && users.Player.State != UserStateId.Shadow && MapView.DisplayMode == GameViewModeId.WorldMap);
        }

        protected override GameObject CreateViewGameObject()
        {
            // Присваиваем слой "Unit", чтобы рамка гарнизона не участвовала в Ray-casting-е.
            return new GameObject("GarrisonFrame") { layer = LayerMask.NameToLayer("Unit") };
        }

        protected override GameView CreateView(GameObject go)
        {
            var garrisonFrame = go.AddComponent<GarrolorMapGarrisonFrame>();
            garrisonFrame.Initialize(MapView);
            return garrisonFrame;
        }
    } // GarrolorMapGarrisonFrameCollection
} // Garrolor.Game
