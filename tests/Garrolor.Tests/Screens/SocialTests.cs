/*
 * Checks the social screens reached from the realm map: embassy diplomacy with the neighbour (user
 * 2), the mailbox, chat, ratings, the profile and email registration. ServerWithEmbassy edits the
 * world file's JSON before the server starts, and NeighbourInEmbassy opens the embassy's diplomacy
 * dialog and returns the neighbour's row. The tests then tap that row's buttons and wait on
 * GameInfo for the server's answer. StartMap stores the map state in a static field that Until,
 * View and the tests read, so it must run before any of them. Rows built from prefabs are told
 * apart from the view's template by their clone suffix.
 */
using System;
using System.Linq;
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
    // The social screens from the realm map: diplomacy, mailbox, chat, ratings, profile.
    public class SocialTests
    {
        /// <summary>
        /// Set by StartMap and read by Until for the state manager; each test starts anew, so it
        /// points at the current map.
        /// </summary>
        private static GameMapState _map;

        // The map after the start.
        private static GameMapState StartMap(GameServerHost server)
        {
            return _map = StartTests.StartUntil<GameMapState>(server);
        }

        // The stand-in with the world file's buildings plus an embassy in the player's realm, the neighbour in the relation given
        // (without the neighbour's pending offer: it becomes an unread key of the world file).
        private static GameServerHost ServerWithEmbassy(string neighbourRelation = "Neutral", bool neighboursOffer = true)
        {
            // Makes three text replacements. First, the embassy (id 60 at 9,11) is put first in
            // the buildings array. Second, every Neutral relation becomes the one given; for
            // example, "Enemy" yields "relation": "Enemy". Third, without the neighbour's offer,
            // diplomacyOffers is left empty and its entries move under another key. Any text that
            // is not found leaves the file as it was.
            return TestServer.Start(TestServer.WorldFile(world => world.Replace("\"buildings\": [",
                "\"buildings\": [{\"id\": 60, \"position\": {\"x\": 9, \"y\": 11}, \"type\": \"Embassy\", \"level\": 1},")
                .Replace("\"relation\": \"Neutral\"", "\"relation\": \"" + neighbourRelation + "\"")
                .Replace("\"diplomacyOffers\": [{", neighboursOffer ? "\"diplomacyOffers\": [{" : "\"diplomacyOffers\": [], \"pendingOffer\": [{")));
        }

        // The embassy's row of the neighbour, from the start.
        private static DiplomacyContentBehaviour NeighbourInEmbassy(GameServerHost server)
        {
            StartMap(server);
            // Tile 9,11 is where ServerWithEmbassy puts the embassy; the Embassy button in its
            // menu opens the diplomacy dialog.
            Views.MapViewTests.TapTileForItsMenu(_map, new TileId(9, 11));
            TileMenuTests.Tap(_map, SubtileButtonId.Embassy);
            // Single throws unless exactly one copied row belongs to user 2.
            return Rows<DiplomacyContentBehaviour>(View<DiplomacyState, DiplomacyBehaviour>()).Single(v => v.Model.Id == 2);
        }

        private static T Until<T>() where T : UnityAppStateBase
        {
            IAppStateManager states = _map.StateManager;
            // Waits up to 10 seconds for a state of type T that is also active, then returns it
            // cast.
            TestApp.RunUntil(() => states.ActiveState is T && states.ActiveState.IsActive, 10);
            return (T)states.ActiveState;
        }

        private static TView View<TState, TView>() where TState : UnityAppStateBase where TView : Component
        {
            return Until<TState>().ContentManager.GetComponent<TView>();
        }

        // A tap on a button the view wires in its Start: the button is the view's child named after its field.
        private static void Tap(Component view, string buttonField)
        {
            // Runs a tenth of a second first, so Start has wired the button. The field is read as
            // a Component, and the Button on its game object is tapped.
            UnityPlayer.Run(0.1);
            TileMenuTests.Tap(Child(view, buttonField).GetComponent<Button>());
        }

        private static Transform Child(Component view, string field)
        {
            // Reads the private field through ArmyDialogTests.Field as a Component and returns its
            // transform, so a field of any component type works.
            return ArmyDialogTests.Field<Component>(view, field).transform;
        }

        // The rows a view made from its prefabs, their copies (not the view's own blank parts of the row's kind).
        private static T[] Rows<T>(Component view) where T : Component
        {
            // Unity appends "(Clone)" to the names of instantiated objects, which is what the
            // filter keys on.
            return view.GetComponentsInChildren<T>().Where(row => row.name.EndsWith("(Clone)")).ToArray();
        }

        private static IUserInfo Neighbour
        {
            // User 2 is the neighbour throughout; the getter looks the user up on every read, so
            // relation changes are seen.
            get { return GameInfo.Instance.Users.GetValue(2); }
        }

        [Fact]
        public void AnAllianceOfferedInTheEmbassyIsAcceptedInTheMailbox()
        {
            using (GameServerHost server = ServerWithEmbassy())
            {
                // The alliance offer shows up as the only offer row in the mailbox, and its
                // confirm accepts it.
                Tap(NeighbourInEmbassy(server), "_offerAllianceButton");

                var offer = Rows<DiplomacyOfferBehaviour>(View<MailboxState, MailboxBehaviour>()).Single();
                Tap(offer, "_confirmButton");
                // The relation becomes Ally only after the server's answer, hence the wait.
                TestApp.RunUntil(() => Neighbour.Relation == UserRelationTypeId.Ally, 5);
            }
        }

        [Fact]
        public void APeaceOfferedToAnEnemyInTheEmbassyIsAcceptedByIt()
        {
            using (GameServerHost server = ServerWithEmbassy("Enemy"))
            {
                Tap(NeighbourInEmbassy(server), "_offerPeaceButton");
                // The peace offer must exist on the client before the server is told to answer it.
                TestApp.RunUntil(() => GameHelpers.FindOfferToUser(2) != null, 5);

                // After AnswerOffers(true), the relation is expected to go from Enemy to Neutral.
                server.AnswerOffers(true);
                TestApp.RunUntil(() => Neighbour.Relation == UserRelationTypeId.Neutral, 5);
            }
        }

        [Fact]
        public void AnAllianceDissolvedInTheEmbassyEndsWhenTheAllyAnswers()
        {
            using (GameServerHost server = ServerWithEmbassy("Ally"))
            {
                Tap(NeighbourInEmbassy(server), "_dissolveAllianceButton");
                TestApp.RunUntil(() => GameHelpers.FindOfferToUser(2) != null, 5);

                server.AnswerOffers(true);
                // The wait needs both the offer to be gone and the relation to be back at Neutral.
                TestApp.RunUntil(() => GameHelpers.FindOfferToUser(2) == null && Neighbour.Relation == UserRelationTypeId.Neutral, 5);
            }
        }

        [Fact]
        public void HelpAskedOfAnAllyInTheEmbassyIsSentAsAMessage()
        {
            using (GameServerHost server = ServerWithEmbassy("Ally"))
            {
                Tap(NeighbourInEmbassy(server), "_helpRequestButton");
                // The help request goes out as a message to user 2 whose text is help_request.
                TestApp.RunUntil(() => GameInfo.Instance.NotificationManager.Messages.Any(m => m.RecipientUserId == 2 && m.Text == "help_request"), 5);
            }
        }

        [Fact]
        public void TheEmbassysInfoButtonOpensTheNeighboursProfileWhoseOfferStaysWhenAnotherUserChanges()
        {
            using (GameServerHost server = ServerWithEmbassy(neighboursOffer: false))
            {
                Tap(NeighbourInEmbassy(server), "_infoButton");
                var profile = View<UserProfileState, UserProfileBehaviour>();
                // Taken before the offer, so the same object can be checked again after the player
                // update.
                var offerPending = ArmyDialogTests.Field<GameObject>(profile, "_offerPendingRoot");
                Assert.True(ArmyDialogTests.Field<GameObject>(profile, "_offerAllianceButton").activeInHierarchy);
                // The alliance is offered from the profile itself; the pending marker is expected
                // to turn on once the offer exists.
                profile.OnOfferAllianceClicked();
                TestApp.RunUntil(() => offerPending.activeSelf, 5);

                // the player changes (the profile is the neighbour's)
                server.Push("UsersAddedOrUpdated", "{\"users\":[{\"id\":1,\"version\":" + long.MaxValue + ",\"name\":\"Player\",\"relation\":\"Player\"}]}");
                // The player's version reaching long.MaxValue shows the client has taken the
                // pushed update, so the check below runs after it.
                TestApp.RunUntil(() => GameInfo.Instance.Player.Version == long.MaxValue, 5);
                Assert.True(offerPending.activeSelf);
            }
        }

        [Fact]
        public void AChatMessageSentFromAProfileIsShownInThePrivateChat()
        {
            using (GameServerHost server = TestServer.Start())
            {
                StartMap(server);
                // the neighbour's profile from the chat: the neighbour's message, its menu's profile button
                var chat = (ChatManager)_map.ContentManager.GetComponent<SharedUiBehaviour>().Chat;
                // The chat panel is opened before the neighbour's message is pushed.
                Tap(chat, "_openCloseButton");
                server.Push("ChatMessageReceived", "{\"senderUserId\":2,\"recipientUserId\":1,\"createTime\":1700000000,\"text\":\"Hi\"}");
                ChatElement row = null;
                // row is assigned inside the condition, so when the wait ends it holds the first
                // copied row with data from the neighbour.
                TestApp.RunUntil(() => (row = Rows<ChatElement>(chat).FirstOrDefault(e => e.Data != null && e.Data.Sender == Neighbour)) != null, 5);
                TileMenuTests.Tap(row.GetComponent<Button>());
                // Tapping the row opens the sub-menu, reached through the chat's private field;
                // its profile button opens the neighbour's profile.
                Tap(Child(chat, "_subMenu").GetComponent<ChatSubMenu>(), "_profileButton");
                // The profile's chat button leads back to the map, and that state is awaited
                // before typing.
                View<UserProfileState, UserProfileBehaviour>().OnChatClicked();
                Until<GameMapState>();

                Child(chat, "_messageInput").GetComponent<InputField>().text = "Hello there";
                Tap(chat, "_sendButton");
                // The condition skips rows without data or message before comparing the text.
                TestApp.RunUntil(() => Rows<ChatElement>(chat).Any(e => e.Data != null && e.Data.Message != null && e.Data.Message.Text == "Hello there"), 5);
            }
        }

        [Fact]
        public void TheProfileSavesTheNameAndTheCoatChosen()
        {
            using (GameServerHost server = TestServer.Start())
            {
                StartMap(server);
                _map.ContentManager.GetComponent<GameUiBehaviour>().OnAvatarClicked();
                var profile = View<UserProfileState, UserProfileBehaviour>();
                profile.UserNameField.text = "Renamed";
                // Setting text does not raise onEndEdit, so the event is invoked by hand with the
                // same name.
                profile.UserNameField.onEndEdit.Invoke("Renamed");
                profile.OnSelectCoatClicked();
                // Picks coat 3, which the final wait expects as EmblemId.
                View<SelectCoat, SelectCoatBehaviour>().OnImageSelected(3);
                // The profile is fetched again from the state manager after the coat dialog, since
                // that dialog was on top of it.
                Until<UserProfileState>().ContentManager.GetComponent<UserProfileBehaviour>().OnSaveClicked();

                TestApp.RunUntil(() => GameInfo.Instance.Player.Name == "Renamed" && GameInfo.Instance.Player.EmblemId == 3, 5);
            }
        }

        [Fact]
        public void TheRealmRatingListsItsPlayers()
        {
            using (GameServerHost server = TestServer.Start())
            {
                StartMap(server);
                _map.ContentManager.GetComponent<GameUiBehaviour>().OnRatinButtonClicked();
                var rating = View<RatingDialogState, RatingDialogBehaviour>();
                // Two player rows are expected once the rating has loaded.
                TestApp.RunUntil(() => Rows<UserRatingInfoBehaviour>(rating).Length == 2, 5);
            }
        }
        // ---- Error paths and branches the jobs rest on ----

        [Fact]
        public void AnEmailTheStandInRefusesShowsTheSignInServicesError()
        {
            using (GameServerHost server = TestServer.Start())
            {
                StartMap(server);
                _map.ContentManager.GetComponent<GameUiBehaviour>().OnAvatarClicked();
                View<UserProfileState, UserProfileBehaviour>().OnRegisterEmailClicked();
                var register = View<RegisterEmailState, RegisterEmailBehaviour>();
                Child(register, "_emailInput").GetComponent<InputField>().text = "player@example.com";
                Child(register, "_passwordInput").GetComponent<InputField>().text = "secret";
                register.OnRegister();

                // The expected text is the localized text of the key, so both sides of the
                // comparison go through the same localization.
                string refused = "login_email.bound_by_email_failed".Localized();
                // box is read only when the active state is a MessageBoxState, through the pattern
                // match.
                TestApp.RunUntil(() => _map.StateManager.ActiveState is MessageBoxState box && box.Controller.Text == refused, 5);
            }
        }

        [Fact]
        public void TheMailboxDeletesTheBattleResultsOfItsTab()
        {
            // two battle results (the mailbox offers its delete-all from two on)
            using (GameServerHost server = TestServer.Start(TestServer.WorldFile(world => world.Replace("\"battleResults\": [", "\"battleResults\": [{\"id\": 2, \"createTime\": 1700000001, "
                + "\"senderUserId\": 2, \"recipientUserId\": 1, \"position\": {\"x\": 12, \"y\": 12}, \"attackerUserId\": 2, \"attackerUserName\": \"Neighbour\", \"defenderUserId\": 1, "
                + "\"defenderUserName\": \"Player\", \"result\": {\"status\": \"DefenderWon\", \"rewards\": {\"resources\": {\"Wood\": 50}, \"xp\": 10}}},"))))
            {
                StartMap(server);
                _map.ContentManager.GetComponent<GameUiBehaviour>().OnMailboxClicked();
                var mailbox = View<MailboxState, MailboxBehaviour>();
                // Both battle results must be listed before the delete.
                Assert.Equal(2, Rows<BattleResultNotificationBehaviour>(mailbox).Length);

                Tap(mailbox, "_deleteAllButton");
                // Delete-all must empty the notification manager's battle results.
                TestApp.RunUntil(() => GameInfo.Instance.NotificationManager.BattleResults.Count == 0, 5);
                TestApp.RunUntil(() => Rows<BattleResultNotificationBehaviour>(mailbox).Length == 0); // after its remove animation
                // The message rows remain, so the delete covers only the battle results.
                Assert.NotEmpty(Rows<MessageNotificationBehaviour>(mailbox));
            }
        }
        [Fact]
        public void AWarDeclaredInTheEmbassyIsCancelledThere()
        {
            // (no offer of the neighbour's pending: while one is, the embassy offers no war)
            using (GameServerHost server = ServerWithEmbassy(neighboursOffer: false))
            {
                var neighbour = NeighbourInEmbassy(server);
                Tap(neighbour, "_declareWarButton");
                // The relation is Enemy right after the tap, with no wait; the offer and its
                // cancel button come later.
                Assert.Equal(UserRelationTypeId.Enemy, Neighbour.Relation);
                TestApp.RunUntil(() => GameHelpers.FindOfferToUser(2) != null && Child(neighbour, "_cancelOfferButton").gameObject.activeSelf, 5);

                Tap(neighbour, "_cancelOfferButton");
                // After the cancel, the offer to user 2 must disappear from the client.
                TestApp.RunUntil(() => GameHelpers.FindOfferToUser(2) == null, 5);
            }
        }

        [Fact]
        public void AChatMessageReceivedIsListedAndItsSenderMuted()
        {
            using (GameServerHost server = TestServer.Start())
            {
                StartMap(server);
                var chat = (ChatManager)_map.ContentManager.GetComponent<SharedUiBehaviour>().Chat;
                Tap(chat, "_openCloseButton");
                server.Push("ChatMessageReceived", "{\"senderUserId\":2,\"recipientUserId\":1,\"createTime\":1700000000,\"text\":\"Hi\"}");
                ChatElement row = null;
                TestApp.RunUntil(() => (row = Rows<ChatElement>(chat).FirstOrDefault(e => e.Data != null && e.Data.Sender == Neighbour)) != null, 5);

                // The row's onClick is invoked directly here, without the tenth-of-a-second run
                // that Tap adds.
                row.GetComponent<Button>().onClick.Invoke();
                Tap(Child(chat, "_subMenu").GetComponent<ChatSubMenu>(), "_muteButton");
                // The neighbour's chat status must show muted once the mute has gone through.
                TestApp.RunUntil(() => Neighbour.ChatStatus.MuteState, 5);
            }
        }
    }
}
