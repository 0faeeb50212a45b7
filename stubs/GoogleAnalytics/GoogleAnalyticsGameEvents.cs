// Plain stand-in for the analytics service (Google Analytics), not its client: the game reports its
// events through IGameEvents, and this stand-in only writes them to the console. Compiled into the
// game's assembly (Garrolor/Garrolor.csproj) because it implements the game's own interface.
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    internal class GoogleAnalyticsGameEvents : UnityServiceManager, IGameEvents
    {
        private IConsole _console;

        protected override void OnInitialize()
        {
            base.OnInitialize();
            _console = ResolveDependency<IConsole>();
        }

        public override string Name
        {
            get { return "Analytics"; }
        }

        private void Report(string name, params object[] args)
        {
            _console.Log(this, "{0} {1}", name, Utility.GetObjectArrayInfo(args));
        }

        public void StartGame(int mainUserId, int testGroupId = 0) { Report("StartGame", mainUserId, testGroupId); }
        public void LoginWorld(string worldName) { Report("LoginWorld", worldName); }
        public void ExitWorld(string worldName) { Report("ExitWorld", worldName); }
        public void RealmInit() { Report("RealmInit"); }
        public void RealmDestroyed() { Report("RealmDestroyed"); }
        public void RealmResetClicked() { Report("RealmResetClicked"); }
        public void CaptureTileClicked(TileTypeId type) { Report("CaptureTileClicked", type); }
        public void BuildingCreatedClicked(TileBuildingId building) { Report("BuildingCreatedClicked", building); }
        public void RoadCreatedClicked() { Report("RoadCreatedClicked"); }
        public void CreateBattleClicked() { Report("CreateBattleClicked"); }
        public void StopBattleClicked() { Report("StopBattleClicked"); }
        public void UnitUpgradClicked(UnitTypeId unit) { Report("UnitUpgradClicked", unit); }
        public void RealmUpgradClicked(RealmUpgradeId upgradeIdId) { Report("RealmUpgradClicked", upgradeIdId); }
        public void BuildingDestroyClicked(TileBuildingId building) { Report("BuildingDestroyClicked", building); }
        public void RoadDestroyClicked() { Report("RoadDestroyClicked"); }
        public void MarketOfferBayComplite(ResourceTypeId currency, int value) { Report("MarketOfferBayComplite", currency, value); }
        public void MarketOfferSaleComplite(ResourceTypeId currency, int value) { Report("MarketOfferSaleComplite", currency, value); }
        public void MarketTradeBayComplite(ResourceTypeId currency, int value) { Report("MarketTradeBayComplite", currency, value); }
        public void MarketTradeSaleComplite(ResourceTypeId currency, int value) { Report("MarketTradeSaleComplite", currency, value); }
        public void LogTutorialScreenToGoogleAnalytics(string screenName) { Report("TutorialScreen", screenName); }
        public void LogScreenToGoogleAnalytics(string screenName) { Report("Screen", screenName); }
    }
}
