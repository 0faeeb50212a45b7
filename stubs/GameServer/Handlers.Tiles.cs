// Plain stand-in for the game server (not the real server): tiles, buildings, roads, map signs, resources, realm.
// A task starts InProgress with the rules' time and stays so (no timers); a boost finishes it at once.
using System.Linq;
using Garrolor.Game;
using Garrolor.Game.Serialization;
using SimpleJSON;

namespace Garrolor.GameServer
{
    internal sealed partial class Handlers
    {
        private void AddTileHandlers()
        {
            On("/game/building/create", a =>
            {
                var tile = _w.TileById(JsonHelpers.DeserializeInt(a["tileId"]));
                if (_w.BuildingAt(tile.Position) != null)
                {
                    throw new ServerError("error.tile_busy");
                }
                var building = new TileBuildingInfoData { Id = _w.NewId(), TileId = tile.Id, Type = JsonHelpers.DeserializeEnum(a["type"], TileBuildingId.None), Level = 0 };
                _w.Buildings.Add(building);
                return StartConstruction(building);
            });
            On("/game/building/upgrade", a => StartConstruction(_w.Building(JsonHelpers.DeserializeInt(a["buildingId"]))));
            On("/game/building/cancel", a =>
            {
                var building = _w.Building(JsonHelpers.DeserializeInt(a["buildingId"]));
                var task = _w.Constructions.FirstOrDefault(t => t.BuildingId == building.Id) ?? throw new ServerError("error.task_not_found");
                EndTask(_w.Constructions, task, TaskStatusId.Canceled);
                building.State = TileBuildingStateId.Default;
                if (building.Level == 0)
                {
                    RemoveBuilding(building);
                }
                else
                {
                    _w.Stamp(building);
                    PushBuildings(task, building);
                }
                return BuildingState(building, task);
            });
            On("/game/building/remove", a =>
            {
                var building = _w.Building(JsonHelpers.DeserializeInt(a["buildingId"]));
                RemoveBuilding(building);
                return BuildingState(building, null);
            });
            On("/game/building/boost", a =>
            {
                var task = World.Find(_w.Constructions, JsonHelpers.DeserializeInt(a["taskId"]), "error.task_not_found");
                var building = _w.Building(task.BuildingId);
                EndTask(_w.Constructions, task, TaskStatusId.Complete);
                building.Level = task.Level;
                building.State = TileBuildingStateId.Default;
                _w.Stamp(building);
                PushBuildings(task, building);
                return BuildingState(building, task);
            });
            On("/game/building/set-income-schema", a =>
            {
                var building = _w.Building(JsonHelpers.DeserializeInt(a["buildingId"]));
                building.IncomeSchemaIndex = JsonHelpers.DeserializeInt(a["schemaIndex"]);
                _w.Stamp(building);
                PushBuildings(null, building);
                return BuildingState(building, null);
            });

            On("/game/user-balance/collect-resources", a =>
            {
                var buildings = JsonHelpers.DeserializeBuildingResourcesArray(a["buildings"]) ?? new BuildingResources[0];
                foreach (var b in buildings)
                {
                    _w.AddResources(b.Resources, 1);
                    _w.TakeFromStorage(b.Position, b.Resources);
                }
                return CollectedStorage(buildings.Select(b => b.Position).ToArray());
            });
            On("/game/user-balance/collect-resource-storage", a => CollectedStorage(JsonHelpers.DeserializeTileIdArray(a["buildings"]) ?? new TileId[0]));

            On("/game/map-sign/create", a =>
            {
                var tile = _w.Tile(JsonHelpers.DeserializeTileId(a["position"])) ?? throw new ServerError("error.tile_not_found");
                var sign = new MapSignData
                {
                    Id = _w.NewId(), CreateTimestamp = Now, Text = JsonHelpers.DeserializeString(a["text"], string.Empty), OwnerUserId = _w.PlayerId,
                    Recipient = JsonHelpers.DeserializeEnum(a["recipient"], UserGroupId.All), TileId = tile.Id,
                };
                _w.Stamp(sign);
                _w.MapSigns.RemoveAll(s => s.TileId == tile.Id);
                _w.MapSigns.Add(sign);
                _push("MapSignsAddedOrUpdated", Obj(sb => JsonHelpers.Serialize(sb, "mapSigns", false, new[] { sign })));
                return One(sb => JsonHelpers.Serialize(sb, sign));
            });

            On("/game/road/create", a => StartRoads(_w.TileById(JsonHelpers.DeserializeInt(a["tileId"]))));
            On("/game/road/upgrade", a => StartRoads(_w.TileById(JsonHelpers.DeserializeInt(a["tileId"]))));
            On("/game/road/cancel", a =>
            {
                var tile = _w.TileById(JsonHelpers.DeserializeInt(a["tileId"]));
                var task = _w.RoadTasks.FirstOrDefault(t => t.Position == tile.Position) ?? throw new ServerError("error.task_not_found");
                EndTask(_w.RoadTasks, task, TaskStatusId.Canceled);
                PushRoads(task, tile);
                return null;
            });
            On("/game/road/remove", a =>
            {
                var tile = _w.TileById(JsonHelpers.DeserializeInt(a["tileId"]));
                tile.RoadLevel = 0;
                _w.Stamp(tile);
                PushRoads(null, tile);
                return null;
            });
            On("/game/road/boost", a =>
            {
                var task = World.Find(_w.RoadTasks, JsonHelpers.DeserializeInt(a["taskId"]), "error.task_not_found");
                var tile = _w.Tile(task.Position);
                EndTask(_w.RoadTasks, task, TaskStatusId.Complete);
                tile.RoadLevel = task.Level;
                _w.Stamp(tile);
                PushRoads(task, tile);
                return One(sb => JsonHelpers.Serialize(sb, task));
            });

            On("/game/realm/create", a =>
            {
                var tile = _w.Tile(JsonHelpers.DeserializeTileId(a["position"])) ?? throw new ServerError("error.tile_not_found");
                if (tile.UserId != 0 && tile.UserId != _w.PlayerId)
                {
                    throw new ServerError("error.tile_busy");
                }
                var player = _w.Player;
                player.RealmInfo.Capital = tile.Position;
                player.State = UserStateId.Normal;
                _w.Stamp(player);
                tile.UserId = _w.PlayerId;
                tile.IsCapital = true;
                // the realm's land: the palace's tile and its free neighbours in the world
                var land = new[] { tile }.Concat(Enumerable.Range(0, 6).Select(side => _w.Tile(tile.Position.GetNeighborId(side)))
                    .Where(neighbour => neighbour != null && (neighbour.UserId == 0 || neighbour.UserId == _w.PlayerId))).ToArray();
                foreach (var landTile in land)
                {
                    landTile.UserId = _w.PlayerId;
                    _w.Stamp(landTile);
                }
                var palace = _w.BuildingAt(tile.Position);
                if (palace == null)
                {
                    palace = new TileBuildingInfoData { Id = _w.NewId(), TileId = tile.Id, Type = TileBuildingId.Palace, Level = 1 };
                    _w.Buildings.Add(palace);
                }
                _w.Stamp(palace);
                var state = new RealmStateInfo { User = player, Tiles = land, Buildings = new[] { palace } };
                _push("TilesUpdated", Obj(sb => JsonHelpers.Serialize(sb, "tiles", false, state.Tiles)));
                PushBuildings(null, palace);
                return WithoutEmptyNotifications(One(sb => JsonHelpers.Serialize(sb, state)));
            });
            On("/game/realm/upgrade", a =>
            {
                var building = _w.Building(JsonHelpers.DeserializeInt(a["buildingId"]));
                var type = JsonHelpers.DeserializeEnum(a["type"], RealmUpgradeId.Walls);
                int level = Level(_w.Player.RealmInfo.Upgrades, (int)type) + 1;
                var levels = _w.Rules.RealmUpgradeEstimations?.Upgrades?.FirstOrDefault(u => u.Type == type)?.LevelEstimations;
                int time = levels != null && level <= levels.Length ? levels[level - 1].UpgradeTime : 60;
                var task = NewTask(_w.RealmUpgrades, new RealmUpgradeData { BuildingId = building.Id, Type = type, Level = level }, _w.PositionOf(building), time);
                return One(sb => JsonHelpers.Serialize(sb, task));
            });
            On("/game/realm/cancel", a =>
            {
                var task = World.Find(_w.RealmUpgrades, JsonHelpers.DeserializeInt(a["taskId"]), "error.task_not_found");
                EndTask(_w.RealmUpgrades, task, TaskStatusId.Canceled);
                return One(sb => JsonHelpers.Serialize(sb, task));
            });
            On("/game/realm/boost-upgrade", a =>
            {
                var task = World.Find(_w.RealmUpgrades, JsonHelpers.DeserializeInt(a["taskId"]), "error.task_not_found");
                EndTask(_w.RealmUpgrades, task, TaskStatusId.Complete);
                var realm = _w.Player.RealmInfo;
                realm.Upgrades = SetLevel(realm.Upgrades, typeof(RealmUpgradeId), (int)task.Type, task.Level);
                PushRealm(true); // the new level before the answer, which ends the upgrade's task
                return One(sb => JsonHelpers.Serialize(sb, task));
            });
        }

        private int BuildingTime(TileBuildingId type, int level)
        {
            var levels = _w.Rules.BuildingEstimations?.TypeEstimations?[(int)type]?.LevelEstimations;
            return levels != null && level >= 1 && level <= levels.Length ? levels[level - 1].UpgradeTime : 60;
        }

        private string StartConstruction(TileBuildingInfoData building)
        {
            if (_w.Constructions.Any(t => t.BuildingId == building.Id))
            {
                throw new ServerError("error.building_busy");
            }
            var position = _w.PositionOf(building);
            var task = NewTask(_w.Constructions, new TileBuildingConstructionData { BuildingId = building.Id, Level = building.Level + 1, Type = building.Type },
                position, BuildingTime(building.Type, building.Level + 1));
            building.State = TileBuildingStateId.Busy;
            _w.Stamp(building);
            PushBuildings(task, building);
            return BuildingState(building, task);
        }

        private void RemoveBuilding(TileBuildingInfoData building)
        {
            building.Removed = true;
            _w.Stamp(building);
            _w.Buildings.Remove(building);
            _push("TileBuildingsRemoved", Obj(sb => JsonHelpers.Serialize(sb, "buildings", false, new[] { building.Id })));
        }

        private string BuildingState(TileBuildingInfoData building, TileBuildingConstructionData task)
        {
            return One(sb => JsonHelpers.Serialize(sb, new TileBuildingState { Building = building, Task = task }));
        }

        private void PushBuildings(TileBuildingConstructionData task, TileBuildingInfoData building)
        {
            _push("TileBuildingsAddedOrUpdated", Obj(sb =>
            {
                JsonHelpers.Serialize(sb, "tasks", false, task != null ? new[] { task } : new TileBuildingConstructionData[0]);
                JsonHelpers.Serialize(sb, "buildings", true, new[] { building });
            }));
        }

        private string CollectedStorage(TileId[] positions)
        {
            PushStatistics();
            var storage = positions.Select(p => new TileBuildingStorageInfo { Position = p, Resources = new ResourceArray() }).ToArray();
            return Obj(sb => JsonHelpers.Serialize(sb, "storage", false, storage));
        }

        private string StartRoads(TileInfoData tile)
        {
            if (_w.RoadTasks.Any(t => t.Position == tile.Position))
            {
                throw new ServerError("error.tile_busy");
            }
            var levels = _w.Rules.RoadEstimations?.LevelEstimations;
            int level = tile.RoadLevel + 1;
            int time = levels != null && level <= levels.Length ? levels[level - 1].UpgradeTime : 60;
            var task = NewTask(_w.RoadTasks, new TileRoadsConstructionData { Level = level }, tile.Position, time);
            PushRoads(task, tile);
            return One(sb => JsonHelpers.Serialize(sb, task));
        }

        private void PushRoads(TileRoadsConstructionData task, TileInfoData tile)
        {
            _push("TileRoadsAddedOrUpdated", Obj(sb =>
            {
                JsonHelpers.Serialize(sb, "roads", false, task != null ? new[] { task } : new TileRoadsConstructionData[0]);
                JsonHelpers.Serialize(sb, "tiles", true, new[] { tile });
            }));
        }

        // beforeAnswer: sent before the request's answer, not after it.
        private void PushRealm(bool beforeAnswer = false)
        {
            _w.Stamp(_w.Player);
            System.Action<string, string> push = beforeAnswer ? _host.QueueBeforeAnswer : _push;
            push("UsersRealmUpdated", Obj(sb => JsonHelpers.Serialize(sb, "users", false, new[] { _w.Player.RealmInfo })));
        }

        // Tasks: a new one is InProgress with its whole time left; an ended one goes out once more and leaves the world.
        private T NewTask<T>(System.Collections.Generic.List<T> tasks, T task, TileId position, int totalTime) where T : TaskData
        {
            task.Id = _w.NewId();
            task.Position = position;
            task.Status = TaskStatusId.InProgress;
            task.TotalTime = totalTime;
            task.TimeLeft = totalTime;
            _w.Stamp(task);
            tasks.Add(task);
            return task;
        }

        private void EndTask<T>(System.Collections.Generic.List<T> tasks, T task, TaskStatusId status) where T : TaskData
        {
            task.Status = status;
            task.TimeLeft = 0;
            task.Removed = true;
            _w.Stamp(task);
            tasks.Remove(task);
        }

        private static int Level(int[] levels, int index)
        {
            return levels != null && index < levels.Length ? levels[index] : 0;
        }

        private static int[] SetLevel(int[] levels, System.Type enumType, int index, int level)
        {
            var result = new int[System.Enum.GetNames(enumType).Length];
            if (levels != null)
            {
                System.Array.Copy(levels, result, System.Math.Min(levels.Length, result.Length));
            }
            result[index] = level;
            return result;
        }
    }
}
