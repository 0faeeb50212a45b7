/*
 * Holds terrain prefabs, collider meshes and player colors, and registers tile, decoration, road
 * and patch prefabs into the shared id-to-prefab dictionary through the key builders of
 * IGameResources. Per-terrain data lives in TileData and is reached through GetTileData, which
 * knows only the seven land types and returns null for any other type. The count members tell
 * callers how many variants exist, so they can pick an index that was registered.
 * RegisterResourcesToMap first adds the common sets, then for each land type its placeholders,
 * basements and models (InitTileData), then its four subtile groups (InitTilePatches). Most
 * entries use Add and throw on a repeated key, while stronghold and undefined models use the
 * indexer and overwrite any earlier entry.
 */
using System;
using System.Collections.Generic;
using Garrolor.Utils;
using UnityEngine;

namespace Garrolor.Game
{
    public class GameMapResources:GameObjectsResourcesBase
    {
        [SerializeField, Header("Common")]
        private Mesh _tileCollider;
        [SerializeField]
        private Mesh _worldTileCollider;
        /// <summary>
        /// Indexed by relation value minus one in GetUserColor; relation 0 never reads this array.
        /// </summary>
        [SerializeField]
        private Color[] _playerColors;

        [SerializeField, Header("Tiles")]
        private TileData _stronghold;
        [SerializeField]
        private TileData _farmingLand;
        [SerializeField]
        private TileData _forest;
        [SerializeField]
        private TileData _mountains;
        [SerializeField]
        private TileData _swamp;
        [SerializeField]
        private TileData _desert;
        [SerializeField]
        private TileData _hills;
        [SerializeField]
        private TileData _jungle;

        [SerializeField, Header("Decorations")]
        private GameObject _ridgeBasement;
        [SerializeField]
        private GameObject[] _coasts;
        [SerializeField]
        private GameObject[] _water;
        [SerializeField]
        private GameObject[] _undefined;
        [SerializeField]
        private GameObject[] _ridges;
        [SerializeField]
        private GameObject[] _ruins;

        /// <summary>
        /// Element 0 is registered apart from the rest under the true flag of GetTileRoadsTypeId.
        /// Elements 1 and up become road indices 0 and up.
        /// </summary>
        [SerializeField, Header("Roads")]
        private TileRoadData[] _roads;

        //Represents roads group data
        [Serializable]
        public struct TileRoadData
        {
            public GameObject[] RoadLevels;
        }

        /// <summary>
        /// Prefab sets for one land type. Subtiles0 to Subtiles3 are the four patch groups read by
        /// index through GetGroupData.
        /// </summary>
        [Serializable]
        private class TileData
        {
            public GameObject[] Models;
            public GameObject[] BuildingPlaceholders;
            public GameObject[] BuildingBasements;
            public GameObject NeutralPlaceholder;
            public GameObject[] Subtiles0;
            public GameObject[] Subtiles1;
            public GameObject[] Subtiles2;
            public GameObject[] Subtiles3;


            /// <summary>
            /// A groupId outside 0 to 3 falls back to Subtiles0 here, whereas GetSubtilesCount
            /// returns 0 for the same input.
            /// </summary>
            public GameObject[] GetGroupData(int groupId)
            {
                switch (groupId)
                {
                    case 0: 
                        return Subtiles0;
                    case 1: 
                        return Subtiles1;
                    case 2: 
                        return Subtiles2;
                    case 3: 
                        return Subtiles3;
                    default:
                        return Subtiles0;
                }
            }
        }

        public Mesh TileMesh
        {
            get { return _tileCollider; }
        }

        public Mesh WorldTileMesh
        {
            get { return _worldTileCollider; }
        }

        public int CoastModelsCount
        {
            get { return _coasts.Length; }
        }

        /// <summary>
        /// Leaves out element 0 of _roads, matching the number of road indices registered under the
        /// false flag.
        /// </summary>
        public int RoadsCount
        {
            get { return _roads.Length - 1; }
        }

        public int RuinsCount
        {
            get { return _ruins.Length; }
        }

        /// <summary>
        /// Relation 0 yields gray without touching the array. Any other value v reads
        /// _playerColors[v - 1]; for example, v = 1 reads element 0. The array must have at least
        /// as many entries as the highest relation value passed in.
        /// </summary>
        public Color GetUserColor(UserRelationTypeId colorId)
        {
            if (colorId == 0)
                return Color.gray;
            return _playerColors[(int) colorId - 1];
        }

        /// <summary>
        /// Undefined, SubCoast/Water and Unreachable are handled before GetTileData, because
        /// GetTileData returns null for them. Only Unreachable returns the caller's defaultValue.
        /// </summary>
        public int GetTileModelsCount(TileTypeId tileType, int defaultValue)
        {
            var result = 0;
            if (tileType == TileTypeId.Undefined)
                result = _undefined.Length;
            else if ((tileType == TileTypeId.SubCoast) || (tileType == TileTypeId.Water))
                result = _water.Length;
            else if (tileType == TileTypeId.Unreachable)
                return defaultValue;
            else
                result = GetTileData(tileType).Models.Length;
            return result;
        }

        /// <summary>
        /// Expects one of the seven land types; for any other type, data is null and reading a
        /// group throws.
        /// </summary>
        public int GetSubtilesCount(TileTypeId type, int groupId)
        {
            var data = GetTileData(type);
            if (groupId == 0)
                return data.Subtiles0.Length;
            if (groupId == 1)
                return data.Subtiles1.Length;
            if (groupId == 2)
                return data.Subtiles2.Length;
            if (groupId == 3)
                return data.Subtiles3.Length;
            return 0;
        }

        /// <summary>
        /// Like the other per-terrain counts, this requires a land type, since GetTileData returns
        /// null otherwise.
        /// </summary>
        public int GetBuildingBasementsCount(TileTypeId type)
        {
            var data = GetTileData(type);
            return data.BuildingBasements.Length;
        }

        public int GetBuildingPlaceholdersCount(TileTypeId type)
        {
            var data = GetTileData(type);
            return data.BuildingPlaceholders.Length;
        }

        /// <summary>
        /// Covers exactly the seven land types handled by InitTileData and InitTilePatches.
        /// Stronghold data is held separately and is not returned here.
        /// </summary>
        private TileData GetTileData(TileTypeId tileTypeId)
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
                default:
                    return null;
            }
        }

        public static string FileName
        {
            get { return ("Map"); }
        }

        public override void RegisterResourcesToMap(Dictionary<int, GameObject> resourceMap, IGameResources gameResources)
        {
            // Ridge indices start at 1, so _ridges[0] is registered as ridge 1, always with a
            // second argument of 0.
            for (int i = 0; i < _ridges.Length; i++)
                resourceMap.Add(gameResources.GetRidgeTypeId(i + 1, 0), _ridges[i]);
            // Uses the indexer, so a key already in the map is overwritten rather than throwing.
            for (int i = 0; i < _stronghold.Models.Length; i++)
                resourceMap[gameResources.GetTileStrongholdTypeId(TileTypeId.Undefined, i)] = _stronghold.Models[i];

            for (int i = 0; i < _coasts.Length; i++)
                resourceMap.Add(gameResources.GetTileCoastsTypeId(TileTypeId.Undefined, i, 0), _coasts[i]);

            for (int i = 0; i < _undefined.Length; i++)
                resourceMap[gameResources.GetTileTypeId(TileTypeId.Undefined, i)] = _undefined[i];

            for (int i = 0; i < _water.Length; i++)
                resourceMap.Add(gameResources.GetTileTypeId(TileTypeId.Water, i), _water[i]);

            for (int i = 0; i < _ruins.Length; i++)
                resourceMap.Add(gameResources.GetTileDecorationTypeId(TileTypeId.Undefined, TileDecorationTypeId.Ruins, i), _ruins[i]);

            // The Unreachable tile has a single model, variant 0, which is the ridge basement.
            // This is why GetTileModelsCount has no array to count for Unreachable.
            resourceMap.Add(gameResources.GetTileTypeId(TileTypeId.Unreachable, 0), _ridgeBasement);

            // Each entry needs at least 10 RoadLevels, or indexing throws. For example, with 3
            // elements in _roads, i = 0 and 1 register _roads[1] and _roads[2] as road indices 0
            // and 1, each at levels 1 to 10.
            for (int i = 0; i < _roads.Length - 1; i++)
                for (int j = 0; j < 10; j++)
                    resourceMap.Add(gameResources.GetTileRoadsTypeId(TileTypeId.Undefined, j + 1, i, false), _roads[i + 1].RoadLevels[j]);
            
            // Road element 0 is registered only once, at index 0 with the flag set to true, for
            // levels 1 to 10.
            for (int i = 0; i < 10; i++)
                resourceMap.Add(gameResources.GetTileRoadsTypeId(TileTypeId.Undefined, i + 1, 0, true), _roads[0].RoadLevels[i]);

            InitTileData(TileTypeId.FarmingLand, resourceMap, gameResources);
            InitTileData(TileTypeId.Forest, resourceMap, gameResources);
            InitTileData(TileTypeId.Mountains, resourceMap, gameResources);
            InitTileData(TileTypeId.Swamp, resourceMap, gameResources);
            InitTileData(TileTypeId.Desert, resourceMap, gameResources);
            InitTileData(TileTypeId.Hills, resourceMap, gameResources);
            InitTileData(TileTypeId.Jungle, resourceMap, gameResources);

            InitTilePatches(TileTypeId.FarmingLand, resourceMap, gameResources);
            InitTilePatches(TileTypeId.Forest, resourceMap, gameResources);
            InitTilePatches(TileTypeId.Mountains, resourceMap, gameResources);
            InitTilePatches(TileTypeId.Swamp, resourceMap, gameResources);
            InitTilePatches(TileTypeId.Desert, resourceMap, gameResources);
            InitTilePatches(TileTypeId.Hills, resourceMap, gameResources);
            InitTilePatches(TileTypeId.Jungle, resourceMap, gameResources);
        }

        private void InitTileData(TileTypeId tileType, Dictionary<int, GameObject> resourceMap, IGameResources gameResources)
        {
            var data = GetTileData(tileType);
            for (int i = 0; i < data.BuildingPlaceholders.Length; i++)
                resourceMap.Add(gameResources.GetTileBuildingPlaceholderTypeId(tileType, i, false), data.BuildingPlaceholders[i]);
            // Each land type has one neutral placeholder, keyed at index 0 with the flag set to
            // true, next to its indexed placeholders registered with the flag set to false.
            resourceMap.Add(gameResources.GetTileBuildingPlaceholderTypeId(tileType, 0, true), data.NeutralPlaceholder);
            for (int j = 0; j < data.BuildingBasements.Length; j++)
                resourceMap.Add(gameResources.GetTileBuildingBasementTypeId(tileType, j), data.BuildingBasements[j]);

            for (int i = 0; i < data.Models.Length; i++)
                resourceMap.Add(gameResources.GetTileTypeId(tileType, i), data.Models[i]);
        }

        private void InitTilePatches(TileTypeId type, Dictionary<int, GameObject> resourceMap, IGameResources gameResources)
        {
            var data = GetTileData(type);
            // Walks groups 0 to 3, the only ids GetGroupData maps to distinct arrays, and
            // registers patch j of group i under GetTilePatchTypeId(type, i, j).
            for (int i = 0; i < 4; i++)
            {
                var group = data.GetGroupData(i);
                for (int j = 0; j < group.Length; j++)
                    resourceMap.Add(gameResources.GetTilePatchTypeId(type, i, j), group[j]);
            }
        }
    }
}
