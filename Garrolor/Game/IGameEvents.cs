/*
 * Receives notifications of game milestones and player clicks: starting the game, entering and
 * leaving worlds, realm changes, building, road, battle and upgrade actions, completed market
 * trades, and screen views to log.
 */
#region Using Directives
#endregion

namespace Garrolor.Game
{
    //////////////////////////////////////////////////////////////////////////
    public interface IGameEvents
    {
        /// <summary>
        /// testGroupId defaults to 0.
        /// </summary>
        void StartGame(int mainUserId, int testGroupId = 0);

        void LoginWorld(string worldName);

        void ExitWorld(string worldName);

        void RealmInit();

        /// <summary>
        /// Realm fort was destroyed. Player will need to create another realm
        /// </summary>
        void RealmDestroyed();

        /// <summary>
        /// User decided to reset progress
        /// </summary>
        void RealmResetClicked();

        void CaptureTileClicked(TileTypeId type);

        void BuildingCreatedClicked(TileBuildingId building);

        void RoadCreatedClicked();

        void CreateBattleClicked();

        void StopBattleClicked();

        void UnitUpgradClicked(UnitTypeId unit);

        void RealmUpgradClicked(RealmUpgradeId upgradeIdId);

        void BuildingDestroyClicked(TileBuildingId building);

        void RoadDestroyClicked();

        /// <summary>
        /// Each market callback carries the currency and the amount.
        /// </summary>
        void MarketOfferBayComplite(ResourceTypeId currency, int value);

        void MarketOfferSaleComplite(ResourceTypeId currency, int value);

        void MarketTradeBayComplite(ResourceTypeId currency, int value);

        void MarketTradeSaleComplite(ResourceTypeId currency, int value);

		/// <summary>
		/// Log screen views by name, one for tutorial screens and one for all others.
		/// </summary>
		void LogTutorialScreenToGoogleAnalytics( string screenName );
		void LogScreenToGoogleAnalytics( string screenName );
    }
}
