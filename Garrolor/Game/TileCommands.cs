/*
 * Sends tile actions to the server and mirrors their results in the shared GameInfo: loading tile
 * data, collecting stored resources, building and road work, income schema changes and map signs.
 * Public methods check their arguments and, where rules apply, ask GameInfo.Rules before they
 * start a Unity coroutine. Each coroutine waits on an IServerRequest handle, then updates the map,
 * buildings or task manager with the request's result and timestamp. Construction coroutines keep
 * one order: a Begin call on the tile, a change notification, the server request, the matching End
 * call with the success flag, registration on success, and a final notification. Initialize must
 * run before any command, because every path uses the services and game info it sets.
 */
using System;
using System.Collections;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    /// <summary>
    /// Tile related game commands (create building, create chest etc)
    /// </summary>
    internal class TileCommands : UnityMonoBehaviour, IGameCommands_Tiles
    {
        /// <summary>
        /// These services are set in Initialize. Every command and coroutine dereferences them, so
        /// they stay null until Initialize has run.
        /// </summary>
        private IConsole _console;
        private IServerApi _serverApi;
        private IGameEvents _gameEvents;

        /// <summary>
        /// Shared game state. The map, rules, realm statistics, player and task manager are all
        /// read and updated through it.
        /// </summary>
        private GameInfo _gameInfo;

        /// <summary>
        /// Initializes the component.
        /// </summary>
        /// <param name="gameInfo">Game info that contains all game data.</param>
        public void Initialize(GameInfo gameInfo)
        {
            // resolve dependencies
            _console = ResolveDependency<IConsole>();
            _serverApi = ResolveDependency<IServerApi>();
            _gameEvents = ResolveDependency<IGameEvents>();
            // set properties
            _gameInfo = gameInfo; 
        }

        /// <summary>
        /// Gets the tiles and fillup tile map.
        /// </summary>
        /// <param name="rect">Rectangle of tile Identifiers.</param>
        public void GetTiles(TileIdRect rect)
        {
            // The single rectangle is wrapped in an array so both rectangle overloads share one
            // coroutine. No wait handle is returned, so callers cannot wait for the map sync.
            StartCoroutine(LoadTilesInternal(new[] { rect }));
        }

        /// <summary>
        /// Gets the tiles and fillup tile map.
        /// </summary>
        /// <param name="rects">Array of rectangles of tile Identifiers.</param>
        public void GetTiles(TileIdRect[] rects)
        {
            // A null array is rejected here, before any request is started.
            if (rects == null)
            {
                throw new ArgumentNullException("rects");
            }

            StartCoroutine(LoadTilesInternal(rects));
        }

        /// <summary>
        /// Loads the tile data from the specified array of identifiers
        /// </summary>
        /// <param name="tiles">Array of Primary keys of the tiles.</param>
        /// <returns></returns>
        public IAsyncWaitHandle GetTiles(TileId[] tiles)
        {
            // The ids are wrapped in one TileIdRect, so this path also runs the rectangle request.
            // The returned wait handle is built from the started coroutine, which lets callers
            // yield until the map has been synced.
            if (tiles == null)
            {
                throw new ArgumentNullException("tiles");
            }

            // start co routine that will set tile data when it will be downloaded
            return this.CreateWaitObject(StartCoroutine(LoadTilesInternal(new[] { new TileIdRect(tiles) })));
        }

        /// <summary>
        /// Collects the resources from tile.
        /// </summary>
        /// <param name="tile">The tile.</param>
        /// <param name="resources">Array of resource values.</param>
        public void CollectResources(TileInfo tile, ResourceArray resources)
        {
            if (tile == null)
            {
                throw new ArgumentNullException("tile");
            }

            // An empty resource array is rejected with a plain Exception, so a caller that passes
            // a computed amount gets this exception whenever that amount is empty.
            if (resources.IsEmpty)
            {
                throw new Exception("Nothing to collect!");
            }

            // creat array of building info
            var buildingInfo = new BuildingResources[]
            {
                new BuildingResources
                {
                    // Only one building entry is sent, through the same batched endpoint that
                    // CollectAllResources uses with many entries.
                    Position = tile.Position,
                    Resources = resources
                }
            };

            // The request is neither awaited nor checked, so nothing here rolls back local state
            // if the server refuses.
            _serverApi.CollectResourcesEx(buildingInfo);
        }

        /// <summary>
        /// Collects the resources from tile.
        /// </summary>
        /// <param name="tile">The tile.</param>
        /// <exception cref="System.ArgumentNullException">tile</exception>
        public void CollectResources(TileInfo tile)
        {
            if (tile == null)
            {
                throw new ArgumentNullException("tile");
            }

            // The realm statistics are shared state: the excess is computed from them and the
            // local collect below changes them.
            RealmStatistics realmStats = _gameInfo.RealmStats;

            // calculate resource excess 
            ResourceArray storage = realmStats.GetStorage(tile.Position);
            // The amount sent is computed against TotalStorageCapacity minus StorageFilling, read
            // before the local collect. With capacity 1000 and filling 800, the excess is computed
            // against 200. The local collect then runs before the server call, so if the excess is
            // empty, the overload above throws after the local statistics have already been
            // changed.
            ResourceArray excess = storage.CalculateResourcesExcess(realmStats.TotalStorageCapacity - realmStats.StorageFilling);

            // collect resources from tile
            realmStats.CollectResources(tile.Position);

            // collect resource excess
            CollectResources(tile, excess);
        }

        /// <summary>
        /// Collects the resources from all tiles.
        /// </summary>
        public void CollectAllResources()
        {
            RealmStatistics realmStats = _gameInfo.RealmStats;
            // Every storage position known to the realm statistics is visited. A position is
            // skipped when the map has no tile there, the tile has no building, or the building is
            // the castle center.
            TileId[] positions = realmStats.GetAllStoragesPositions();
            // The capacity is only an upper bound, since skipped positions add no entry.
            var buildingResources = new System.Collections.Generic.List<BuildingResources>(positions.Length);

            foreach (TileId p in positions)
            {
                TileInfo t = _gameInfo.Map[p];
                if (t != null && t.HasBuilding && t.Building.Type != TileBuildingId.CastleCenter)
                {
                    ResourceArray storage = realmStats.GetStorage(t.Position);
                    // The capacity difference is read again on each pass, after the previous
                    // position's local collect, so each excess uses the statistics as they stand
                    // at that moment.
                    ResourceArray excess = storage.CalculateResourcesExcess(realmStats.TotalStorageCapacity - realmStats.StorageFilling);

                    buildingResources.Add(
                        new BuildingResources
                        {
                            Position = p,
                            Resources = excess
                        }
                    );

                    // The local collect happens per tile inside the loop, before the single
                    // batched server call below.
                    realmStats.CollectResources(p);
                }
            }

            // One request carries every entry. It is sent even when the list is empty, and its
            // outcome is not checked.
            _serverApi.CollectResourcesEx(buildingResources.ToArray());
        }

        /// <summary>
        /// Creates the building.
        /// </summary>
        /// <param name="tile">The tile.</param>
        /// <param name="buildingType">Type of the building.</param>
        /// <param name="level">building level</param>
        /// <exception cref="System.ArgumentNullException">tile</exception>
        public void CreateBuilding(TileInfo tile, TileBuildingId buildingType, int level)
        {
            if (tile == null)
            {
                throw new ArgumentNullException("tile");
            }

            // Creation is checked with the upgrade flag set to false. If the rules refuse, the
            // call returns silently, with no log and no coroutine.
            if (_gameInfo.Rules.CanCreateOrUpgradeBuilding(_gameInfo.RealmStats, buildingType, level, false))
            {
                StartCoroutine(CreateBuildingInternal(tile, buildingType, level));
            }
        }
        
        /// <summary>
        /// Upgrades the building.
        /// </summary>
        /// <param name="tile">The tile.</param>
        /// <exception cref="System.ArgumentNullException">
        /// tile
        /// or
        /// Tile building should not be null
        /// </exception>
        public void UpgradeBuilding(TileInfo tile)
        {
            if (tile == null)
            {
                throw new ArgumentNullException("tile");
            }

            // Upgrading needs an existing building, because its type and level feed the rules
            // check below.
            if (tile.Building == null)
            {
                throw new InvalidOperationException("Tile building should not be null");
            }

            // The next level is what gets checked, with the upgrade flag true. A level 2 building
            // is validated for level 3. A refusal is silent.
            if (_gameInfo.Rules.CanCreateOrUpgradeBuilding(_gameInfo.RealmStats, tile.Building.Type, tile.Building.Level + 1, true))
            {
                StartCoroutine(UpgradeBuildingInternal(tile));
            }
        }

        /// <summary>
        /// Destroys the building.
        /// </summary>
        /// <param name="tile">The tile.</param>
        /// <exception cref="System.ArgumentNullException">tile</exception>
        public void DestroyBuilding(TileInfo tile)
        {
            if (tile == null)
            {
                throw new ArgumentNullException("tile");
            }

            // No rules check happens here. Whether destruction may start is decided by
            // BeginDestroyBuilding inside the coroutine.
            StartCoroutine(DestroyBuildingInternal(tile));
        }

        /// <summary>
        /// Cancels the building.
        /// </summary>
        /// <param name="tile">The tile.</param>
        /// <exception cref="System.ArgumentNullException">tile</exception>
        public void CancelBuilding(TileInfo tile)
        {
            if (tile == null)
            {
                throw new ArgumentNullException("tile");
            }

            // Whether cancelling may start is decided by BeginCancelBuilding inside the coroutine.
            StartCoroutine(CancelBuildingInternal(tile));
        }

        /// <summary>
        /// Sets the income schema index for tile building. Used for gold mines amd barracks.
        /// </summary>
        /// <param name="building">The building.</param>
        /// <param name="incomeSchemaIndex">Index of the income schema.</param>
        /// <exception cref="System.ArgumentException">building</exception>
        public void SetIncomeSchemaForBuilding(ITileBuilding building, int incomeSchemaIndex)
        {
            if (building == null)
            {
                throw new ArgumentException("building");
            }

            // The index arrives as Int32, but the coroutine stores it on the building as a Byte.
            StartCoroutine(SetIncomeSchemaInternal(building, incomeSchemaIndex));
        }

        /// <summary>
        /// Creates or upgrades roads.
        /// </summary>
        /// <param name="tile">The tile.</param>
        /// <exception cref="System.ArgumentNullException">tile</exception>
        public void CreateOrUpgradeRoads(TileInfo tile)
        {
            if (tile == null)
            {
                throw new ArgumentNullException("tile");
            }

            // The current roads level goes to the rules, and one method covers both new roads at
            // level 0 and upgrades. The coroutine chooses which server call to make.
            if (_gameInfo.Rules.CanCreateOrUpgradeRoads(_gameInfo.RealmStats, tile.RoadsLevel))
            {
                StartCoroutine(UpgradeRoadsInternal(tile));
            }
        }

        /// <summary>
        /// Destroys roads.
        /// </summary>
        /// <param name="tile">The tile.</param>
        /// <exception cref="System.ArgumentNullException">tile</exception>
        public void DestroyRoads(TileInfo tile)
        {
            if (tile == null)
            {
                throw new ArgumentNullException("tile");
            }

            StartCoroutine(DestroyRoadsInternal(tile));
        }

        /// <summary>
        /// Cancels roads.
        /// </summary>
        /// <param name="tile">The tile.</param>
        /// <exception cref="System.ArgumentNullException">tile</exception>
        public void CancelRoads(TileInfo tile)
        {
            if (tile == null)
            {
                throw new ArgumentNullException("tile");
            }

            // Only a tile whose current task is a roads construction can be cancelled. Any other
            // state is ignored without a log.
            if (tile.Task != null && tile.Task is TileRoadsConstruction)
            {
                StartCoroutine(CancelRoadsInternal(tile));
            }
        }

        /// <summary>
        /// Creates the map sign.
        /// </summary>
        /// <param name="tile">The tile.</param>
        /// <exception cref="System.ArgumentNullException">tile</exception>
        public void CreateMapSign(TileInfo tile, String message, UserGroupId target)
        {
            if (tile == null)
            {
                throw new ArgumentNullException("tile");
            }

            // Signs can be placed only on neutral tiles or neutral camps, and only when the tile
            // has no sign or the sign belongs to the current player. Otherwise nothing happens.
            if (tile.IsNetural || tile.IsNeturalCamp)
            {
                // make sure the tile is free for create or character is going to update his own sign
                if (tile.MapSign == null || tile.MapSign.OwnerUserId == _gameInfo.Player.Id)
                {
                    StartCoroutine(CreateOrUpgradeMapSignInternal(tile, message, target));
                }
            }
        }

        private IEnumerator LoadTilesInternal(TileId[] tiles)
        {
            IServerRequest<TileMapData> request = _serverApi.GetTiles(tiles);

            yield return request.WaitHandle;

            // If the request fails, nothing is synced or logged, so the map keeps its previous
            // data.
            if (request.IsCompletedSuccessfully)
            {
                _gameInfo.Map.Sync(request.Result, TileIdRect.Empty, request.Timestamp);
            }
        }

        private IEnumerator LoadTilesInternal(TileIdRect[] rects)
        {
            // Execution resumes once the request's wait handle completes, whether it succeeded or
            // failed.
            IServerRequest<TileMapData> request = _serverApi.GetTilesRect(rects);

            yield return request.WaitHandle;

            if (request.IsCompletedSuccessfully)
            {
                _gameInfo.Map.Sync(request.Result, TileIdRect.Empty, request.Timestamp);
            }
        }

        private IEnumerator CreateBuildingInternal(TileInfo tile, TileBuildingId buildingType, int level)
        {
            // A null task means the tile refused to start construction. In that case only a
            // warning is logged, and no request is sent.
            TileBuildingConstruction task = tile.BeginCreateBuilding(buildingType, level);

            if (task != null)
            {
                // This first notification shows the pending construction before the server
                // answers.
                tile.NotifyBulldingChanged();

                IServerRequest<TileBuildingState> request = _serverApi.CreateBuilding(tile.Id, buildingType);

                yield return request.WaitHandle;

                // EndCreateBuilding receives the success flag, and its result decides whether the
                // task and building are registered. On failure only a warning is logged.
                if (tile.EndCreateBuilding(request.IsCompletedSuccessfully))
                {
                    // The local task is paired with the server's task, and the tile's building
                    // with the server's building, both stamped with the request timestamp.
                    _gameInfo.TaskManager.TileBuildingTasks.Add(task, request.Result.Task, request.Timestamp);
                    _gameInfo.Map.Buildings.Add(tile.Building, request.Result.Building, request.Timestamp);
                    _gameEvents.BuildingCreatedClicked(buildingType);
                }
                else
                {
                    LogError("CreateBuilding", tile);
                }

                // The second notification runs on both success and failure, so listeners see the
                // final state either way.
                tile.NotifyBulldingChanged();
            }
            else
            {
                LogError("BeginCreateBuilding", tile);
            }
        }

        private IEnumerator UpgradeBuildingInternal(TileInfo tile)
        {
            // The building is captured before BeginUpgradeBuilding, so the same instance supplies
            // the server id and receives the later Sync.
            ITileBuilding building = tile.Building;

            TileBuildingConstruction task = tile.BeginUpgradeBuilding();

            if (task != null)
            {
                tile.NotifyBulldingChanged();

                IServerRequest<TileBuildingState> request = _serverApi.UpgradeBuilding(building.Id);

                yield return request.WaitHandle;

                // A successful upgrade updates the existing building in place through Sync instead
                // of adding a new one.
                if (tile.EndUpgradeBuilding(request.IsCompletedSuccessfully))
                {
                    _gameInfo.TaskManager.TileBuildingTasks.Add(task, request.Result.Task, request.Timestamp);
                    building.Sync(request.Result.Building, request.Timestamp);
                }
                else
                {
                    LogError("UpgradeBuilding", tile.Building);
                }

                tile.NotifyBulldingChanged();
            }
            else
            {
                LogError("BeginUpgrade", tile);
            }
        }

        private IEnumerator DestroyBuildingInternal(TileInfo tile)
        {
            if (tile.BeginDestroyBuilding())
            {
                tile.NotifyBulldingChanged();

                // The building and its type are captured before the request, so they are still
                // available for removal and for the destroy event after EndDestroyBuilding.
                ITileBuilding building = tile.Building;
                TileBuildingId buildingType = building.Type;

                IServerRequest<TileBuildingState> request = _serverApi.RemoveBuilding(building.Id);

                yield return request.WaitHandle;

                if (tile.EndDestroyBuilding(request.IsCompletedSuccessfully))
                {
                    _gameInfo.Map.Buildings.Remove(building, request.Timestamp);
                    _gameEvents.BuildingDestroyClicked(buildingType);
                }
                else
                {
                    LogError("DestroyBuilding", building);
                }

                tile.NotifyBulldingChanged();
            }
            else
            {
                LogError("BeginDestroy", tile);
            }
        }

        private IEnumerator CancelBuildingInternal(TileInfo tile)
        {
            if (tile.BeginCancelBuilding())
            {
                tile.NotifyBulldingChanged();

                ITileBuilding building = tile.Building;
                // The construction task is taken before the request, so that task object is the
                // one removed from the task manager after the cancel. It is null if the building's
                // task is of another type.
                TileBuildingConstruction task = building.Task as TileBuildingConstruction;

                IServerRequest<TileBuildingState> request = _serverApi.CancelBuilding(building.Id);

                yield return request.WaitHandle;

                if (tile.EndCancelBuilding(request.IsCompletedSuccessfully))
                {
                    _gameInfo.TaskManager.TileBuildingTasks.Remove(task, request.Timestamp);

                    // If the building is at level 0 or at the realm's minimum construction level
                    // for its type, cancelling removes it from the map. Otherwise the building is
                    // kept and synced with the server's building data when that data is present.
                    if (building.Level == 0 || building.Level == _gameInfo.Player.Realm.GetMinBuildingConstructionLevel(building.Type))
                    {
                        _gameInfo.Map.Buildings.Remove(building.Id, request.Timestamp);
                    }
                    else if (request.Result.Building != null)
                    {
                        building.Sync(request.Result.Building, request.Timestamp);
                    }
                }
                else
                {
                    LogError("CancelBuilding", building);
                }

                tile.NotifyBulldingChanged();
            }
            else
            {
                LogError("BeginCancel", tile);
            }
        }

        private IEnumerator SetIncomeSchemaInternal(ITileBuilding tileBuilding, Int32 newSchemaIndex)
        {
            // start web service
            IServerRequest<TileBuildingState> request = _serverApi.SetBuildingIncomeSchema(tileBuilding.Id, newSchemaIndex);

            // The change is applied locally before the answer arrives, and the old index is kept
            // for rollback. The cast keeps only the low byte, so 300 becomes 44.
            Byte oldSchemaIndex = tileBuilding.IncomeSchemaIndex;
            tileBuilding.IncomeSchemaIndex = (Byte)newSchemaIndex;

            //yield on web service
            yield return request.WaitHandle;

            // On success, the server's building data overwrites the local value when present. On
            // failure, the old index is restored.
            if (request.IsCompletedSuccessfully == true)
            {
                if (request.Result.Building != null)
                {
                    tileBuilding.Sync(request.Result.Building, request.Timestamp);
                }
            }
            else
            {
                LogError("SetIncomeSchema", tileBuilding);
                tileBuilding.IncomeSchemaIndex = oldSchemaIndex;
            }
        }

        private IEnumerator UpgradeRoadsInternal(TileInfo tile)
        {
            TileRoadsConstruction task = tile.BeginUpgradeRoads();

            if (task != null)
            {
                // This is read after BeginUpgradeRoads. A roads level above zero selects
                // UpgradeRoads; zero selects CreateRoads and also fires the road-created event
                // below.
                bool upgradeRoad = tile.RoadsLevel > 0;

                tile.NotifyRoadsChanged();

                IServerRequest<TileRoadsConstructionData> request = (upgradeRoad == true) ?
                        _serverApi.UpgradeRoads(tile.Id) :
                        _serverApi.CreateRoads(tile.Id);

                yield return request.WaitHandle;

                if (tile.EndUpgradeRoads(request.IsCompletedSuccessfully))
                {
                    // The server result is registered as the roads task, with the request
                    // timestamp.
                    _gameInfo.TaskManager.TileRoadTasks.Add(task, request.Result, request.Timestamp);

                    if (!upgradeRoad)
                    {
                        _gameEvents.RoadCreatedClicked();
                    }
                }
                else
                {
                    LogError("EndUpgradeRoads", tile);
                }

                tile.NotifyRoadsChanged();
            }
            else
            {
                LogError("BeginUpgradeRoads", tile);
            }
        }

        private IEnumerator DestroyRoadsInternal(TileInfo tile)
        {
            // BeginDestroyRoads decides whether removal may start. If it returns false, only a
            // warning is logged.
            if (tile.BeginDestroyRoads())
            {
                tile.NotifyRoadsChanged();

                IServerRequest request = _serverApi.RemoveRoads(tile.Id);

                yield return request.WaitHandle;

                // On success only an event is raised; no task manager entry is touched when roads
                // are destroyed.
                if (tile.EndDestroyRoads(request.IsCompletedSuccessfully))
                {
                    _gameEvents.RoadDestroyClicked();
                }
                else
                {
                    LogError("EndDestroyRoads", tile);
                }

                tile.NotifyRoadsChanged();
            }
            else
            {
                LogError("BeginDestroyRoads", tile);
            }
        }

        private IEnumerator CancelRoadsInternal(TileInfo tile)
        {
            if (tile.BeginCancelRoads())
            {
                tile.NotifyRoadsChanged();

                // The task is read after BeginCancelRoads and before the request, so the same
                // object is removed from TileRoadTasks when the cancel succeeds.
                TileRoadsConstruction task = tile.Task as TileRoadsConstruction;

                IServerRequest request = _serverApi.CancelRoads(tile.Id);

                yield return request.WaitHandle;

                if (tile.EndCancelRoads(request.IsCompletedSuccessfully))
                {
                    _gameInfo.TaskManager.TileRoadTasks.Remove(task, request.Timestamp);
                }
                else
                {
                    LogError("EndCancelRoads", tile);
                }

                tile.NotifyRoadsChanged();
            }
            else
            {
                LogError("BeginCancelRoads", tile);
            }
        }

        private IEnumerator CreateOrUpgradeMapSignInternal(TileInfo tile, String message, UserGroupId target)
        {
            // The position, target group and message are sent, and the same call serves both a new
            // sign and a replacement of the player's own sign.
            IServerRequest<MapSignData> request =
                _serverApi.CreateMapSign(tile.Position, target, message);

            yield return request.WaitHandle;

            if (request.IsCompletedSuccessfully)
            {
                // The returned sign is added or replaces the stored one. A failure leaves the
                // map's signs unchanged and is not logged.
                _gameInfo.Map.MapSigns.AddOrUpdate(request.Result, request.Timestamp);
            }
        }

        private void LogError(String method, Object context)
        {
            // Warnings are reported against the IGameCommands component on the same object, with
            // the step name and the tile or building as context.
            _console.LogWarning(GetComponent<IGameCommands>(), "{0} failed for {1}", method, context);
        }
    }
}
