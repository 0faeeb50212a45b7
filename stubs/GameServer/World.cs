// Plain stand-in for the game server (not the real server): the one small world it keeps in memory.
// Loaded from world.json with the project's own JsonHelpers readers; every change stays in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Garrolor.Game;
using Garrolor.Game.Serialization;
using SimpleJSON;

namespace Garrolor.GameServer
{
    internal sealed class World
    {
        public int PlayerId;
        public string LoginError;
        public List<UserNotificationId> Notifications;
        public VersionInfo ClientVersion;
        public int WsDisconnectTimeout;
        public WorldInfo Info;
        public TileIdRect Size;
        public List<UserInfoData> Users;
        public Dictionary<TileId, TileInfoData> Tiles = new Dictionary<TileId, TileInfoData>();
        public List<TileBuildingInfoData> Buildings;
        public List<MapSignData> MapSigns = new List<MapSignData>();
        public List<BonusChestData> BonusChests = new List<BonusChestData>();
        public List<UnitGroupData> Groups;
        public List<HeroInfoData> Heroes;
        public List<HeroStoreItemData> AltarHeroes;
        public RealmStatisticsData Statistics;
        public UserBankInfo Bank;
        public GameRulesData Rules;
        public List<MessageInfoData> Messages;
        public List<DiplomacyOfferData> DiplomacyOffers;
        public List<BattleResultInfoData> BattleResults;
        public List<MarketOfferData> MarketOffers;
        public DailyQuestsInfo DailyQuests;
        public WorkerStoreInfo Workers;
        public StoreInfo Store;
        public Dictionary<int, bool> Muted = new Dictionary<int, bool>();
        public List<string> Feedback = new List<string>();
        public WorldFinishInfo FinishInfo;

        public List<UnitRouteData> Routes = new List<UnitRouteData>();
        public List<UnitMergeData> Merges = new List<UnitMergeData>();
        public List<UnitCaptureData> Captures = new List<UnitCaptureData>();
        public List<UnitBattleData> Battles = new List<UnitBattleData>();
        public List<TileBuildingConstructionData> Constructions = new List<TileBuildingConstructionData>();
        public List<TileRoadsConstructionData> RoadTasks = new List<TileRoadsConstructionData>();
        public List<RealmUpgradeData> RealmUpgrades = new List<RealmUpgradeData>();
        public List<HeroSpawnData> HeroSpawns = new List<HeroSpawnData>();
        public List<UnitSpawnData> UnitSpawns = new List<UnitSpawnData>();
        public List<UnitUpgradeData> UnitUpgrades = new List<UnitUpgradeData>();

        public TileIdRect ViewRect;
        private int _nextId = 1000;

        public UserInfoData Player { get { return User(PlayerId); } }

        public static World Load(string file)
        {
            var root = JSON.Parse(File.ReadAllText(file));
            var w = new World();
            w.PlayerId = JsonHelpers.DeserializeInt(root["playerId"], 1);
            w.LoginError = JsonHelpers.DeserializeString(root["loginError"], string.Empty);
            w.ClientVersion = JsonHelpers.DeserializeVersionInfo(root["clientVersion"]);
            w.Notifications = List(JsonHelpers.DeserializeEnumArray(root["notifications"], UserNotificationId.NotSet));
            w.WsDisconnectTimeout = JsonHelpers.DeserializeInt(root["wsDisconnectTimeout"], 30);
            w.Info = JsonHelpers.DeserializeWorldInfo(root["world"]);
            w.Size = w.Info.Size;
            w.Users = List(JsonHelpers.DeserializeUserInfoDataArray(root["users"]));
            var tileType = JsonHelpers.DeserializeEnum(root["tileType"], TileTypeId.FarmingLand);
            foreach (var position in w.Size)
            {
                w.Tiles[position] = new TileInfoData { Id = w.TileIdOf(position), Position = position, Type = tileType, Seed = position.X * 31 + position.Y * 17, RidgePivot = position };
            }
            var overrides = root["tiles"];
            for (int i = 0; overrides != null && i < overrides.Count; ++i)
            {
                var tile = JsonHelpers.DeserializeTileInfoData(overrides[i]);
                TileInfoData existing;
                if (!w.Tiles.TryGetValue(tile.Position, out existing))
                {
                    continue;
                }
                tile.Id = existing.Id;
                tile.Seed = existing.Seed;
                tile.RidgePivot = tile.Position;
                if (overrides[i]["type"] == null)
                {
                    tile.Type = tileType;
                }
                w.Tiles[tile.Position] = tile;
            }
            w.Buildings = new List<TileBuildingInfoData>();
            var buildings = root["buildings"];
            for (int i = 0; buildings != null && i < buildings.Count; ++i)
            {
                var building = JsonHelpers.DeserializeTileBuildingInfoData(buildings[i]);
                if (buildings[i]["position"] != null)
                {
                    building.TileId = w.TileIdOf(JsonHelpers.DeserializeTileId(buildings[i]["position"]));
                }
                w.Buildings.Add(building);
            }
            w.Groups = List(JsonHelpers.DeserializeUnitGroupDataArray(root["groups"]));
            w.Heroes = List(JsonHelpers.DeserializeHeroInfoDataArray(root["heroes"]));
            w.AltarHeroes = List(JsonHelpers.DeserializeHeroStoreItemDataArray(root["altarHeroes"]));
            w.Statistics = JsonHelpers.DeserializeRealmStatisticsData(root["statistics"]) ?? new RealmStatisticsData { Resources = new ResourceArray() };
            w.Bank = JsonHelpers.DeserializeUserBankInfo(root["bank"]) ?? new UserBankInfo();
            w.Rules = JsonHelpers.DeserializeGameRulesData(root["rules"]) ?? new GameRulesData();
            w.Messages = List(JsonHelpers.DeserializeMessageInfoDataArray(root["messages"]));
            w.DiplomacyOffers = List(JsonHelpers.DeserializeDiplomacyOfferDataArray(root["diplomacyOffers"]));
            w.BattleResults = List(JsonHelpers.DeserializeBattleResultInfoDataArray(root["battleResults"]));
            w.MarketOffers = List(JsonHelpers.DeserializeMarketOfferDataArray(root["marketOffers"]));
            w.DailyQuests = JsonHelpers.DeserializeDailyQuestsInfo(root["dailyQuests"]) ?? new DailyQuestsInfo { Quests = new DailyQuestInstanceData[0] };
            w.Workers = JsonHelpers.DeserializeWorkerStoreInfo(root["workers"]) ?? new WorkerStoreInfo { Items = new WorkerStoreItem[0] };
            w.Store = JsonHelpers.DeserializeStoreInfo(root["store"]) ?? new StoreInfo { Items = new StoreItem[0] };
            var capital = w.Player.RealmInfo != null ? w.Player.RealmInfo.Capital : new TileId(w.Size.Min.X + w.Size.Width / 2, w.Size.Min.Y + w.Size.Height / 2);
            w.ViewRect = new TileIdRect(capital, 20, 20);
            foreach (var note in w.Messages.Cast<NotificationData>().Concat(w.DiplomacyOffers).Concat(w.BattleResults))
            {
                Note(note);
            }
            return w;
        }

        private static List<T> List<T>(T[] items)
        {
            return items != null ? new List<T>(items) : new List<T>();
        }

        // The JsonHelpers writers need the texts and lists of a notification non-null.
        public static T Note<T>(T note) where T : NotificationData
        {
            note.Subject = note.Subject ?? string.Empty;
            note.Text = note.Text ?? string.Empty;
            note.TextArgs = note.TextArgs ?? new string[0];
            return note;
        }

        public int NewId()
        {
            return ++_nextId;
        }

        // The version of a changed object is the time of the change (unix seconds), as the client compares
        // versions with the answers' and events' timestamps.
        public void Stamp(RemoteObjectData data)
        {
            data.Version = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        public int TileIdOf(TileId position)
        {
            return (position.Y - Size.Min.Y) * Size.Width + (position.X - Size.Min.X) + 1;
        }

        public TileInfoData Tile(TileId position)
        {
            TileInfoData tile;
            return Tiles.TryGetValue(position, out tile) ? tile : null;
        }

        public TileInfoData TileById(int id)
        {
            return Tiles.Values.FirstOrDefault(t => t.Id == id) ?? throw new ServerError("error.tile_not_found");
        }

        public UserInfoData User(int id)
        {
            return Users.FirstOrDefault(u => u.Id == id);
        }

        public TileBuildingInfoData Building(int id)
        {
            return Find(Buildings, id, "error.building_not_found");
        }

        public TileBuildingInfoData BuildingAt(TileId position)
        {
            TileInfoData tile = Tile(position);
            return tile != null ? Buildings.FirstOrDefault(b => b.TileId == tile.Id) : null;
        }

        public TileId PositionOf(TileBuildingInfoData building)
        {
            return TileById(building.TileId).Position;
        }

        public UnitGroupData Group(int id)
        {
            return Find(Groups, id, "error.group_not_found");
        }

        public static T Find<T>(List<T> items, int id, string error) where T : RemoteObjectData
        {
            return items.FirstOrDefault(i => i.Id == id) ?? throw new ServerError(error);
        }

        public void AddResources(ResourceArray resources, int sign)
        {
            var values = new Dictionary<ResourceTypeId, int>();
            var current = Statistics.Resources;
            for (int i = 0; i < current.Count; ++i)
            {
                values[current[i].Type] = current[i].Value;
            }
            for (int i = 0; i < resources.Count; ++i)
            {
                int value;
                values.TryGetValue(resources[i].Type, out value);
                values[resources[i].Type] = value + sign * resources[i].Value;
            }
            if (values.Values.Any(v => v < 0))
            {
                throw new ServerError("error.not_enough_resources");
            }
            Statistics.Resources = new ResourceArray(values.Select(v => new ResourceValue(v.Key, v.Value)).ToArray());
        }

        // Collected resources leave the building's storage and fill the realm's storage room (those that take room:
        // the ones that fit in none).
        public void TakeFromStorage(TileId position, ResourceArray resources)
        {
            var storage = Statistics.Storage ?? new TileBuildingStorageInfo[0];
            for (int i = 0; i < storage.Length; ++i)
            {
                if (storage[i].Position == position)
                {
                    storage[i].Resources = storage[i].Resources - resources;
                }
            }
            var room = resources - resources.CalculateResourcesExcess(0);
            var limits = Statistics.Limits.StorageLimits;
            for (int i = 0; i < room.Count; ++i)
            {
                limits.Value += room[i].Value;
            }
            Statistics.Limits.StorageLimits = limits;
        }

        public static ResourceArray Resources(ResourceTypeId type, int amount)
        {
            return new ResourceArray(new[] { new ResourceValue(type, amount) });
        }
    }

    internal sealed class ServerError : Exception
    {
        public ServerError(string message) : base(message)
        {
        }
    }
}
