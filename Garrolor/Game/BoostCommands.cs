/*
 * Boosts a tile's running task on the server and applies the returned state to the game model.
 * BoostTask checks the task's runtime type and starts one coroutine for each kind of task. Each
 * coroutine proceeds only if tile.BeginBoostTask accepts the task. It then sends the request and
 * waits, and passes the request's success flag to tile.EndBoostTask. The server result is written,
 * stamped with the request timestamp, into the task manager, map or unit manager only when
 * EndBoostTask returns true.
 */
namespace Garrolor.Game {
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using PrineFen.Foundation.Unity;

  internal class BoostCommands : UnityMonoBehaviour, IGameCommands_Boost {
    IServerApi _serverApi;
    GameInfo _gameInfo;

    public void Initialize(GameInfo gameInfo) {
      this._serverApi = this.ResolveDependency<IServerApi>();
      this._gameInfo = gameInfo;
    }

    /// <summary>
    /// Types are tested in order, and a task matching none of them starts no coroutine. The
    /// unit-spawn branch reads tile.Building.QueuedTasks, so it needs the tile to have a building.
    /// </summary>
    public void BoostTask(TileInfo tile, Task task) {
      if (task is TileBuildingConstruction) {
        StartCoroutine(this.BoostTileBuildingConstructionInternal(tile, task as TileBuildingConstruction));
        return;
      }
      if (task is TileRoadsConstruction) {
        StartCoroutine(this.BoostTileRoadConstructionInternal(tile, task as TileRoadsConstruction));
        return;
      }
      if (task is UnitSpawn) {
        StartCoroutine(this.BoostUnitSpawn(tile, task as UnitSpawn, tile.Building.QueuedTasks));
        return;
      }
      if (task is HeroSpawn) {
        StartCoroutine(this.BoostHeroSpawn(tile, task as HeroSpawn));
        return;
      }
      if (task is RealmUpgrade) {
        StartCoroutine(this.BoostRealmUpgrade(tile, task as RealmUpgrade));
        return;
      }
      if (task is UnitUpgrade) {
        StartCoroutine(this.BoostUnitUpgrade(tile, task as UnitUpgrade));
      }
    }

    IEnumerator BoostTileBuildingConstructionInternal(TileInfo tile, TileBuildingConstruction task) {
      if (tile.BeginBoostTask(task)) {
        var request = this._serverApi.BoostBuilding(task.Id);
        this._gameInfo.Rules.GetBuildingBoostPrice(task.BuildingType, task.Level, true);
        yield return request.WaitHandle;
        // EndBoostTask gets the success flag, and its return value decides whether the server's
        // task and building are merged.
        if (tile.EndBoostTask(request.IsCompletedSuccessfully, task)) {
          this._gameInfo.TaskManager.TileBuildingTasks.AddOrUpdate(request.Result.Task, request.Timestamp);
          this._gameInfo.Map.Buildings.AddOrUpdate(request.Result.Building, request.Timestamp);
          // Both the task and the building are updated with the same timestamp before the tile is
          // told its building changed.
          tile.NotifyBulldingChanged();
        }
      }
    }

    IEnumerator BoostTileRoadConstructionInternal(TileInfo tile, TileRoadsConstruction task) {
      if (tile.BeginBoostTask(task)) {
        var request = this._serverApi.BoostRoads(task.Id);
        this._gameInfo.Rules.GetRoadsBoostPrice(task.Level);
        yield return request.WaitHandle;
        if (tile.EndBoostTask(request.IsCompletedSuccessfully, task)) {
          // The road task is updated before the tile is notified that its roads changed.
          this._gameInfo.TaskManager.TileRoadTasks.AddOrUpdate(request.Result, request.Timestamp);
          tile.NotifyRoadsChanged();
        }
      }
    }

    IEnumerator BoostUnitSpawn(TileInfo tile, UnitSpawn task, Task[] queuedTasks) {
      if (tile.BeginBoostTask(task)) {
        // The boosted task comes first, followed by every initialized queued task, so capacity is
        // the queue length plus one. For example, task 7 with queued tasks [12, uninitialized, 15]
        // gives ids [7, 12, 15].
        var ids = new List<int>(queuedTasks.Length + 1);
        ids.Add(task.Id);
        for (int i = 0; i < queuedTasks.Length; i++) {
          var queueTask = queuedTasks[i];
          if (queueTask.IsInitialized) {
            ids.Add(queueTask.Id);
          }
        }
        var request = this._serverApi.BoostCreateUnitsEx(ids.ToArray());
        // The collections are captured before the yield and updated from the result after it.
        var unitManager = this._gameInfo.UnitManager;
        var groups = unitManager.Groups;
        var unitSpawns = this._gameInfo.TaskManager.UnitSpawns;

        yield return request.WaitHandle;

        if (tile.EndBoostTask(request.IsCompletedSuccessfully, task)) {
          var result = request.Result;
          var dGroups = result.Groups;
          var time = request.Timestamp;
          for (int i = 0; i < dGroups.Length; i++) {
            // Every group in the response is merged with the request timestamp.
            groups.AddOrUpdate(dGroups[i], time);
          }

          foreach (var uSpawn in result.Tasks) {
            // The returned spawn tasks use the same timestamp as the groups, so all parts of one
            // response carry the same time.
            unitSpawns.AddOrUpdate(uSpawn, request.Timestamp);
          }
        }
      }
    }

    IEnumerator BoostHeroSpawn(TileInfo tile, HeroSpawn task) {
      if (tile.BeginBoostTask(task)) {
        var request = this._serverApi.BoostHero(task.Id);
        this._gameInfo.Rules.GetHeroSpawnBoostPrise(task.HeroType, 1);

        var unitManager = this._gameInfo.UnitManager;
        var groups = unitManager.Groups;
        var heroes = unitManager.Heroes;
        // As with unit spawns, the target collections are fetched before waiting on the request.
        var heroSpawns = this._gameInfo.TaskManager.HeroSpawns;

        yield return request.WaitHandle;

        if (tile.EndBoostTask(request.IsCompletedSuccessfully, task)) {
          var result = request.Result;
          var dGroups = result.Groups;
          var dHeroes = result.Heroes;
          var dTask = result.Task;
          var time = request.Timestamp;
          for (int i = 0; i < dGroups.Length; i++) {
            groups.AddOrUpdate(dGroups[i], time);
          }

          for (int i = 0; i < dHeroes.Length; i++) {
            // Heroes are merged after their groups.
            heroes.AddOrUpdate(dHeroes[i], time);
          }
          // The returned hero spawn task goes in through Add, not AddOrUpdate as the other results
          // do.
          heroSpawns.Add(dTask, time);
        }
      }
    }
    
    IEnumerator BoostRealmUpgrade(TileInfo tile, RealmUpgrade task) {
      if (tile.BeginBoostTask(task)) {
        var request = this._serverApi.BoostRealmUpgrade(task.Id);
        this._gameInfo.Rules.GetRealmUpgradeBoostPrice(task.Type, task.Building.Type, task.TargetLevel);
        yield return request.WaitHandle;
        if (tile.EndBoostTask(request.IsCompletedSuccessfully, task)) {
          // The result is merged into RealmUpgrades as a single task.
          this._gameInfo.TaskManager.RealmUpgrades.AddOrUpdate(request.Result, request.Timestamp);
        }
      }
    }

    IEnumerator BoostUnitUpgrade(TileInfo tile, UnitUpgrade task) {
      if (tile.BeginBoostTask(task)) {
        var request = this._serverApi.BoostUnitUpgrade(task.Id);
        this._gameInfo.Rules.GetUnitUpgradeBoostPrice(task.UnitType, task.Level);
        yield return request.WaitHandle;
        if (tile.EndBoostTask(request.IsCompletedSuccessfully, task)) {
          // The result is merged into UnitUpgrades as a single task.
          this._gameInfo.TaskManager.UnitUpgrades.AddOrUpdate(request.Result, request.Timestamp);
        }
      }
    }
  }
}
