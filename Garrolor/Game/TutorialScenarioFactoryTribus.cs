/*
 * Chooses the next tutorial scenario for the Tribus world from the player's state and what the
 * player has built. A New player is sent to create the palace. A Finished player goes through a
 * fixed chain: farm, storage, selecting the hero, moving it, capturing a tile, building a mine on
 * that tile, building a market, trading when bread is zero, and collecting all resources once.
 * Positions are fixed offsets from the capital. Any other state, a missing group, or a finished
 * chain returns null. Each scenario is added as a component to the scenario root and initialized
 * before it is returned.
 */
using UnityEngine;

namespace Garrolor.Game {
	class TutorialScenarioFactoryTribus : TutorialScenarioFactory {
		/// <summary>
		/// Set once the collect-resources scenario has been returned, so it is offered at most once
		/// per factory instance.
		/// </summary>
		bool _isCollectAllResourcesScenarioHandle;
		
		public TutorialScenarioFactoryTribus(GameInfo gameInfo, GameObject scenarioRootGo) 
		: base(gameInfo, scenarioRootGo) {
		}

		public override ITutorialScenario GetNextScenario(ITutorialHelpTools helpTools) {
			if(_gameInfo.Player.State == UserStateId.New) {
				// The predicate accepts any non-null group, so this takes the first group the
				// player owns.
				var group = SelectGroup(
					GameInfo.Instance.Player.Id, 
					group2 => group2 != null
				);
				// Places the palace one column right of and four rows above the realm capital; a
				// capital at (10, 10) gives (11, 6).
				var createPalacePos = new TileId(
					GameInfo.Instance.Player.Realm.CapitalPosition.X + 1,
					GameInfo.Instance.Player.Realm.CapitalPosition.Y - 4
				);
				var createPalaceScenario = _scenarioRoot.AddComponent<CreatePalaceTutorialScenario>();
				createPalaceScenario.Initialize(helpTools, group, createPalacePos, _gameInfo.Player.Name);
				return createPalaceScenario;
			}
			else if(_gameInfo.Player.State == UserStateId.Finished) {
				var farm = _gameInfo.Map.Buildings.GetBuilding(TileBuildingId.Farm, _gameInfo.Player.Id);
				if(farm == null) {
					// Farm goes one column left of the capital tile, so (10, 10) gives (9, 10).
					var tilePos = new TileId(
						_gameInfo.Map.CapitalTileId.X - 1,
						_gameInfo.Map.CapitalTileId.Y
					);
					var createFarmScenario = _scenarioRoot.AddComponent<CreateFarmTutorialScenario>();
					createFarmScenario.Initialize(helpTools, tilePos);
					return createFarmScenario;
				}
				
				var storage = _gameInfo.Map.Buildings.GetBuilding(TileBuildingId.Storage, _gameInfo.Player.Id);
				if(storage == null) {
					// Storage goes one column right of the capital tile, so (10, 10) gives (11,
					// 10).
					var storageTilePos = new TileId(
						_gameInfo.Map.CapitalTileId.X + 1,
						_gameInfo.Map.CapitalTileId.Y
					);
					var createStorageScenario = _scenarioRoot.AddComponent<CreateStorageTutorialScenario>();
					createStorageScenario.Initialize(helpTools, storageTilePos);
					return createStorageScenario;
				}
				
				var group = SelectGroup(
					GameInfo.Instance.Player.Id,
					group2 => group2 != null
				);
				if(group != null) {
					// This tile, two rows above the capital, so (10, 8) for a capital at (10, 10),
					// is where the hero moves, which tile it captures and where the mine is built.
					var storagePos = new TileId(
						_gameInfo.Map.CapitalTileId.X,
						_gameInfo.Map.CapitalTileId.Y - 2
					);
					// A group still on the realm capital first has to be selected and then moved.
					if(group.Position == GameInfo.Instance.Player.Realm.CapitalPosition) {
						// The current selection decides whether the select-hero step or the move
						// step comes next.
						if(group.Id != helpTools.GroupViewManager.SelectedGroupId) {
							var selectHeroScenario = _scenarioRoot.AddComponent<SelectHeroTutorialScenario>();
							selectHeroScenario.Initialize(helpTools, group);
							return selectHeroScenario;
						}
						else {
							var moveHeroToStorageScenario = _scenarioRoot.AddComponent<MoveHeroToTileTutorialScenario>();
							moveHeroToStorageScenario.Initialize(helpTools, group, storagePos);
							return moveHeroToStorageScenario;
						}
					}
					else {
						// The tile must belong to the player before the mine step, so capture
						// comes first.
						var storageTile = GameInfo.Instance.Map[storagePos];
						if(storageTile.UserId != GameInfo.Instance.Player.Id) {
							var captureTileScenario = _scenarioRoot.AddComponent<CaptureTileTutorialScenario>();
							captureTileScenario.Initialize(helpTools, group, storagePos);
							return captureTileScenario;
						}
						
						var mine = _gameInfo.Map.Buildings.GetBuilding(TileBuildingId.Mine, _gameInfo.Player.Id);
						if(mine == null) {
							var buildMineScenario = _scenarioRoot.AddComponent<CreateMineTutorialScenario>();
							buildMineScenario.Initialize(helpTools, storagePos, group);
							return buildMineScenario;
						}
						
						var market = _gameInfo.Map.Buildings.GetBuilding(TileBuildingId.Market, _gameInfo.Player.Id);
						if(market == null) {
							var marketPos = new TileId(
								_gameInfo.Map.CapitalTileId.X,
								_gameInfo.Map.CapitalTileId.Y - 1
							);
							var buildMarketScenario = _scenarioRoot.AddComponent<CreateMarketTutorialScenario>();
							buildMarketScenario.Initialize(helpTools, marketPos);
							return buildMarketScenario;
						}
						
						// With no bread in the realm, the player is taught to trade at the market,
						// which must exist by this point.
						if(_gameInfo.RealmStats.Resources[ResourceTypeId.Bread] == 0) {
							var marketPos = _gameInfo.Map.Buildings.GetBuilding(TileBuildingId.Market, _gameInfo.Player.Id).Position;
							var tradeInMarketSceanario = _scenarioRoot.AddComponent<MarketTradeTutorialScenario>();
							tradeInMarketSceanario.Initialize(helpTools, marketPos);
							return tradeInMarketSceanario;
						}
						
						if(!_isCollectAllResourcesScenarioHandle) {
							var collectResourcesScenario = _scenarioRoot.AddComponent<CollectAllResourcesTutorialScenario>();
							collectResourcesScenario.Initialize(helpTools);
							_isCollectAllResourcesScenarioHandle = true;
							return collectResourcesScenario;
						}
					}
				}
			}
			// Reached for any other player state, when no group exists, or when every step in the
			// chain is done.
			return null;
		}
	}
}
