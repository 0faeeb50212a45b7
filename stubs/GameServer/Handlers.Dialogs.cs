// Plain stand-in for the game server (not the real server): the answers behind the map's dialogs (daily bonus,
// feedback, store orders, game reset, world finish). Each is computed from the request and the world.
using System;
using System.Linq;
using Garrolor.Game;
using Garrolor.Game.Serialization;
using SimpleJSON;

namespace Garrolor.GameServer
{
    internal sealed partial class Handlers
    {
        // ---- Daily bonus, feedback, store orders, game reset, world finish ----

        private void AddDialogHandlers()
        {
            // The bonus of the day is the first of the player's daily bonuses, times the player's multiplier.
            On("/game/realm/collect-daily-bonus", a =>
            {
                var player = _w.Player;
                var realm = player.RealmInfo;
                if (realm == null || !realm.DailyBonusAvailable)
                {
                    throw new ServerError("error.daily_bonus_collected");
                }
                var bonus = realm.DailyBonusArray != null && realm.DailyBonusArray.Length > 0 ? realm.DailyBonusArray[0] : new ResourceArray();
                for (int i = 0; i < Math.Max(1, realm.DailyBonusMultiplier); ++i)
                {
                    _w.AddResources(bonus, 1);
                }
                realm.DailyBonusAvailable = false;
                _w.Stamp(player);
                PushStatistics();
                return WithoutEmptyNotifications(One(sb => JsonHelpers.Serialize(sb, player)));
            });

            // The feedback is kept as the client sent it, its text unescaped (the client escapes it as for a URL).
            On("/web/feedback/send", a =>
            {
                var text = JsonHelpers.DeserializeString(a["text"], string.Empty);
                _w.Feedback.Add(Uri.UnescapeDataString(text.Replace('+', ' ')));
                return null;
            });

            // A store order: the billing service's receipt is checked by the stand-in only for being there;
            // the product's resources go to the player.
            On("/game/store/purchase", a =>
            {
                var productId = JsonHelpers.DeserializeString(a["productId"], string.Empty);
                var item = _w.Store.Items.FirstOrDefault(i => i.ProductId == productId);
                if (item == null || string.IsNullOrEmpty(JsonHelpers.DeserializeString(a["receipt"], string.Empty)))
                {
                    return One(sb => JsonHelpers.Serialize(sb, new StoreResult { Result = StoreErrorId.CheckFailed }));
                }
                _w.AddResources(World.Resources(item.ResourceType, item.ResourceAmount + item.ResourceBonusAmount), 1);
                PushStatistics();
                return One(sb => JsonHelpers.Serialize(sb, new StoreResult { Result = StoreErrorId.None }));
            });

            // Resetting the game takes the player out of the world, as leaving it does; the next world login enters it anew.
            On("/game/user/game-reset", a =>
            {
                _w.Player.State = UserStateId.NotInWorld;
                _w.Stamp(_w.Player);
                return null;
            });

            On("/main/world/get-finish-info", a =>
            {
                if (_w.FinishInfo == null)
                {
                    throw new ServerError("error.world_not_finished");
                }
                return One(sb => JsonHelpers.Serialize(sb, _w.FinishInfo));
            });
        }

        // The world finishes: the player gets the world's reward for its rank (the first whose last place it reaches),
        // keeps it as an offline notification until cleared, and the WorldFinished event goes out.
        public void FinishWorld()
        {
            var player = _w.Player;
            int rank = player.RealmInfo != null ? player.RealmInfo.Rank : player.Rank;
            var reward = (_w.Info.Rewards ?? new WorldReward[0]).OrderBy(r => r.MaxPlace).FirstOrDefault(r => rank <= r.MaxPlace);
            _w.Info.IsFinished = true;
            _w.FinishInfo = new WorldFinishInfo { Rewards = reward != null ? reward.Rewards : new RewardInfo { Resources = new ResourceArray() }, Player = player };
            if (!_w.Notifications.Contains(UserNotificationId.WorldFinishReward))
            {
                _w.Notifications.Add(UserNotificationId.WorldFinishReward);
            }
            _push("WorldFinished", Obj(sb => JsonHelpers.Serialize(sb, "data", false, _w.FinishInfo)));
        }
    }
}
