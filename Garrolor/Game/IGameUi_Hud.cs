/*
 * HUD contract: setters push player, resource, quest, world, realm and shield data into the
 * display, while counters, the collect-all button and two flags are exposed for callers.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    /// <summary>
    /// Interface of the game's HUD.
    /// </summary>
    public interface IGameUi_Hud
    {
        IHudCounters HudCounters { get; }

        void SetPlayerInfo(IUserInfo userInfo, Sprite userAvatar);

        void SetResourceStatistics(RealmStatistics stats);

        void SetUnreadedNotificationsCount(int count);

        void SetDailyQuestProgress(int currentProgress, int totalProgress);

        void SetProgressOfWorld(string timeToEnd);

        void SetRealmSize(int currentRealmSize, int maxRealmSize);

        void SetRealmShieldBuffInfo(RealmBuffInfo shieldInfo);

        void SetHudVisible(bool isVisible);

        /// <summary>
        /// Returned as a Unity UI Button, so callers can subscribe to its onClick or change its
        /// state.
        /// </summary>
        Button GetCollectAllResourcesButton();

        bool IsCollectAllButtonLocked { get; set; }

        bool IsDailyBonusAvalibaleMarkerVisable { get; set; }
    }
}
