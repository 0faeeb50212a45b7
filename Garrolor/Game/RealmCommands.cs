/*
 * Runs realm commands as coroutines: starting or cancelling a building upgrade, and founding a
 * realm. Each command first checks the game rules or reserves a task on the tile, then calls the
 * server, then commits or rolls back local state. Upgrades use paired Begin and End calls on
 * TileInfo: Begin creates the local task, and End receives the server outcome and decides whether
 * the task manager records it. Initialize must run before any command, and OnDestroy drops the
 * resolved references.
 */
using System;
using System.Collections;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
	internal class RealmCommands : UnityMonoBehaviour, IGameCommands_Realm
	{
		private IServerApi _serverApi;
		private IConsole _console;
		private IGameEvents _gameEvents;
		private IGameCommands _gameCommands;
		private GameInfo _gameInfo;

		public void Initialize(GameInfo gameInfo)
		{
			_serverApi = ResolveDependency<IServerApi>();
			_console = ResolveDependency<IConsole>();
			_gameEvents = ResolveDependency<IGameEvents>();
			_gameCommands = ResolveDependency<IGameCommands>();
			_gameInfo = gameInfo;
		}

		private void OnDestroy()
		{
			_serverApi = null;
			_console = null;
			_gameInfo = null;
			_gameCommands = null;
		}

		public void Upgrade(TileInfo tile, RealmUpgradeId upgradeId, int targetLevel)
		{
			// Can we start this upgrade?
			if (_gameInfo.Rules.CanStartRealmUpgrade(upgradeId, tile.Building, _gameInfo.RealmStats, targetLevel))
			{
				StartCoroutine(StartRealmUpgradeInternal(tile, upgradeId, targetLevel));
			}
			else
			{
				// A rejected upgrade only logs a warning; no request is sent.
				_console.LogWarning(string.Format("Can't start upgrade {0} to level {1}", upgradeId, targetLevel));
			}
		}

		public void CancelUpgrade(TileInfo tile, RealmUpgrade task)
		{
			// The checks run before the coroutine starts, so bad arguments throw straight to the
			// caller.
			if (task == null) throw new ArgumentException("Task cannot be null");
			if (tile == null) throw new ArgumentException("Tile cannot be null"); 

			StartCoroutine(CancelRealmUpgradeInternal(tile, task));
		}

		public IAsyncWaitHandle CreateRealm(UnitGroup group)
		{
			if (_gameInfo.Rules.CanGroupCreateRealm(_gameInfo, group))
			{
				return UnityUtility.CreateWaitObject(this, CreateRealmInternal(group.Position));
			}

			// Callers get null when the rules forbid the group from founding a realm, so they must
			// check before waiting.
			return null;
		}

		#region Internal Methods

		private IEnumerator StartRealmUpgradeInternal(TileInfo tile, RealmUpgradeId upgradeId, int targetLevel)
		{
			var task = tile.BeginRealmUpgrade(upgradeId, targetLevel);

			// BeginRealmUpgrade returns null when the tile cannot start this upgrade, and then no
			// server request is made.
			if (task != null)
			{
				var request = _serverApi.StartRealmUpgrade(tile.Building.Id, upgradeId);
				yield return request.WaitHandle;

				// EndRealmUpgrade receives the success flag; only when it returns true is the task
				// stored with the server result and the click event raised.
				if (tile.EndRealmUpgrade(request.IsCompletedSuccessfully, task))
				{
					_gameInfo.TaskManager.RealmUpgrades.Add(task, request.Result, request.Timestamp);
					_gameEvents.RealmUpgradClicked(upgradeId);
				}
			}
		}

		private IEnumerator CancelRealmUpgradeInternal(TileInfo tile, RealmUpgrade task)
		{
			// Cancelling follows the same pattern: a false result from BeginCancelRealmUpgrade
			// skips the request, and the task is removed only when EndCancelRealmUpgrade returns
			// true.
			if (tile.BeginCancelRealmUpgrade(task))
			{
				var request = _serverApi.CancelRealmUpgrade(task.Id);
				yield return request.WaitHandle;

				if (tile.EndCancelRealmUpgrade(request.IsCompletedSuccessfully, task))
				{
					_gameInfo.TaskManager.RealmUpgrades.Remove(task, request.Timestamp);
				}
			}
		}

		private IEnumerator CreateRealmInternal(TileId tile)
		{
			var request = _serverApi.CreateRealm(tile);
			yield return request.WaitHandle;

			if (request.IsCompletedSuccessfully)
			{
				// Both follow-up requests are started before either is awaited, so they are in
				// flight together; the code then waits on each in turn.
				var balanceRequst = _serverApi.GetRealmStatistics();
				var dailyQuestsSync = _gameCommands.DailyQuests.Sync();
				yield return balanceRequst.WaitHandle;
				yield return dailyQuestsSync.WaitHandle;

				if (balanceRequst.IsCompletedSuccessfully)
				{
					_gameInfo.RealmStats.Sync(balanceRequst.Result);
					_gameEvents.RealmInit();
				}

				// The user, tiles and buildings from the creation response are applied whether or
				// not the statistics or daily quest requests succeeded.
				_gameInfo.Users.AddOrUpdate(request.Result.User, request.Timestamp);
				_gameInfo.Map.AddOrUpdate(request.Result.Tiles, request.Timestamp);
				_gameInfo.Map.Buildings.AddOrUpdate(request.Result.Buildings, request.Timestamp);
			}
		}

		#endregion
	}
}
