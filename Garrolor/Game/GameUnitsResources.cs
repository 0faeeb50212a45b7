/*
 * Holds the serialized map and tile prefabs and the model heights for each unit type and level,
 * plus the world unit and auto-battle group prefabs. RegisterResourcesToMap fills the shared
 * int-to-prefab map, using keys built by IGameResources, with each unit level's map and tile
 * models and then the three single prefabs. Get3dModelHeight reads a level's height from the same
 * data. Bandit and spy use only their first entry for every level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrolor.Game
{
    public class GameUnitsResources : GameObjectsResourcesBase
    {
        /// <summary>
        /// One entry per unit level: the model for the world map, the model for the tile view, and
        /// a height read by Get3dModelHeight.
        /// </summary>
        [Serializable]
        private struct GameUnitResourceData
        {
            public GameObject MapModel;
            public GameObject TileModel;

            public float Height;
        }

        [Header("Units")]
        [SerializeField]
        private GameUnitResourceData[] _archer;
        [SerializeField]
        private GameUnitResourceData[] _warrior;
        [SerializeField]
        private GameUnitResourceData[] _spy;
        [SerializeField]
        private GameUnitResourceData[] _wizard;
        [SerializeField]
        private GameUnitResourceData[] _cavalry;
        [SerializeField]
        private GameUnitResourceData[] _bandit;

        [Header("World")]
        [SerializeField]
        private GameObject _worldUnit;

        [Header("AutoBattle")]
        [SerializeField]
        private GameObject _autoBattleFrindlyGroup;
        [SerializeField]
        private GameObject _autoBattleEnemyGroup;

        public float Get3dModelHeight(UnitTypeId type, int level)
        {
            return GetGameUnitResourceData(type,level).Height;
        }

        public static string FileName
        {
            get
            {
                return "Units";
            }
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so this must run only once per map, and the
        /// keys from IGameResources must not collide.
        /// </summary>
        public override void RegisterResourcesToMap(Dictionary<int, GameObject> resourceMap, IGameResources gameResources)
        {
            RegisterUnits(resourceMap, gameResources, _archer, UnitTypeId.Archer);
            RegisterUnits(resourceMap, gameResources, _wizard, UnitTypeId.Wizard);
            RegisterUnits(resourceMap, gameResources, _warrior, UnitTypeId.Warrior);
            RegisterUnits(resourceMap, gameResources, _cavalry, UnitTypeId.Cavalry);
            RegisterUnits(resourceMap, gameResources, _spy, UnitTypeId.Spy);
            RegisterUnits(resourceMap, gameResources, _bandit, UnitTypeId.Bandit);

            resourceMap.Add(gameResources.GetObjectTypeId(ObjectTypeId.WorldUnit), _worldUnit);
            resourceMap.Add(gameResources.GetObjectTypeId(ObjectTypeId.BattleGroupFriendly), _autoBattleFrindlyGroup);
            resourceMap.Add(gameResources.GetObjectTypeId(ObjectTypeId.BattleGroupEnemy), _autoBattleEnemyGroup);
        }

        private void RegisterUnits(Dictionary<int, GameObject> resourceMap, IGameResources gameResources, GameUnitResourceData[] data, UnitTypeId unitType)
        {
            // Bandit and spy get their first entry registered for levels 1 to 10, whatever their
            // array length. Other types get one key pair per array entry, with level i+1 for index
            // i. The map model goes under the key built with true, and the tile model under the
            // key built with false.
            if (unitType == UnitTypeId.Bandit | unitType == UnitTypeId.Spy ) 
            {
                for (int i = 0; i < 10; ++i)
                {
                    resourceMap.Add(gameResources.GetUnitTypeId(unitType, i + 1, true), data[0].MapModel);
                    resourceMap.Add(gameResources.GetUnitTypeId(unitType, i + 1, false), data[0].TileModel);
                }
            }
            else
            {
                for (int i = 0; i < data.Length; ++i)
                {
                    resourceMap.Add(gameResources.GetUnitTypeId(unitType, i + 1, true), data[i].MapModel);
                    resourceMap.Add(gameResources.GetUnitTypeId(unitType, i + 1, false), data[i].TileModel);
                }
            }
        }

        /// <summary>
        /// Follows the registration rule: bandit and spy always read index 0, and others read level
        /// minus one, so level 0 or a level beyond the array throws.
        /// </summary>
        private GameUnitResourceData GetGameUnitResourceData(UnitTypeId type, int level)
        {
            var data = GetGameUnitResourceDataArray(type);
            if (type == UnitTypeId.Bandit || type == UnitTypeId.Spy)
            {
                return data[0];
            }
            return data[level - 1];
        }
        private GameUnitResourceData[] GetGameUnitResourceDataArray(UnitTypeId type)
        {
            switch (type)
            {
                case UnitTypeId.Warrior:
                    return _warrior;
                case UnitTypeId.Archer:
                    return _archer;
                case UnitTypeId.Wizard:
                    return _wizard;
                case UnitTypeId.Spy:
                    return _spy;
                case UnitTypeId.Cavalry:
                    return _cavalry;
                case UnitTypeId.Bandit:
                    return _bandit;
                default:
                    throw new Exception(string.Concat("Unknown ", typeof(UnitTypeId).Name, " type ", type));
            }
        }
    }
}
