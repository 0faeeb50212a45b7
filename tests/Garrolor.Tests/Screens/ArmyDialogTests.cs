/*
 * Tests for the dialogs of the player's own buildings, each run against a test game server. Open
 * starts the app into the map, taps a tile and a tile-menu button, then waits for the dialog's
 * state and returns its view. The tests drive views through public handlers, or through buttons
 * and texts read by reflection from private fields. They then wait on the game model with
 * TestApp.RunUntil. The static _states links the helpers: Open and the main-menu test set it, and
 * Until reads it. A later Open with a null server reuses the map already reached, so within one
 * test the first Open must pass the server.
 */
using System;
using System.Linq;
using System.Reflection;
using Garrolor.Game;
using Garrolor.GameServer;
using Garrolor.Tests.Server;
using Newtonsoft.Json.Linq;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Garrolor.Tests.Screens
{
    // The dialogs of the player's own buildings, opened from the map as the tile menu opens them (IGameAppTools):
    // barracks, unit info, blacksmith, altar, realm upgrades, market, storage, garrison.
    public class ArmyDialogTests
    {
        /// <summary>
        /// The state manager of the map (or of the main menu) most recently reached. Until reads
        /// only this, so a test must set it, through Open or directly, before calling Until. It is
        /// static and so also outlives each test.
        /// </summary>
        private static IAppStateManager _states;

        // Starts into the map (or, without a server, stays in the map shown), taps the player's tile at (x, y) and the tile menu's button; returns the tile and the dialog's view.
        private static TView Open<TState, TView>(GameServerHost server, int x, int y, SubtileButtonId button, out TileInfo tile)
            where TState : class, IAppState where TView : Component
        {
            // The current map is reused only when the server is null and a GameMapState is already
            // active. For example, the null-server Opens in the cancellation test reuse the map
            // that its first Open reached. Passing a server always starts the app afresh.
            var map = _states != null && _states.ActiveState is GameMapState current && server == null ? current : StartTests.StartUntil<GameMapState>(server);
            _states = map.StateManager;
            tile = GameInfo.Instance.Map.GetValue(new TileId(x, y));
            // The tile tap needs the map's controller substate to be active; 10 is the wait's
            // limit.
            TestApp.RunUntil(() => map.SubstateManager.ActiveState is GameMapController, 10);
            Views.MapViewTests.TapTileForItsMenu(map, tile.Position);
            TileMenuTests.Tap(map, button);
            return Until<TState, TView>();
        }

        private static TView Until<TState, TView>() where TState : class, IAppState where TView : Component
        {
            // The dialog's state must be both of the expected type and active before its view is
            // read from the state's ContentManager.
            TestApp.RunUntil(() => _states.ActiveState is TState && _states.ActiveState.IsActive);
            return ((UnityAppState)_states.ActiveState).ContentManager.GetComponent<TView>();
        }

        // The field the view's scene wires along the path of field names (private, maybe in a base class).
        internal static T Field<T>(object view, params string[] path)
        {
            foreach (string name in path)
            {
                Type type = view.GetType();
                while (type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public) == null)
                {
                    type = type.BaseType;
                }
                view = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(view);
            }
            return (T)view;
        }

        // A tap on a button the view wires in code: the button in the field along the path of field names.
        private static void Tap(object view, params string[] path)
        {
            TileMenuTests.Tap(Field<Button>(view, path));
        }

        private static int Units(TileId position, UnitTypeId type)
        {
            // Sums the given unit type over every group standing at the position, so units split
            // across groups still count.
            return GameInfo.Instance.UnitManager.Groups.Select(position).Sum(g => g.GetUnitCount(type));
        }

        [Fact]
        public void UnitsTrainedInTheBarracksAreSentInOneBatchAndBoostedIntoTheTilesGroup()
        {
            using (GameServerHost server = TestServer.Start())
            {
                var view = Open<CreateUnitState, CreateUnitBehaviour>(server, 9, 10, SubtileButtonId.TrainUnit, out TileInfo tile);
                view.OnCreateUnitButtonClicked(UnitTypeId.Warrior);
                view.OnCreateUnitButtonClicked(UnitTypeId.Warrior);
                view.OnCreateUnitButtonClicked(UnitTypeId.Warrior);
                // The three taps must end as one task training a single warrior plus one queued
                // UnitSpawn of 2. That gives 1 + 2 = 3, the total the boost below is expected to
                // bring onto the tile.
                TestApp.RunUntil(() => tile.Building.Task is UnitSpawn task && task.IsInitialized && tile.Building.QueuedTasks.Length == 1
                    && ((UnitSpawn)tile.Building.QueuedTasks[0]).Count == 2 && tile.Building.QueuedTasks[0].IsInitialized);
                // the queue's element of the one unit in training is shown, its count hidden
                var training = Field<CreateUnitQueueElement>(view, "_queueHolder", "_activeElement");
                Assert.True(training.gameObject.activeInHierarchy);
                Assert.False(Field<Text>(training, "_countText").gameObject.activeInHierarchy);

                // The boost finishes both the unit in training and the queued batch.
                Tap(view, "_hudContainer", "_boostButton");
                TestApp.RunUntil(() => Units(tile.Position, UnitTypeId.Warrior) == 3);
            }
        }

        [Fact]
        public void AUnitTypeUpgradedFromTheBlacksmithsInfoDialogIsBoostedToItsNextLevel()
        {
            using (GameServerHost server = TestServer.Start())
            {
                var view = Open<BlacksmithDialogState, BlacksmithDialogBehaviour>(server, 8, 9, SubtileButtonId.Blacksmith, out TileInfo tile);
                // the warrior's next level costs iron, shown by its icon
                var warrior = view.GetComponentsInChildren<BlacksmithContentElementBehaviour>(true).First(e => Field<UnitTypeId>(e, "_unitType") == UnitTypeId.Warrior);
                // Compares the sprite's asset name, so renaming that sprite breaks this check.
                Assert.Equal("_iron", Field<ResourceValueBehaviour[]>(warrior, "_resourceBehaviours")[0].Icon.sprite.name);
                view.OnUpgradeClicked(UnitTypeId.Warrior);
                // OnUpgradeClicked opens the unit info dialog, and the upgrade is started from
                // there. The wait below also requires the blacksmith to be the active state again,
                // so that the boost button tapped next belongs to the shown dialog.
                Tap(Until<UnitInfoDialogNewState, UnitInfoDialogNewStateBehaviour>(), "_upgradeButton");
                TestApp.RunUntil(() => tile.Building.Task is UnitUpgrade task && task.IsInitialized && _states.ActiveState is BlacksmithDialogState);

                Tap(view, "_hudContainer", "_boostButton");
                // The warrior's realm level is expected to reach 2 once the upgrade is boosted.
                TestApp.RunUntil(() => GameInfo.Instance.Player.Realm.GetUnitTypeLevel(UnitTypeId.Warrior) == 2);
            }
        }

        // The altar's first hero hired from its info page (the hero list's info button, then hire): the spawn is on the altar.
        private static AltarDialogBehaviour HireAtTheAltar(GameServerHost server, out TileInfo tile)
        {
            var view = Open<AltarDialog, AltarDialogBehaviour>(server, 8, 10, SubtileButtonId.TrainHero, out tile);
            var altar = (AltarDialog)_states.ActiveState;
            // The altar is a state with its own substates: the hero store, then the hero info page
            // reached through its info button.
            TestApp.RunUntil(() => altar.SubstateManager.ActiveState is HeroStoreSubstate && altar.SubstateManager.ActiveState.IsActive);
            Tap(altar.ContentManager.GetComponent<HeroStoreSubstateBehaviour>(), "_infoButton");
            TestApp.RunUntil(() => altar.SubstateManager.ActiveState is HeroInfoSubstate && altar.SubstateManager.ActiveState.IsActive);
            Tap(altar.ContentManager.GetComponent<HeroInfoSubstateBehaviour>(), "_hireButton");
            // tile is an out parameter, which a lambda can't capture, so the building is copied
            // into a local for the wait.
            ITileBuilding altarBuilding = tile.Building;
            TestApp.RunUntil(() => altarBuilding.Task is HeroSpawn task && task.IsInitialized);
            return view;
        }

        [Fact]
        public void AHeroHiredFromItsInfoPageAtTheAltarIsBoostedIntoTheTilesGroup()
        {
            using (GameServerHost server = TestServer.Start())
            {
                var view = HireAtTheAltar(server, out TileInfo tile);

                Tap(view, "_hudContainer", "_boostButton");
                // the hero's new group stands on the altar's tile (the hero and the spawn's end reach the model after it once
                // the map's unit views have their camera: until then they fail on the group's arrival)
                TestApp.RunUntil(() => GameInfo.Instance.UnitManager.Groups.SelectOne(tile.Position) != null);
            }
        }

        [Fact]
        public void BarbarianAssassinAndGeneralHeroesAndTheWizardShowTheirNamesAndArt()
        {
            // a new player's bank and the altar hold one hero of each type, as the art names them; the Wizard trains in the barracks
            string[] types = { "Barbarian", "Assasin", "General" }, texts = { "heros.barbarian", "heros.assassin", "heros.general" };
            string world = TestServer.WorldFile(text =>
            {
                var w = JObject.Parse(text);
                // The three heroes get ids 11, 12 and 13, in the order of types. Both the bank and
                // the altar list them in that order, which the index-based checks below rely on.
                w["bank"]["heroes"] = new JArray(types.Select((t, i) => JObject.Parse("{'id': " + (11 + i) + ", 'level': {'level': 1}, 'type': '" + t + "'}")));
                w["altarHeroes"] = new JArray(types.Select((t, i) => JObject.Parse("{'id': " + (11 + i) + ", 'enabled': true, 'level': {'level': 1}, 'type': '" + t + "', 'price': {'Imperials': 100}}")));
                var heroRules = (JObject)w.SelectToken("rules.heroEstimations.typeEstimations");
                // The Barbarian and Assasin entries are given the General's estimation entry.
                heroRules["Barbarian"] = heroRules["Assasin"] = heroRules["General"];
                w.SelectToken("rules.unitEstimations.typeEstimations.Wizard")["enabledForPlayer"] = true;
                return w.ToString();
            });
            using (GameServerHost server = TestServer.Start(world))
            {
                // the world info's hero list, each hero's info dialog
                server.NewPlayer = true;
                // A new player is started through the main menu's world button rather than through
                // Open, so the world info dialog is shown before the map.
                MainMenuTests.StartUntilPage<GarrolorStartSubstate, GarrolorStartBehaviour>(server).WorldButon.onClick.Invoke();
                var selection = MainMenuTests.UntilPage<GarrolorWorldSelectionSubstate, GarrolorWorldSelectionBehaviour>();
                // Waits until the world list holds 5 elements, then picks the first.
                TestApp.RunUntil(() => selection.GetComponentsInChildren<WorldListContentElementBehaviour>(true).Length == 5);
                selection.GetElementAt(0).OnClicked();
                // No Open has run yet, so Until is pointed at the menu's state manager here.
                _states = MainMenuTests._menu.StateManager;
                var worldInfo = Until<WorldInfoDialogState, WorldInfoSubstateBehaviour>();
                // Rows with Id 0 are left out; one row is expected per hero type.
                var rows = worldInfo.GetComponentsInChildren<WorldInfoHeroSelectionBehaviour>(true).Where(r => r.Id != 0).ToArray();
                Assert.Equal(3, rows.Length);
                for (int i = 0; i < 3; i++)
                {
                    Assert.NotNull(Field<Image>(rows[i], "_heroImage").sprite);
                    rows[i].OnInfoClicked();
                    var info = Until<HeroInfoDialogState, HeroInfoDialogStateBehaviour>();
                    // Row i is expected to show the hero of texts[i], checked by its localized
                    // name and description keys.
                    Assert.Equal((texts[i] + ".name").Localized(), Field<Text>(info, "_unitNameText").text);
                    Assert.Equal((texts[i] + ".description").Localized(), Field<Text>(info, "_unitgDescriptionText").text);
                    Tap(info, "_closeButton");
                    // Each info dialog must close back to the world info before the next row is
                    // tapped.
                    Until<WorldInfoDialogState, WorldInfoSubstateBehaviour>();
                }

                // the altar's list, hero by hero
                Tap(worldInfo, "_playButton");
                // Play moves the same state manager into the map; 20 is the wait's limit.
                TestApp.RunUntil(() => _states.ActiveState is GameMapState && _states.ActiveState.IsActive, 20);
                // With a null server, Open reuses the map just reached.
                Open<AltarDialog, AltarDialogBehaviour>(null, 8, 10, SubtileButtonId.TrainHero, out TileInfo altar);
                var altarDialog = (AltarDialog)_states.ActiveState;
                TestApp.RunUntil(() => altarDialog.SubstateManager.ActiveState is HeroStoreSubstate && altarDialog.SubstateManager.ActiveState.IsActive);
                var store = altarDialog.ContentManager.GetComponent<HeroStoreSubstateBehaviour>();
                for (int i = 0; i < 3; i++)
                {
                    Assert.Equal((texts[i] + ".name").Localized(), Field<Text>(store, "_heroName").text);
                    Assert.NotNull(Field<Image>(store, "_previewImage").sprite);
                    // Two taps of next step through the three heroes; the last hero needs no
                    // further tap.
                    if (i < 2)
                        Tap(store, "_nextButton");
                }
                Tap(store, "_backButton");
                TestApp.RunUntil(() => _states.ActiveState is GameMapState && _states.ActiveState.IsActive);

                // the Wizard's row in the barracks' train dialog and its unit info
                var barracks = Open<CreateUnitState, CreateUnitBehaviour>(null, 9, 10, SubtileButtonId.TrainUnit, out TileInfo tile);
                // Single also checks that exactly one Wizard row exists.
                var wizard = barracks.GetComponentsInChildren<CreateUnitContentElementBehaviour>(true).Single(e => Field<UnitTypeId>(e, "_unitType") == UnitTypeId.Wizard);
                Assert.Equal("units.wizard.name".Localized(), Field<Text>(wizard, "_name").text);
                wizard.OnInfoClicked();
                Assert.Equal("units.wizard.name".Localized(), Field<Text>(Until<UnitInfoDialogNewState, UnitInfoDialogNewStateBehaviour>(), "_unitNameText").text);
            }
        }

        [Fact]
        public void ADeadHeroHiredAgainAtTheAltarIsRespawned()
        {
            // the altar's hunter is the player's hero 2, dead, whom the server brings back as the general he was
            using (GameServerHost server = TestServer.Start(TestServer.WorldFile(world => world
                .Replace("\"heroId\": 0, \"enabled\": true, \"status\": \"Unknown\"", "\"heroId\": 2, \"enabled\": true, \"status\": \"Dead\"")
                .Replace("\"heroes\": [{", "\"heroes\": [{\"id\": 2, \"groupId\": 0, \"catalogId\": 1, \"type\": \"General\"}, {"))))
            {
                HireAtTheAltar(server, out TileInfo tile);
                // The spawn's hero type comes from the dead hero's record rather than from the
                // altar slot's own entry.
                Assert.Equal(HeroTypeId.General, ((HeroSpawn)tile.Building.Task).HeroType);
            }
        }

        [Fact]
        public void ARealmUpgradeConfirmedInItsDetailIsStartedOnThePalaceAndBoostedToItsLevel()
        {
            using (GameServerHost server = TestServer.Start())
            {
                var view = Open<RealmUpgradesState, RealmUpgradesBehaviour>(server, 10, 10, SubtileButtonId.PalaceRealmUpgrade, out TileInfo tile);
                view.OnUpgradeClicked(RealmUpgradeId.Walls);
                // The palace's upgrade button opens the upgrade's detail dialog, and the upgrade
                // is confirmed there. The wait then requires the palace list to be active again
                // before its boost is tapped.
                Until<RealmInfoDialogState, RealmInfoDialogBehaviour>().OnUpgradeButtonClicked();
                TestApp.RunUntil(() => tile.Building.Task is RealmUpgrade task && task.IsInitialized && _states.ActiveState is RealmUpgradesState);

                Tap(view, "_hudContainer", "_boostButton");
                // The Walls level is read for the palace's building and is expected at 1 after the
                // boost.
                TestApp.RunUntil(() => GameInfo.Instance.Player.Realm.GetRealmUpgradeLevel(RealmUpgradeId.Walls, tile.Building) == 1);
            }
        }

        [Fact]
        public void AMarketOfferConfirmedFromTheOffersListTradesTheResourcesUntilTheOffersAreReset()
        {
            using (GameServerHost server = TestServer.Start())
            {
                var view = Open<MarketState, MarketStateBehaviour>(server, 8, 11, SubtileButtonId.Market, out TileInfo tile);
                // Switches to the offers tab, then waits until an offer element exists.
                view.OnClickChangeMenu((int)MarketStateBehaviour.MarketTab.Offers);
                MarketDialogContentBehaviour offer = null;
                TestApp.RunUntil(() => (offer = view.GetComponentInChildren<MarketDialogContentBehaviour>()) != null);
                ResourceArray before = GameInfo.Instance.RealmStats.Resources;

                offer.OnButtonClicked();
                // The confirm dialog is found among inactive children too, since it may not be
                // shown yet when the search runs.
                view.GetComponentInChildren<MarketConfirmDialogBehaviour>(true).OnBuyButtonClicked();
                // Exactly one offer must be marked used. Its amounts then give the expected
                // change: the purchased resource rises by its amount, and the sold resource falls
                // by its amount.
                TestApp.RunUntil(() => GameInfo.Instance.Market.Count(o => o.IsUsed) == 1);
                MarketOffer used = GameInfo.Instance.Market.First(o => o.IsUsed);
                TestApp.RunUntil(() => GameInfo.Instance.RealmStats.Resources[used.PurchaseResourceType] == before[used.PurchaseResourceType] + used.PurchaseResourceAmount);
                Assert.Equal(before[used.SellResourceType] - used.SellResourceAmount, GameInfo.Instance.RealmStats.Resources[used.SellResourceType]);

                // the offers reset for boosters: the used one is offered again
                Tap(view, "_hudContainer", "_boostButton");
                TestApp.RunUntil(() => !GameInfo.Instance.Market.Any(o => o.IsUsed));
            }
        }

        // The market's exchange tab: wood chosen to give and stone to get, one step of the slider (3 wood : 1 stone) traded.
        [Fact]
        public void AnExchangeChosenInTheMarketsExchangeTabTradesAtTheRulesRate()
        {
            using (GameServerHost server = TestServer.Start())
            {
                var view = Open<MarketState, MarketStateBehaviour>(server, 8, 11, SubtileButtonId.Market, out TileInfo tile);
                MarketDialogExchangeBehaviour exchange = view.GetMarketDialogExchangeBehaviour();
                TestApp.RunUntil(() => exchange.GetResourceButtonPrefab(ResourceTypeId.Stone) != null);
                MarketDialogResourceClickableBehaviour stone = exchange.GetResourceButtonPrefab(ResourceTypeId.Stone);
                // Wood is chosen from the exchange's buttons, excluding the one that
                // GetResourceButtonPrefab returns for wood. Stone is clicked through the button
                // that GetResourceButtonPrefab returns.
                exchange.GetComponentsInChildren<MarketDialogResourceClickableBehaviour>().First(b => b.ResourceType == ResourceTypeId.Wood && b != exchange.GetResourceButtonPrefab(ResourceTypeId.Wood)).OnClicked();
                stone.OnClicked();
                // Lets the choice settle before the resources are read.
                UnityPlayer.Run(0.1);
                ResourceArray before = GameInfo.Instance.RealmStats.Resources;

                exchange.OnPlusButtonClicked();
                exchange.OnTradeClicked();
                TestApp.RunUntil(() => GameInfo.Instance.RealmStats.Resources[ResourceTypeId.Stone] == before[ResourceTypeId.Stone] + 1);
                // One plus step should give 1 stone for 3 wood.
                Assert.Equal(before[ResourceTypeId.Wood] - 3, GameInfo.Instance.RealmStats.Resources[ResourceTypeId.Wood]);
            }
        }

        [Fact]
        public void TheStorageOfATileOpensTheMarketWithItsOffers()
        {
            using (GameServerHost server = TestServer.Start())
            {
                var view = Open<StorageState, StorageBehaviour>(server, 10, 11, SubtileButtonId.Stora, out TileInfo tile);
                view.OnMarketButtonClicked();
                Until<MarketState, MarketStateBehaviour>();
                // The storage's market button opens the market; the server is expected to offer 2
                // offers.
                TestApp.RunUntil(() => GameInfo.Instance.Market.Count() == 2);
            }
        }

        [Fact]
        public void UnitsMovedIntoTheGarrisonAreSetInGarrisonWhenItClosesAndMovedOutAgain()
        {
            using (GameServerHost server = TestServer.Start())
            {
                var view = Open<GarrisonDialogState, GarrisonDialogBehaviour>(server, 9, 9, SubtileButtonId.Garrison, out TileInfo tile);
                // Moves the first unit cell of the army side; closing the dialog sends the change.
                MoveAll(view, view.GetFirstUnitInArmy());
                view.OnClose();

                // (the dialog closes after the answer once the map's unit views have their camera: until then they fail on the
                // group's change and stop the command)
                TestApp.RunUntil(() => GameInfo.Instance.UnitManager.Groups.Select(tile.Position).Any(g => g.IsInGarrison));

                // the tile's menu again: out of the garrison
                Until<GameMapState, GameUiBehaviour>();
                TileMenuTests.Tap((GameMapState)_states.ActiveState, SubtileButtonId.Garrison);
                view = Until<GarrisonDialogState, GarrisonDialogBehaviour>();
                // The first cell of the garrison side now holds the units moved in above.
                MoveAll(view, Field<Transform>(view, "_garrisonContentRoot").GetChild(0).GetComponent<GarrisonContentBehaviour>());
                view.OnClose();
                TestApp.RunUntil(() => GameInfo.Instance.UnitManager.Groups.Select(tile.Position).All(g => !g.IsInGarrison));
            }
        }

        // A cell's units tapped, all of them (the slider at its maximum) confirmed to the other side.
        private static void MoveAll(GarrisonDialogBehaviour view, GarrisonContentBehaviour cell)
        {
            // The cell's button and its handler are both passed to the tap helper.
            TileMenuTests.Tap(Field<Button>(cell, "_button"), cell.OnClicked);
            // The slider panel appears only after the cell tap; confirming before it appears would
            // do nothing useful.
            TestApp.RunUntil(() => Field<GameObject>(view, "_sliderContentGo").activeInHierarchy);
            Field<SlideFrameControlBehaviour>(view, "_sliderBh").OnConfirmClicked();
        }

        // The task of each building dialog, started and cancelled there, one dialog after the other.
        [Fact]
        public void TasksStartedInTheBarracksBlacksmithPalaceAndAltarAreCancelledFromTheirDialogs()
        {
            using (GameServerHost server = TestServer.Start())
            {
                var barracks = Open<CreateUnitState, CreateUnitBehaviour>(server, 9, 10, SubtileButtonId.TrainUnit, out TileInfo tile);
                barracks.OnCreateUnitButtonClicked(UnitTypeId.Archer);
                TestApp.RunUntil(() => tile.Building.Task is UnitSpawn task && task.IsInitialized);
                // Each dialog's cancel must leave its building with no task. Each dialog is then
                // closed, and the map awaited, before the next null-server Open reuses that map.
                barracks.OnCancelTaskButtonClicked((UnitSpawn)tile.Building.Task);
                TestApp.RunUntil(() => !tile.Building.IsTaskAssigned);
                barracks.OnClose();
                Until<GameMapState, GameUiBehaviour>();

                var blacksmith = Open<BlacksmithDialogState, BlacksmithDialogBehaviour>(null, 8, 9, SubtileButtonId.Blacksmith, out tile);
                blacksmith.OnUpgradeClicked(UnitTypeId.Archer);
                Tap(Until<UnitInfoDialogNewState, UnitInfoDialogNewStateBehaviour>(), "_upgradeButton");
                TestApp.RunUntil(() => tile.Building.Task is UnitUpgrade task && task.IsInitialized && _states.ActiveState is BlacksmithDialogState);
                blacksmith.OnCancelClicked();
                TestApp.RunUntil(() => !tile.Building.IsTaskAssigned);
                blacksmith.OnClose();
                Until<GameMapState, GameUiBehaviour>();

                var palace = Open<RealmUpgradesState, RealmUpgradesBehaviour>(null, 10, 10, SubtileButtonId.PalaceRealmUpgrade, out tile);
                palace.OnUpgradeClicked(RealmUpgradeId.Walls);
                Until<RealmInfoDialogState, RealmInfoDialogBehaviour>().OnUpgradeButtonClicked();
                TestApp.RunUntil(() => tile.Building.Task is RealmUpgrade task && task.IsInitialized && _states.ActiveState is RealmUpgradesState);
                palace.OnCancelClicked();
                TestApp.RunUntil(() => !tile.Building.IsTaskAssigned);
                palace.OnClose();
                Until<GameMapState, GameUiBehaviour>();

                Open<AltarDialog, AltarDialogBehaviour>(null, 8, 10, SubtileButtonId.TrainHero, out tile);
                var altar = (AltarDialog)_states.ActiveState;
                TestApp.RunUntil(() => altar.SubstateManager.ActiveState is HeroStoreSubstate && altar.SubstateManager.ActiveState.IsActive);
                var store = altar.ContentManager.GetComponent<HeroStoreSubstateBehaviour>();
                // The altar's store page hires and cancels directly, without the info page used by
                // HireAtTheAltar.
                Tap(store, "_hireButton");
                TestApp.RunUntil(() => tile.Building.Task is HeroSpawn task && task.IsInitialized);
                Tap(store, "_cancelButton");
                TestApp.RunUntil(() => !tile.Building.IsTaskAssigned);
            }
        }

        // Units still queued in the barracks when it closes go out as it closes.
        [Fact]
        public void UnitsQueuedInTheBarracksAreSentWhenItCloses()
        {
            using (GameServerHost server = TestServer.Start())
            {
                var view = Open<CreateUnitState, CreateUnitBehaviour>(server, 9, 10, SubtileButtonId.TrainUnit, out TileInfo tile);
                view.OnCreateUnitButtonClicked(UnitTypeId.Warrior);
                // The warrior goes into training and the archer is queued behind it.
                view.OnCreateUnitButtonClicked(UnitTypeId.Archer);
                view.OnClose();

                // After the close, the archer's UnitSpawn must be the building's only queued task,
                // initialized, and the map must be active again.
                TestApp.RunUntil(() => tile.Building.QueuedTasks.Length == 1 && tile.Building.QueuedTasks[0] is UnitSpawn queued
                    && queued.UnitType == UnitTypeId.Archer && queued.IsInitialized && _states.ActiveState is GameMapState);
            }
        }
    }
}
