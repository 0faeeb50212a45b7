/*
 * Receives what the server pushes to the client. Every data callback passes the changed objects
 * plus a long timestamp, while Connected and Disconnected report only connection state. Removal
 * callbacks pass arrays of ids rather than objects.
 */
namespace Garrolor.Game
{
    public interface IServerEventHandler
    {
        /// <summary>
        /// Carries a reason text and a timestamp, unlike Disconnected at the end, which has only
        /// the disconnectCalled flag.
        /// </summary>
        void Disconnect(string reason, long timestamp);
        void WorldUpdated(WorldInfo data, long timestamp);
        void WorldFinished(WorldFinishInfo data, long timestamp);
        void RealmStatisticsUpdated(RealmStatisticsData data, long timestamp);
        void UsersAddedOrUpdated(UserInfoData[] users, long timestamp);
        void UsersRemoved(int[] users, long timestamp);
        void UsersRealmUpdated(UserRealmInfo[] users, long timestamp);

        void ChatMessageReceived(int senderUserId, int recipientUserId, long createTime, string text, long timestamp);
        void ChatOnlineStatusUpdated(UserOnlineStatusInfo[] users, long timestamp);

        void MessagesAddedOrUpdated(MessageInfoData[] messages, long timestamp);
        void BattleResultsAddedOrUpdated(BattleResultInfoData[] battles, long timestamp);
        void DiplomacyOffersAddedOrUpdated(DiplomacyOfferData[] diplomacyOffers, long timestamp);
        /// <summary>
        /// Task callbacks pass the task array together with related group, hero, tile or building
        /// arrays in a single call.
        /// </summary>
        void UnitsAddedOrUpdated(UnitGroupData[] groups, UnitSpawnData[] tasks, long timestamp);
        void HeroesAddedOrUpdated(HeroInfoData[] heroes, UnitGroupData[] groups, HeroSpawnData[] tasks, long timestamp);
        void TilesUpdated(TileInfoData[] tiles, long timestamp);
        void TileBuildingsAddedOrUpdated(TileBuildingConstructionData[] tasks, TileBuildingInfoData[] buildings, long timestamp);
        void TileBuildingsRemoved(int[] buildings, long timestamp);
        void MapSignsAddedOrUpdated(MapSignData[] mapSigns, long timestamp);
        void BonusChestsAddedOrUpdated(BonusChestData[] bonusChests, long timestamp);
        /// <summary>
        /// Collected chests arrive through their own callback rather than through
        /// BonusChestsAddedOrUpdated.
        /// </summary>
        void BonusChestsCollected(BonusChestData[] bonusChests, long timestamp);
        void DailyQuestsAddedOrUpdated(DailyQuestsInfo quests, long timestamp);
        void TileRoadsAddedOrUpdated(TileRoadsConstructionData[] roads, TileInfoData[] tiles, long timestamp);

        void RoutesAddedOrUpdated(UnitRouteData[] tasks, UnitGroupData[] groups, long timestamp);
        /// <summary>
        /// Kept separate from RoutesAddedOrUpdated and takes UnitNpcRouteData tasks.
        /// </summary>
        void NpcRoutesAddedOrUpdated(UnitNpcRouteData[] tasks, UnitGroupData[] groups, long timestamp);

        void MergesAddedOrUpdated(UnitMergeData[] tasks, UnitGroupData[] groups, HeroInfoData[] heroes, long timestamp);
        void UnmergesAddedOrUpdated(UnitUnmergeData[] tasks, UnitGroupData[] groups, HeroInfoData[] heroes, long timestamp);
        void CapturesAddedOrUpdated(UnitCaptureData[] tasks, UnitGroupData[] groups, TileInfoData[] tiles, long timestamp);
        /// <summary>
        /// The battle callback is the widest, carrying groups, heroes, tiles and buildings
        /// alongside the tasks.
        /// </summary>
        void BattlesAddedOrUpdated(UnitBattleData[] tasks, UnitGroupData[] groups, HeroInfoData[] heroes, TileInfoData[] tiles, TileBuildingInfoData[] buildings, long timestamp);

        void Connected();
        void Disconnected(bool disconnectCalled);
    }
}
