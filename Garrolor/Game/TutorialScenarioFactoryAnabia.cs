/*
 * Chooses the next tutorial scenario for the Anabia world from the live map and player data. Each
 * GetNextScenario call runs a fixed order of checks and returns the first scenario that matches,
 * added as a component to the scenario root and initialized, or null when nothing applies.
 * Roughly, in order: the palace, wall upgrade and enemy-kingdom checks, then the farm checks, then
 * the enemy-group checks that lead to backup, warning, watchtower, walls or attack scenarios. The
 * private helpers scan the whole map to find the enemy watchtower nearest the player's capital,
 * the player's building nearest a position, the enemy stronghold and the neighbor of a tile that
 * is closest to a given tile.
 */
using System;
using UnityEngine;

namespace Garrolor.Game {
	class TutorialScenarioFactoryAnabia : TutorialScenarioFactory {
		/// <summary>
		/// Set once the defeat-kingdom scenario has been returned, so later calls with no enemy
		/// group return null instead of repeating it, for as long as this factory lives.
		/// </summary>
		bool _isLastTutorialShown;
		
		public TutorialScenarioFactoryAnabia(GameInfo gameInfo, GameObject scenarioRootGo) 
		: base(gameInfo, scenarioRootGo) {
		}
		
		#region ITutorialScenarioFactory Members

		public override ITutorialScenario GetNextScenario(ITutorialHelpTools helpTools) {
			var palace = _gameInfo.Map.CapitalTile.Building;
			var enemyCapital = GetEnemyCapitalTile();
			// With no palace on the capital tile, no scenario in this world applies.
			if(palace == null) { 
				return null;
			}
			
			// A level 5 palace is upgraded to level 6 before any other step.
			if(palace.Level == 5) {
				var upgradePalaceToLevelSix = _scenarioRoot.AddComponent<UpgradePalaceTutorialScenario>();
				upgradePalaceToLevelSix.Initialize(helpTools, palace, 6, _gameInfo);
				return upgradePalaceToLevelSix;
			}
			
			var closestTile = GetEnemyClosestTile();
			var enemy = default(UnitGroup);
			if(_gameInfo.Player.Realm.GetRealmUpgradeLevel(RealmUpgradeId.Walls) == 2) {
				// GetEnemyClosestTile falls back to the player's capital when no enemy watchtower
				// exists; in that case enemy stays null and the defeat-kingdom step is chosen.
				if(closestTile.UserId != _gameInfo.Player.Id) {
					// Picks an enemy group that is out of garrison and not standing on the enemy
					// capital.
					enemy = SelectGroup(closestTile.UserId, group => !group.IsInGarrison && (enemyCapital == null || group.Position != enemyCapital.Position));
				}
				
				if(enemy == null) {
					if(_isLastTutorialShown) {
						return null;
					}
					
					var destroyEnemyKingdomScenario = _scenarioRoot.AddComponent<DefeatEnemyKingdomTutorialScenario>();
					destroyEnemyKingdomScenario.Initialize(helpTools, enemyCapital, _gameInfo);
					_isLastTutorialShown = true;
					return destroyEnemyKingdomScenario;
				}
			}
			
			// Searches for a level 5 farm only when the player has no level 6 farm yet; that farm
			// must sit on a Grand tile next to the palace.
			var farm = SelectBuilding(_gameInfo.Player.Id, building => building.Type == TileBuildingId.Farm && building.Level == 6);
			if(farm == null) {
				farm = SelectBuilding(_gameInfo.Player.Id, building => building.Type == TileBuildingId.Farm && building.Level == 5 && building.Tile.Type == TileTypeId.Grand && TileHelpers.GetTileDistance(building.Position, palace.Position) == 1);
				if(farm != null) {
					var upgradeFarm = _scenarioRoot.AddComponent<UpgradeFarmTutorialScenario>();
					upgradeFarm.Initialize(helpTools, farm, 6, _gameInfo);
					return upgradeFarm;
				}
			}

            // A level 6 farm still on income schema index 0 has not had its resource switched.
            farm = SelectBuilding(_gameInfo.Player.Id, building => building.Type == TileBuildingId.Farm && building.Level == 6 && building.IncomeSchemaIndex == 0);
			if(farm != null) {
				var switchResource = _scenarioRoot.AddComponent<SwitchFarmResourceTutorialScenario>();
				switchResource.Initialize(helpTools, farm, 6, _gameInfo);
				return switchResource;
			}
			
			// The fallback capital tile belongs to the player, so with no enemy watchtower nothing
			// more is offered.
			if(closestTile.UserId == _gameInfo.Player.Id) {
				return null;
			}
			
			enemy = SelectGroup(closestTile.UserId, group => !group.IsInGarrison && (enemyCapital == null || group.Position != enemyCapital.Position));
			if(enemy == null) {
				// The backup unit array holds 10 Warrior units and 20 Archer units.
				var rukArray = new UnitArray(new[] { new UnitTypeCountPair(UnitTypeId.Warrior, 10), new UnitTypeCountPair(UnitTypeId.Archer, 20) });
				var helpScenario = _scenarioRoot.AddComponent<CreateBackupTutorialScenario>();
				// Targets the neighbor of the enemy watchtower tile that is nearest the player's
				// capital.
				var targetTile = GetClosestToTileNeighbor(closestTile, _gameInfo.Map.CapitalTileId);
				var targetTilePos = targetTile.Position;
                helpScenario.Initialize(helpTools, closestTile.UserId, targetTilePos, rukArray);
				return helpScenario;
			}
			
			var forum = SelectBuilding(closestTile.UserId, b => b.Type == TileBuildingId.Palace);
			// Passing default(TileBuildingId) makes the helper accept a player tile with any
			// building type.
			var closestTowerToPlayer = GetClosestToEnemyBuilding(closestTile.Position, TileBuildingId.Watchtower);
			var closestTileToEnemy = GetClosestToEnemyBuilding(closestTile.Position, default(TileBuildingId));
			// Measures how far the enemy group is from the player's nearest tile.
			var distance = TileHelpers.GetTileDistance(enemy.Position, closestTileToEnemy.Position);
			// An idle enemy more than one tile away gets the warning scenario rather than the
			// attack scenario.
			if(!enemy.IsTaskAssigned && distance > 1) {
				var attackWithEnemyScenario = _scenarioRoot.AddComponent<WeAreNotAloneTutorialScenario>();
				attackWithEnemyScenario.Initialize(helpTools, enemy, forum, closestTileToEnemy.Position);
				return attackWithEnemyScenario;
			}
			
			if(closestTowerToPlayer.Level == 5)	{
				var upgradeWatchtower = _scenarioRoot.AddComponent<UpgradeWatchtowerTutorialScenario>();
				upgradeWatchtower.Initialize(helpTools, closestTowerToPlayer, 6, _gameInfo);
				return upgradeWatchtower;
			}
			
			if(_gameInfo.Player.Realm.GetRealmUpgradeLevel(RealmUpgradeId.Walls) == 1) {
				var upgradeWallsTutorialScenario = _scenarioRoot.AddComponent<UpgradeWallsTutorialScenario>();
				upgradeWallsTutorialScenario.Initialize(helpTools, palace, 2, _gameInfo);
				return upgradeWallsTutorialScenario;
			}
			
			// Only a busy enemy or one standing next to the player's tile leads to the attack
			// scenario.
			if(enemy.IsTaskAssigned || distance == 1) {
				var attackWithEnemyScenario = _scenarioRoot.AddComponent<AttackWithEnemyOnTileTutorialScenario>();
				attackWithEnemyScenario.Initialize(helpTools, enemy, closestTileToEnemy.Tile, _gameInfo);
				return attackWithEnemyScenario;
			}
			
			return null;
		}

		
		#endregion
		
		/// <summary>
		/// Scans every tile for enemy-owned watchtowers that are neither neutral nor neutral camps
		/// and keeps the one nearest the player's capital; strict less-than keeps the first found
		/// on ties, and the capital tile is returned when none match.
		/// </summary>
		TileInfo GetEnemyClosestTile() {
			var dist = int.MaxValue;
			var result = _gameInfo.Map.CapitalTile;
			foreach(var tile in _gameInfo.Map) {
				if(!tile.IsNetural && !tile.IsNeturalCamp && tile.UserId != _gameInfo.Player.Id && tile.BuildingType == TileBuildingId.Watchtower) {
					var currentDistance = TileHelpers.GetTileDistance(_gameInfo.Map.CapitalTileId, tile.Position);
					if(currentDistance < dist) {
						dist = currentDistance;
						result = tile;
					}
				}
			}
			
			return result;
		}
		
		/// <summary>
		/// Considers only the player's tiles with the given building type, or all of them when the
		/// type is the default value, and returns the building nearest to the position; the
		/// capital's building is returned when nothing matches.
		/// </summary>
		ITileBuilding GetClosestToEnemyBuilding(TileId enemyPosition, TileBuildingId buildingId) {
			var dist = int.MaxValue;
			var result = _gameInfo.Map.CapitalTile.Building;
			foreach(var tile in _gameInfo.Map) {
				if(tile.UserId == _gameInfo.Player.Id) {
					if(tile.BuildingType == buildingId || buildingId == default(TileBuildingId)) {
						var currentDistance = TileHelpers.GetTileDistance(enemyPosition, tile.Position);
						if(currentDistance < dist) {
							dist = currentDistance;
							result = tile.Building;
						}
					}
				}
			}
			return result;
		}
		
		/// <summary>
		/// Returns the first stronghold not owned by the player, in map enumeration order, or null
		/// when there is none.
		/// </summary>
		TileInfo GetEnemyCapitalTile() {
			foreach(var tile in _gameInfo.Map) {
				if(tile.IsStronghold && tile.UserId != _gameInfo.Player.Id) {
					return tile;
				}
			}
			return null;
		}

		/// <summary>
		/// Checks the six neighbor directions 0 to 5 and keeps the nearest one to the given
		/// position. Ties keep the lower direction, so distances 3, 2, 2 pick direction 1. With no
		/// neighbors, the tile itself is returned.
		/// </summary>
		TileInfo GetClosestToTileNeighbor(TileInfo tile, TileId closestTilePos) {
			var dist = int.MaxValue;
			var result = tile;
			for(int i=0; i<6; ++i) {
				var neighbor = _gameInfo.Map.GetNeighbor(tile.Position, i);
				if(neighbor != null) {
					int currentDistance = TileHelpers.GetTileDistance(neighbor.Position, closestTilePos);
					if(currentDistance < dist) {
						result = neighbor;
						dist = currentDistance;
					}
				}
			}
			return result;
		}
	}
}
