/*
 * Drives the action menu shown for a selected tile. UpdateMenu picks one of two layouts: one for a
 * tile with a building and one for an empty tile. Each layout switches button GameObjects on or
 * off and sets their interactable state from the tile's and the building's tasks. Awake wires
 * every button's click to OnButtonClicked with a SubtileButtonId, which forwards the id to
 * MenuButtonClicked subscribers, and OnDestroy removes those listeners. UpdateBoostPrice can only
 * narrow the Boost button's interactable state, so it belongs after a layout has run.
 */
using System;
using PrineFen.Foundation.Unity;
using Garrolor.GameLogic;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
	internal class GameUiController_SubtileView : MonoBehaviour, IGameUi_Subtile
	{
		[SerializeField]
		[Header("Root")]
		private GameObject _root;

		[SerializeField]
		private GameObject _nameRoot;

		[SerializeField]
		private GameObject _buildingLevelRoot;

		[SerializeField]
		private GameObject _buttonsRoot;

		[Header("Text")]
		[SerializeField]
		private Text _buildingName;

		[SerializeField]
		private Text _buildingLevel;

		[SerializeField]
		private ResourceValueBehaviour _boostPrice;

		[SerializeField]
		[Header("Progress")]
		private GameBuildingFrame _progressFrame;

		[Header("Buttons")]
		[SerializeField]
		private ButtonHolder _boostButton;

		[SerializeField]
		private ButtonHolder _upgradeButton;

		[SerializeField]
		private ButtonHolder _cancelButton;

		[SerializeField]
		private ButtonHolder _destroyButton;

		[SerializeField]
		private ButtonHolder _infoButton;

		[SerializeField]
		private ButtonHolder _switchIncomeButtonFarm;

		[SerializeField]
		private ButtonHolder _switchIncomeButtonSawmill;

		[SerializeField]
		private ButtonHolder _switchIncomeButtonMine;

		[SerializeField]
		private ButtonHolder _buildButton;

		[SerializeField]
		private ButtonHolder _trainUnitButton;

		[SerializeField]
		private ButtonHolder _trainHeroButton;

		[SerializeField]
		private ButtonHolder _upgradeRoadsButton;

		[SerializeField]
		private ButtonHolder _realmUpgradeButton;

		[SerializeField]
		private ButtonHolder _marketButton;

		[SerializeField]
		private ButtonHolder _embassyButton;

		[SerializeField]
		private ButtonHolder _storaButton;

		[SerializeField]
		private ButtonHolder _garrisonButton;

		[SerializeField]
		private ButtonHolder _blacksmithButton;

		[SerializeField]
		private ButtonHolder _palaceRealmUpgradeButton;

		[SerializeField]
		private ButtonHolder _embasyRealmUpgradeButton;

		/// <summary>
		/// Backing delegate for MenuButtonClicked. It stays null until someone subscribes, and
		/// OnButtonClicked checks for that before invoking.
		/// </summary>
		private Action<SubtileButtonId> _menuButtonClickedHandler;

		/// <summary>
		/// Pairs a button with the GameObject whose active flag shows or hides it. Layouts set
		/// visibility through GameObject and enablement through Buttton.interactable. Awake and
		/// OnDestroy dereference Buttton on every holder, so each one needs a button assigned.
		/// </summary>
		[Serializable]
		public struct ButtonHolder
		{
			[SerializeField]
			public Button Buttton;

			[SerializeField]
			public GameObject GameObject;
		}

		public event Action<SubtileButtonId> MenuButtonClicked
		{
			add
			{
				_menuButtonClickedHandler += value;
			}
			remove
			{
				_menuButtonClickedHandler -= value;
			}
		}

		[Tutorial]
		public Button GetButton(SubtileButtonId buttonId)
		{
			// SwitchIncome always returns the farm button and RealmUpgrade always returns the
			// castle one. The mine, sawmill and embassy realm-upgrade buttons raise those same ids
			// but are not reachable here.
			switch(buttonId)
			{
				case SubtileButtonId.BuildMenuSwitch:
					return _buildButton.Buttton;
				case SubtileButtonId.Blacksmith:
					return _blacksmithButton.Buttton;
				case SubtileButtonId.Boost:
					return _boostButton.Buttton;
				case SubtileButtonId.Cancel:
					return _cancelButton.Buttton;
				case SubtileButtonId.Destroy:
					return _destroyButton.Buttton;
				case SubtileButtonId.Embassy:
					return _embassyButton.Buttton;
				case SubtileButtonId.Garrison:
					return _garrisonButton.Buttton;
				case SubtileButtonId.Info:
					return _infoButton.Buttton;
				case SubtileButtonId.Market:
					return _marketButton.Buttton;
				case SubtileButtonId.PalaceRealmUpgrade:
					return _palaceRealmUpgradeButton.Buttton;
				case SubtileButtonId.RealmUpgrade:
					return _realmUpgradeButton.Buttton;
				case SubtileButtonId.Stora:
					return _storaButton.Buttton;
				case SubtileButtonId.SwitchIncome:
					return _switchIncomeButtonFarm.Buttton;
				case SubtileButtonId.TrainHero:
					return _trainHeroButton.Buttton;
				case SubtileButtonId.TrainUnit:
					return _trainUnitButton.Buttton;
				case SubtileButtonId.Upgrade:
					return _upgradeButton.Buttton;
				case SubtileButtonId.UpgradeRoadsMenuSwitch:
					return _upgradeRoadsButton.Buttton;
			}
			// Ids with no case above get null, so callers must check the result.
			return null;
		}

		public bool Visible
		{
			get
			{
				// activeSelf reports only the root's own flag, so this can be true while an
				// inactive parent keeps the menu off screen.
				return _root.activeSelf;
			}
			set
			{
				_root.SetActive(value);
			}
		}

		public void UpdateMenu(TileInfo tileInfo, bool isPlayerTile)
		{
			ITileBuilding building = tileInfo.Building;
			// A tile with a building, even one still under construction, gets the building layout;
			// a tile without one gets the new-building layout.
			if(building != null)
			{
				TileBuildingTask task = building.Task;
				// For a construction task, the whole menu root is shown only when the construction
				// names a real building type and is hidden for None. For any other task, or no
				// task, the root's active state is left as it was.
				if(task != null && task is TileBuildingConstruction)
				{
					TileBuildingConstruction buildingTask = task as TileBuildingConstruction;
					this._root.SetActive(buildingTask.BuildingType != TileBuildingId.None);
				}
				ResetMenu(tileInfo, isPlayerTile);
			}
			else
			{
				ResetNewBuildingMenu(tileInfo, isPlayerTile);
			}
		}

		public void UpdateBoostPrice(int boostPrice, bool isEnabled)
		{
			// In the tutorial world the label shows localized text instead of the price number.
			if(GameInfo.Instance.World.Type == WorldTypeId.Tutorial)
			{
				_boostPrice.SetValue(UnityExtensions.Localized("tutorial.scenario.third.free_boost_label"), isEnabled);
			}
			else
			{
				_boostPrice.SetValue(boostPrice, isEnabled);
			}
			// &= can only clear the flag. True keeps what the last layout set, while false
			// disables Boost until the next UpdateMenu. For example, a layout sets true, a call
			// with false gives false, and a later call with true still leaves it false.
			_boostButton.Buttton.interactable &= isEnabled;
		}

		/// <summary>
		/// Several buttons share an id. All three income switches send SwitchIncome, and both
		/// realm-upgrade buttons for castle and embassy send RealmUpgrade, so subscribers cannot
		/// tell them apart.
		/// </summary>
		private void Awake()
		{
			//switch buttons
			_switchIncomeButtonFarm.Buttton.onClick.AddListener(() => OnButtonClicked(SubtileButtonId.SwitchIncome));
			_switchIncomeButtonMine.Buttton.onClick.AddListener(() => OnButtonClicked(SubtileButtonId.SwitchIncome));
			_switchIncomeButtonSawmill.Buttton.onClick.AddListener(() => OnButtonClicked(SubtileButtonId.SwitchIncome));
			//common control buttons
			_upgradeButton.Buttton.onClick.AddListener(() => OnButtonClicked(SubtileButtonId.Upgrade));
			_boostButton.Buttton.onClick.AddListener(() => OnButtonClicked(SubtileButtonId.Boost));
			_infoButton.Buttton.onClick.AddListener(() => OnButtonClicked(SubtileButtonId.Info));
			_cancelButton.Buttton.onClick.AddListener(() => OnButtonClicked(SubtileButtonId.Cancel));
			_destroyButton.Buttton.onClick.AddListener(() => OnButtonClicked(SubtileButtonId.Destroy));
			//New building buttons
			_buildButton.Buttton.onClick.AddListener(() => OnButtonClicked(SubtileButtonId.BuildMenuSwitch));
			//Train buttons
			_trainHeroButton.Buttton.onClick.AddListener(() => OnButtonClicked(SubtileButtonId.TrainHero));
			_trainUnitButton.Buttton.onClick.AddListener(() => OnButtonClicked(SubtileButtonId.TrainUnit));
			//Road buttons
			_upgradeRoadsButton.Buttton.onClick.AddListener(() => OnButtonClicked(SubtileButtonId.UpgradeRoadsMenuSwitch));
			//Realm upgrade buttons
			_realmUpgradeButton.Buttton.onClick.AddListener(() => OnButtonClicked(SubtileButtonId.RealmUpgrade));
			_palaceRealmUpgradeButton.Buttton.onClick.AddListener(() => OnButtonClicked(SubtileButtonId.PalaceRealmUpgrade));
			_embasyRealmUpgradeButton.Buttton.onClick.AddListener(() => OnButtonClicked(SubtileButtonId.RealmUpgrade));
			//Building upgrade buttons
			_marketButton.Buttton.onClick.AddListener(() => OnButtonClicked(SubtileButtonId.Market));
			_embassyButton.Buttton.onClick.AddListener(() => OnButtonClicked(SubtileButtonId.Embassy));
			_storaButton.Buttton.onClick.AddListener(() => OnButtonClicked(SubtileButtonId.Stora));
			_garrisonButton.Buttton.onClick.AddListener(() => OnButtonClicked(SubtileButtonId.Garrison));
			_blacksmithButton.Buttton.onClick.AddListener(() => OnButtonClicked(SubtileButtonId.Blacksmith));
		}

		/// <summary>
		/// Removes every runtime listener on the same twenty buttons wired in Awake, including any
		/// that other code added to them.
		/// </summary>
		private void OnDestroy()
		{
			_switchIncomeButtonFarm.Buttton.onClick.RemoveAllListeners();
			_switchIncomeButtonMine.Buttton.onClick.RemoveAllListeners();
			_switchIncomeButtonSawmill.Buttton.onClick.RemoveAllListeners();
			_upgradeButton.Buttton.onClick.RemoveAllListeners();
			_boostButton.Buttton.onClick.RemoveAllListeners();
			_infoButton.Buttton.onClick.RemoveAllListeners();
			_cancelButton.Buttton.onClick.RemoveAllListeners();
			_destroyButton.Buttton.onClick.RemoveAllListeners();
			_buildButton.Buttton.onClick.RemoveAllListeners();
			_trainUnitButton.Buttton.onClick.RemoveAllListeners();
			_trainHeroButton.Buttton.onClick.RemoveAllListeners();
			_upgradeRoadsButton.Buttton.onClick.RemoveAllListeners();
			_realmUpgradeButton.Buttton.onClick.RemoveAllListeners();
			_embasyRealmUpgradeButton.Buttton.onClick.RemoveAllListeners();
			_palaceRealmUpgradeButton.Buttton.onClick.RemoveAllListeners();
			_embassyButton.Buttton.onClick.RemoveAllListeners();
			_marketButton.Buttton.onClick.RemoveAllListeners();
			_storaButton.Buttton.onClick.RemoveAllListeners();
			_garrisonButton.Buttton.onClick.RemoveAllListeners();
			_blacksmithButton.Buttton.onClick.RemoveAllListeners();
		}

		/// <summary>
		/// Layout for a tile without a building. Build is always shown, and Boost and Cancel only
		/// while a tile task is assigned. Upgrade, Destroy, Info, the level row and every
		/// building-specific button are hidden. The road upgrade button's visibility is not changed
		/// here, only its interactable state.
		/// </summary>
		private void ResetNewBuildingMenu(TileInfo tile, bool isPlayerTile)
		{
			Task buildingTask = tile.Task;
			bool isTaskAssigned = tile.IsTaskAssigned;
			// True means Boost and Cancel get disabled below: the tile is suspended, or a task is
			// assigned but not yet initialized. && binds before ||, so suspension alone is enough.
			bool interactableTasks = tile.IsSuspended || isTaskAssigned && !buildingTask.IsInitialized;
			// Any ridge makes the tile count as Swamp for naming. Because Swamp is excluded below,
			// a ridged tile of any type shows no name row.
			TileTypeId tileType = tile.RidgeId == TileRidgeId.Nothing ? tile.Type : TileTypeId.Swamp;
			// Plain, Swamp, Hills and Mountains tiles have no name row; every other type shows
			// one.
			bool isActiveTileNameRoot = tileType != TileTypeId.Plain && tileType != TileTypeId.Swamp && tileType != TileTypeId.Hills && tileType != TileTypeId.Mountains;
			this._buttonsRoot.SetActive(isPlayerTile);
			this._upgradeButton.GameObject.SetActive(false);
			this._destroyButton.GameObject.SetActive(false);
			this._infoButton.GameObject.SetActive(false);
			this._buildButton.GameObject.SetActive(true);
			this._boostButton.GameObject.SetActive(isTaskAssigned);
			this._cancelButton.GameObject.SetActive(isTaskAssigned);
			this._nameRoot.SetActive(isActiveTileNameRoot);
			if(isActiveTileNameRoot)
			{
				// A bonus chest replaces the tile-type name. When the name row is hidden, the name
				// text is left untouched.
				if(tile.BonusChest != null)
				{
					_buildingName.text = UnityExtensions.Localized("game.tiles.bounus_chest.name");
				}
				else
				{
					_buildingName.text = MessageHelpers.GetLocalizedTileName(tileType);
				}
			}
			this._buildingLevelRoot.SetActive(false);
			this._trainUnitButton.GameObject.SetActive(false);
			this._trainHeroButton.GameObject.SetActive(false);
			this._switchIncomeButtonFarm.GameObject.SetActive(false);
			this._switchIncomeButtonMine.GameObject.SetActive(false);
			this._switchIncomeButtonSawmill.GameObject.SetActive(false);
			this._realmUpgradeButton.GameObject.SetActive(false);
			this._embasyRealmUpgradeButton.GameObject.SetActive(false);
			this._palaceRealmUpgradeButton.GameObject.SetActive(false);
			this._marketButton.GameObject.SetActive(false);
			this._storaButton.GameObject.SetActive(false);
			this._garrisonButton.GameObject.SetActive(false);
			this._blacksmithButton.GameObject.SetActive(false);
			this._embassyButton.GameObject.SetActive(false);
			// Build and road upgrade lock whenever a tile task is assigned, separately from the
			// suspended and uninitialized checks that drive Boost and Cancel.
			this._upgradeRoadsButton.Buttton.interactable = !isTaskAssigned;
			this._buildButton.Buttton.interactable = !isTaskAssigned;
			this._boostButton.Buttton.interactable = !interactableTasks;
			this._cancelButton.Buttton.interactable = !interactableTasks;
			this._progressFrame.UpdateFrame(buildingTask);
		}

		/// <summary>
		/// Layout for a tile with a building. A task on the tile itself takes priority over the
		/// building's own task, both for the current task and for the queue.
		/// </summary>
		private void ResetMenu(TileInfo tile, bool isPlayerTile)
		{
			Task buildingTask = (tile.IsTaskAssigned ? tile.Task : tile.Building.Task);
			TileTask[] queuedTasks = (tile.IsTaskAssigned ? tile.QueuedTasks : tile.Building.QueuedTasks);
			// lastBuildingTask is the end of the queue, or the current task when the queue is
			// empty; with three queued tasks it is queuedTasks[2]. The queue array is read without
			// a null check.
			Task lastBuildingTask = buildingTask;
			if(queuedTasks.Length > 0)
			{
				lastBuildingTask = queuedTasks[queuedTasks.Length - 1];
			}
			ITileBuilding building = tile.Building;
			bool isTaskAssigned = tile.IsTaskAssigned;
			bool isBuildingTaskAssigned = building.IsTaskAssigned;
			bool isBuildingConstruction = isBuildingTaskAssigned && building.Task is TileBuildingConstruction;
			bool hasBuildingTask = isTaskAssigned || isBuildingTaskAssigned;
			// Special buttons are usable when neither tile nor building has a task. They are also
			// usable when the building's task is anything but a construction, whether or not the
			// tile also has a task. A tile task alone, or a construction, disables them.
			bool isEnabledButtons = !hasBuildingTask || ((isBuildingTaskAssigned && !isBuildingConstruction));
			// True locks Boost and Cancel. That happens when the tile or building is suspended, or
			// when a task exists and the current or last queued task is not initialized. An
			// initialized current task with an uninitialized one queued behind it still locks
			// them.
			bool interactableTasks = tile.IsSuspended || building.IsSuspended || (hasBuildingTask && (!buildingTask.IsInitialized || !lastBuildingTask.IsInitialized));
			// The level label shows at least 1, so a level 0 building under construction reads 1.
			int buildingLevel = Mathf.Max(1, (int)building.Level);
			TileBuildingId buildingType = building.Type;
			// A building with no type yet takes its name and per-type buttons from the
			// construction's target type.
			if(buildingType == TileBuildingId.None && isBuildingConstruction)
			{
				buildingType = (buildingTask as TileBuildingConstruction).BuildingType;
			}
			this._buildingLevel.text = (buildingLevel).ToString();
			this._buildingName.text = buildingType == TileBuildingId.NeutralCamp ? MessageHelpers.GetLocalizedNeturalCampName(tile.Building.Level) : MessageHelpers.GetLocalizedBuildingName(buildingType, 0);
			this._buildingLevelRoot.SetActive(true);
			this._nameRoot.SetActive(true);
			this._buttonsRoot.SetActive(isPlayerTile);
			this._buildButton.GameObject.SetActive(false);
			this._infoButton.GameObject.SetActive(true);
			// Upgrade shows only when there is no task and the building is below the max level for
			// building.Type. That is the building's own type, not a construction target.
			this._upgradeButton.GameObject.SetActive(building.Level < GameConstants.GetMaxBuildingLevel(building.Type) && !hasBuildingTask);
			this._boostButton.GameObject.SetActive(hasBuildingTask);
			// Destroy is hidden while any task runs, on the capital, and on a RoyalCourt tile.
			this._destroyButton.GameObject.SetActive(!(hasBuildingTask || tile.IsCapital || tile.BuildingType == TileBuildingId.RoyalCourt));
			this._cancelButton.GameObject.SetActive(hasBuildingTask);
			this._trainUnitButton.GameObject.SetActive(buildingType == TileBuildingId.Barracks);
			this._trainHeroButton.GameObject.SetActive(buildingType == TileBuildingId.Altar);
			this._switchIncomeButtonFarm.GameObject.SetActive(buildingType == TileBuildingId.Farm);
			this._switchIncomeButtonMine.GameObject.SetActive(buildingType == TileBuildingId.Mine);
			this._switchIncomeButtonSawmill.GameObject.SetActive(buildingType == TileBuildingId.Sawmill);
			this._realmUpgradeButton.GameObject.SetActive(buildingType == TileBuildingId.Castle);
			this._embasyRealmUpgradeButton.GameObject.SetActive(buildingType == TileBuildingId.Embassy);
			// Palace and RoyalCourt share the palace realm-upgrade button. An Embassy shows both
			// its own button and the embassy realm-upgrade button.
			this._palaceRealmUpgradeButton.GameObject.SetActive(buildingType == TileBuildingId.Palace || buildingType == TileBuildingId.RoyalCourt);
			this._marketButton.GameObject.SetActive(buildingType == TileBuildingId.Market);
			this._storaButton.GameObject.SetActive(buildingType == TileBuildingId.Storage);
			this._garrisonButton.GameObject.SetActive(buildingType == TileBuildingId.Garrison);
			this._blacksmithButton.GameObject.SetActive(buildingType == TileBuildingId.Blacksmith);
			this._embassyButton.GameObject.SetActive(buildingType == TileBuildingId.Embassy);
			this._upgradeRoadsButton.Buttton.interactable = !hasBuildingTask;
			this._boostButton.Buttton.interactable = !interactableTasks;
			this._upgradeButton.Buttton.interactable = !hasBuildingTask;
			this._trainHeroButton.Buttton.interactable = isEnabledButtons;
			this._trainUnitButton.Buttton.interactable = isEnabledButtons;
			this._marketButton.Buttton.interactable = isEnabledButtons;
			this._storaButton.Buttton.interactable = isEnabledButtons;
			// Garrison ignores tasks and needs only a level above 0, unlike the other per-type
			// buttons.
			this._garrisonButton.Buttton.interactable = building.Level > 0;
			this._blacksmithButton.Buttton.interactable = isEnabledButtons;
			this._switchIncomeButtonFarm.Buttton.interactable = isEnabledButtons;
			this._switchIncomeButtonMine.Buttton.interactable = isEnabledButtons;
			this._switchIncomeButtonSawmill.Buttton.interactable = isEnabledButtons;
			this._realmUpgradeButton.Buttton.interactable = isEnabledButtons;
			this._embasyRealmUpgradeButton.Buttton.interactable = isEnabledButtons;
			this._palaceRealmUpgradeButton.Buttton.interactable = isEnabledButtons;
			this._embassyButton.Buttton.interactable = isEnabledButtons;
			// Cancel needs a task and the same unlocked state as Boost.
			this._cancelButton.Buttton.interactable = hasBuildingTask && !interactableTasks;
			GameInfo info = GameInfo.Instance;
			// This applies to a Garrison tile that is not the player's, when both realm upgrades
			// checked here are above level 0. In that case the garrison-only menu below can
			// replace the normal layout.
			if(!isPlayerTile && tile.Building.Type == TileBuildingId.Garrison && info.Player.Realm.GetRealmUpgradeLevel(RealmUpgradeId.Unkn, null) > 0 && info.Player.Realm.GetRealmUpgradeLevel(RealmUpgradeId.TroopsAttr6, null) > 0)
			{
				// Checks neighbour directions 0 to 5 and stops at the first neighbouring group
				// that contains a Pero unit.
				for(int i = 0; i < 6; i++)
				{
					TileId tileId = TileHelpers.GetTileNeighborId(tile.Position, i);
					UnitGroup group = info.UnitManager.Groups.SelectOne(tileId);
					if(group != null && group.ContainsUnit(UnitTypeId.Pero))
					{
						// The buttons root is forced on although isPlayerTile being false hid it
						// above; every button except Garrison is then hidden.
						this._buttonsRoot.SetActive(true);
						this.HideAllButtons();
						this._garrisonButton.GameObject.SetActive(true);
						break;
					}
				}
			}
			this._progressFrame.UpdateFrame(buildingTask);
		}

		/// <summary>
		/// Deactivates every holder's GameObject, including the road upgrade button, which neither
		/// layout hides.
		/// </summary>
		private void HideAllButtons()
		{
			this._garrisonButton.GameObject.SetActive(false);
			this._upgradeRoadsButton.GameObject.SetActive(false);
			this._trainUnitButton.GameObject.SetActive(false);
			this._trainHeroButton.GameObject.SetActive(false);
			this._switchIncomeButtonFarm.GameObject.SetActive(false);
			this._switchIncomeButtonMine.GameObject.SetActive(false);
			this._switchIncomeButtonSawmill.GameObject.SetActive(false);
			this._realmUpgradeButton.GameObject.SetActive(false);
			this._embasyRealmUpgradeButton.GameObject.SetActive(false);
			this._palaceRealmUpgradeButton.GameObject.SetActive(false);
			this._marketButton.GameObject.SetActive(false);
			this._storaButton.GameObject.SetActive(false);
			this._blacksmithButton.GameObject.SetActive(false);
			this._embassyButton.GameObject.SetActive(false);
			this._cancelButton.GameObject.SetActive(false);
			this._buildButton.GameObject.SetActive(false);
			this._infoButton.GameObject.SetActive(false);
			this._upgradeButton.GameObject.SetActive(false);
			this._boostButton.GameObject.SetActive(false);
			this._destroyButton.GameObject.SetActive(false);
			this._cancelButton.GameObject.SetActive(false);
		}

		private void OnButtonClicked(SubtileButtonId buttonId)
		{
			if(_menuButtonClickedHandler != null)
			{
				_menuButtonClickedHandler(buttonId);
			}
		}
	}
}
