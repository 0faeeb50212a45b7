/*
 * Starts the program against the game server and walks the main menu's pages, calling button
 * handlers and polling until the expected page or app state is active. _menu holds the menu
 * currently shown. StartUntilPage sets it, and tests that reach the menu another way assign it
 * before calling UntilPage, which reads it. Server settings such as NewPlayer, Notifications and
 * ExitWorldError are set before the step that should see them.
 */
using System;
using Garrolor.Game;
using Garrolor.GameServer;
using Garrolor.Tests.Server;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Garrolor.Tests.Screens
{
    // The main menu's pages from the start: start page, world selection, world info, maintenance, pause.
    public class MainMenuTests
    {
        /// <summary>
        /// Must point to the menu now shown; reaching the menu again can create a new instance, so
        /// it is reassigned each time.
        /// </summary>
        internal static MainMenuState _menu;

        // Starts the program and runs it until the main menu shows the page T; returns the page's view.
        internal static TView StartUntilPage<TPage, TView>(GameServerHost server) where TPage : class, IAppState where TView : Component
        {
            _menu = StartTests.StartUntil<MainMenuState>(server);
            return UntilPage<TPage, TView>();
        }

        internal static TView UntilPage<TPage, TView>() where TPage : class, IAppState where TView : Component
        {
            // Waits up to 20, and the page must be both the active substate and active itself.
            TestApp.RunUntil(() => _menu.SubstateManager.ActiveState is TPage && _menu.SubstateManager.ActiveState.IsActive, 20);
            // The view is taken from the menu's content, not from the substate.
            return _menu.ContentManager.GetComponent<TView>();
        }

        // A tap on a button the view wires in its Start: the button in the view's field.
        private static void Tap(Component view, string buttonField)
        {
            // Running 0.1 first lets the view's Start run, so the button has its listener before
            // onClick is invoked.
            UnityPlayer.Run(0.1);
            ArmyDialogTests.Field<Button>(view, buttonField).onClick.Invoke();
        }

        [Fact]
        public void ANewPlayerChoosesAWorldFromTheStartPageAndPlaysIntoItsMap()
        {
            using (GameServerHost server = TestServer.Start())
            {
                // Set before startup so the server reports a new player and the menu opens on the
                // start page.
                server.NewPlayer = true;
                var start = StartUntilPage<GarrolorStartSubstate, GarrolorStartBehaviour>(server);

                start.WorldButon.onClick.Invoke();
                var selection = UntilPage<GarrolorWorldSelectionSubstate, GarrolorWorldSelectionBehaviour>();
                // Waits until all five world rows exist, inactive ones included.
                TestApp.RunUntil(() => selection.GetComponentsInChildren<WorldListContentElementBehaviour>(true).Length == 5);

                var element = selection.GetElementAt(0);
                TileMenuTests.Tap(element.ClickArea, element.OnClicked); // the row's button, as its scene wires it
                var states = _menu.StateManager;
                TestApp.RunUntil(() => states.ActiveState is WorldInfoDialogState && states.ActiveState.IsActive);
                // The play button belongs to the world info dialog, which takes over the app state
                // manager rather than a menu substate.
                Tap(((WorldInfoDialogState)states.ActiveState).ContentManager.GetComponent<WorldInfoSubstateBehaviour>(), "_playButton");

                TestApp.RunUntil(() => states.ActiveState is GameMapState, 20);
                // After choosing a world and playing, the new player is Regular.
                Assert.Equal(UserStateId.Regular, GameInfo.Instance.Player.State);
            }
        }
    
        [Fact]
        public void MaintenanceShowsItsPageAndOfflineNotificationsQueueTheirDialogs()
        {
            using (GameServerHost server = TestServer.Start())
            {
                // With both notifications, maintenance wins and the maintenance page is shown.
                server.Notifications = new[] { UserNotificationId.Inactive, UserNotificationId.Maintenance };
                StartUntilPage<GarrolorMaintenanceSubstate, GarrolorMaintenanceBehaviour>(server);

                server.Notifications = new[] { UserNotificationId.Inactive };
                // A second program start, now with only Inactive, opens the disconnect dialog
                // instead; states comes from this new instance.
                IAppStateManager states = TestApp.Start(serverUrl: server.MainUrl).StateManager;
                TestApp.RunUntil(() => states.ActiveState is DisconnectDialogState && states.ActiveState.IsActive, 20);
            }
        }

        [Fact]
        public void ThePausePageContinuesOrLeavesTheWorldForTheWorldListOnceTheServerLetsItLeave()
        {
            using (GameServerHost server = TestServer.Start())
            {
                var map = StartTests.StartUntil<GameMapState>(server);
                IAppStateManager states = map.StateManager;
                // Exit opens settings, and Home from there leads to the main menu's pause page.
                map.ContentManager.GetComponent<GameUiBehaviour>().OnExitClicked();
                TestApp.RunUntil(() => states.ActiveState is SettingsState && states.ActiveState.IsActive);
                ((SettingsState)states.ActiveState).ContentManager.GetComponent<SettingsBehaviour>().OnHomeButtonClicked();
                TestApp.RunUntil(() => states.ActiveState is MainMenuState);
                _menu = (MainMenuState)states.ActiveState;

                // Continue returns to the realm map; the map variable is used again afterwards for
                // the second exit.
                Tap(UntilPage<GarrolorPauseSubstate, GarrolorPauseBehaviour>(), "_continueButton");
                TestApp.RunUntil(() => states.ActiveState is GameMapState && states.ActiveState.IsActive);

                map.ContentManager.GetComponent<GameUiBehaviour>().OnExitClicked();
                TestApp.RunUntil(() => states.ActiveState is SettingsState && states.ActiveState.IsActive);
                ((SettingsState)states.ActiveState).ContentManager.GetComponent<SettingsBehaviour>().OnHomeButtonClicked();
                TestApp.RunUntil(() => states.ActiveState is MainMenuState);
                _menu = (MainMenuState)states.ActiveState;
                // Set before Exit, so the server refuses the first request to leave the world.
                server.ExitWorldError = "error.unknown";
                Tap(UntilPage<GarrolorPauseSubstate, GarrolorPauseBehaviour>(), "_exitButton");
                // Exit first asks for confirmation in a message box, and OnOk confirms.
                TestApp.RunUntil(() => states.ActiveState is MessageBoxState && states.ActiveState.IsActive);
                ((MessageBoxState)states.ActiveState).ContentManager.GetComponent<MessageBoxBehaviour>().OnOk();

                // the refused exit shows its error, and closing the error asks again
                TestApp.RunUntil(() => states.ActiveState is MessageBoxState box && box.IsActive && box.Controller.PopupType == PopupTypeId.Inform, 20);
                // Cleared before the error box is closed, so the repeated request succeeds.
                server.ExitWorldError = null;
                var error = ((MessageBoxState)states.ActiveState).ContentManager.GetComponent<MessageBoxBehaviour>();
                TileMenuTests.Tap(ArmyDialogTests.Field<Button>(error, "_okMiddleButton"), error.OnOk);
                // The cast to object makes this a reference comparison, so the wait ends only on a
                // new MainMenuState.
                TestApp.RunUntil(() => states.ActiveState is MainMenuState && (object)states.ActiveState != _menu, 20);
                _menu = (MainMenuState)states.ActiveState;
                // Once the server lets the player leave, the menu shows world selection.
                UntilPage<GarrolorWorldSelectionSubstate, GarrolorWorldSelectionBehaviour>();
            }
        }
    }
}
