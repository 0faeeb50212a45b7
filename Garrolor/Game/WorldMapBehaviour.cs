/*
 * An empty world map behaviour bound to WorldMapState.
 */
using UnityEngine;

namespace Garrolor.Game
{
    public class WorldMapBehaviour : GarrolorBehaviour<WorldMapState>
    {
    }
}
