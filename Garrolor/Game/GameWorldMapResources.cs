/*
 * Holds the world map prefabs: several base-model variants per tile type, the capital, the neutral
 * camp, a relation sign and a bonus chest. RegisterResourcesToMap walks every TileTypeId value and
 * looks up its variants through GetTileData. It adds each variant to the shared map under a key
 * built from the tile type and variant index, then adds the four single prefabs. GetBasementLength
 * tells callers how many variant indices a tile type has.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrolor.Game
{
    public class GameWorldMapResources : GameObjectsResourcesBase
    {
        [Serializable]
        private struct WorldTileData
        {
            /// <summary>
            /// Variant prefabs for one terrain; the array index is the variant number used in the
            /// map key.
            /// </summary>
            public GameObject[] Basement;
        }
        [Header("Tiles")]
        [SerializeField]
        private WorldTileData _farmingLand;
        [SerializeField]
        private WorldTileData _forest;
        [SerializeField]
        private WorldTileData _mountains;
        [SerializeField]
        private WorldTileData _swamp;
        [SerializeField]
        private WorldTileData _desert;
        [SerializeField]
        private WorldTileData _hills;
        [SerializeField]
        private WorldTileData _jungle;
        [SerializeField]
        private WorldTileData _water;
        [SerializeField]
        private WorldTileData _ridge;
        [SerializeField]
        private WorldTileData _undefined;
        
        [SerializeField]
        private GameObject _capital;
        [SerializeField]
        private GameObject _neutralCamp;

        [Header("Objects")] 
        [SerializeField]
        private GameObject _mapSign;
        [SerializeField]
        private GameObject _bonusChest;

        /// <summary>
        /// Valid variant indices for a tile type run from 0 to this value minus one.
        /// </summary>
        public int GetBasementLength(TileTypeId tileType)
        {
            return GetTileData(tileType).Basement.Length;
        }

        public static string FileName
        {
            get
            {
                return "WorldMap";
            }
        }

        public override void RegisterResourcesToMap(Dictionary<int, GameObject> resourceMap, IGameResources gameResources)
        {
            // Ocean and Lake both resolve to _water, so the same prefabs are added under the keys
            // of both tile types.
            foreach (TileTypeId tileType in Enum.GetValues(typeof(TileTypeId)))
            {
                var basement = GetTileData(tileType).Basement;
                for (int i = 0; i < basement.Length; i++)
                    resourceMap.Add(gameResources.GetTileWorldTypeId(tileType, i), basement[i]);
            }

            // The capital and neutral camp are keyed as Undefined variant 0 with one extra flag
            // set: the third argument for the capital and the fourth for the camp.
            resourceMap.Add(gameResources.GetTileWorldTypeId(TileTypeId.Undefined, 0, true), _capital);
            resourceMap.Add(gameResources.GetTileWorldTypeId(TileTypeId.Undefined, 0, false, true), _neutralCamp);
            resourceMap.Add(gameResources.GetObjectTypeId(ObjectTypeId.WorldHexRelationSign), _mapSign);
            resourceMap.Add(gameResources.GetObjectTypeId(ObjectTypeId.WorldBonusChest), _bonusChest);
        }

        /// <summary>
        /// Any value without its own case, Undefined included, gets _undefined.
        /// </summary>
        private WorldTileData GetTileData(TileTypeId tileTypeId)
        {
            switch (tileTypeId)
            {
                case TileTypeId.FarmingLand:
                    return _farmingLand;
                case TileTypeId.Forest:
                    return _forest;
                case TileTypeId.Mountains:
                    return _mountains;
                case TileTypeId.Swamp:
                    return _swamp;
                case TileTypeId.Desert:
                    return _desert;
                case TileTypeId.Hills:
                    return _hills;
                case TileTypeId.Jungle:
                    return _jungle;
                case TileTypeId.Ocean:
                    return _water;
                case TileTypeId.Lake:
                    return _water;
                case TileTypeId.Ridge:
                    return _ridge;
                case TileTypeId.Undefined:
                    return _undefined;
                default:
                    return _undefined;
            }
        }
    }
}
