// Plain stand-in for the game server (not the real server): units, heroes and their tasks
// (spawns, upgrades, routes, merges, captures, battles, garrison, tutorial). Groups don't move by themselves.
using System.Collections.Generic;
using System.Linq;
using Garrolor.Game;
using Garrolor.Game.Serialization;
using SimpleJSON;

namespace Garrolor.GameServer
{
    internal sealed partial class Handlers
    {
        private void AddUnitHandlers()
        {
            On("/game/unit/create", a =>
            {
                var building = _w.Building(JsonHelpers.DeserializeInt(a["buildingId"]));
                var type = JsonHelpers.DeserializeEnum(a["type"], UnitTypeId.Warrior);
                int count = System.Math.Max(1, JsonHelpers.DeserializeInt(a["count"], 1));
                var levels = _w.Rules.UnitEstimations?.TypeEstimations?[(int)type]?.LevelEstimations;
                int time = (levels != null && levels.Length > 0 ? levels[0].UpgradeTime : 30) * count;
                var task = NewTask(_w.UnitSpawns, new UnitSpawnData { BuildingId = building.Id, Type = type, Count = count }, _w.PositionOf(building), time);
                PushUnits(new UnitGroupData[0], task);
                return One(sb => JsonHelpers.Serialize(sb, task));
            });
            On("/game/unit/cancel", a =>
            {
                var task = World.Find(_w.UnitSpawns, JsonHelpers.DeserializeInt(a["id"]), "error.task_not_found");
                EndTask(_w.UnitSpawns, task, TaskStatusId.Canceled);
                PushUnits(new UnitGroupData[0], task);
                return One(sb => JsonHelpers.Serialize(sb, new UnitSpawnState { Tasks = new[] { task }, NextTask = _w.UnitSpawns.FirstOrDefault(), Groups = new UnitGroupData[0] }));
            });
            On("/game/unit/boost-many", a =>
            {
                var ids = JsonHelpers.DeserializeIntArray(a["taskIds"]) ?? new int[0];
                var tasks = ids.Select(id => World.Find(_w.UnitSpawns, id, "error.task_not_found")).ToArray();
                var groups = new List<UnitGroupData>();
                foreach (var task in tasks)
                {
                    EndTask(_w.UnitSpawns, task, TaskStatusId.Complete);
                    var group = GroupAt(task.Position);
                    group.Units = AddUnits(group.Units, task.Type, task.Count);
                    _w.Stamp(group);
                    if (!groups.Contains(group))
                    {
                        groups.Add(group);
                    }
                }
                PushUnits(groups.ToArray(), tasks);
                return One(sb => JsonHelpers.Serialize(sb, new UnitSpawnState { Tasks = tasks, NextTask = _w.UnitSpawns.FirstOrDefault(), Groups = groups.ToArray() }));
            });
            On("/game/unit/set-garrison", a =>
            {
                var tile = _w.TileById(JsonHelpers.DeserializeInt(a["tileId"]));
                var garrison = JsonHelpers.DeserializeUnitArray(a["garrisonUnitTypes"]);
                var garrisonHeroes = JsonHelpers.DeserializeIntArray(a["garrisonHeroes"]) ?? new int[0];
                var groups = _w.Groups.Where(g => g.Position == tile.Position && g.UserId == _w.PlayerId).ToArray();
                foreach (var group in groups)
                {
                    group.Status = garrison.Count > 0 || garrisonHeroes.Length > 0 ? UnitStatusId.InGarrison : UnitStatusId.Idle;
                    _w.Stamp(group);
                }
                return UnitHeroState(groups);
            });
            On("/game/realm/move-realm-creator-group", a =>
            {
                var group = PlayerGroup(a["groupId"]);
                var target = _w.Tile(JsonHelpers.DeserializeTileId(a["targetPosition"])) ?? throw new ServerError("error.tile_not_found");
                group.Position = target.Position;
                _w.Stamp(group);
                return UnitHeroState(new[] { group });
            });

            On("/game/user-realm/upgrade-unit", a =>
            {
                var building = _w.Building(JsonHelpers.DeserializeInt(a["buildingId"]));
                var type = JsonHelpers.DeserializeEnum(a["unitType"], UnitTypeId.Warrior);
                int level = System.Math.Max(1, Level(_w.Player.RealmInfo.UnitLevels, (int)type)) + 1;
                var upgrade = _w.Rules.UnitEstimations?.TypeEstimations?[(int)type]?.UpgradeEstimations?.FirstOrDefault(u => u.Level == level);
                var task = NewTask(_w.UnitUpgrades, new UnitUpgradeData { BuildingId = building.Id, Type = type, Level = level }, _w.PositionOf(building), upgrade != null ? upgrade.UpgradeTime : 60);
                return One(sb => JsonHelpers.Serialize(sb, task));
            });
            On("/game/user-realm/cancel-unit-upgrade", a =>
            {
                var task = World.Find(_w.UnitUpgrades, JsonHelpers.DeserializeInt(a["taskId"]), "error.task_not_found");
                EndTask(_w.UnitUpgrades, task, TaskStatusId.Canceled);
                return One(sb => JsonHelpers.Serialize(sb, task));
            });
            On("/game/user-realm/boost-unit-upgrade", a =>
            {
                var task = World.Find(_w.UnitUpgrades, JsonHelpers.DeserializeInt(a["taskId"]), "error.task_not_found");
                EndTask(_w.UnitUpgrades, task, TaskStatusId.Complete);
                var realm = _w.Player.RealmInfo;
                realm.UnitLevels = SetLevel(realm.UnitLevels, typeof(UnitTypeId), (int)task.Type, task.Level);
                PushRealm();
                return One(sb => JsonHelpers.Serialize(sb, task));
            });

            On("/game/hero/list-available", a => Obj(sb => JsonHelpers.Serialize(sb, "heroes", false, _w.AltarHeroes.ToArray())));
            On("/game/hero/create", a =>
            {
                var item = World.Find(_w.AltarHeroes, JsonHelpers.DeserializeInt(a["id"]), "error.hero_not_found");
                return StartHero(_w.Building(JsonHelpers.DeserializeInt(a["buildingId"])), item.Id, item.Type);
            });
            On("/game/hero/respawn", a =>
            {
                var hero = World.Find(_w.Heroes, JsonHelpers.DeserializeInt(a["id"]), "error.hero_not_found");
                return StartHero(_w.Building(JsonHelpers.DeserializeInt(a["buildingId"])), hero.CatalogId, hero.Type);
            });
            On("/game/hero/task-cancel", a =>
            {
                var task = World.Find(_w.HeroSpawns, JsonHelpers.DeserializeInt(a["id"]), "error.task_not_found");
                EndTask(_w.HeroSpawns, task, TaskStatusId.Canceled);
                PushHeroes(new HeroInfoData[0], new UnitGroupData[0], task);
                return One(sb => JsonHelpers.Serialize(sb, new HeroSpawnState { Task = task, Heroes = new HeroInfoData[0], Groups = new UnitGroupData[0] }));
            });
            On("/game/hero/boost", a =>
            {
                var task = World.Find(_w.HeroSpawns, JsonHelpers.DeserializeInt(a["taskId"]), "error.task_not_found");
                EndTask(_w.HeroSpawns, task, TaskStatusId.Complete);
                var group = GroupAt(task.Position);
                var hero = new HeroInfoData { Id = _w.NewId(), GroupId = group.Id, CatalogId = task.CatalogId, Type = task.Type, Level = new LevelInfo { Level = 1, LevelXp = 100 } };
                _w.Stamp(hero);
                _w.Heroes.Add(hero);
                var item = _w.AltarHeroes.FirstOrDefault(i => i.Id == task.CatalogId);
                if (item != null)
                {
                    item.Status = HeroStoreItemStatusId.Hired;
                    item.HeroId = hero.Id;
                    _w.Stamp(item);
                }
                PushHeroes(new[] { hero }, new[] { group }, task);
                return One(sb => JsonHelpers.Serialize(sb, new HeroSpawnState { Task = task, Heroes = new[] { hero }, Groups = new[] { group } }));
            });
            On("/game/hero/kill", a =>
            {
                var removed = RemoveAll(_w.Heroes, a["heroes"]);
                PushHeroes(removed, new UnitGroupData[0], null);
                return null;
            });

            On("/game/route/create", a => CreateRoute(a));
            On("/game/tutorial/create-route", a => CreateRoute(a, true));
            On("/game/route/remove", a => RemoveTasks(_w.Routes, a["ids"], "RoutesAddedOrUpdated"));
            On("/game/merge/create", a =>
            {
                var group = PlayerGroup(a["groupId"]);
                var target = _w.Group(JsonHelpers.DeserializeInt(a["targetGroupId"]));
                var task = NewTask(_w.Merges, new UnitMergeData(), group.Position, 0);
                return StartUnitTask("MergesAddedOrUpdated", task, group, target);
            });
            On("/game/merge/remove", a => RemoveTasks(_w.Merges, a["ids"], "MergesAddedOrUpdated"));
            On("/game/capture-tile/create", a =>
            {
                var group = PlayerGroup(a["groupId"]);
                var task = NewTask(_w.Captures, new UnitCaptureData(), group.Position, 60);
                return StartUnitTask("CapturesAddedOrUpdated", task, group, null);
            });
            On("/game/capture-tile/remove", a => RemoveTasks(_w.Captures, a["ids"], "CapturesAddedOrUpdated"));
            On("/game/battle/create", a => CreateBattle(a, TaskStatusId.InProgress));
            On("/game/tutorial/create-battle", a => CreateBattle(a, TaskStatusId.InProgress, true));
            On("/game/tutorial/create-paused-battle", a => CreateBattle(a, TaskStatusId.Paused, true));
            On("/game/tutorial/resume-paused-battle", a =>
            {
                var task = World.Find(_w.Battles, JsonHelpers.DeserializeInt(a["taskId"]), "error.task_not_found");
                task.Status = TaskStatusId.InProgress;
                _w.Stamp(task);
                return StartUnitTask("BattlesAddedOrUpdated", task, _w.Group(task.GroupId), null);
            });
            On("/game/battle/remove", a =>
            {
                // the attacker calls a battle off during its preparation only (its version is when it began)
                var battles = (JsonHelpers.DeserializeIntArray(a["ids"]) ?? new int[0]).Select(id => World.Find(_w.Battles, id, "error.task_not_found"));
                if (battles.Any(b => b.UserId != _w.PlayerId || Now - b.Version >= b.PreparationTime))
                {
                    throw new ServerError("error.battle_started");
                }
                return RemoveTasks(_w.Battles, a["ids"], "BattlesAddedOrUpdated");
            });
            On("/game/tutorial/create-units", a =>
            {
                var tile = _w.Tile(JsonHelpers.DeserializeTileId(a["tileId"])) ?? throw new ServerError("error.tile_not_found");
                var group = new UnitGroupData
                {
                    Id = _w.NewId(), UserId = JsonHelpers.DeserializeInt(a["userId"], _w.PlayerId), Position = tile.Position,
                    Status = UnitStatusId.Idle, Level = 1, Units = JsonHelpers.DeserializeUnitArray(a["units"]),
                };
                _w.Stamp(group);
                _w.Groups.Add(group);
                PushUnits(new[] { group });
                return One(sb => JsonHelpers.Serialize(sb, group));
            });
            On("/game/tutorial/finish", a =>
            {
                _w.Player.TutorialProgress += 1;
                _w.Player.State = UserStateId.NotInWorld;
                _w.Stamp(_w.Player);
                return null;
            });
        }

        // The player's group; any group for the tutorial's own tasks (anyGroup).
        private UnitGroupData PlayerGroup(JSONNode id, bool anyGroup = false)
        {
            var group = _w.Group(JsonHelpers.DeserializeInt(id));
            if (!anyGroup && group.UserId != _w.PlayerId)
            {
                throw new ServerError("error.group_not_owned");
            }
            return group;
        }

        // The player's group standing on the tile, or a new empty one there.
        private UnitGroupData GroupAt(TileId position)
        {
            var group = _w.Groups.FirstOrDefault(g => g.Position == position && g.UserId == _w.PlayerId);
            if (group == null)
            {
                group = new UnitGroupData { Id = _w.NewId(), UserId = _w.PlayerId, Position = position, Status = UnitStatusId.Idle, Level = 1, Units = new UnitArray() };
                _w.Groups.Add(group);
            }
            return group;
        }

        private static UnitArray AddUnits(UnitArray units, UnitTypeId type, int count)
        {
            var pairs = units.Where(p => p.Type != type).ToList();
            pairs.Add(new UnitTypeCountPair(type, units[type] + count));
            return new UnitArray(pairs.ToArray());
        }

        private string UnitHeroState(UnitGroupData[] groups)
        {
            var heroes = _w.Heroes.Where(h => groups.Any(g => g.Id == h.GroupId)).ToArray();
            PushUnits(groups);
            return One(sb => JsonHelpers.Serialize(sb, new UnitHeroState { Heroes = heroes, Groups = groups }));
        }

        private void PushUnits(UnitGroupData[] groups, params UnitSpawnData[] tasks)
        {
            _push("UnitsAddedOrUpdated", Obj(sb =>
            {
                JsonHelpers.Serialize(sb, "groups", false, groups);
                JsonHelpers.Serialize(sb, "tasks", true, tasks);
            }));
        }

        private string StartHero(TileBuildingInfoData building, int catalogId, HeroTypeId type)
        {
            var task = NewTask(_w.HeroSpawns, new HeroSpawnData { BuildingId = building.Id, CatalogId = catalogId, Type = type }, _w.PositionOf(building), 120);
            PushHeroes(new HeroInfoData[0], new UnitGroupData[0], task);
            return One(sb => JsonHelpers.Serialize(sb, task));
        }

        private void PushHeroes(HeroInfoData[] heroes, UnitGroupData[] groups, HeroSpawnData task)
        {
            _push("HeroesAddedOrUpdated", Obj(sb =>
            {
                JsonHelpers.Serialize(sb, "heroes", false, heroes);
                JsonHelpers.Serialize(sb, "groups", true, groups);
                JsonHelpers.Serialize(sb, "tasks", true, task != null ? new[] { task } : new HeroSpawnData[0]);
            }));
        }

        // A route along the given tiles, each step taking the group's time on that tile (1 when the rules have none).
        // The tutorial's routes (anyGroup), like its battles, are the scenario's own: of any group.
        private string CreateRoute(JSONNode a, bool anyGroup = false)
        {
            var group = PlayerGroup(a["groupId"], anyGroup);
            var path = JsonHelpers.DeserializeTileIdArray(a["route"]) ?? new TileId[0];
            if (path.Length == 0 || path.Any(p => _w.Tile(p) == null || !Passable(_w.Tile(p))))
            {
                throw new ServerError("error.route_invalid");
            }
            var replaced = _w.Routes.Where(r => r.GroupId == group.Id).ToArray();
            if (replaced.Length > 0)
            {
                foreach (var route in replaced)
                {
                    EndTask(_w.Routes, route, TaskStatusId.Canceled);
                }
                PushUnitTasks("RoutesAddedOrUpdated", replaced, new[] { group });
            }
            var waypoints = new UnitRouteWaypoint[path.Length];
            int total = 0;
            for (int i = 0; i < path.Length; ++i)
            {
                var tileType = _w.Rules.TileEstimations?.TypeEstimations?[(int)_w.Tile(path[i]).Type];
                int step = System.Math.Max(1, tileType != null ? tileType.MoveSpeedMultiplier * 10 : 10);
                waypoints[i] = new UnitRouteWaypoint { Position = path[i], TimeToNextTile = step, EstimateTime = total };
                total += step;
            }
            var task = NewTask(_w.Routes, new UnitRouteData { Route = waypoints, StopReason = UnitRouteStopReasonId.None }, path[0], total);
            return StartUnitTask("RoutesAddedOrUpdated", task, group, null, path[path.Length - 1]);
        }

        // The group's route or capture ends as its time would end it: a route leaves the group on its last tile, a capture
        // makes its tile the group's owner's; pushed with the group and the task's tile.
        public void EndGroupTask(int groupId)
        {
            var group = _w.Group(groupId);
            var route = _w.Routes.FirstOrDefault(r => r.GroupId == groupId);
            if (route != null)
            {
                EndTask(_w.Routes, route, TaskStatusId.Complete);
                group.Position = route.TargetPosition;
                _w.Stamp(group);
                PushUnitTasks("RoutesAddedOrUpdated", new[] { route }, new[] { group });
                return;
            }
            var capture = _w.Captures.FirstOrDefault(c => c.GroupId == groupId) ?? throw new ServerError("error.task_not_found");
            EndTask(_w.Captures, capture, TaskStatusId.Complete);
            var tile = _w.Tile(capture.TargetPosition);
            tile.UserId = group.UserId;
            _w.Stamp(tile);
            PushUnitTasks("CapturesAddedOrUpdated", new[] { capture }, new[] { group });
        }

        private static bool Passable(TileInfoData tile)
        {
            return tile.Type != TileTypeId.Water && tile.Type != TileTypeId.Unreachable && tile.Type != TileTypeId.Undefined;
        }

        // The tutorial's battles (anyGroup) are the scenario's own: of any group, the bandits' too, and begin at once
        // (its paused battle waits for its preparation's end before it is resumed); the others' first 5 of 60 s are their preparation.
        private string CreateBattle(JSONNode a, TaskStatusId status, bool anyGroup = false)
        {
            var group = PlayerGroup(a["groupId"], anyGroup);
            var target = JsonHelpers.DeserializeTileId(a["targetPosition"]);
            var targetGroup = _w.Groups.FirstOrDefault(g => g.Position == target && g.UserId != group.UserId);
            var targetTile = _w.Tile(target) ?? throw new ServerError("error.tile_not_found");
            var battle = new UnitBattleData
            {
                UserId = group.UserId, TargetUserId = targetGroup != null ? targetGroup.UserId : targetTile.UserId,
                OtherGroupIds = new int[0], OtherBuildingIds = new int[0], PreparationTime = anyGroup ? 0 : 5,
                State = new BattleState { Seed = targetTile.Seed, ArmyState = ArmyState(group), TargetArmyState = ArmyState(targetGroup) },
            };
            var task = NewTask(_w.Battles, battle, group.Position, 60);
            task.Status = status;
            return StartUnitTask("BattlesAddedOrUpdated", task, group, targetGroup, target);
        }

        // A side of a battle as it begins: the group's units by unit type (none for a tile without a group).
        private static BattleArmyState ArmyState(UnitGroupData group)
        {
            var units = new int[PrineFen.Foundation.Utility.GetEnumLength(typeof(UnitTypeId))];
            foreach (UnitTypeId type in group != null ? group.Units.Types : Enumerable.Empty<UnitTypeId>())
            {
                units[(int)type] = group.Units[type];
            }
            return new BattleArmyState { Units = units, InitialUnits = (int[])units.Clone() };
        }

        private string StartUnitTask<T>(string eventName, T task, UnitGroupData group, UnitGroupData target, TileId? targetPosition = null) where T : UnitTaskData
        {
            task.GroupId = group.Id;
            task.InitialPosition = group.Position;
            task.TargetGroupId = target != null ? target.Id : 0;
            task.TargetPosition = targetPosition ?? (target != null ? target.Position : group.Position);
            _w.Stamp(task);
            var groups = target != null ? new[] { group, target } : new[] { group };
            PushUnitTasks(eventName, new[] { task }, groups);
            return One(sb => SerializeTask(sb, task));
        }

        private string RemoveTasks<T>(List<T> tasks, JSONNode ids, string eventName) where T : UnitTaskData
        {
            var removed = RemoveAll(tasks, ids);
            foreach (var task in removed)
            {
                task.Status = TaskStatusId.Canceled;
            }
            PushUnitTasks(eventName, removed, removed.Select(t => _w.Groups.FirstOrDefault(g => g.Id == t.GroupId)).Where(g => g != null).Distinct().ToArray());
            return null;
        }

        // The event of a unit task kind with its groups (and the empty lists the event reads).
        private void PushUnitTasks(string eventName, UnitTaskData[] tasks, UnitGroupData[] groups)
        {
            _push(eventName, Obj(sb =>
            {
                sb.Append("\"tasks\":[");
                for (int i = 0; i < tasks.Length; ++i)
                {
                    sb.Append(i > 0 ? "," : string.Empty);
                    SerializeTask(sb, tasks[i]);
                }
                sb.Append(']');
                JsonHelpers.Serialize(sb, "groups", true, groups);
                JsonHelpers.Serialize(sb, "heroes", true, _w.Heroes.Where(h => groups.Any(g => g.Id == h.GroupId)).ToArray());
                var tiles = tasks.Select(t => _w.Tile(t.TargetPosition)).Where(t => t != null).ToArray();
                JsonHelpers.Serialize(sb, "tiles", true, tiles);
                JsonHelpers.Serialize(sb, "buildings", true, new TileBuildingInfoData[0]);
            }));
        }

        private static void SerializeTask(System.Text.StringBuilder sb, UnitTaskData task)
        {
            if (task is UnitRouteData route) JsonHelpers.Serialize(sb, route);
            else if (task is UnitMergeData merge) JsonHelpers.Serialize(sb, merge);
            else if (task is UnitCaptureData capture) JsonHelpers.Serialize(sb, capture);
            else if (task is UnitBattleData battle) JsonHelpers.Serialize(sb, battle);
        }
    }
}
