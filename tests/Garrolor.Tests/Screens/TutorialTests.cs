using System;
using System.Linq;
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
    // The tutorial worlds: a new player enters one from the world selection; its map state plays its factory's
    // scenarios one after another, each showing its hints and waiting for the player's step.
    public class TutorialTests
    {
        /// <summary>
        /// These are set by EnterTutorialWorld and read by every helper below, so each test enters
        /// a world first.
        /// </summary>
        private static IAppStateManager _states;
        private static IGameHintService _hints;

        // The stand-in's world with the test's changes, as a world file.
        private static string WorldFile(Action<JObject> edit)
        {
            // The text is parsed and written back by JObject, so the file's layout changes. Edits
            // to it go through the JSON tree, not string replaces.
            return TestServer.WorldFile(text =>
            {
                var world = JObject.Parse(text);
                edit(world);
                return world.ToString();
            });
        }

        // From the start page to the world list, where the row (Release, Normal, then the three tutorial missions;
        // Arena is hidden) is tapped once shown and confirmed; runs until the tutorial map state plays a scenario of the given type.
        private static T EnterTutorialWorld<T>(GameServerHost server, int row, Type scenario) where T : GameMapState
        {
            // The menu's state manager is the one the whole app's states pass through, so later
            // checks read the active state from it.
            var menu = StartTests.StartUntil<MainMenuState>(server);
            _states = menu.StateManager;
            _hints = UnityUtility.ResolveService<IGameHintService>();

            // Waits up to 20 for the start page to be active before its button is pressed.
            TestApp.RunUntil(() => menu.SubstateManager.ActiveState is GarrolorStartSubstate && menu.SubstateManager.ActiveState.IsActive, 20);
            menu.ContentManager.GetComponent<GarrolorStartBehaviour>().WorldButon.onClick.Invoke();
            TestApp.RunUntil(() => menu.SubstateManager.ActiveState is GarrolorWorldSelectionSubstate && menu.SubstateManager.ActiveState.IsActive);
            var selection = menu.ContentManager.GetComponent<GarrolorWorldSelectionBehaviour>();
            // Five rows are expected, inactive ones included. Rows 2 to 4 are the three tutorial
            // missions.
            TestApp.RunUntil(() => selection.GetComponentsInChildren<WorldListContentElementBehaviour>(true).Length == 5);
            var element = selection.GetElementAt(row);
            TileMenuTests.Tap(element.ClickArea, element.OnClicked); // the row's button, as its scene wires it
            // The popup type singles out the confirmation from any other message box.
            TestApp.RunUntil(() => _states.ActiveState is MessageBoxState box && box.IsActive && box.Controller.PopupType == PopupTypeId.Confirmation);
            var confirmation = ((MessageBoxState)_states.ActiveState).ContentManager.GetComponent<MessageBoxBehaviour>();
            // The right OK button, with OnOk as its wiring.
            TileMenuTests.Tap(ArmyDialogTests.Field<Button>(confirmation, "_okRightButton"), confirmation.OnOk);

            // The null check comes first because no scenario root exists until the tutorial
            // begins. The type must match exactly, so a subclass of the scenario would not count.
            TestApp.RunUntil(() => _states.ActiveState is T && Scenario() != null && Scenario().GetType() == scenario, 20);
            return (T)_states.ActiveState;
        }

        private static ITutorialScenario Scenario()
        {
            // Null while the hint service has no scenario root.
            return _hints.ScenarioRoot != null ? _hints.ScenarioRoot.GetComponent<TutorialScenarioBase>() : null;
        }

        // The hint scene's object of a field.
        private static GameObject Part(object hint, string field)
        {
            // Read by reflection: a renamed field fails here.
            return ArmyDialogTests.Field<Component>(hint, field).gameObject;
        }

        // The tap waiter's full-screen button (the hint components share the scene's object: the character's "_root" is no button).
        private static Button TapArea
        {
            // Inactive children are searched too, since the area is hidden between hints. First
            // throws if no button is named "_root".
            get { return ((Component)_hints.TapWaiter).GetComponentsInChildren<Button>(true).First(b => b.name == "_root"); }
        }

        /// <summary>
        /// Only the object's own active flag is read, not that of its parents.
        /// </summary>
        private static bool TapWaiterShown { get { return TapArea.gameObject.activeSelf; } }

        private static string CharacterText { get { return Part(_hints.CharacterHint, "_text").GetComponent<Text>().text; } }

        // A tap past the hint.
        private static void TapPastHint()
        {
            // A tap while no hint waits for one would prove nothing, so the waiter must be shown.
            Assert.True(TapWaiterShown);
            TapArea.onClick.Invoke();
            // A tenth of a second lets the next hint replace the text before the test reads it.
            UnityPlayer.Run(0.1);
        }

        // The map's controller and group views (the tutorial states hold the same manager as their GroupViewManager).
        private static GameMapController Controller { get { return (GameMapController)((GameMapState)_states.ActiveState).SubstateManager.ActiveState; } }

        private static void TapTile(TileId tile)
        {
            Views.MapViewTests.TapTile(Controller, tile);
        }

        // A tap through the mask's hole over the tile menu's button the hint points at (the scenario shows it five
        // frames after the tap waiter).
        private static void TapHole()
        {
            // Shown first, then hidden. Waiting only for the hidden state could pass before the
            // waiter had ever appeared, and tap a hole not yet placed.
            TestApp.RunUntil(() => TapWaiterShown);
            TestApp.RunUntil(() => !TapWaiterShown);
            TileMenuTests.Tap(Hole);
        }

        // The mask's hole over the control the hint points at.
        private static Button Hole
        {
            get { return Part(_hints.Mask, "_clickableObject").GetComponent<Button>(); }
        }


        [Theory]
        [InlineData(2, typeof(GameMapStateWithTutorialMelsia), typeof(AttackWithBanditsOnWatchtowerTutorialScenario))]
        [InlineData(3, typeof(GameMapStateWithTutorialAnabia), typeof(UpgradePalaceTutorialScenario))]
        [InlineData(4, typeof(GameMapStateWithTutorialTribus), typeof(CreatePalaceTutorialScenario))]
        public void EachTutorialWorldIsEnteredFromTheWorldListAndItsFirstScenarioShowsItsHint(int row, Type mapState, Type firstScenario)
        {
            // the worlds as the first scenarios find them: bandits two tiles off the capital next to a building of
            // the player's (Melsia), a palace of level 5 (Anabia), a realm yet to be created (Tribus)
            string world = WorldFile(w =>
            {
                ((JArray)w["groups"]).Add(JObject.Parse("{'id': 9, 'userId': -1, 'position': {'x': 10, 'y': 12}, 'status': 'Idle', 'level': 1, 'units': {'Warrior': 5}}"));
                // Only Anabia, row 3, needs the palace at level 5. The others keep level 1.
                w["buildings"][0]["level"] = row == 3 ? 5 : 1;
            });
            // Tribus, row 4, gets the unchanged world. Its first scenario only needs a realm yet
            // to be created.
            using (GameServerHost server = TestServer.Start(row == 2 || row == 3 ? world : null))
            {
                server.NewPlayer = true;
                // Only Tribus enters as a new user, the state that gives it the palace creation.
                server.WorldEntryState = row == 4 ? UserStateId.New : UserStateId.Regular;
                var map = EnterTutorialWorld<GameMapState>(server, row, firstScenario);

                Assert.IsType(mapState, map);
                Assert.True(TapWaiterShown);
                // In Melsia the bandits' attack is the first step, so the check is the battle
                // instead of a tap past the hint.
                if (row == 2)
                {
                    // the bandits attack the tower: the stand-in's battle of their group
                    TestApp.RunUntil(() => GameInfo.Instance.TaskManager.Battles.Any(b => b.Group.UserId == -1));
                    return;
                }
                // The tap moves the scenario to its next line while the scenario itself stays the
                // first one.
                string first = CharacterText;
                TapPastHint();
                Assert.NotEqual(first, CharacterText);
                Assert.Same(firstScenario, Scenario().GetType());
            }
        }

        [Fact]
        public void MelsiasBackupDefeatsTheNeutralCampThroughTheBattleFrameThenTheLastWhoseNameAndTapFinishTheWorldForTheWorldList()
        {
            // every group of the player in the garrison: the factory's backup scenario; a neutral camp three tiles off the capital; a world with its reward
            string world = WorldFile(w =>
            {
                // With every group in garrison, the world starts with the backup scenario.
                foreach (var group in w["groups"])
                {
                    group["status"] = "InGarrison";
                }
                w["world"]["rewards"] = JArray.Parse("[{'name': 'mission', 'maxPlace': 1, 'rewards': {'resources': {'Hexanite': 10}, 'xp': 5}}]");
                // NotInWorld with progress 1 stands for a player who has finished the first
                // tutorial.
                w["users"][0]["state"] = "NotInWorld";
                w["users"][0]["tutorialProgress"] = 1;
                ((JArray)w["tiles"]).Add(JObject.Parse("{'position': {'x': 10, 'y': 13}, 'userId': -1}"));
                ((JArray)w["buildings"]).Add(JObject.Parse("{'id': 10, 'position': {'x': 10, 'y': 13}, 'type': 'NeutralCamp', 'level': 1}"));
            });
            using (GameServerHost server = TestServer.Start(world))
            {
                // the backup's group comes from the stand-in; the factory then sends it to the neutral camp
                EnterTutorialWorld<GameMapStateWithTutorialMelsia>(server, 2, typeof(GoAndDefeatNeutralCampTutorialScenario));
                // All of the player's groups started in garrison. So the only one outside with
                // Warriors is the backup the server sent.
                UnitGroup backup = GameInfo.Instance.UnitManager.Groups.First(g => g.UserId == 1 && !g.IsInGarrison && g.ContainsUnit(UnitTypeId.Warrior));
                ITileBuilding camp = GameInfo.Instance.Map.Buildings.GetBuilding(new TileId(10, 13));
                TapPastHint();
                TapPastHint();
                // The text is compared as its key, so the wait fails if the key is renamed.
                TestApp.RunUntil(() => CharacterText == "tutorial.scenario.first.king_say_take_army_and_go_defeat_bandits", 10);
                TapPastHint();

                // the group, then the camp the arrow moves to (its route's preview, then the route)
                TestApp.RunUntil(() => _hints.Arrow.IsVisible);
                // The first tap selects the group. The arrow then hides and comes back over the
                // camp.
                TapTile(backup.Position);
                TestApp.RunUntil(() => !_hints.Arrow.IsVisible);
                TestApp.RunUntil(() => _hints.Arrow.IsVisible);
                // The first tap on the camp shows the route's preview, and the second sends the
                // group.
                TapTile(camp.Position);
                TapTile(camp.Position);
                UnitRoute route = null;
                // The assignment inside the lambda keeps the route. An Id above 0 means the server
                // has accepted it.
                TestApp.RunUntil(() => Scenario() is BattleWithNeutralCampTutorialScenario && (route = backup.Task as UnitRoute) != null && route.Id > 0, 10);

                // the group's arrival, then the end of the paused battle the scenario begins with the camp (the camp gone), as the server pushes them
                Views.MapViewTests.PushTaskRemoved(server, "RoutesAddedOrUpdated", route, backup, "Finished");
                TestApp.RunUntil(() => backup.Task is UnitBattle battle && battle.Id > 0, 10);
                Views.MapViewTests.PushBattleEnd(server, (UnitBattle)backup.Task, "AttackerWon", null, "Complete", camp);

                // the battle frame's button (the scene wires it to the frame's click) through the mask's hole: the battle's view, then the last scenario
                TestApp.RunUntil(() => _hints.Arrow.IsVisible, 10);
                // The frames list is read by reflection, and the listener is added by hand because
                // the scene's wiring is absent in the test.
                var battleFrame = ArmyDialogTests.Field<System.Collections.Generic.List<IUnityUiFrame>>(((GameMapState)_states.ActiveState).DependencyContainer.Resolve<IGameUi>(), "_frames").OfType<GameAutoBattleFrame>().First();
                battleFrame.GetComponentInChildren<Button>().onClick.AddListener(battleFrame.OnAutoBattleButtonClicked);
                TileMenuTests.Tap(Hole);
                TestApp.RunUntil(() => _states.ActiveState is GameAutoBattleStateWithTutorial, 10);
                TestApp.RunUntil(() => Scenario() is EnterYourNameAndFinishTutorialScenario, 10);
                Assert.Equal("tutorial.scenario.first.king_say_what_is_name", CharacterText);

                // the name, in the tutorial's own profile dialog
                TapPastHint();
                TestApp.RunUntil(() => _states.ActiveState is UserProfileStateWithTutorial && _states.ActiveState.IsActive);
                var profile = ((UserProfileStateWithTutorial)_states.ActiveState).ContentManager.GetComponent<UserProfileBehaviour>();
                // The text is set and onEndEdit is fired as a finished edit would, before the save
                // reads it.
                profile.UserNameField.text = "Arnulf";
                profile.UserNameField.onEndEdit.Invoke("Arnulf");
                profile.OnSaveClicked();
                TestApp.RunUntil(() => _states.ActiveState is GameMapStateWithTutorialMelsia && TapWaiterShown);

                TapPastHint();
                TestApp.RunUntil(() => _states.ActiveState is WorldFinishDialogState && _states.ActiveState.IsActive);
                ((WorldFinishDialogState)_states.ActiveState).ContentManager.GetComponent<WorldFinishDialogBehaviour>().OnContinueClicked();
                TestApp.RunUntil(() => _states.ActiveState is MainMenuState menu && menu.SubstateManager.ActiveState is GarrolorWorldSelectionSubstate, 20);
                // Finishing the world raises the progress from 1 to 2.
                Assert.Equal(2, GameInfo.GlobalPlayer.TutorialProgress);
                Assert.Equal("Arnulf", GameInfo.GlobalPlayer.Name);
            }
        }

        [Fact]
        public void MelsiasBattleOnTheCapitalClosesItsAutoBattleAfterItsResultAndTheLevelUpsContinueGivesTheNextScenario()
        {
            // bandits next to the capital, wizards in its garrison: AttackWithBanditsOnCapital
            string world = WorldFile(w =>
            {
                ((JArray)w["groups"]).Add(JObject.Parse("{'id': 9, 'userId': -1, 'position': {'x': 10, 'y': 11}, 'status': 'Idle', 'level': 1, 'units': {'Warrior': 5}}"));
                ((JArray)w["groups"]).Add(JObject.Parse("{'id': 8, 'userId': 1, 'position': {'x': 10, 'y': 10}, 'status': 'InGarrison', 'level': 1, 'units': {'Wizard': 5}}"));
            });
            using (GameServerHost server = TestServer.Start(world))
            {
                server.NewPlayer = true;
                EnterTutorialWorld<GameMapStateWithTutorialMelsia>(server, 2, typeof(AttackWithBanditsOnCapitalTutorialScenario));
                TestApp.RunUntil(() => _states.ActiveState is GameAutoBattleStateWithTutorial && _states.ActiveState.IsActive, 10);

                // the battle's end (the bandits gone) and the player's new level, as the server pushes them: the result, then the view closes
                server.ChangePlayer(p => p.Level = new LevelInfo { Level = 4, Xp = 10, LevelXp = 400 });
                UnitBattle battle = GameInfo.Instance.TaskManager.Battles.First(b => b.Group.UserId == -1);
                Views.MapViewTests.PushBattleEnd(server, battle, "DefenderWon", battle.Group);
                TestApp.RunUntil(() => _states.ActiveState is UserLevelUpDialogWithTutorial && _states.ActiveState.IsActive, 10);
                var levelUp = ((UserLevelUpDialogWithTutorial)_states.ActiveState).ContentManager.GetComponent<UserLevelUpBehaviour>();
                TileMenuTests.Tap(ArmyDialogTests.Field<Button>(levelUp, "_continueButton"));
                // The scenario has moved on to whichever follows the attack on the capital.
                TestApp.RunUntil(() => Scenario() != null && !(Scenario() is AttackWithBanditsOnCapitalTutorialScenario), 10);
            }
        }

        [Fact]
        public void TribusFoundsTheRealmBuildsCapturesLandTradesForBreadInTheMarketAndCollectsAllResourcesToTheWorldsFinish()
        {
            // the player chooses the realm's location: the hero goes to the hinted tile, the frame's found-realm button through the mask's hole;
            // a new player's world: none of the player's land and buildings yet, no Bread (the factory's MarketTrade buys it)
            string world = WorldFile(w =>
            {
                // With no Bread, the market trade later shows as a rise above 0.
                w["statistics"]["resources"]["Bread"] = 0;
                // ToList takes a copy, because removing tokens while enumerating them would break
                // the enumeration. Tiles without a userId give null and are kept.
                foreach (var tile in w["tiles"].Where(t => (int?)t["userId"] == 1).ToList())
                {
                    w["buildings"].Where(b => JToken.DeepEquals(b["position"], tile["position"])).ToList().ForEach(b => b.Remove());
                    tile.Remove();
                }
            });
            using (GameServerHost server = TestServer.Start(world))
            {
                server.NewPlayer = true;
                server.WorldEntryState = UserStateId.New;
                EnterTutorialWorld<GameMapStateWithTutorialTribus>(server, 4, typeof(CreatePalaceTutorialScenario));
                // The target comes from the scenario itself, so the test follows whatever tile it
                // hints.
                var target = ((CreatePalaceTutorialScenario)Scenario()).TargetMapPosition;
                UnitGroup hero = GameInfo.Instance.UnitManager.Groups.First(g => g.Id == 1);
                TapPastHint();
                TapPastHint();
                TestApp.RunUntil(() => CharacterText == "tutorial.scenario.second.molly_say_build_kingdom");
                TapPastHint();

                TestApp.RunUntil(() => _hints.Arrow.IsVisible);
                TapTile(target);
                // The hero has arrived when it stands on the target with no task left.
                TestApp.RunUntil(() => hero.Position == target && !hero.IsTaskAssigned, 10);
                TapHole();
                TestApp.RunUntil(() => GameInfo.Instance.Map.GetValue(target).Building?.Type == TileBuildingId.Palace && TapWaiterShown, 10);
                Assert.Equal(target, GameInfo.Instance.Player.Realm.CapitalPosition);

                TapPastHint();
                // the realm's land: the palace's tile and its six neighbours
                TestApp.RunUntil(() => Scenario() is CreateFarmTutorialScenario && TapWaiterShown);
                // Sides 0 to 5 are the palace tile's six neighbours, all of them now the player's,
                // user 1.
                Assert.All(Enumerable.Range(0, 6), side => Assert.Equal(1, GameInfo.Instance.Map.GetValue(target.GetNeighborId(side)).UserId));

                // the farm and the storage on the palace's neighbours: the tile, its menu's button, the building's row and the confirm
                TapPastHint();
                // The farm goes west of the palace and the storage east of it.
                BuildThroughTheHints(server, new TileId(target.X - 1, target.Y));
                TestApp.RunUntil(() => Scenario() is CreateStorageTutorialScenario && TapWaiterShown, 10);
                TapPastHint();
                BuildThroughTheHints(server, new TileId(target.X + 1, target.Y));

                // the hero on the palace tapped: MoveHeroToTile, whose tile two up takes the route (another tile is no step of it)
                TestApp.RunUntil(() => Scenario() is SelectHeroTutorialScenario && TapWaiterShown, 10);
                TapPastHint();
                TapPastHint();
                TestApp.RunUntil(() => _hints.Arrow.IsVisible);
                TapTile(target);
                TestApp.RunUntil(() => Scenario() is MoveHeroToTileTutorialScenario && _hints.Arrow.IsVisible);
                var land = new TileId(target.X, target.Y - 2);
                // A tap on a tile that is no step of the scenario, (X + 1, Y - 2), must leave the
                // route unset.
                TapTile(new TileId(target.X + 1, target.Y - 2));
                TapTile(land);
                // The first tap on the land only previews the route, and the second sends the
                // hero.
                Assert.True(((GameMapStateWithTutorialTribus)_states.ActiveState).GroupViewManager.RouteView.IsPreview);
                TapTile(land);
                TestApp.RunUntil(() => GameInfo.Instance.TaskManager.Routes.Any(r => r.Id > 0 && r.Group == hero && r.EndTile == land), 10);

                // the hero's arrival (its route's end, the hero on the land), as the server pushes it after the route's time: the
                // scenario ends once the hero's view has walked into its place there (BeginAction) and stands
                UnitRoute route = (UnitRoute)hero.Task;
                // The route's time runs out in real play first, up to 60, before the server's end
                // is pushed.
                TestApp.RunUntil(() => route.TimeLeft <= 0, 60);
                // The same call ends the route here and the capture below.
                server.EndGroupTask(hero.Id);
                TestApp.RunUntil(() => Scenario() is CaptureTileTutorialScenario, 20);

                // the frame's capture button through the mask's hole, then the capture's end (the land the player's), as the server pushes it
                TestApp.RunUntil(() => _hints.Arrow.IsVisible);
                TileMenuTests.Tap(Hole);
                TestApp.RunUntil(() => GameInfo.Instance.TaskManager.Captures.Any(c => c.Id > 0 && c.Group == hero), 10);
                server.EndGroupTask(hero.Id);
                TestApp.RunUntil(() => Scenario() is CreateMineTutorialScenario && TapWaiterShown, 20);

                // the mine on the captured land, the market between it and the palace
                TapPastHint();
                BuildThroughTheHints(server, land);
                TestApp.RunUntil(() => Scenario() is CreateMarketTutorialScenario && TapWaiterShown, 10);
                TapPastHint();
                TapPastHint();
                BuildThroughTheHints(server, new TileId(target.X, target.Y - 1));

                // MarketTrade: the market's tile, its menu's market through the hole; in the market Bread through the hole, the
                // slider the mask then leaves to a drag to its max, the trade and the back button through the hole
                TestApp.RunUntil(() => Scenario() is MarketTradeTutorialScenario && _hints.Arrow.IsVisible, 10);
                TapTile(new TileId(target.X, target.Y - 1));
                TapHole();
                TestApp.RunUntil(() => _states.ActiveState is MarketStateWithTutorial && _states.ActiveState.IsActive, 10);
                var market = ((MarketStateWithTutorial)_states.ActiveState).ContentManager.GetComponent<MarketStateBehaviour>();
                MarketDialogExchangeBehaviour exchange = market.GetMarketDialogExchangeBehaviour();
                MarketDialogResourceClickableBehaviour bread = exchange.GetResourceButtonPrefab(ResourceTypeId.Bread);
                Slider slider = exchange.GetTradeValueSlider();
                bread.ResourceButton.onClick.AddListener(bread.OnClicked); // the scene's wiring
                slider.onValueChanged.AddListener(value => exchange.UpdateSliderView());
                exchange.GetTradeButton().onClick.AddListener(exchange.OnTradeClicked);
                market.BackButton.onClick.AddListener(market.OnClose);
                TileMenuTests.Tap(Hole);
                // The slider's max is above 0 only once Bread is chosen and the trade amount is
                // known.
                TestApp.RunUntil(() => _hints.Arrow.IsSliderAnimationActive && slider.interactable && slider.maxValue > 0);
                // Setting the value fires onValueChanged, which the listener above turns into the
                // view's update.
                slider.value = slider.maxValue;
                TileMenuTests.Tap(Hole);
                TestApp.RunUntil(() => GameInfo.Instance.RealmStats.Resources[ResourceTypeId.Bread] > 0, 10);
                TileMenuTests.Tap(Hole);

                // CollectAllResources: the HUD's collect-all through the hole, then the King's last words finish the world
                TestApp.RunUntil(() => Scenario() is CollectAllResourcesTutorialScenario && TapWaiterShown, 10);
                TapPastHint();
                TileMenuTests.Tap(Hole);
                TestApp.RunUntil(() => CharacterText == "tutorial.scenario.second.king_say_keep_your_reward", 10);
                // a new player (no tutorial finished before) goes from the finish to the main menu, where the login reads the progress
                TapPastHint();
                // A player who had not finished a tutorial before ends with progress 1, read at
                // login.
                TestApp.RunUntil(() => _states.ActiveState is MainMenuState && GameInfo.GlobalPlayer.TutorialProgress == 1, 20);
            }
        }

        // The building the scenario asks for: its tile tapped, then through the mask's hole the tile menu's button, the
        // building's row and the confirm; its construction's end pushed as the server would.
        private static void BuildThroughTheHints(GameServerHost server, TileId position)
        {
            // The arrow must be shown with the tap waiter already gone, or the tile tap would fall
            // under the hint.
            TestApp.RunUntil(() => _hints.Arrow.IsVisible && !TapWaiterShown);
            TapTile(position);
            TapHole();
            TestApp.RunUntil(() => _states.ActiveState is CreateBuildingDialogStateWithTutorial && _states.ActiveState.IsActive);
            var dialog = ((CreateBuildingDialogStateWithTutorial)_states.ActiveState).ContentManager.GetComponent<CreateBuildingDialogBehaviour>();
            // The row comes from the scenario's own target building, so the same helper serves the
            // farm, storage, mine and market.
            Button row = dialog.GetClickAreaForBuilding(((ICreateBuildingTutorialScenario)Scenario()).TargetBuilding);
            row.onClick.AddListener(row.GetComponentInParent<CreateBuildingContentElementBehaviour>().OnButtonClicked); // as the scene wires it
            TileMenuTests.Tap(Hole);
            TestApp.RunUntil(() => _states.ActiveState is BuildingInfoDialogWithTutorial && _states.ActiveState.IsActive);
            TileMenuTests.Tap(Hole);
            TileInfo tile = GameInfo.Instance.Map.GetValue(position);
            // An Id above 0 means the server has taken the construction.
            TestApp.RunUntil(() => tile.HasBuilding && tile.Building.Task is TileBuildingConstruction && tile.Building.Task.Id > 0, 10);

            // The task is pushed as removed and complete, and the building at the task's level.
            // Both carry versions one past the client's.
            var task = (TileBuildingConstruction)tile.Building.Task;
            var json = new System.Text.StringBuilder("{");
            Garrolor.Game.Serialization.JsonHelpers.Serialize(json, "tasks", false, new[] { new TileBuildingConstructionData { Id = task.Id, Version = task.Version + 1,
                Removed = true, Position = position, Status = TaskStatusId.Complete, BuildingId = tile.Building.Id, Level = task.Level, Type = task.BuildingType } });
            Garrolor.Game.Serialization.JsonHelpers.Serialize(json, "buildings", true, new[] { new TileBuildingInfoData { Id = tile.Building.Id,
                Version = tile.Building.Version + 1, TileId = tile.Id, Type = task.BuildingType, Level = task.Level } });
            server.Push("TileBuildingsAddedOrUpdated", json.Append("}").ToString());
        }

        // The building the scenario asks to upgrade: its tile tapped (a group standing on it takes the first of the taps),
        // then through the mask's hole the tile menu's upgrade and the dialog's confirm; back on the map with its upgrade under way.
        private static void UpgradeThroughTheHints(ITileBuilding building, int taps)
        {
            TestApp.RunUntil(() => _hints.Arrow.IsVisible);
            // Each tap goes to the tile again. Where a group stands on it, the first tap selects
            // the group.
            for (int tap = 0; tap < taps; tap++)
            {
                TapTile(building.Position);
            }
            TapHole();
            TestApp.RunUntil(() => _states.ActiveState is BuildingInfoDialogWithTutorial && _states.ActiveState.IsActive);
            TileMenuTests.Tap(Hole);
            // Back on the map with the building's construction task set.
            TestApp.RunUntil(() => _states.ActiveState is GameMapStateWithTutorialAnabia && building.Task is TileBuildingConstruction);
        }

        [Fact]
        public void AnabiaIsPlayedFromItsStartThroughItsBoostedUpgradesAndTheEnemysAttackToItsKingdomsFallAndTheWorldFinish()
        {
            // a palace of level 5, walls of level 1, a farm of level 6 on its first resource, the player's watchtower of level 5
            // by the enemy's watchtower, a player who has finished the first tutorial: UpgradePalace, SwitchFarmResource,
            // CreateBackup, WeAreNotAlone, UpgradeWatchtower, UpgradeWalls, AttackWithEnemyOnTile, DefeatEnemyKingdom
            string world = WorldFile(w =>
            {
                w["buildings"][0]["level"] = 5;
                w["buildings"][1]["level"] = 6;
                ((JArray)w["buildings"]).Add(JObject.Parse("{'id': 10, 'position': {'x': 12, 'y': 12}, 'type': 'Watchtower', 'level': 5}"));
                ((JArray)w["buildings"]).Add(JObject.Parse("{'id': 11, 'position': {'x': 15, 'y': 15}, 'type': 'Watchtower', 'level': 1}"));
                // The group standing on the watchtower's tile is taken off it, as the enemy's
                // route leads there.
                w["groups"][1].Remove(); // the player's group off the watchtower's tile, where the enemy's route leads
                w["users"][0]["state"] = "NotInWorld";
                w["users"][0]["tutorialProgress"] = 1;
                w["users"][0]["realmInfo"]["upgrades"] = JObject.Parse("{'Walls': 1}");
            });
            using (GameServerHost server = TestServer.Start(world))
            {
                var map = EnterTutorialWorld<GameMapStateWithTutorialAnabia>(server, 3, typeof(UpgradePalaceTutorialScenario));
                TileInfo palace = GameInfo.Instance.Map.CapitalTile;
                TapPastHint();
                TapPastHint();

                // the palace's upgrade (its tile's first tap selects the hero's group standing on it)
                UpgradeThroughTheHints(palace.Building, 2);
                TestApp.RunUntil(() => TapWaiterShown);

                // the boost the next hint asks for (the menu's boost button through the hole) ends the upgrade: the factory's next scenario
                TapPastHint();
                TestApp.RunUntil(() => !TapWaiterShown && _hints.Arrow.IsVisible);
                TileMenuTests.Tap(Hole);
                // Checked at once, without waiting: the boost's tap alone must hide the arrow.
                Assert.False(_hints.Arrow.IsVisible); // the tap on the boost ends its hint at once
                TestApp.RunUntil(() => Scenario() is SwitchFarmResourceTutorialScenario, 10);
                // The boost ended the upgrade, taking the palace from 5 to 6.
                Assert.Equal(6, (int)palace.Building.Level);

                // the farm's tile, its menu's income through the hole, the dialog's other resource through the hole
                ITileBuilding farm = GameInfo.Instance.Map.GetValue(new TileId(11, 10)).Building;
                TapPastHint();
                TestApp.RunUntil(() => _hints.Arrow.IsVisible);
                TapTile(farm.Position);
                TapHole();
                TestApp.RunUntil(() => _states.ActiveState is ChooseResourceStateWithTutorial && _states.ActiveState.IsActive);
                var resource = ArmyDialogTests.Field<ChooseResourceContentBehaviour[]>(((ChooseResourceStateWithTutorial)_states.ActiveState).ContentManager.GetComponent<ChooseResourceDialogBehaviour>(), "_resourcesToChoose")[1];
                resource.ChooseButton.onClick.AddListener(resource.OnChooseButtonClicked); // the scene's wiring
                TileMenuTests.Tap(Hole);

                // the enemy's backup next to its watchtower, sent towards the player's land and shown on the map where
                // the camera follows it
                TestApp.RunUntil(() => Scenario() is WeAreNotAloneTutorialScenario && TapWaiterShown, 10);
                Assert.Equal(1, farm.IncomeSchemaIndex);
                // The enemy's group off its capital at (16, 15). Single throws if there is not
                // exactly one.
                UnitGroup enemy = GameInfo.Instance.UnitManager.Groups.Single(g => g.UserId == 2 && g.Position != new TileId(16, 15));
                TapPastHint();
                TestApp.RunUntil(() => Scenario() is UpgradeWatchtowerTutorialScenario && TapWaiterShown, 20);
                Assert.Contains(GameInfo.Instance.TaskManager.Routes, r => r.Id > 0 && r.Group == enemy);
                Assert.NotNull(map.GroupViewManager.GetView(enemy.Id));

                // the watchtower's tile, its menu's upgrade and the dialog's confirm through the hole, then the boost the
                // arrow points at through the hole: its new level ends the scenario
                ITileBuilding tower = GameInfo.Instance.Map.GetValue(new TileId(12, 12)).Building;
                TapPastHint();
                UpgradeThroughTheHints(tower, 1);
                TestApp.RunUntil(() => _hints.Arrow.IsVisible);
                TileMenuTests.Tap(Hole);
                TestApp.RunUntil(() => Scenario() is UpgradeWallsTutorialScenario && TapWaiterShown, 10);
                // The tower went from 5 to 6.
                Assert.Equal(6, (int)tower.Level);

                // the palace's tile (the hero's group first), its menu's realm upgrades, the walls' row and the detail's confirm
                // through the hole, then the boost through the hole: the walls' new level gives the enemy's attack
                TapPastHint();
                TestApp.RunUntil(() => _hints.Arrow.IsVisible);
                TapTile(palace.Position);
                // The first tap selects the hero's group again, and the second selects the palace.
                TapTile(palace.Position);
                TapHole();
                TestApp.RunUntil(() => _states.ActiveState is RealmUpgradesStateWithTutorial && _states.ActiveState.IsActive);
                var walls = ((RealmUpgradesStateWithTutorial)_states.ActiveState).ContentManager.GetComponent<RealmUpgradesBehaviour>().GetClickAreaForUpgrade(RealmUpgradeId.Walls);
                walls.onClick.AddListener(walls.GetComponentInParent<RealmUpgradeContentElementBehaviour>().OnClicked); // the scene's wiring
                TileMenuTests.Tap(Hole);
                TestApp.RunUntil(() => _states.ActiveState is RealmInfoDialogStateWithTutorial && _states.ActiveState.IsActive);
                var detail = ((RealmInfoDialogStateWithTutorial)_states.ActiveState).ContentManager.GetComponent<RealmInfoDialogBehaviour>();
                detail.ConfirmButton.onClick.AddListener(detail.OnUpgradeButtonClicked);
                TileMenuTests.Tap(Hole);
                TestApp.RunUntil(() => _states.ActiveState is GameMapStateWithTutorialAnabia && palace.Building.Task is RealmUpgrade && _hints.Arrow.IsVisible, 10);
                TileMenuTests.Tap(Hole);
                TestApp.RunUntil(() => Scenario() is AttackWithEnemyOnTileTutorialScenario, 10);
                // The walls went from 1 to 2.
                Assert.Equal(2, GameInfo.Instance.Player.Realm.GetRealmUpgradeLevel(RealmUpgradeId.Walls));

                // the enemy's arrival, then its battle against the realm's tile, its end and its removal, pushed as the
                // server would: the scenario ends with it
                Views.MapViewTests.PushTaskRemoved(server, "RoutesAddedOrUpdated", enemy.Task, enemy, "Finished");
                TestApp.RunUntil(() => enemy.Task is UnitBattle battle && battle.Id > 0, 10);
                UnitBattle attack = (UnitBattle)enemy.Task;
                Views.MapViewTests.PushBattleEnd(server, attack, "DefenderWon", enemy, "Complete");
                Views.MapViewTests.PushTaskRemoved(server, "BattlesAddedOrUpdated", attack, enemy, "Complete");

                // DefeatEnemyKingdom: the King's order; the enemy's palace removed, then its tile nobody's in an event of its own,
                // as the server sends them; the King's last words finish the world: its dialog, then the world list
                TestApp.RunUntil(() => Scenario() is DefeatEnemyKingdomTutorialScenario && TapWaiterShown, 10);
                TapPastHint();
                TileInfo enemyCapital = GameInfo.Instance.Map.GetValue(new TileId(16, 15));
                // The building's removal and the tile's change come as separate events, and the
                // first must be applied before the second.
                server.Push("TileBuildingsRemoved", "{\"buildings\":[" + enemyCapital.Building.Id + "]}");
                TestApp.RunUntil(() => enemyCapital.Building == null);
                var json = new System.Text.StringBuilder("{");
                // The tile is sent without a user, which leaves it nobody's.
                Garrolor.Game.Serialization.JsonHelpers.Serialize(json, "tiles", false, new[] { new TileInfoData { Id = enemyCapital.Id, Version = enemyCapital.Version + 1,
                    Position = enemyCapital.Position, Type = enemyCapital.Type } });
                server.Push("TilesUpdated", json.Append("}").ToString());
                TestApp.RunUntil(() => TapWaiterShown && CharacterText == "tutorial.scenario.third.king_say_goodbye", 10);
                // The character hides after the order and shows again, so the tap waits until it
                // is opened.
                TestApp.RunUntil(() => ((HintCharacter)_hints.CharacterHint).Stat == ContainerStateId.Opened); // shown again right after the order's hiding
                TapPastHint();
                TestApp.RunUntil(() => _states.ActiveState is WorldFinishDialogState && _states.ActiveState.IsActive, 10);
                ((WorldFinishDialogState)_states.ActiveState).ContentManager.GetComponent<WorldFinishDialogBehaviour>().OnContinueClicked();
                TestApp.RunUntil(() => _states.ActiveState is MainMenuState menu && menu.SubstateManager.ActiveState is GarrolorWorldSelectionSubstate, 20);
                Assert.Equal(2, GameInfo.GlobalPlayer.TutorialProgress);
            }
        }
    }
}
