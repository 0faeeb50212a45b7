/*
 * Turns the local player's unit, hero, garrison and movement commands into server requests, each
 * run as a Unity coroutine. Public methods check arguments or compare prices and limits with the
 * realm stats, then start a coroutine. Most coroutines first call a Begin method on the tile or
 * group to get a local task, send the request, wait on its handle, and pass the success flag to
 * the matching End method. When End accepts, the server result and timestamp go into the task
 * manager or unit manager collections reached through the shared game info. Initialize must run
 * before any command, and it subscribes to route removals, which OnDestroy undoes.
 */
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Garrolor.Game
{
    partial class UnitCommands : UnityMonoBehaviour, IGameCommands_Units
    {
        /// <summary>
        /// Dependencies resolved in Initialize; every coroutine calls through _serverApi and every
        /// failure path logs through _console, so commands need Initialize to have run first.
        /// </summary>
        IConsole _console;
        IServerApi _serverApi;
        IGameEvents _gameEvents;
        /// <summary>
        /// Shared game state passed into Initialize: the source of the player id, rules, realm
        /// stats and map, and of the managers that receive every server result.
        /// </summary>
        GameInfo _gameInfo;

        /// <summary>
        /// Resolves the three services and subscribes to route removals; calling it twice would add
        /// a second subscription, so the handler would run twice for each removal.
        /// </summary>
        public void Initialize(GameInfo gameInfo)
        {
            _console = ResolveDependency<IConsole>();
            _serverApi = ResolveDependency<IServerApi>();
            _gameEvents = ResolveDependency<IGameEvents>();
            _gameInfo = gameInfo;
            _gameInfo.TaskManager.Routes.ObjectRemoved += OnRoutesObjectRemoved;
        }

        /// <summary>
        /// Unsubscribes from the same Routes collection Initialize subscribed to, so it reads
        /// _gameInfo before clearing it; nulling the event drops every subscriber at once.
        /// </summary>
        void OnDestroy()
        {
            _gameInfo.TaskManager.Routes.ObjectRemoved -= OnRoutesObjectRemoved;
            _console = null;
            _serverApi = null;
            _gameInfo = null;
            CreateRouteStoppedByServer = null;
        }

        /// <summary>
        /// Raised only from CreateRouteRequest when the server rejects a route, carrying the last
        /// tile of the path that was asked for.
        /// </summary>
        public event EventHandler<DataEventArgs<TileId>> CreateRouteStoppedByServer;

        /// <summary>
        /// The price scales with count: a spawn price of 10 at the realm's current level for that
        /// type, with count 3, gives 30. The limit check adds the type's limit from the rules, not
        /// the count, to the current realm count.
        /// </summary>
        public void CreateUnit(TileInfo tile, UnitTypeId unitType, int count)
        {
            var level = _gameInfo.Player.Realm.GetUnitTypeLevel(unitType);
            var price = _gameInfo.Rules.GetUnitSpawnPrice(unitType, level) * count;
            var limit = _gameInfo.Rules.GetUnitLimit(unitType);
            // Peasants can never be spawned here. Example for the limit: Count 8, type limit 2,
            // Limit 10 gives 10 <= 10 and passes, while Count 9 fails.
            bool canCreateUnit =
                unitType != UnitTypeId.Peasant &&
                _gameInfo.RealmStats.Resources.IsGreater(price) &&
                _gameInfo.RealmStats.Count + limit <= _gameInfo.RealmStats.Limit;
            if (canCreateUnit)
            {
                // The task is begun before the coroutine starts; a null task means the tile
                // refused, and the command is dropped with no warning.
                var task = tile.BeginCreateUnit(unitType, count);
                if (task != null)
                {
                    StartCoroutine(CreateUnitRequest(tile, task, unitType, count));
                }
            }
            else
            {
                _console.LogWarning("Can start unit spawn for {0}, level={1}", unitType, level);
            }
        }

        /// <summary>
        /// The ids are handled as group ids by the coroutine, which sends one request per id in
        /// turn.
        /// </summary>
        public void DismissUnits(int[] unitIds)
        {
            StartCoroutine(DismissUnitsRequest(unitIds));
        }

        /// <summary>
        /// No null checks here; the coroutine asks the tile to begin the cancel first and sends
        /// nothing if it refuses.
        /// </summary>
        public void CancelUnitSpawn(TileInfo tile, UnitSpawn unitSpawnTask)
        {
            StartCoroutine(CancelUnitSpawnRequest(tile, unitSpawnTask));
        }

        /// <summary>
        /// Uses the same count-plus-limit rule as CreateUnit, with the limit taken by hero type and
        /// the price taken from the store item. The tile is not checked here; BeginCreateHero
        /// inside the coroutine decides whether the spawn starts.
        /// </summary>
        public void CreateHero(HeroStoreItem heroInfo, TileInfo tile)
        {
            if (heroInfo == null)
                throw new ArgumentNullException("heroInfo");
            ResourceArray price = heroInfo.Price;
            int limit = _gameInfo.Rules.GetHeroLimit(heroInfo.Type);

            bool priceValid = _gameInfo.RealmStats.Resources.IsGreater(price);
            bool limitValid = _gameInfo.RealmStats.Count + limit <= _gameInfo.RealmStats.Limit; 
            if (heroInfo.IsEnabled && priceValid && limitValid)
            {
                StartCoroutine(CreateHeroRequest(heroInfo, tile));
            } 
            else
            {
                _console.LogWarning("Can't start hero spawn for {0}", heroInfo.Type);
            }
        }

        /// <summary>
        /// Only the task is null-checked; the tile is dereferenced in the coroutine.
        /// </summary>
        public void CancelHeroSpawn(TileInfo tile, HeroSpawn spawnTask)
        {
            if (spawnTask == null)
                throw new ArgumentNullException("spawnTask");

            StartCoroutine(CancelHeroSpawnRequest(tile, spawnTask));
        }

        /// <summary>
        /// Removal from the hero list happens only after the server confirms.
        /// </summary>
        public void DismissHero(HeroInfo hero)
        {
            if (hero == null)
                throw new ArgumentNullException("hero");
            StartCoroutine(DismissHeroRequest(hero));
        }

        /// <summary>
        /// Wraps the refresh coroutine in a wait handle so callers can wait until the hero store
        /// has been reset from the server.
        /// </summary>
        public IAsyncWaitHandle GetAltarHeroes()
        {
            return this.CreateWaitObject(GetAltarHeroesRequest());
        }

        /// <summary>
        /// The player id is read before the null check; if group is null, the throw still comes
        /// from the check below. Commands that fail the ownership, adjacency or idle checks are
        /// dropped silently, with no exception or log.
        /// </summary>
        public void Attack(UnitGroup group, TileId targetPosition, bool manual = false)
        {
            int id = _gameInfo.Player.Id;

            if (group == null)
                throw new ArgumentNullException("group");
            // Ignoring if targetPosition is not neighboring tile
            int distance = _gameInfo.Map.CalcTileDistance(targetPosition, group.Position);

            // For example, a target two tiles away gives distance 2 and nothing is sent.
            if (group.UserId == id && distance == 1 && group.IsTaskAssigned == false) // ignore commands sent for manually moving
            {
                StartCoroutine(CreateBattleRequest(group, targetPosition, manual));
            }
        }

        /// <summary>
        /// Only null and ownership are checked; an empty path is passed on to BeginRoute as is.
        /// </summary>
        public void Move(UnitGroup group, TileId[] path)
        {
            if (group == null)
                throw new ArgumentNullException("group");
            if (path == null)
                throw new ArgumentNullException("path");
            if (group.UserId != _gameInfo.Player.Id)
                throw new ArgumentException("Group isn't belong to player", "group");
            StartCoroutine(CreateRouteRequest(group, path));
        }

        /// <summary>
        /// Ownership is checked here, but the target tile is passed on unchecked.
        /// </summary>
        public void MoveImmediately(UnitGroup group, TileId tileId)
        {
            if (group == null)
                throw new ArgumentNullException("group");
            if (group.UserId != _gameInfo.Player.Id)
                throw new ArgumentException("Group isn't belong to player", "group");
            StartCoroutine(MoveImmediatelyRequest(group, tileId));
        }

        /// <summary>
        /// Both groups must belong to the local player before BeginMerge is asked to pair them.
        /// </summary>
        public void Merge(UnitGroup group, UnitGroup group2)
        {
            // Checking invariants
            if (group == null)
                throw new ArgumentNullException("group");
            if (group2 == null)
                throw new ArgumentNullException("group2");
            if (group.UserId != _gameInfo.Player.Id)
                throw new ArgumentException("Group isn't belong to player", "group");
            if (group2.UserId != _gameInfo.Player.Id)
                throw new ArgumentException("Group isn't belong to player", "group");
            StartCoroutine(CreateMergeRequest(group, group2));
        }

        /// <summary>
        /// Ownership is not checked here; the rules decide from the group, its current position,
        /// the map and the realm stats, and a refusal throws a plain Exception.
        /// </summary>
        public void CaptureTile(UnitGroup group)
        {
            // Checking invariants
            if (group == null)
                throw new ArgumentNullException("group");

            if (!_gameInfo.Rules.CanTileBeCapturedByGroup(group, group.Position, _gameInfo.Map, _gameInfo.RealmStats))
            {
                throw new Exception(string.Format("Tile {0} cannot be captured by {1}", group.Position, group));
            }

            StartCoroutine(CreateCaptureRequest(group));
        }

        /// <summary>
        /// A group with no task, or with a suspended one, cannot be stopped and throws instead of
        /// being ignored.
        /// </summary>
        public void Stop(UnitGroup group)
        {
            if (group == null)
                throw new ArgumentNullException("group");
            if (group.UserId != _gameInfo.Player.Id)
                throw new ArgumentException("Group isn't belong to player", "group");
            if (group.IsTaskAssigned == false || group.IsSuspended)
            {
                throw new Exception(string.Format("Group {0} has no active task", group.ToString()));
            }
            StartCoroutine(StopRequest(group));
        }

        /// <summary>
        /// Targets the next level: a realm at level 2 for this type is priced and started for level
        /// 3. The tile must be the player's, with no task of its own, and with a building that has
        /// no task.
        /// </summary>
        public void UpgradeUnit(TileInfo tile, UnitTypeId type)
        {
            var level = _gameInfo.Player.Realm.GetUnitTypeLevel(type) + 1;
            var price = _gameInfo.Rules.GetUnitUpgradePrice(type, level);
            bool priceValid = _gameInfo.RealmStats.Resources.IsGreater(price);

            var validTile = tile != null && tile.Task == null && tile.Building != null &&
                    tile.Building.Task == null && tile.UserId == _gameInfo.Player.Id;
            if (validTile && priceValid)
            {
                StartCoroutine(UpgradeUnitRequest(tile, type, level));
            }
            else
            {
                _console.LogWarning("Can't start unit upgrade for {0} to level={1}", type, level);
            }
        }

        /// <summary>
        /// Null tile or task makes this a silent no-op.
        /// </summary>
        public void CancelUpgradeUnit(TileInfo tile, UnitUpgrade task)
        {
            if (tile != null && task != null)
            {
                StartCoroutine(CancelUpgradeUnitRequest(tile, task));
            }
        }

        /// <summary>
        /// Returns a wait handle so the caller can wait until the server's group and hero updates
        /// have been applied.
        /// </summary>
        public IAsyncWaitHandle MoveToGarrison(TileInfo tile, int[] heroes, UnitArray units, int[] garrisonHeroes,
                                               UnitArray garrisonUnits)
        {
            if (tile == null)
                throw new ArgumentNullException("tile");
            return this.CreateWaitObject(SetGarrisonStatus(tile, heroes, units, garrisonHeroes, garrisonUnits));
        }

        /// <summary>
        /// The task was begun by CreateUnit. EndCreateUnit runs on success and on failure so the
        /// tile can settle its pending task; the spawn is recorded only when End returns true.
        /// </summary>
        IEnumerator CreateUnitRequest(TileInfo tile, UnitSpawn task, UnitTypeId unitType, int count)
        {
            var request = _serverApi.CreateUnits(tile.Building.Id, unitType, count);
            yield return request.WaitHandle;
            if (tile.EndCreateUnit(request.IsCompletedSuccessfully, task))
            {
                _gameInfo.TaskManager.UnitSpawns.Add(task, request.Result, request.Timestamp);
            }
        }

        /// <summary>
        /// Unlike units, the hero task is begun inside the coroutine. Dead heroes are respawned by
        /// their hero id, while all others are created from the store item id. A null task sends
        /// nothing and logs nothing.
        /// </summary>
        IEnumerator CreateHeroRequest(HeroStoreItem heroInfo, TileInfo tile)
        {
            var task = tile.BeginCreateHero(heroInfo);
            if (task != null)
            {
                IServerRequest<HeroSpawnData> request;
                if (heroInfo.Status == HeroStoreItemStatusId.Dead)
                {
                    request = _serverApi.RespawnHero(heroInfo.HeroId, tile.Building.Id);
                }
                else
                {
                    request = _serverApi.CreateHero(heroInfo.Id, tile.Building.Id);
                }
                yield return request.WaitHandle;
                if (tile.EndCreateHero(request.IsCompletedSuccessfully, task))
                {
                    _gameInfo.TaskManager.HeroSpawns.Add(task, request.Result, request.Timestamp);
                }
            }
        }

        /// <summary>
        /// The server call takes an array, so the single hero id is wrapped in a one-element array.
        /// </summary>
        IEnumerator DismissHeroRequest(HeroInfo hero)
        {
            var request = _serverApi.DismissHeroes(new int[] { (hero.Id) });
            yield return request.WaitHandle;
            if (request.IsCompletedSuccessfully)
            {
                _gameInfo.UnitManager.Heroes.Remove(hero.Id, request.Timestamp);
            }
        }

        /// <summary>
        /// Requests run one after another, each waiting for the previous one; a failed request does
        /// not stop the loop, and only confirmed ids are removed.
        /// </summary>
        IEnumerator DismissUnitsRequest(int[] groupIds)
        {
            foreach (int groupId in groupIds)
            {
                var request = _serverApi.DismissUnits(groupId);
                yield return request.WaitHandle;
                if (request.IsCompletedSuccessfully)
                {
                    _gameInfo.UnitManager.Groups.Remove(groupId, request.Timestamp);
                }
            }
        }

        /// <summary>
        /// BeginCancelHero takes no task, unlike the unit cancel; the task is given only to
        /// EndCancelHero.
        /// </summary>
        IEnumerator CancelHeroSpawnRequest(TileInfo tile, HeroSpawn spawnTask)
        {
            if (tile.BeginCancelHero() == true)
            {
                var request = _serverApi.CancelHero(spawnTask.Id);
                yield return request.WaitHandle;
                if (tile.EndCancelHero(request.IsCompletedSuccessfully, spawnTask))
                {
                    _gameInfo.TaskManager.HeroSpawns.Remove(spawnTask, request.Timestamp);
                }
            }
        }

        /// <summary>
        /// On a confirmed cancel the server may return the next queued spawn. The cancelled task is
        /// removed before the next one is added or updated, and both use the same timestamp.
        /// </summary>
        IEnumerator CancelUnitSpawnRequest(TileInfo tile, UnitSpawn spawnTask)
        {
            if (tile.BeginCancelUnit(spawnTask) == true)
            {
                var request = _serverApi.CancelUnit(spawnTask.Id);
                yield return request.WaitHandle;
                if (tile.EndCancelUnit(request.IsCompletedSuccessfully, spawnTask))
                {
                    UnitSpawnData nextSpawnData = request.Result.NextTask;
                    _gameInfo.TaskManager.UnitSpawns.Remove(spawnTask, request.Timestamp);
                    if (nextSpawnData != null)
                    {
                        _gameInfo.TaskManager.UnitSpawns.AddOrUpdate(nextSpawnData, request.Timestamp);
                    }
                }
            }
        }

        /// <summary>
        /// Reset replaces the store's contents with the server's list; on failure the store is left
        /// as it was.
        /// </summary>
        IEnumerator GetAltarHeroesRequest()
        {
            var request = _serverApi.GetAltarHeroes();
            yield return request.WaitHandle;
            if (request.IsCompletedSuccessfully)
            {
                _gameInfo.HeroStore.Reset(request.Result.Objects, request.Timestamp);
            }
        }

        /// <summary>
        /// The target tile decides which BeginBattle overload is used. The server request always
        /// carries only the tile, whichever overload was used.
        /// </summary>
        IEnumerator CreateBattleRequest(UnitGroup group, TileId targetPosition, bool manual)
        {
            // If battle target is enemy group - battle target position is this group position
            UnitGroup targetGroup = _gameInfo.UnitManager.Groups.SelectOne(targetPosition);
            UnitBattle task = null;
            // Battle target is enemy group
            if (targetGroup != null && !targetGroup.IsInGarrison)
            {
                task = group.BeginBattle(targetGroup, manual);
            }
            // Battle target is enemy tower or realm
            else
            {
                task = group.BeginBattle(targetPosition, manual);
            }
            if (task != null)
            {
                var request = _serverApi.CreateBattle(group.Id, targetPosition);
                yield return request.WaitHandle;
                // The battle is recorded and the click event raised only when EndBattle accepts
                // the server result.
                if (group.EndBattle(request.IsCompletedSuccessfully))
                {
                    _gameInfo.TaskManager.Battles.Add(task, request.Result, request.Timestamp);
                    _gameEvents.CreateBattleClicked();
                }
                else
                {
                    LogError("EndBattle", group);
                }
            }
            else
            {
                LogError("BeginBattle", group);
            }
        }

        /// <summary>
        /// The tile type is read before the wait, so the event reports the tile type as it was when
        /// the command was given.
        /// </summary>
        IEnumerator CreateCaptureRequest(UnitGroup group)
        {
            UnitCapture task = group.BeginCapture();
            TileTypeId tileType = _gameInfo.Map[group.Position].Type;
            if (task != null)
            {
                var request = _serverApi.CreateCapture(group.Id);
                yield return request.WaitHandle;
                if (group.EndCapture(request.IsCompletedSuccessfully))
                {
                    _gameInfo.TaskManager.Captures.Add(task, request.Result, request.Timestamp);
                    _gameEvents.CaptureTileClicked(tileType);
                }
                else
                {
                    LogError("EndCapture", group);
                }
            }
            else
            {
                LogError("BeginCapture", group);
            }
        }

        /// <summary>
        /// Every tile on the requested path that the rules mark as attackable is collected and sent
        /// with the route's own path. The server's answer leads to one of three outcomes: a
        /// recorded route, a locally cancelled task, or a stopped-route event.
        /// </summary>
        IEnumerator CreateRouteRequest(UnitGroup group, TileId[] path)
        {
            UnitRoute task = group.BeginRoute(path);
            if (task != null)
            {
                var attackableTiles = new List<TileId>();
                foreach (var tileId in path)
                {
                    var tileInfo = _gameInfo.Map.GetValue(tileId);
                    if (_gameInfo.Rules.CanTileBeAttacked(_gameInfo.Users, tileInfo))
                    {
                        attackableTiles.Add(tileId);
                    }
                }
                var request = _serverApi.CreateRoute(group.Id, task.Path, attackableTiles.ToArray());
                yield return request.WaitHandle;
                if (group.EndRoute(request.IsCompletedSuccessfully))
                {
                    // A successful reply with route id 0 counts as a failure: the task is
                    // cancelled on the group and nothing is recorded.
                    if (request.Result.Id != 0)
                        _gameInfo.TaskManager.Routes.Add(task, request.Result, request.Timestamp);
                    else
                    {
                        group.CancelTask(task);
                        LogError("EndRoute", group);
                    }
                }
                else
                {
                    // Listeners get the final tile of the requested path, not the point the group
                    // reached.
                    CreateRouteStoppedByServer.FireEvent(this, new DataEventArgs<TileId>(path[path.Length - 1]));
                    LogError("EndRoute", group);
                }
            }
            else
            {
                LogError("BeginRoute", group);
            }
        }

        /// <summary>
        /// The server answers with changed groups and heroes; only non-empty arrays are applied, so
        /// a null or empty array leaves that collection untouched.
        /// </summary>
        IEnumerator MoveImmediatelyRequest(UnitGroup group, TileId path)
        {
            var task = group.BeginMoveImmediately(path);
            if (task != null)
            {
                var request = _serverApi.MoveGroupInstantly(group.Id, task.TargetTile);
                yield return request.WaitHandle;
                if (group.EndMoveImmediately(request.IsCompletedSuccessfully))
                {
                    UnitGroupData[] groupsData = request.Result.Groups;
                    if (groupsData != null && groupsData.Length > 0)
                    {
                        _gameInfo.UnitManager.Groups.AddOrUpdate(groupsData, request.Timestamp);
                    }
                    HeroInfoData[] heroesData = request.Result.Heroes;
                    if (heroesData != null && heroesData.Length > 0)
                    {
                        _gameInfo.UnitManager.Heroes.AddOrUpdate(heroesData, request.Timestamp);
                    }
                }
                else
                {
                    LogError("EndMoveImmediately", group);
                }
            }
            else
            {
                LogError("BeginMoveImmediately", group);
            }
        }

        /// <summary>
        /// The merge task is held by the first group; only its EndMerge decides whether the merge
        /// is recorded.
        /// </summary>
        IEnumerator CreateMergeRequest(UnitGroup group, UnitGroup group2)
        {
            UnitMerge task = group.BeginMerge(group2);
            if (task != null)
            {
                var request = _serverApi.CreateMerge(group.Id, group2.Id);
                yield return request.WaitHandle;
                if (group.EndMerge(request.IsCompletedSuccessfully))
                {
                    _gameInfo.TaskManager.Merges.Add(task, request.Result, request.Timestamp);
                }
                else
                {
                    LogError("EndMerge", group);
                }
            }
            else
            {
                LogError("BeginMerge", group);
            }
        }

        /// <summary>
        /// Chooses the delete call by the task's type: route, merge, capture or battle each use a
        /// batch endpoint with a single id and remove the task from the matching collection. Only a
        /// confirmed battle stop raises StopBattleClicked.
        /// </summary>
        IEnumerator StopRequest(UnitGroup group)
        {
            if (group.BeginStop())
            {
                // The task is read after BeginStop has accepted, and the same object is later
                // removed from the task manager.
                UnitTask unitTask = group.Task;
                if (unitTask.Type == UnitTaskTypeId.Route)
                {
                    var request = _serverApi.DeleteRoutes(new int[] { unitTask.Id });
                    yield return request.WaitHandle;
                    if (group.EndStop(request.IsCompletedSuccessfully))
                    {
                        _gameInfo.TaskManager.Routes.Remove(unitTask, request.Timestamp);
                    }
                    else
                    {
                        LogError("EndStop", group);
                    }
                }
                else if (unitTask.Type == UnitTaskTypeId.Merge)
                {
                    var request = _serverApi.DeleteMerges(new int[] { unitTask.Id });
                    yield return request.WaitHandle;
                    if (group.EndStop(request.IsCompletedSuccessfully))
                    {
                        _gameInfo.TaskManager.Merges.Remove(unitTask, request.Timestamp);
                    }
                    else
                    {
                        LogError("EndStop", group);
                    }
                }
                else if (unitTask.Type == UnitTaskTypeId.Capture)
                {
                    var request = _serverApi.DeleteCaptures(new int[] { unitTask.Id });
                    yield return request.WaitHandle;
                    if (group.EndStop(request.IsCompletedSuccessfully))
                    {
                        _gameInfo.TaskManager.Captures.Remove(unitTask, request.Timestamp);
                    }
                    else
                    {
                        LogError("EndStop", group);
                    }
                }
                else if (unitTask.Type == UnitTaskTypeId.Battle)
                {
                    var request = _serverApi.DeleteBattles(new int[] { unitTask.Id });
                    yield return request.WaitHandle;
                    if (group.EndStop(request.IsCompletedSuccessfully))
                    {
                        _gameInfo.TaskManager.Battles.Remove(unitTask, request.Timestamp);
                        _gameEvents.StopBattleClicked();
                    }
                    else
                    {
                        LogError("EndStop", group);
                    }
                }
                else
                {
                    // Any other task type ends the stop as failed with no request and no log.
                    group.EndStop(false);
                    yield break;
                }
            }
            else
            {
                LogError("BeginStop", group);
            }
        }

        /// <summary>
        /// The server call takes units before heroes, the reverse of this method's order, so
        /// arguments are reordered on the way through.
        /// </summary>
        IEnumerator SetGarrisonStatus(TileInfo tile, int[] heroes, UnitArray units, int[] garrisonHeroes,
                                      UnitArray garrisonUnits)
        {
            var request = _serverApi.SetGarrisonStatus(tile.Id, units, heroes, garrisonUnits, garrisonHeroes);
            yield return request.WaitHandle;
            if (request.IsCompletedSuccessfully)
            {
                // Update groups
                var groupsData = request.Result.Groups;
                if (groupsData != null && groupsData.Length > 0)
                {
                    _gameInfo.UnitManager.Groups.AddOrUpdate(groupsData, request.Timestamp);
                }
                // Update heroes
                var heroesData = request.Result.Heroes;
                if (heroesData != null && heroesData.Length > 0)
                {
                    _gameInfo.UnitManager.Heroes.AddOrUpdate(heroesData, request.Timestamp);
                }
            }
        }

        /// <summary>
        /// The target level is used only for the local task; the server request carries just the
        /// building and the unit type.
        /// </summary>
        IEnumerator UpgradeUnitRequest(TileInfo tile, UnitTypeId unitType, int targetLevel)
        {
            var task = tile.BeginUpgradeUnit(unitType, targetLevel);
            if (task != null)
            {
                var request = _serverApi.UpgradeUnit(tile.Building.Id, unitType);
                yield return request.WaitHandle;
                if (tile.EndUpgradeUnit(request.IsCompletedSuccessfully, task))
                {
                    _gameInfo.TaskManager.UnitUpgrades.Add(task, request.Result, request.Timestamp);
                    _gameEvents.UnitUpgradClicked(unitType);
                }
            }
        }

        /// <summary>
        /// The upgrade is removed from the task manager only when the tile accepts the server's
        /// confirmation.
        /// </summary>
        IEnumerator CancelUpgradeUnitRequest(TileInfo tile, UnitUpgrade upgradeTask)
        {
            if (tile.BeginCancelUpgradeUnit(upgradeTask) == true)
            {
                var request = _serverApi.CancelUnitUpgrade(upgradeTask.Id);
                yield return request.WaitHandle;
                if (tile.EndCancelUpgradeUnit(request.IsCompletedSuccessfully, upgradeTask))
                {
                    _gameInfo.TaskManager.UnitUpgrades.Remove(upgradeTask, request.Timestamp);
                }
            }
        }

        /// <summary>
        /// Turns a finished route of the local player into a stopped-route notification, but only
        /// when the group never reached the end tile and the stop reason is a busy destination. The
        /// obstacle is the route's next tile, and the sender and recipient are both the local
        /// player.
        /// </summary>
        void OnRoutesObjectRemoved(object sender, RemoteObjectEventArgs<UnitRoute> e)
        {
            var route = e.Object;
            if (route.Status == TaskStatusId.Finished && route.Group.UserId == _gameInfo.Player.Id &&
                route.CurrentTile != route.EndTile && route.StopReason == UnitRouteStopReasonId.DestinationIsBusy)
            {
                // One timestamp serves as both the notification's create time and the update time,
                // so the two match.
                long now = DateTimeHelpers.UnixNow;
                var data = new StoppedRouteInfoData()
                {
                    SenderUserId = _gameInfo.Player.Id,
                    Id = route.Id,
                    CreateTime = now,
                    RecipientUserId = _gameInfo.Player.Id,
                    Version = 1,
                    ObstaclePosition = route.NextTile,
                    StopReason = route.StopReason
                };
                _gameInfo.NotificationManager.StoppedRoutes.AddOrUpdate(data, now);
            }
        }

        /// <summary>
        /// Logs failures as warnings, with the IGameCommands component on this object passed as the
        /// log context.
        /// </summary>
        void LogError(string method, object context)
        {
            _console.LogWarning(GetComponent<IGameCommands>(), "{0} failed for {1}", method, context);
        }
    }
}
