/*
 * Fullscreen barracks state for creating units on one tile. It keeps a local copy of the realm
 * stats so the UI can deduct costs at once. While the building has a task, clicks are merged into
 * runs of the same unit type that Update sends every 0.35 seconds, and runs still pending are sent
 * on pop; with no task, each click is sent at once. RealmStats sync events overwrite the local
 * copy only after 5 seconds of running-task time, and cancel and boost let the next sync through.
 * OnPush reads the arguments, OnLevelLoaded builds the copy and subscribes to events, and OnPop
 * unsubscribes.
 */
using System;
using System.Collections.Generic;
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
	public class CreateUnitState : GarrolorFullscreenStateWithBoostButton
	{
		private const float _callCreateUnitCommandInterval = 0.35f;
		private const float _statsUpdateInterval = 5f;

		private GameInfo _gameInfo;
		private TileInfo _tile;
		private IGameCommands _gameCommands;
		private int _playerId;
		private CreateUnitBehaviour _stateBehaviour;
		private float _timer;
		private float _statsTimer;
		private bool _wasMultiTouchEnabled;

		/// <summary>
		/// Pending create requests in click order. Consecutive clicks on the same type are merged
		/// into one entry's count.
		/// </summary>
		private readonly LinkedList<CreateUnitData> _spawnDataList = new LinkedList<CreateUnitData>();

		private RealmStatsCopy _realmStatsLocal;

		private struct CreateUnitData
		{
			public UnitTypeId UnitType;
			public int Count;
		}

		public GameInfo GameData
		{
			get { return _gameInfo; }
		}

		public TileInfo Tile
		{
			get { return _tile; }
		}

		public bool AnimationDone
		{
			get { return _stateBehaviour != null && _stateBehaviour.AnimationDone; }
		}

		public void CreateUnit(UnitTypeId unitType)
		{
			var level = _gameInfo.Player.Realm.GetUnitTypeLevel(unitType);
			ResourceArray price = _gameInfo.Rules.GetUnitSpawnPrice(unitType, level);
			int limitPrice = _gameInfo.Rules.GetUnitLimit(unitType);

			// While a task is running, the click is checked against the local stats and queued.
			// With no task, the command is sent immediately with no check here.
			if (_tile.Building.IsTaskAssigned)
			{
				bool isResourceEnough = _realmStatsLocal.Resources.IsGreater(price);
				// A local count of 18, a limit cost of 2 and a maximum of 20 is accepted and
				// raises the count to 20, so the next such click fails.
				bool isLimitEnough = _realmStatsLocal.LimitValue + limitPrice <= _realmStatsLocal.LimitMax;
				bool isCanAddToQueue = isResourceEnough && isLimitEnough;

				if (isCanAddToQueue)
				{
					if (_spawnDataList.Count > 0)
					{

						var lastNode = _spawnDataList.Last;
						CreateUnitData spawnData = lastNode.Value;
						if (spawnData.UnitType == unitType)
						{
							// CreateUnitData is a struct, so the node value is copied out, changed
							// and written back; without the write-back the count would stay the
							// same.
							spawnData.Count++;
							lastNode.Value = spawnData;
						}
						else
						{
							_spawnDataList.AddLast(new CreateUnitData
							{
								UnitType = unitType,
								Count = 1
							});
						}
					}
					else
					{
						_spawnDataList.AddLast(new CreateUnitData
						{
							UnitType = unitType,
							Count = 1
						});
					}

					_realmStatsLocal.Resources -= price;
					_realmStatsLocal.LimitValue += limitPrice;
				}
			}
			else
			{
				_realmStatsLocal.Resources -= price;
				_realmStatsLocal.LimitValue += limitPrice;
				_gameCommands.Units.CreateUnit(_tile, unitType, 1);
			}
		}

		public void CancelTask(UnitSpawn unitSpawn)
		{
			_gameCommands.Units.CancelUnitSpawn(_tile, unitSpawn);
			// Setting the timer to the interval lets the next Synced event overwrite the local
			// stats with the realm's values after the cancel.
			_statsTimer = _statsUpdateInterval;
		}

		public void ShoweUnitInfo(UnitTypeId type, int level)
		{
			StateManager.PushState<UnitInfoDialogNewState>(new UnitInfoDialogStateParams(type, level, false, _tile));
		}

		protected override bool CanBoost
		{
			get
			{
				ITileBuilding building = _tile.Building;
				if (building.IsTaskAssigned && building.Task.IsInitialized)
				{
					// The cost covers boosting the running task and every queued task. Boosting is
					// allowed only when the realm holds enough boosters and the task is
					// initialized.
					ResourceArray boostPrice = _gameInfo.Rules.GetBoostPrice(building.Task) +
											   _gameInfo.Rules.GetBoostPrice(building.QueuedTasks);
					int boosterCount = boostPrice.Boosters;
					return boosterCount <= _gameInfo.RealmStats.Resources.Boosters;
				}
				return false;
			}
		}

		protected override void Boost()
		{
			ITileBuilding building = _tile.Building;
			if (building != null && building.IsTaskAssigned)
			{
				var task = building.Task;
				_gameCommands.Boost.BoostTask(_tile, task);
				_statsTimer = _statsUpdateInterval;
			}
		}

		protected override void OnPush(params object[] args)
		{
			_analyticsGameEvents.LogScreenToGoogleAnalytics("Barrack_screen");
			base.OnPush(args);
			foreach (object arg in args)
			{
				if (arg is GameInfo)
				{
					_gameInfo = arg as GameInfo;
				}
				else if (arg is IGameCommands)
				{
					_gameCommands = arg as IGameCommands;
				}
				else if (arg is TileInfo)
				{
					_tile = arg as TileInfo;
				}
			}
			if (_gameCommands == null || _gameInfo == null || _tile == null)
			{
				throw new Exception("GameInfo, TileInfo and IGameCommands are expected as state arguments");
			}
			_playerId = _gameInfo.Player.Id;
			_wasMultiTouchEnabled = Input.multiTouchEnabled;
			// Multi-touch stays off while this screen is open, and OnPop restores the previous
			// setting.
			Input.multiTouchEnabled = false;
		}

		protected override void OnPop()
		{
			base.OnPop();
			ITileBuildingCollection buildings = _gameInfo.Map.Buildings;
			buildings.ObjectChanged -= BuildingsChanged;
			buildings.ObjectAdded -= BuildingsChanged;
			buildings.ObjectRemoved -= BuildingsChanged;
			_gameInfo.RealmStats.Synced -= OnRealmStatsSynced;
			_gameInfo.Map.Buildings.ObjectRemoved -= OnBuildingRemoved;

			// Requests still waiting for the 0.35 s timer are sent in full before the references
			// are cleared.
			foreach (CreateUnitData spawnData in _spawnDataList)
			{
				_gameCommands.Units.CreateUnit(_tile, spawnData.UnitType, spawnData.Count);
			}

			Input.multiTouchEnabled = _wasMultiTouchEnabled;
			_stateBehaviour = null;
			_gameInfo = null;
			_gameCommands = null;
			_tile = null;
		}

		protected override void OnLevelLoaded()
		{
			base.OnLevelLoaded();

			// The copy is made after the level loads and is passed to the behaviour, which reads
			// the same object.
			_realmStatsLocal = new RealmStatsCopy(_gameInfo.RealmStats);

			_stateBehaviour = ContentManager.GetComponent<CreateUnitBehaviour>();
			_stateBehaviour.Initialize(_gameInfo, _realmStatsLocal);

			ITileBuildingCollection buildings = _gameInfo.Map.Buildings;
			buildings.ObjectChanged += BuildingsChanged;
			buildings.ObjectAdded += BuildingsChanged;
			buildings.ObjectRemoved += BuildingsChanged;
			_gameInfo.RealmStats.Synced += OnRealmStatsSynced;
			_gameInfo.Map.Buildings.ObjectRemoved += OnBuildingRemoved;
		}

		private void Update()
		{
			if (_tile != null)
			{
				// The timer builds up until it reaches the interval, then one entry is sent. The
				// frame that sends adds no deltaTime, so sends are at least 0.35 s plus one frame
				// apart.
				if (_timer >= _callCreateUnitCommandInterval)
				{
					_timer = 0;

					if (_spawnDataList.Count > 0)
					{
						CreateUnitData data = _spawnDataList.First.Value;
						_gameCommands.Units.CreateUnit(_tile, data.UnitType, data.Count);
						_spawnDataList.RemoveFirst();
					}
				}
				else
				{
					_timer += Time.deltaTime;
				}

				// The stats timer advances only while a task is running, so syncs are held back
				// for 5 seconds of task time.
				if (_tile.Building != null && _tile.Building.IsTaskAssigned)
				{
					_statsTimer += Time.deltaTime;
				}
			}
		}

		private void BuildingsChanged(object sender, RemoteObjectEventArgs<ITileBuilding> e)
		{
			// Only buildings owned by the current player trigger a refresh.
			if (_stateBehaviour != null && e.Object.UserId == _playerId)
			{
				_stateBehaviour.OnBuildingsChanged();
			}
		}

		private void OnRealmStatsSynced(object sender, EventArgs e)
		{
			var stats = sender as RealmStatistics;
			// Syncs that arrive before the interval are dropped, keeping the local deductions. An
			// accepted sync restarts the timer.
			if (stats != null && _statsTimer >= _statsUpdateInterval)
			{
				_realmStatsLocal.Sync(stats);
				_statsTimer = 0f;
			}
		}

		private void OnBuildingRemoved(object sender, RemoteObjectEventArgs<ITileBuilding> e)
		{
			// Leaves the screen when the building at this tile's position is removed.
			if (_tile != null && _tile.Position == e.Object.Position)
			{
				Exit();
			}
		}

		/// <summary>
		/// A mutable snapshot of the realm's resources, unit count and limit. LimitValue mirrors
		/// the unit count.
		/// </summary>
		internal class RealmStatsCopy
		{
			public RealmStatsCopy(RealmStatistics realmStats)
			{
				Sync(realmStats);
			}

			public ResourceArray Resources { get; set; }

			public int LimitValue { get; set; }

			public int LimitMax { get; set; }

			public void Sync(RealmStatistics realmStats)
			{
				Resources = realmStats.Resources;
				LimitValue = realmStats.Count;
				LimitMax = realmStats.Limit;
			}
		}
	}
}
