/*
 * Holds prefabs and materials assigned in the inspector for map objects, and hands them out in two
 * ways. The material getters map a relation or material-type enum straight to a field.
 * RegisterResourcesToMap runs once against a dictionary shared by the resource sets; it asks
 * IGameResources to turn each object, tent, border, route and selection kind into an integer key,
 * and stores the matching prefab under that key, with GetTent choosing the tent for each unit
 * type. Every entry goes in through Dictionary.Add, so a key that is already present, from this
 * set or from another set using the same dictionary, throws ArgumentException. Materials never
 * enter the dictionary.
 */
using System;
using System.Collections.Generic;
using PrineFen.Foundation;
using UnityEngine;

namespace Garrolor.Game
{
    public class GameMapObjectsResources:GameObjectsResourcesBase
    {
        [SerializeField, Header("MapObjects")]
        private GameObject _scaffoldings;
        [SerializeField]
        private GameObject _mapSign;
        [SerializeField]
        private GameObject _destroyBuildingScaffoldings;
        [SerializeField]
        private GameObject _roadScaffoldings;
        [SerializeField]
        private GameObject _storage;
        [SerializeField]
        private GameObject _garrisonFrame;
        [SerializeField]
        private GameObject _bonusChest;
        
        [SerializeField, Header("Tents")]
        private GameObject _warriorTent;
        [SerializeField]
        private GameObject _archerTent;
        [SerializeField]
        private GameObject _spyTent;
        [SerializeField]
        private GameObject _wizardTent;
        [SerializeField]
        private GameObject _cavalryTent;
        
        /// <summary>
        /// Border wall prefabs, registered by array index starting at 0 through
        /// GetBorderWallTypeId.
        /// </summary>
        [SerializeField, Header("Borders")]
        private GameObject[] _borderWall;
        /// <summary>
        /// Border tower prefabs, registered so that the last element gets tower index 10 (see
        /// RegisterResourcesToMap).
        /// </summary>
        [SerializeField]
        private GameObject[] _borderTower;
        [SerializeField]
        private GameObject _worldMapBorder;
        [SerializeField]
        private GameObject _buildingWall;
        [SerializeField]
        private GameObject _wallsScaffolding;

        /// <summary>
        /// The four materials from here to _enemyColor are the ones GetBorderMaterial picks
        /// between. The camp and palace materials below have their own getters.
        /// </summary>
        [SerializeField]
        private Material _playerColor;
        [SerializeField]
        private Material _allyColor;
        [SerializeField]
        private Material _neutralColor;
        [SerializeField]
        private Material _enemyColor;
        [SerializeField]
        private Material _enemyCampColor;
        [SerializeField]
        private Material _neutralPalaceColor;
        [SerializeField, Header("Routes")]
        private GameObject _routeBig;
        [SerializeField]
        private GameObject _routeSmall;

        [SerializeField]
        private Material _waypointDefaultMaterial;
        [SerializeField]
        private Material _waypointDefaultPreviewMaterial;
        [SerializeField]
        private Material _waypointHighlightMaterial;
        [SerializeField]
        private Material _waypointWarningMaterial;
        [SerializeField]
        private Material _waypointDefaultTransperentMaterial;
        /// <summary>
        /// Route waypoint prefabs, keyed by their array index through GetWorldMapRouteTypeId.
        /// </summary>
        [SerializeField]
        private GameObject[] _worldRouteWaypoint;


        [SerializeField, Header("RealmSelctPoints")]
        private GameObject _realmSelectTileHigLite;
        [SerializeField]
        private Material _realmSelectDefaultInerCircleMaterial;
        [SerializeField]
        private Material _realmSelectDefaultOutCircleMaterial;
        [SerializeField]
        private Material _realmSelectWarningMaterial;
        [SerializeField]
        private GameObject _realmDamageRangeIntermediateSelection;
        [SerializeField]
        private GameObject _realmDamageRangeFinalSelection;

        [SerializeField, Header("MoveInstantly")]
        private GameObject _moveInstantlyPointModel;

        #region  Methods
        


		/// <summary>
		/// Any relation outside the four listed cases falls back to the neutral material, so the
		/// result is one of the four serialized materials and never an explicit null.
		/// </summary>
		public Material GetBorderMaterial(UserRelationTypeId relation)
		{
			switch (relation)
			{
			case UserRelationTypeId.Self: return _playerColor;
			case UserRelationTypeId.Ally: return _allyColor;
			case UserRelationTypeId.Neutral: return _neutralColor;
			case UserRelationTypeId.Enemy: return _enemyColor;
			default: return _neutralColor;
			}
		}



		/// <summary>
		/// Neutral camps get the material stored in _enemyCampColor.
		/// </summary>
		public Material GetNeutralCampBorderMaterial()
		{ 
            return _enemyCampColor; 
        }

		public Material GetNeutralPalaceBorderMaterial()
		{ 
            return _neutralPalaceColor; 
        }

  /// <summary>
  /// Unlike the other material getters, an unmatched type returns null, so callers must handle a
  /// null material.
  /// </summary>
  public Material GetWaypointMaterial(WaypointMaterialTypeId materialType)
  {
   switch (materialType)
   {
   case WaypointMaterialTypeId.Default: return _waypointDefaultMaterial;
   case WaypointMaterialTypeId.DefaultPreview: return _waypointDefaultPreviewMaterial;   
   case WaypointMaterialTypeId.Highlight: return _waypointHighlightMaterial;
   case WaypointMaterialTypeId.Warning: return _waypointWarningMaterial;
   case WaypointMaterialTypeId.DefaultTransperent: return _waypointDefaultTransperentMaterial;
   default: return null;
   }
  }

  /// <summary>
  /// An unmatched type falls back to the outer-circle material, the same one DefaultOutCircle
  /// returns.
  /// </summary>
  public Material GetRealmSelectMaterial(RealmSelectPointMaterialTypeId materialType)
  {
   switch (materialType)
   {
   case RealmSelectPointMaterialTypeId.Warning: return _realmSelectWarningMaterial;
   case RealmSelectPointMaterialTypeId.DefaultInerCircle: return _realmSelectDefaultInerCircleMaterial;
   case RealmSelectPointMaterialTypeId.DefaultOutCircle: return _realmSelectDefaultOutCircleMaterial;
   default: return _realmSelectDefaultOutCircleMaterial;
   }
  }

  public static string FileName { get { return ("MapObjects"); } }
        
        public override void RegisterResourcesToMap(Dictionary<int, GameObject> resourceMap, IGameResources gameResources)
        {
            // Infantry and Spearmen share the warrior tent, and both cavalry types share the
            // cavalry tent. Each unit type still gets its own key from GetUnitTentTypeId, so those
            // keys must differ or Add throws.
            foreach (UnitTypeId unitType in new[] { UnitTypeId.Archer, UnitTypeId.Infantry, UnitTypeId.Mage, UnitTypeId.Spearmen, UnitTypeId.LightCavalry, UnitTypeId.HeavyCavalry }) // the types with tents (UnitTypeId holds every version's names)
            {
                if (unitType!=UnitTypeId.Unknown)
                    resourceMap.Add(gameResources.GetUnitTentTypeId(unitType),GetTent(unitType));
            }
            resourceMap.Add(gameResources.GetObjectTypeId(ObjectTypeId.Scaffoldings), _scaffoldings);
            resourceMap.Add(gameResources.GetObjectTypeId(ObjectTypeId.DestroyBuildingScaffoldings), _destroyBuildingScaffoldings);
            resourceMap.Add(gameResources.GetObjectTypeId(ObjectTypeId.RoadScaffholdings), _roadScaffoldings);
            resourceMap.Add(gameResources.GetObjectTypeId(ObjectTypeId.Storage), _storage);
            resourceMap.Add(gameResources.GetObjectTypeId(ObjectTypeId.GarrisonFrame), _garrisonFrame);
            resourceMap.Add(gameResources.GetObjectTypeId(ObjectTypeId.MapSign), _mapSign);
            resourceMap.Add(gameResources.GetObjectTypeId(ObjectTypeId.BonusChest), _bonusChest);
            resourceMap.Add(gameResources.GetWorldMapBorderTypeId(), _worldMapBorder);
            resourceMap.Add(gameResources.GetBorderConstructionTypeId(), _buildingWall);
            resourceMap.Add(gameResources.GetObjectTypeId(ObjectTypeId.WallScaffoldings), _wallsScaffolding);
            
            // Waypoint i is stored under GetWorldMapRouteTypeId(i), so the key order follows the
            // inspector array order.
            for (int i = 0; i < _worldRouteWaypoint.Length; i++)
                resourceMap.Add(gameResources.GetWorldMapRouteTypeId(i), _worldRouteWaypoint[i]);
            
            // Tower indices are right-aligned to end at 10. For example, with 3 towers, i = 0, 1,
            // 2 gives indices 8, 9, 10; with 10 towers they run 1 to 10.
            for (int i = 0; i < _borderTower.Length; i++)
                resourceMap.Add(gameResources.GetBorderTowerTypeId(i + 10 - _borderTower.Length + 1), _borderTower[i]);

            for (int i = 0; i < _borderWall.Length; i++)
                resourceMap.Add(gameResources.GetBorderWallTypeId(i), _borderWall[i]);

            resourceMap.Add(gameResources.GetObjectTypeId(ObjectTypeId.RouteWaypointBig), _routeBig);
            resourceMap.Add(gameResources.GetObjectTypeId(ObjectTypeId.RouteWaypointSmall), _routeSmall);
            resourceMap.Add(gameResources.GetObjectTypeId(ObjectTypeId.RealmSelectPointHigLite), _realmSelectTileHigLite);
            resourceMap.Add(gameResources.GetObjectTypeId(ObjectTypeId.MoveInstantlyPoint), _moveInstantlyPointModel);
            resourceMap.Add(gameResources.GetObjectTypeId(ObjectTypeId.RealmDamageRangeIntermediateSelection), _realmDamageRangeIntermediateSelection);
            resourceMap.Add(gameResources.GetObjectTypeId(ObjectTypeId.RealmDamageRangeFinalSelection), _realmDamageRangeFinalSelection);
        }

        /// <summary>
        /// Only the six unit types in the registration loop reach this method. Any other value
        /// throws ArgumentException instead of returning null.
        /// </summary>
        private GameObject GetTent(UnitTypeId unitType)
        {
            switch (unitType)
            {
                case UnitTypeId.Archer:
                    return _archerTent;
                case UnitTypeId.Infantry:
                    return _warriorTent;
                case UnitTypeId.Mage:
                    return _wizardTent;
                case UnitTypeId.Spearmen:
                    return _warriorTent;
                case UnitTypeId.LightCavalry:
                    return _cavalryTent;
                case UnitTypeId.HeavyCavalry:
                    return _cavalryTent;
                default:
                    throw new ArgumentException("Invalid unitTent identifier", "unitTypeId");
            }
        }
        #endregion
    }
}
