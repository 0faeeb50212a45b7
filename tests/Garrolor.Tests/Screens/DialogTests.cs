/*
 * Tests dialogs reached from the realm map against a test server, opened by the HUD's buttons, the
 * map's first activation and events the server pushes. StartInMap sets the static _map, whose
 * state manager Until waits on, so a test that restarts the program has to replace _map before
 * Until can see the new states. Field follows a dot-separated path of fields by reflection, and
 * Tap presses the button at its end after a short run. The toast helpers read the notification
 * service's middle-right view. Checks go through the game model, the server's records or the
 * localized toast text.
 */
using System;
using System.Linq;
using System.Reflection;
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
    // Dialogs opened from the realm map (GameMapState) as the HUD, the map state and the server's events open them.
    public class DialogTests
    {

        /// <summary>
        /// Set by StartInMap and, after a restart, by the test itself; Until uses its StateManager.
        /// </summary>
        private static GameMapState _map;

        // Starts the program into the world's map; returns the HUD.
        private static GameUiBehaviour StartInMap(GameServerHost server)
        {
            _map = StartTests.StartUntil<GameMapState>(server);
            return _map.ContentManager.GetComponent<GameUiBehaviour>();
        }

        // Runs until the active state is T; returns it and its view V.
        private static V Until<T, V>(out T state) where T : GarrolorState where V : Component
        {
            var states = _map.StateManager;
            // Waits up to 10 for a state of type T that is also active.
            TestApp.RunUntil(() => states.ActiveState is T && states.ActiveState.IsActive, 10);
            state = (T)states.ActiveState;
            return state.ContentManager.GetComponent<V>();
        }

        // A field the scene wires (private in the view), along a path of field names.
        private static T Field<T>(object o, string path)
        {
            foreach (var name in path.Split('.'))
            {
                // Each step looks only on the runtime type of the current object, so a private
                // field declared in a base class is not found here.
                o = o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
            }
            return (T)o;
        }

        // A tap on a button the view wires in code.
        private static void Tap(object view, string buttonPath)
        {
            // A tenth of a second of play runs before each tap.
            UnityPlayer.Run(0.1);
            TileMenuTests.Tap(Field<Button>(view, buttonPath));
        }

        // The view of the middle-right toasts (the default position).
        private static GameNotificationView Toasts()
        {
            var service = UnityUtility.ResolveService<INotificationService>();
            // The service's notification managers are reached field by field, down to the
            // middle-right manager's view.
            return Field<GameNotificationView>(service, "_notificationManagers._middleRightNotificationManager._view");
        }

        private static string ToastText()
        {
            return Field<Text>(Toasts(), "_notificationText").text;
        }

        private static int Resource(ResourceTypeId type)
        {
            return GameInfo.Instance.RealmStats.Resources[type];
        }

        [Fact]
        public void ADailyQuestsRewardIsCollectedFromTheHud()
        {
            using (GameServerHost server = TestServer.Start())
            {
                StartInMap(server).OnOpenDailyQuestClicked();
                var view = Until<DailyQuestDialog, DailyQuestDialogBehaviour>(out _);
                int wood = Resource(ResourceTypeId.Wood);

                // Picks the quest view bound to the model with Id 1; views without a model are
                // skipped.
                var quest = view.GetComponentsInChildren<DailyQuestView>(true).First(v => v.Model != null && v.Model.Id == 1);
                Tap(quest, "_takeButon");

                // The reward is expected to be 100 wood, together with the quest marked completed.
                TestApp.RunUntil(() => quest.Model.IsCompleted && Resource(ResourceTypeId.Wood) == wood + 100);
            }
        }

        [Fact]
        public void AnAvailableDailyBonusIsCollectedByItsDialogAtTheMapsFirstActivation()
        {
            using (GameServerHost server = TestServer.Start(TestServer.WorldFile(w => w.Replace("\"dailyBonusAvailable\": false", "\"dailyBonusAvailable\": true"))))
            {
                StartInMap(server);
                int wood = 5000; // the world's, before the bonus (nothing else collects it)

                // With the bonus made available in the world file, reaching the map is enough: the
                // bonus becomes unavailable and wood rises by 50.
                TestApp.RunUntil(() => !GameInfo.Instance.Player.DailyBonus.IsAvaliable && Resource(ResourceTypeId.Wood) == wood + 50);
                // The map itself is then expected to be the active state again.
                TestApp.RunUntil(() => _map.StateManager.ActiveState == (IAppState)_map);
            }
        }

        [Fact]
        public void ASettingIsKeptAfterARestart()
        {
            using (GameServerHost server = TestServer.Start())
            {
                StartInMap(server).OnExitClicked();
                var view = Until<SettingsState, SettingsBehaviour>(out _);
                UnityPlayer.Run(0.1);
                // Each control is set in code, and its handler is then called by the test.
                Field<Slider>(view, "_soundVolumeSlider").value = 0.7f;
                view.OnSoundValueChanged();
                Field<Toggle>(view, "_mapViewRotationToggle").isOn = true;
                view.OnMapViewRotationEnabledChanged();

                // Restarts the program on the same persistent data path and server, so the
                // settings have to come back from what was saved there.
                TestApp.Start(Application.persistentDataPath, server.MainUrl);
                Assert.Equal(0.7f, UnityUtility.ResolveService<IGameSettings>().SoundVolume);
                Assert.True(UnityUtility.ResolveService<IGameSettings>().MapViewRotationEnabled);

                // the settings page shows it again
                var states = UnityUtility.ResolveService<IUnityAppServices>().StateManager;
                TestApp.RunUntil(() => states.ActiveState is GameMapState && states.ActiveState.IsActive, 20);
                // _map is replaced so that Until waits on the new manager.
                _map = (GameMapState)states.ActiveState;
                _map.ContentManager.GetComponent<GameUiBehaviour>().OnExitClicked();
                view = Until<SettingsState, SettingsBehaviour>(out _);
                UnityPlayer.Run(0.1);
                Assert.Equal(0.7f, Field<Slider>(view, "_soundVolumeSlider").value);
            }
        }

        [Fact]
        public void TheSettingsHomeButtonGoesToTheMainMenu()
        {
            using (GameServerHost server = TestServer.Start())
            {
                StartInMap(server).OnExitClicked();
                Until<SettingsState, SettingsBehaviour>(out _).OnHomeButtonClicked();
                TestApp.RunUntil(() => _map.StateManager.ActiveState is MainMenuState && _map.StateManager.ActiveState.IsActive, 10);
            }
        }

        [Fact]
        public void FeedbackIsSentFromTheSettings()
        {
            using (GameServerHost server = TestServer.Start())
            {
                StartInMap(server).OnExitClicked();
                Until<SettingsState, SettingsBehaviour>(out _).OnOpenFeedbackWindowClick();
                var view = Until<SendFeedbackState, SendFeedbackBehaviour>(out _);
                // The text contains an ampersand, and the server is expected to receive it
                // unchanged.
                Field<InputField>(view, "_feedbackInput").text = "A fine map & more";

                view.OnSendFeedback();

                // After sending, the settings state is expected to be active again once the server
                // holds the text.
                TestApp.RunUntil(() => server.Feedback.Contains("A fine map & more") && _map.StateManager.ActiveState is SettingsState);
            }
        }

        [Fact]
        public void AStorePurchaseEndsUnpaidAndAnAdIsNotReady()
        {
            using (GameServerHost server = TestServer.Start())
            {
                Tap(StartInMap(server), "_hudContainer._buyHexanitesButton");
                var items = Field<StoreItemBehaviour[]>(Until<StoreState, StoreBehaviour>(out _), "_realStoreItems");
                int hexanite = Resource(ResourceTypeId.Hexanite);

                Tap(items[0], "_purchaseButtonBig");
                // The first real item is expected to end with the product-not-available toast and
                // with no hexanite added.
                TestApp.RunUntil(() => ToastText() == "purchase.product_not_available".Localized());
                Assert.Equal(hexanite, Resource(ResourceTypeId.Hexanite));
                // The toast's first button is pressed before the second item is tried.
                Tap(Toasts(), "_button1");

                Tap(items[1], "_purchaseButtonBig");
                // The second item is expected to end with a toast saying that no advertisement is
                // available.
                TestApp.RunUntil(() => ToastText() == "No advertisement is available");
            }
        }

        [Fact]
        public void AnAdditionalWorkerIsBoughtWithHexanite()
        {
            using (GameServerHost server = TestServer.Start())
            {
                var hud = StartInMap(server);
                int builders = GameInfo.Instance.RealmStats.Limits.BuilderLimits.MaxValue;
                int hexanite = Resource(ResourceTypeId.Hexanite);

                // the HUD's buy-builders button opens the internal store (the worker's own dialog follows only the pause menu's reset; nothing opens that menu)
                Tap(hud, "_hudContainer._buyBuildersButton");
                var store = Until<StoreState, StoreBehaviour>(out _);
                // The first internal item's small purchase button buys the extra builder.
                Tap(Field<InternalStoreItemBehaviour[]>(store, "_internalStoreItems")[0], "_purchaseButtonSmall");
                TestApp.RunUntil(() => GameInfo.Instance.RealmStats.Limits.BuilderLimits.MaxValue == builders + 1);
                store.OnClose();

                TestApp.RunUntil(() => GameInfo.Instance.RealmStats.Limits.BuilderLimits.MaxValue == builders + 1 && _map.IsActive);
                // The builder is expected to cost 50 hexanite.
                Assert.Equal(hexanite - 50, Resource(ResourceTypeId.Hexanite));
            }
        }

        [Fact]
        public void TheWorldFinishedEventOpensItsDialogWhoseContinueGoesToTheMainMenu()
        {
            using (GameServerHost server = TestServer.Start())
            {
                StartInMap(server);
                // The server's world-finished event alone opens the dialog.
                server.FinishWorld();
                var view = Until<WorldFinishDialogState, WorldFinishDialogBehaviour>(out _);

                view.OnContinueClicked();
                TestApp.RunUntil(() => _map.StateManager.ActiveState is MainMenuState, 10);
            }
        }

        [Fact]
        public void ADisconnectDialogsReloadLogsInAgain()
        {
            using (GameServerHost server = TestServer.Start())
            {
                StartInMap(server);
                var states = _map.StateManager;
                // A pushed Disconnect message with a server-restart reason opens the disconnect
                // dialog.
                server.Push("Disconnect", "{\"reason\":\"disconnect.server_restart\"}");
                var view = Until<DisconnectDialogState, DisconnectDialogBehaviour>(out _);

                Tap(view, "_reloadButton");
                // Reload is expected to reach an active map state that is a new instance, not the
                // map started before.
                TestApp.RunUntil(() => states.ActiveState is GameMapState && states.ActiveState != (IAppState)_map && states.ActiveState.IsActive, 20);
            }
        }

        [Fact]
        public void AToastsButtonOpensTheMailbox()
        {
            using (GameServerHost server = TestServer.Start())
            {
                StartInMap(server);
                // the neighbour declares war
                server.Push("DiplomacyOffersAddedOrUpdated", "{\"diplomacyOffers\":[{\"id\":77,\"createTime\":1700000100,\"version\":1700000100," +
                    "\"senderUserId\":2,\"recipientUserId\":1,\"status\":\"Pending\",\"type\":\"Enemy\",\"prevType\":\"Neutral\"}]}");
                // The toast's text is the localized ally-request text formatted with the sender's
                // name, Neighbour.
                TestApp.RunUntil(() => ToastText() == string.Format("notifications.ally_request".Localized(), "Neighbour"));

                // The toast's first button opens the mailbox.
                Tap(Toasts(), "_button1");
                Until<MailboxState, MailboxBehaviour>(out _);
            }
        }
    }
}
