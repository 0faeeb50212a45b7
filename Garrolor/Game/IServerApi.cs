/*
 * Declares the client's full view of the game server: one call per server operation, plus
 * connection state, the two sockets and a handler for pushed events. Most calls return a request
 * object that the caller executes and waits on. Calls that return data are typed
 * IServerRequest<T>, with lists wrapped in ServerApiData.DataArray, and calls with no payload
 * return the plain IServerRequest. Connection setup and teardown are spread over the login calls,
 * InitializeSocketConnections, DropSocketConnection and Disconnect.
 */
namespace Garrolor.Game
{
    using UnityEngine;
    using PrineFen.Foundation;
    
    public interface IServerApi : IServiceManager, INamedContext
    {
        //HTTP API
        IServerRequest<LoginInfo> LoginMain(string apiAccessToken, string deviceId, string deviceType, string deviceInfo, string localTime, int buildCode);

        /// <summary>
        /// This overload takes the device type explicitly, while the overload further down takes
        /// only the token.
        /// </summary>
        IServerRequest InitializePushNotifications(string deviceType, string pushNotificationToken);
        IServerRequest ClearUserNotifications();

        IServerRequest<ServerApiData.DataArray<WorldInfo>> GetWorlds();

        IServerRequest<GlobalGameRulesData> GetGlobalGameRules();
        IServerRequest<UserBankInfo> GetUserBank();

        IServerRequest<WorldFinishInfo> GetWorldFinishInfo();

        /// <summary>
        /// Rating pages are requested by start index and count, here for the global table and below
        /// for a single realm.
        /// </summary>
        IServerRequest<ServerApiData.DataArray<UserRankInfo>> GetGlobalRatingInfo(int startIndex, int count);

        /// <summary>
        /// These are main-server registration variants; the socket section repeats them as
        /// RegisterEmail and RegisterFacebook with the same arguments.
        /// </summary>
        IServerRequest<UserInfoData> RegisterEmailMain(string email, string password);
        IServerRequest<UserInfoData> RegisterFacebookMain(string facebookId);

        //Socket API
        IServerRequest<LoginInfo> LoginWorld(string deviceId, ResourceArray resources, int[] heroes);


        IServerRequest<UserInfoData> ExitWorld();

        IServerRequest<WorldInfo> GetWorldInfo();
        IServerRequest<UserInfoData> RegisterEmail(string email, string password);
        IServerRequest<UserInfoData> RegisterFacebook(string facebookId);

        IServerRequest ResetGame();
        IServerRequest<GameRulesData> GetGameRules();

        IServerRequest<SyncData> Sync();
        /// <summary>
        /// Returns the same SyncData type as Sync and takes the tile rectangle currently in view.
        /// </summary>
        IServerRequest<SyncData> SetViewRect(TileIdRect viewRect);

        IServerRequest<RealmStateInfo> CreateRealm(TileId position);

        IServerRequest<UnitHeroState> MoveGroupInstantly(int groupId, TileId targetPosition);

        IServerRequest<ServerApiData.DataArray<UserRankInfo>> GetRealmRatingInfo(int startIndex, int count);
        IServerRequest<RealmInfoData> GetRealmInfo();
        IServerRequest<RealmStatisticsData> GetRealmStatistics();

        IServerRequest<UserInfoData> CollectDailyBonus();

        IServerRequest<UserInfoData> GetPlayerInfo();
        IServerRequest SavePlayerInfo(string name, string language, int avatarId, int emblemId);
        IServerRequest<ServerApiData.DataArray<UserInfoData>> GetContacts();

        /// <summary>
        /// For realm and unit upgrades, the start call takes a building id, while cancel and boost
        /// take a task id.
        /// </summary>
        IServerRequest<RealmUpgradeData> StartRealmUpgrade(int buildingId, RealmUpgradeId type);
        IServerRequest<RealmUpgradeData> CancelRealmUpgrade(int taskId);
        IServerRequest<RealmUpgradeData> BoostRealmUpgrade(int taskId);

        IServerRequest<UnitUpgradeData> UpgradeUnit(int buildingId, UnitTypeId unitType);
        IServerRequest<UnitUpgradeData> CancelUnitUpgrade(int taskId);
        IServerRequest<UnitUpgradeData> BoostUnitUpgrade(int taskId);

        /// <summary>
        /// SendMessage returns no payload, while CreateMessage below adds a subject and returns
        /// MessageInfoData.
        /// </summary>
        IServerRequest SendMessage(int userId, string text);
        IServerRequest<ServerApiData.DataArray<UserOnlineStatusInfo>> GetChatOnlineStatus();
        IServerRequest<UserOnlineStatusInfo> MuteUsers(int userId, bool muteState);

        IServerRequest<MessageInfoData> CreateMessage(int userId, string subject, string text);
        /// <summary>
        /// Removal and cancellation calls here, and the Delete calls further down, take arrays of
        /// ids so that several items are handled in one request.
        /// </summary>
        IServerRequest RemoveMessages(int[] messages);
        IServerRequest CancelMessages(int[] messages);
        IServerRequest<ServerApiData.DataArray<MessageInfoData>> GetMessages();
        IServerRequest<ServerApiData.DataArray<BattleResultInfoData>> GetBattleResults();
        IServerRequest RemoveBattleResults(int[] battles);

        IServerRequest<DiplomacyOfferData> CreateDiplomacyOffer(int userId, UserRelationTypeId status);
        IServerRequest RemoveDiplomacyOffers(int[] offers);
        IServerRequest CancelDiplomacyOffers(int[] offers);
        IServerRequest<ServerApiData.DataArray<DiplomacyOfferData>> GetDiplomacyOffers();
        IServerRequest ConfirmDiplomacyStatus(int id, bool status);

        /// <summary>
        /// Trade takes an amount only for the sold resource, not for the purchased one.
        /// </summary>
        IServerRequest Trade(ResourceTypeId sellResource, int sellResourceAmount, ResourceTypeId purchaseResource);
        IServerRequest<MarketOfferData> UseMarketOffer(int offerId);
        IServerRequest<ServerApiData.DataArray<MarketOfferData>> GetMarketOffers();
        IServerRequest<ServerApiData.DataArray<MarketOfferData>> ResetMarketOffers();

        IServerRequest<WorkerStoreInfo> GetWorkers();
        IServerRequest<WorkerStoreInfo> BuyWorker(int productId);
        IServerRequest DisableSales(string type);

        IServerRequest<StoreInfo> GetStoreItems();
        IServerRequest<StoreOrderId> GetStoreOrderId(StoreId store, string productId);
        /// <summary>
        /// Validation sends the store, product, transaction id and receipt together, while
        /// GetStoreOrderId takes only the store and product.
        /// </summary>
        IServerRequest<StoreResult> ValidatePurchase(StoreId store, string productId, string transactionId, string receipt);

        IServerRequest<UnitSpawnData> CreateUnits(int buildingId, UnitTypeId type, int count);
        IServerRequest DismissUnits(int groupId);
        IServerRequest<UnitSpawnState> CancelUnit(int id);
        /// <summary>
        /// Takes the unit types and heroes for the group, and separately those for the garrison, on
        /// the given tile.
        /// </summary>
        IServerRequest<UnitHeroState> SetGarrisonStatus(int tileId, UnitArray unitTypes, int[] heroes, UnitArray garrisonUnitTypes, int[] garrisonHeroes);
        IServerRequest<UnitSpawnState> BoostCreateUnits(int taskId);
        /// <summary>
        /// The Ex variant boosts several spawn tasks at once by taking an array of task ids.
        /// </summary>
        IServerRequest<UnitSpawnState> BoostCreateUnitsEx(int[] taskIds);

        IServerRequest<HeroSpawnData> CreateHero(int id, int buildingId);
        IServerRequest<HeroSpawnData> RespawnHero(int id, int buildingId);
        IServerRequest DismissHeroes(int[] heroes);
        IServerRequest<HeroSpawnState> CancelHero(int id);
        IServerRequest<HeroSpawnState> BoostHero(int taskId);
        IServerRequest<ServerApiData.DataArray<HeroStoreItemData>> GetAltarHeroes();

        /// <summary>
        /// Tiles can be fetched either by a list of single ids or by rectangles.
        /// </summary>
        IServerRequest<TileMapData> GetTiles(TileId[] tiles);
        IServerRequest<TileMapData> GetTilesRect(TileIdRect[] tiles);

        IServerRequest<TileBuildingState> CreateBuilding(int tileId, TileBuildingId type);
        IServerRequest<TileBuildingState> UpgradeBuilding(int buildingId);
        /// <summary>
        /// Unlike the upgrade tasks above, building cancel and removal take the building id, and
        /// only boosting takes a task id.
        /// </summary>
        IServerRequest<TileBuildingState> CancelBuilding(int buildingId);
        IServerRequest<TileBuildingState> RemoveBuilding(int buildingId);
        IServerRequest<TileBuildingState> BoostBuilding(int taskId);
        IServerRequest<TileBuildingState> SetBuildingIncomeSchema(int buildingId, int schemaIndex);
        IServerRequest<ServerApiData.DataArray<TileBuildingStorageInfo>> CollectResources(TileId[] buildings);
        /// <summary>
        /// The Ex variant takes BuildingResources entries instead of plain tile ids.
        /// </summary>
        IServerRequest<ServerApiData.DataArray<TileBuildingStorageInfo>> CollectResourcesEx(BuildingResources[] buildings);

        IServerRequest<MapSignData> CreateMapSign(TileId position, UserGroupId recipient, string text);
        IServerRequest RemoveMapSign(int signId);

        IServerRequest<DailyQuestsInfo> GetDailyQuests();
        IServerRequest<DailyQuestInstanceData> CollectDailyQuestReward(int questId);
        IServerRequest CollectDailyQuestGlobalReward();

        IServerRequest<TileRoadsConstructionData> CreateRoads(int tileId);
        IServerRequest<TileRoadsConstructionData> UpgradeRoads(int tileId);
        IServerRequest CancelRoads(int tileId);
        IServerRequest RemoveRoads(int tileId);
        IServerRequest<TileRoadsConstructionData> BoostRoads(int taskId);

        /// <summary>
        /// Route, merge, unmerge, capture and battle each have a create call for one group and a
        /// delete call that takes an array of ids.
        /// </summary>
        IServerRequest<UnitRouteData> CreateRoute(int groupId, TileId[] route, TileId[] attackTargets);
        IServerRequest DeleteRoutes(int[] ids);

        IServerRequest<UnitMergeData> CreateMerge(int groupId, int targetGroupId);
        IServerRequest DeleteMerges(int[] ids);

        IServerRequest<UnitUnmergeData> CreateUnmerge(int groupId, UnitArray targetUnits, int[] targetHeroes, TileId targetTileId);
        IServerRequest DeleteUnmerges(int[] ids);

        IServerRequest<UnitCaptureData> CreateCapture(int groupId);
        IServerRequest DeleteCaptures(int[] ids);

        IServerRequest<UnitBattleData> CreateBattle(int groupId, TileId targetPosition);
        IServerRequest DeleteBattles(int[] ids);

        //Tutorial support methods
        IServerRequest<UnitBattleData> TutorialCreateBattle(int groupId, TileId targetPosition);
        /// <summary>
        /// A battle created paused is later continued by TutorialResumePausedBattle using its task
        /// id.
        /// </summary>
        IServerRequest<UnitBattleData> TutorialCreatePausedBattle(int groupId, TileId targetPosition);
        IServerRequest<UnitBattleData> TutorialResumePausedBattle(int taskId);
        IServerRequest<UnitGroupData> TutorialCreateGroup(int userId, TileId tileId, UnitArray units );
        IServerRequest TutorialFinishWorld();
        IServerRequest<UnitRouteData> TutorialCreateRoute(int groupId, TileId[] route);

        //Properties
        ServerId ServerId { get; }
        string MainServerUrl { get; }
        string GameServerUrl { get; }
        /// <summary>
        /// This is the API-level flag; MainSocket and ChatSocket each expose their own IsConnected
        /// through IServerSocket.
        /// </summary>
        bool IsConnected { get; }

        IServerSocket MainSocket { get; }
        IServerSocket ChatSocket { get; }

        /// <summary>
        /// Settable receiver for server-pushed events, whose callbacks are listed in
        /// IServerEventHandler.
        /// </summary>
        IServerEventHandler EventHandler { get; set; }

        //Methods
        string GetServerUrl(ServerId serverId);
        /// <summary>
        /// Login comes with and without an explicit ServerId, and GetServerUrl maps a ServerId to
        /// its URL.
        /// </summary>
        IServerRequest<LoginInfo> Login();
        IServerRequest<LoginInfo> Login(ServerId serverId);
        /// <summary>
        /// This LoginWorld overload adds the world URL, and when heroes is omitted it passes null.
        /// </summary>
        IServerRequest<LoginInfo> LoginWorld(string deviceId, string worldUrl, ResourceArray resources, int[] heroes = null);
        /// <summary>
        /// The AssetBundle type argument is what HttpServerRequest checks when choosing a download
        /// with a hash and CRC.
        /// </summary>
        IServerRequest<AssetBundle> LoadAssetBundle(IAssetBundleInfo bundleInfo);
        IServerRequest<ServerApiData.DataArray<IAssetBundleInfo>> LoadAssetsManifest();
        IServerRequest SendFeedback(int userId, string userName, string email, string text);

        /// <summary>
        /// Returns a Coroutine, so callers can yield on it until socket setup finishes.
        /// </summary>
        Coroutine InitializeSocketConnections();

        IServerRequest InitializePushNotifications(string pushNotificationToken);
        void DropSocketConnection();
        void Disconnect();
    }
}
