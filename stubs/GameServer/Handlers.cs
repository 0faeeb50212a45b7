// Plain stand-in for the game server (not the real server): the answer to each request the client sends.
// Each answer is computed from the request's jsonData and the world; a change pushes its event on the main socket.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Garrolor.Game;
using Garrolor.Game.Serialization;
using SimpleJSON;

namespace Garrolor.GameServer
{
    internal delegate string Handler(JSONNode args);

    internal sealed partial class Handlers
    {
        private readonly GameServerHost _host;
        private readonly World _w;
        private readonly Action<string, string> _push;
        private readonly Dictionary<string, Handler> _table = new Dictionary<string, Handler>();

        public Handlers(GameServerHost host, World world, Action<string, string> push)
        {
            _host = host;
            _w = world;
            _push = push;
            AddLoginHandlers();
            AddTileHandlers();
            AddUnitHandlers();
            AddSocialHandlers();
            AddSocial2Handlers();
            AddDialogHandlers();
        }

        public bool TryGet(string path, out Handler handler)
        {
            return _table.TryGetValue(path, out handler);
        }

        private void On(string path, Handler handler)
        {
            _table.Add(path, handler);
        }

        private static long Now
        {
            get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }
        }

        // JSON writing: the project's JsonHelpers.Serialize overloads inside a plain object.
        private static string Obj(Action<StringBuilder> body)
        {
            var sb = new StringBuilder();
            sb.Append('{');
            body(sb);
            sb.Append('}');
            return sb.ToString();
        }

        private static string One(Action<StringBuilder> body)
        {
            var sb = new StringBuilder();
            body(sb);
            return sb.ToString();
        }

        // JsonHelpers writes a null notifications list as []; the client creates GameInfo only when it is absent.
        private static string WithoutEmptyNotifications(string json)
        {
            return json.Replace(",\"notifications\":[]", string.Empty);
        }

        private string UsersJson(string name, IEnumerable<UserInfoData> users)
        {
            return Obj(sb => JsonHelpers.Serialize(sb, name, false, users.ToArray()));
        }

        private void PushStatistics()
        {
            _push("RealmStatisticsUpdated", One(sb => JsonHelpers.Serialize(sb, _w.Statistics)));
        }

        // ---- Login and world entry ----

        private void AddLoginHandlers()
        {
            On("/main/main/login", a => Login(false));
            On("/game/world/login", a => Login(true));
            On("/main/main/clear-user-notifications", a =>
            {
                _w.Notifications.Clear();
                return null;
            });
            On("/main/main/save-push-notification-token", a => null);
            On("/main/world/get-worlds", a => Obj(sb => JsonHelpers.Serialize(sb, "worlds", false, ListedWorlds())));
            On("/main/world/get-bank", a => One(sb => JsonHelpers.Serialize(sb, _w.Bank)));
            On("/game/world/get-info", a => One(sb => JsonHelpers.Serialize(sb, WorldInfo())));
            On("/game/world/exit", a =>
            {
                if (!string.IsNullOrEmpty(_host.ExitWorldError))
                {
                    throw new ServerError(_host.ExitWorldError);
                }
                _w.Player.State = UserStateId.NotInWorld;
                _w.Stamp(_w.Player);
                return WithoutEmptyNotifications(One(sb => JsonHelpers.Serialize(sb, _w.Player)));
            });
            On("/game/store/get", a => One(sb => JsonHelpers.Serialize(sb, _w.Store)));
            On("/game/realm/get-game-rules", a => One(sb => JsonHelpers.Serialize(sb, _w.Rules)));
            On("/game/realm/get-statistics", a => One(sb => JsonHelpers.Serialize(sb, _w.Statistics)));
            On("/game/realm/sync", a => SyncJson(_w.ViewRect));
            On("/game/map/set-tile-view-rect", a =>
            {
                _w.ViewRect = JsonHelpers.DeserializeTileIdRect(a["viewRect"]).Normalize();
                return SyncJson(_w.ViewRect);
            });
            On("/game/map/get-tile", a =>
            {
                var positions = new HashSet<TileId>(JsonHelpers.DeserializeTileIdArray(a["tiles"]) ?? new TileId[0]);
                return TileMapJson(positions.Contains);
            });
            On("/game/map/get-tile-rect", a =>
            {
                var rects = JsonHelpers.DeserializeTileIdRectArray(a["tiles"]) ?? new TileIdRect[0];
                return TileMapJson(p => rects.Any(r => r.Normalize().Contains(p)));
            });
        }

        private WorldInfo WorldInfo()
        {
            _w.Info.Url = _host.MainUrl;
            return EnteredWorld() ?? _w.Info;
        }

        // The world list: the one world under each world type the client's screens tell apart (a plain row and
        // the world-info dialog for Release, hidden unless debug for Arena, a plain row for Normal, the tutorial
        // missions), all at this server's URL.
        private static readonly WorldTypeId[] ListedTypes =
        {
            WorldTypeId.Release, WorldTypeId.Arena, WorldTypeId.Normal, WorldTypeId.TutorialQuests, WorldTypeId.TutorialPvp, WorldTypeId.TutorialCooperation,
        };

        private WorldInfo[] ListedWorlds()
        {
            var json = JSON.Parse(One(sb => JsonHelpers.Serialize(sb, _w.Info)));
            return ListedTypes.Select((type, i) =>
            {
                var world = JsonHelpers.DeserializeWorldInfo(json);
                world.Id = _w.Info.Id + i;
                world.Type = type;
                world.Url = ListedWorldUrl(world.Id);
                return world;
            }).ToArray();
        }

        // The main login tells the world the player is in (none while NotInWorld) and the offline notifications;
        // the world login enters the world, unless it is under maintenance.
        private string Login(bool world)
        {
            var error = !string.IsNullOrEmpty(_host.LoginError) ? _host.LoginError : _w.LoginError;
            if (!string.IsNullOrEmpty(error))
            {
                throw new ServerError(error);
            }
            var user = _w.Player;
            bool maintenance = _w.Notifications.Contains(UserNotificationId.Maintenance);
            if (world)
            {
                EnterListedWorld();
            }
            if (world && !maintenance && user.State == UserStateId.NotInWorld)
            {
                user.State = _host.WorldEntryState;
                _w.Stamp(user);
            }
            user.RealmInfo = user.RealmInfo ?? new UserRealmInfo { UserId = user.Id };
            user.RealmInfo.WorldUrl = user.State == UserStateId.NotInWorld ? string.Empty : WorldInfo().Url;
            var notifications = world ? (maintenance ? new[] { UserNotificationId.Maintenance } : null) : _w.Notifications.ToArray();
            var info = new LoginInfo
            {
                User = user,
                Token = "stand-in-" + user.Id,
                ClientVersion = _host.ClientOutdated ? new VersionInfo { Major = 99 } : _w.ClientVersion,
                ResourcesVersion = 1,
                ResourcesUrl = _host.ResourcesUrl,
                WorldMap = new RemoteResourceInfo { Url = string.Empty, Hash = string.Empty },
                WsInfo = new WsInfo { WsAddress = GameServerHost.Address, WsPort = _host.Port, WsDisconnectTimeout = _w.WsDisconnectTimeout },
                WsChatInfo = new WsInfo { WsAddress = GameServerHost.Address, WsPort = _host.ChatPort, WsDisconnectTimeout = _w.WsDisconnectTimeout },
            };
            user.Notifications = notifications != null && notifications.Length > 0 ? notifications : null;
            try
            {
                return WithoutEmptyNotifications(One(sb => JsonHelpers.Serialize(sb, info)));
            }
            finally
            {
                user.Notifications = null;
            }
        }

        private string SyncJson(TileIdRect rect)
        {
            var groups = _w.Groups.Where(g => rect.Contains(g.Position) || g.UserId == _w.PlayerId).ToArray();
            var heroes = _w.Heroes.Where(h => groups.Any(g => g.Id == h.GroupId)).ToArray();
            return Obj(sb =>
            {
                JsonHelpers.Serialize(sb, "viewRect", false, rect);
                sb.Append(',');
                TileMapBody(sb, rect.Contains);
                JsonHelpers.Serialize(sb, "groups", true, groups);
                JsonHelpers.Serialize(sb, "heroes", true, heroes);
                JsonHelpers.Serialize(sb, "routes", true, _w.Routes.ToArray());
                JsonHelpers.Serialize(sb, "npcRoutes", true, new UnitNpcRouteData[0]);
                JsonHelpers.Serialize(sb, "merges", true, _w.Merges.ToArray());
                JsonHelpers.Serialize(sb, "captures", true, _w.Captures.ToArray());
                JsonHelpers.Serialize(sb, "battles", true, _w.Battles.ToArray());
                JsonHelpers.Serialize(sb, "constructions", true, _w.Constructions.ToArray());
                JsonHelpers.Serialize(sb, "tileConstructions", true, _w.RoadTasks.ToArray());
                JsonHelpers.Serialize(sb, "realmUpgrades", true, _w.RealmUpgrades.ToArray());
                JsonHelpers.Serialize(sb, "heroSpawns", true, _w.HeroSpawns.ToArray());
                JsonHelpers.Serialize(sb, "unitSpawns", true, _w.UnitSpawns.ToArray());
                JsonHelpers.Serialize(sb, "unitUpgrades", true, _w.UnitUpgrades.ToArray());
            });
        }

        private string TileMapJson(Func<TileId, bool> inside)
        {
            return Obj(sb => TileMapBody(sb, inside));
        }

        private void TileMapBody(StringBuilder sb, Func<TileId, bool> inside)
        {
            var tiles = _w.Tiles.Values.Where(t => inside(t.Position)).ToArray();
            var ids = new HashSet<int>(tiles.Select(t => t.Id));
            JsonHelpers.Serialize(sb, "tiles", false, tiles);
            JsonHelpers.Serialize(sb, "buildings", true, _w.Buildings.Where(b => ids.Contains(b.TileId)).ToArray());
            JsonHelpers.Serialize(sb, "mapSigns", true, _w.MapSigns.Where(s => ids.Contains(s.TileId)).ToArray());
            JsonHelpers.Serialize(sb, "bonusChests", true, _w.BonusChests.Where(c => ids.Contains(c.TileId)).ToArray());
        }

        // ---- Contacts, chat, messages, diplomacy, battle results, market, quests, stores, profile ----

        private void AddSocialHandlers()
        {
            On("/game/user/contacts", a => WithoutEmptyNotifications(UsersJson("users", _w.Users.Where(u => u.Id != _w.PlayerId))));
            On("/game/chat/online", a => Obj(sb => JsonHelpers.Serialize(sb, "users", false, _w.Users.Where(u => u.Id != _w.PlayerId).Select(u => OnlineStatus(u.Id)).ToArray())));
            On("/game/chat/set-mute", a =>
            {
                int userId = JsonHelpers.DeserializeInt(a["userId"]);
                _w.Muted[userId] = JsonHelpers.DeserializeBool(a["muteState"]);
                var status = OnlineStatus(userId);
                _push("ChatOnlineStatusUpdated", Obj(sb => JsonHelpers.Serialize(sb, "users", false, new[] { status })));
                return One(sb => JsonHelpers.Serialize(sb, status));
            });
            On("/game/chat/send", a =>
            {
                var text = JsonHelpers.DeserializeString(a["text"], string.Empty);
                int recipient = JsonHelpers.DeserializeInt(a["userId"]);
                _push("ChatMessageReceived", Obj(sb =>
                {
                    JsonHelpers.Serialize(sb, "senderUserId", false, _w.PlayerId);
                    JsonHelpers.Serialize(sb, "recipientUserId", true, recipient);
                    JsonHelpers.Serialize(sb, "createTime", true, Now);
                    JsonHelpers.Serialize(sb, "text", true, text);
                }));
                return null;
            });

            On("/game/message/get", a => Obj(sb => JsonHelpers.Serialize(sb, "messages", false, _w.Messages.ToArray())));
            On("/game/message/send", a =>
            {
                int userId = JsonHelpers.DeserializeInt(a["userId"]);
                if (_w.User(userId) == null)
                {
                    throw new ServerError("error.user_not_found");
                }
                var message = World.Note(new MessageInfoData
                {
                    Id = _w.NewId(), CreateTime = Now, SenderUserId = _w.PlayerId, RecipientUserId = userId,
                    Subject = JsonHelpers.DeserializeString(a["subject"], string.Empty), Text = JsonHelpers.DeserializeString(a["text"], string.Empty),
                });
                _w.Stamp(message);
                _w.Messages.Add(message);
                _push("MessagesAddedOrUpdated", Obj(sb => JsonHelpers.Serialize(sb, "messages", false, new[] { message })));
                return One(sb => JsonHelpers.Serialize(sb, message));
            });
            On("/game/message/remove", a => RemoveMessages(a["messages"]));
            On("/game/message/cancel", a => RemoveMessages(a["messages"]));

            On("/game/war-peace/get-diplomacy-offers", a => Obj(sb => JsonHelpers.Serialize(sb, "diplomacyOffers", false, _w.DiplomacyOffers.ToArray())));
            On("/game/war-peace/offer-diplomacy-status", a =>
            {
                var user = _w.User(JsonHelpers.DeserializeInt(a["userId"]));
                if (user == null || user.Id == _w.PlayerId)
                {
                    throw new ServerError("error.user_not_found");
                }
                var offer = World.Note(new DiplomacyOfferData
                {
                    Id = _w.NewId(), CreateTime = Now, SenderUserId = _w.PlayerId, RecipientUserId = user.Id,
                    Status = OfferStatusId.Pending, Type = JsonHelpers.DeserializeEnum(a["status"], UserRelationTypeId.Neutral), PrevType = user.Relation,
                });
                _w.Stamp(offer);
                _w.DiplomacyOffers.Add(offer);
                PushOffers(offer);
                return One(sb => JsonHelpers.Serialize(sb, offer));
            });
            On("/game/war-peace/remove-diplomacy-offers", a =>
            {
                var removed = RemoveAll(_w.DiplomacyOffers, a["offers"]);
                PushOffers(removed);
                return null;
            });
            On("/game/war-peace/confirm-diplomacy-status", a =>
            {
                var offer = World.Find(_w.DiplomacyOffers, JsonHelpers.DeserializeInt(a["id"]), "error.offer_not_found");
                bool accepted = JsonHelpers.DeserializeBool(a["status"]);
                offer.Status = accepted ? OfferStatusId.Accepted : OfferStatusId.Rejected;
                _w.Stamp(offer);
                PushOffers(offer);
                if (accepted)
                {
                    var other = _w.User(offer.SenderUserId == _w.PlayerId ? offer.RecipientUserId : offer.SenderUserId);
                    other.Relation = offer.Type;
                    _w.Stamp(other);
                    _push("UsersAddedOrUpdated", WithoutEmptyNotifications(Obj(sb => JsonHelpers.Serialize(sb, "users", false, new[] { other }))));
                }
                return null;
            });

            On("/game/battle-result/get", a => Obj(sb => JsonHelpers.Serialize(sb, "battles", false, _w.BattleResults.ToArray())));
            On("/game/battle-result/remove", a =>
            {
                var removed = RemoveAll(_w.BattleResults, a["battles"]);
                _push("BattleResultsAddedOrUpdated", Obj(sb => JsonHelpers.Serialize(sb, "battles", false, removed)));
                return null;
            });

            On("/game/market/offers", a => Obj(sb => JsonHelpers.Serialize(sb, "offers", false, _w.MarketOffers.ToArray())));
            On("/game/market/reset", a =>
            {
                foreach (var offer in _w.MarketOffers)
                {
                    offer.IsUsed = false;
                    _w.Stamp(offer);
                }
                return Obj(sb => JsonHelpers.Serialize(sb, "offers", false, _w.MarketOffers.ToArray()));
            });
            On("/game/market/use-offer", a =>
            {
                var offer = World.Find(_w.MarketOffers, JsonHelpers.DeserializeInt(a["offerId"]), "error.offer_not_found");
                if (offer.IsUsed)
                {
                    throw new ServerError("error.offer_used");
                }
                _w.AddResources(World.Resources(offer.SellResourceType, offer.SellResourceAmount), -1);
                _w.AddResources(World.Resources(offer.PurchaseResourceType, offer.PurchaseResourceAmount), 1);
                offer.IsUsed = true;
                _w.Stamp(offer);
                PushStatistics();
                return One(sb => JsonHelpers.Serialize(sb, offer));
            });
            On("/game/market/trade", a =>
            {
                var sell = JsonHelpers.DeserializeEnum(a["sellResource"], ResourceTypeId.None);
                var purchase = JsonHelpers.DeserializeEnum(a["purchaseResource"], ResourceTypeId.None);
                int amount = JsonHelpers.DeserializeInt(a["sellResourceAmount"]);
                var market = _w.Rules.MarketEstimations;
                var rates = market != null && market.Resources != null && market.Resources[(int)sell] != null ? market.Resources[(int)sell].TradeValues : null;
                var rate = rates != null ? rates[(int)purchase] : null;
                if (rate == null || rate.Value1 <= 0 || amount <= 0)
                {
                    throw new ServerError("error.trade_not_allowed");
                }
                _w.AddResources(World.Resources(sell, amount), -1);
                _w.AddResources(World.Resources(purchase, amount / rate.Value1 * rate.Value2), 1);
                PushStatistics();
                return null;
            });

            On("/game/daily-quests/get", a => One(sb => JsonHelpers.Serialize(sb, _w.DailyQuests)));
            On("/game/daily-quests/collect-reward", a =>
            {
                var quest = World.Find(_w.DailyQuests.Quests.ToList(), JsonHelpers.DeserializeInt(a["questId"]), "error.quest_not_found");
                if (quest.Completed || quest.ProgressArg1 < quest.Arg1)
                {
                    throw new ServerError(quest.Completed ? "error.reward_collected" : "error.quest_not_done");
                }
                _w.AddResources(quest.Reward, 1);
                quest.Completed = true;
                _w.Stamp(quest);
                PushStatistics();
                _push("DailyQuestsAddedOrUpdated", Obj(sb => JsonHelpers.Serialize(sb, "quests", false, _w.DailyQuests)));
                return One(sb => JsonHelpers.Serialize(sb, quest));
            });
            On("/game/daily-quests/collect-global-reward", a =>
            {
                if (_w.DailyQuests.Quests.Any(q => !q.Completed) || _w.DailyQuests.Reward.IsEmpty)
                {
                    throw new ServerError("error.quests_not_done");
                }
                _w.AddResources(_w.DailyQuests.Reward, 1);
                _w.DailyQuests.Reward = new ResourceArray();
                PushStatistics();
                _push("DailyQuestsAddedOrUpdated", Obj(sb => JsonHelpers.Serialize(sb, "quests", false, _w.DailyQuests)));
                return null;
            });

            On("/game/internal-store/products", a => One(sb => JsonHelpers.Serialize(sb, _w.Workers)));
            On("/game/internal-store/buy", a =>
            {
                var id = JsonHelpers.DeserializeInt(a["productId"]).ToString();
                var item = _w.Workers.Items.FirstOrDefault(i => i.Id == id) ?? throw new ServerError("error.product_not_found");
                var rule = _w.Rules.InternalStoreEstimations?.Workers?.FirstOrDefault(r => r.Id == item.Id);
                if (item.Status == WorkerStoreItemStatusId.Sold)
                {
                    throw new ServerError("error.product_sold");
                }
                if (rule != null)
                {
                    _w.AddResources(item.Sale ? rule.SalePrice : rule.Price, -1);
                }
                item.Status = WorkerStoreItemStatusId.Sold;
                item.Timeout = rule != null ? rule.Time : 0;
                var builders = _w.Statistics.Limits.BuilderLimits;
                builders.MaxValue += 1;
                _w.Statistics.Limits.BuilderLimits = builders;
                PushStatistics();
                return One(sb => JsonHelpers.Serialize(sb, _w.Workers));
            });
            On("/game/internal-store/sale-disable", a =>
            {
                foreach (var item in _w.Workers.Items)
                {
                    item.Sale = false;
                }
                return null;
            });

            On("/game/user/save-user-info", a =>
            {
                var player = _w.Player;
                player.Name = JsonHelpers.DeserializeString(a["name"], player.Name);
                player.Language = JsonHelpers.DeserializeString(a["language"], player.Language);
                player.AvatarId = JsonHelpers.DeserializeInt(a["avatarId"], player.AvatarId);
                player.EmblemId = JsonHelpers.DeserializeInt(a["emblemId"], player.EmblemId);
                _w.Stamp(player);
                _push("UsersAddedOrUpdated", WithoutEmptyNotifications(UsersJson("users", new[] { player })));
                return null;
            });
        }

        private UserOnlineStatusInfo OnlineStatus(int userId)
        {
            bool muted;
            _w.Muted.TryGetValue(userId, out muted);
            var online = userId == _w.PlayerId ? UserOnlineStatusId.Online : UserOnlineStatusId.Offline;
            return new UserOnlineStatusInfo { UserId = userId, Status = online, MuteState = muted };
        }

        private string RemoveMessages(JSONNode ids)
        {
            var removed = RemoveAll(_w.Messages, ids);
            _push("MessagesAddedOrUpdated", Obj(sb => JsonHelpers.Serialize(sb, "messages", false, removed)));
            return null;
        }

        private void PushOffers(params DiplomacyOfferData[] offers)
        {
            _push("DiplomacyOffersAddedOrUpdated", Obj(sb => JsonHelpers.Serialize(sb, "diplomacyOffers", false, offers)));
        }

        // Removes the listed objects: each goes out once more with removed=true and a new version.
        private T[] RemoveAll<T>(List<T> items, JSONNode ids) where T : RemoteObjectData
        {
            var set = new HashSet<int>(JsonHelpers.DeserializeIntArray(ids) ?? new int[0]);
            var removed = items.Where(i => set.Contains(i.Id)).ToArray();
            foreach (var item in removed)
            {
                item.Removed = true;
                _w.Stamp(item);
                items.Remove(item);
            }
            return removed;
        }
    }
}
