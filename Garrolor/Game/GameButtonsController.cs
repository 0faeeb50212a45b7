/*
 * Routes taps on a map tile's menu buttons to dialogs, the store or game commands.
 * OnSubtileViewMenuButtonClicked hands the button id to a private dispatcher. The dispatcher first
 * refuses the construction-type buttons on a tile with an ongoing battle, then switches on the id
 * to open a dialog or call a helper. The boost, info, destroy and cancel helpers look at the
 * tile's own task and its building's task to choose what happens. After Dispose both public click
 * handlers do nothing, because each checks a field that Dispose sets to null.
 */
using System;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using PrineFen.Infrastructure;
using PrineFen.Foundation.Dialogs;

using Extensions = PrineFen.Foundation.Unity.UnityExtensions;

namespace Garrolor.Game
{
	internal class GameButtonsController : IDisposable
	{
		// Fields
		GameInfo _gameInfo;
		IUnityAppServices _appServices;
		IGameAppTools _gameAppTools;
		IGameCommands _gameCommands;
		INotificationService _notifications;
		
		
		// Constructors
		public GameButtonsController(GameInfo gameInfo, IUnityAppServices appServices, IGameAppTools gameAppTools, IGameCommands gameCommands, INotificationService notifications)
		{
			_gameInfo = gameInfo;
			_appServices = appServices;
			_gameAppTools = gameAppTools;
			_gameCommands = gameCommands;
			_notifications = notifications;
		}


		// Methods
		public void OnTileInfoClicked(TileInfo tile)
		{
			if (_gameAppTools != null)
				_gameAppTools.OpenTileInfoDialog(tile);
		}


		public void OnSubtileViewMenuButtonClicked(SubtileButtonId buttonId, TileInfo tile)
		{
			BuildingButtonAction(buttonId, tile);
		}


		public void Dispose()
		{
			this._gameInfo = null;
			this._appServices = null;
			this._gameAppTools = null;
			this._gameCommands = null;
		}


		void BuildingButtonAction(SubtileButtonId buttonId, TileInfo tile)
		{
			// Any null service, such as after Dispose, turns every button into a no-op.
			if (_gameInfo == null || _appServices == null || _gameAppTools == null || _gameCommands == null)
				return;

			//Start battle check
			if (_gameInfo.TaskManager.Battles.ContainsTile(tile.Position))
			{
			    // Only these four buttons, which change buildings or roads, are blocked while a
			    // battle covers the tile. Boost, info, cancel and the other buttons still go
			    // through. The block shows a localized notice in the middle of the screen and
			    // returns before the switch.
			    if ((buttonId == SubtileButtonId.Construct)
			     || (buttonId == SubtileButtonId.Upgrade)
			     || (buttonId == SubtileButtonId.DestroyBuilding)
			     || (buttonId == SubtileButtonId.RoadsUpgrade))
			    {
			        _notifications.ShowNotification(Extensions.Localized("battles.battle_on_tile"), NotificationScreenPositionId.Middle);
				    return;
    			}
            }
			//End battle check
			

			switch (buttonId)
				{
					case SubtileButtonId.Construct:
					{
						_gameAppTools.OpenCreateNewBuildingDialog(tile);
					} break;

					case SubtileButtonId.Upgrade:
					{
						// Upgrade opens the same building info dialog as Info, but passes false
						// where OnInfoClicked passes true.
						_gameAppTools.OpenBuildingInfoDialog(tile, tile.Building.Type, false);
					} break;

					case SubtileButtonId.Boost:
					{
						OnBoostClicked(tile);
					} break;

					case SubtileButtonId.Info:
					{
						OnInfoClicked(tile);
					} break;

					case SubtileButtonId.Choose:
					{
						_gameAppTools.OpenChooseResourceDialog(tile);
					} break;

					case SubtileButtonId.DevelopRealm:
					{
						_gameAppTools.OpenTrainUnitDialog(tile);
					} break;

					case SubtileButtonId.HeroTrain:
					{
						_gameAppTools.OpenHeroRespawnDialog(tile);
					} break;

					case SubtileButtonId.RoadsUpgrade:
					{
						_gameAppTools.OpenUpgradeRoadsDialog(tile);
					} break;

					case SubtileButtonId.RealmUpgrade:
					{
						_gameAppTools.OpenRealmUpgradeDialog(tile);
					} break;

					// RealmStatsUpgrade opens the same realm upgrade dialog as RealmUpgrade.
					case SubtileButtonId.RealmStatsUpgrade:
					{
						_gameAppTools.OpenRealmUpgradeDialog(tile);
					} break;


					case SubtileButtonId.Market:
					{
						_gameAppTools.OpenMarketDialog(tile);
					} break;

					case SubtileButtonId.Diplomacy:
					{
						_gameAppTools.OpenDiplomacyDialog(tile);
					} break;

					case SubtileButtonId.Storage:
					{
						_gameAppTools.OpenStorageDialog(tile);
					} break;


					case SubtileButtonId.Garrison:
					{
						_gameAppTools.OpenGarrisonDialog(tile);
					} break;
					
					case SubtileButtonId.Blacksmith:
					{
						_gameAppTools.OpenBlacksmithDialog(tile);
					} break;
					
					
					
					case SubtileButtonId.Cancel:
					{
						OnCancelTaskClicked(tile);
					} break;

					case SubtileButtonId.DestroyBuilding:
					{
						OnDestroyBuildingClicked(tile);
					} break;
				}
		}


		void OnBoostClicked(TileInfo tile)
		{
			// Boosting needs a running task on the tile or on its building, otherwise nothing
			// happens. If both have one, the tile's own task and queue are chosen over the
			// building's.
			if (tile.IsTaskAssigned || (tile.HasBuilding && tile.Building.IsTaskAssigned))
			{
				// get tile actions to boost
				var actionToBoost = tile.IsTaskAssigned ? tile.Task : tile.Building.Task;
				var queuedActions = tile.IsTaskAssigned ? tile.QueuedTasks : tile.Building.QueuedTasks;

				// calculate cost of boosting tile actions
				var price = _gameInfo.Rules.GetBoostPrice(actionToBoost) + _gameInfo.Rules.GetBoostPrice(queuedActions);
				// The price adds the boosters for the current task and for every queued task, and
				// that sum is compared with the realm's stock. For example, a price of 3 plus 2
				// against 4 held boosters gives 5 > 4, so the store opens and nothing is boosted.
				if (price.Boosters <= _gameInfo.RealmStats.Resources.Boosters)
				{
					_gameCommands.Boost.BoostTask(tile, actionToBoost);
				}
				else
				{
					_gameAppTools.OpenStore();
				}
			}
		}


		void OnInfoClicked(TileInfo tile)
		{
			ITileBuilding building = tile.Building;
			TileBuildingId id = tile.Building.Type;
			// A tile whose building type is still None but whose building has a construction task
			// shows info for the type being built. Any other task type leaves the id as None.
			if ((id == TileBuildingId.None) && building.IsTaskAssigned)
			{
				if (building.Task is TileBuildingConstruction)
				{
					id = ((TileBuildingConstruction)building.Task).BuildingType;
				}
			}
			_gameAppTools.OpenBuildingInfoDialog(tile, id, true);
		}


		void OnDestroyBuildingClicked(TileInfo tile)
		{
			//Check if garrison destroyed, we cannot destroy garrison with units
			var showOpenBuildingDialog = true;
			var message = string.Empty;
			var title = string.Empty;
			
			// Only a garrison is checked. The first non-empty unit group stopped on its position
			// is enough to show a warning box instead of the destroy dialog.
			if (tile.BuildingType == TileBuildingId.Garrison)
			{
				var tileUnits = _gameInfo.UnitManager.Groups.Select(tile.Position);
				foreach (var tileUnit in tileUnits)
				{
					if (!tileUnit.IsEmpty && (tileUnit.Status == UnitStatusId.Stopped))
					{
						message = Extensions.Localized("destroy_building_confirm.destroy_garrison_text");
						title = Extensions.Localized("destroy_building_confirm.destroy_garrison_title");
						showOpenBuildingDialog = false;
						break;
					}
				}
			}
			
			if (showOpenBuildingDialog)
			{
				_gameAppTools.OpenDestroyBuildingDialog(tile);
			}
			else
			{
				_appServices.MessageBox(message, title, PopupMessageTypeId.Warning);
			}
			
		}


		void OnCancelTaskClicked(TileInfo tile)
		{
			// A road construction task on the tile itself takes precedence. Otherwise the type of
			// the building's task picks the matching cancel command, and any other building task
			// falls back to the destroy dialog. With no task on either, nothing happens.
			if (tile.IsTaskAssigned && tile.Task is TileRoadsConstruction)
			{
				_gameAppTools.OpenCancelRoadDialog(tile);
			}
			else if (tile.Building.IsTaskAssigned)
			{
				TileBuildingTask task = tile.Building.Task;

				if (task is UnitUpgrade)
				{
					_gameCommands.Units.CancelUpgradeUnit(tile, task as UnitUpgrade);
				}
				else if (task is RealmUpgrade)
				{
					_gameCommands.Realm.CancelUpgrade(tile, task as RealmUpgrade);
				}
				else if (task is UnitSpawn)
				{
					_gameCommands.Units.CancelUnitSpawn(tile, task as UnitSpawn);
				}
				else if (task is HeroSpawn)
				{
					_gameCommands.Units.CancelHeroSpawn(tile, task as HeroSpawn);
				}
				else
				{
					_gameAppTools.OpenDestroyBuildingDialog(tile);
				}
			}
		}
	}
}
