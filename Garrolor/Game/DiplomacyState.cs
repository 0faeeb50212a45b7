/*
 * Controls the diplomacy screen. OnPush collects GameInfo, IGameCommands and IGameAppTools from
 * the push arguments and subscribes to building, user and diplomacy-offer collection events.
 * OnLevelLoaded then gets DiplomacyBehaviour and adds one view for each user other than the
 * player. The public methods handle view events by checking conditions such as shield, an ongoing
 * battle or an existing incoming offer before sending diplomacy commands, showing popups or
 * leaving the state. Collection events keep the views current through AddOrUpdateView and
 * RemoveView until OnPop unsubscribes and releases every reference.
 */
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using System;
using UnityEngine;

namespace Garrolor.Game
{
    // controls the state and transforms behaviour events to something understandable for logic
    // for example: displays warning window if user is under shield and clicked "Declare war"
    //              moves camera to capital position after Diplomacy window is closed
    public class DiplomacyState : GarrolorState
    {
        /// <summary>
        /// The three fields below are filled by OnPush and set back to null by OnPop.
        /// </summary>
        GameInfo _gameInfo;

        IGameCommands _gameCommands;

        IGameAppTools _appTools;

        TileInfo _tile;

        /// <summary>
        /// Null from push until OnLevelLoaded, which is why most event handlers check it before
        /// use.
        /// </summary>
        DiplomacyBehaviour _stateBehaviour;

        #region Behaviour events handlers

        // Displays user information window
        public void OpenUserInfoDialog(IUserInfo userInfo)
        {
            // Pushes the profile screen with this state passed along as an argument, so this state
            // stays on the stack beneath it.
            var arg = new UserProfileState.PushParams(userInfo, _appTools, _gameInfo.World.Name, this, null, null);
            StateManager.PushState<UserProfileState>(arg);
        }

        /// <summary>
        /// The shield checked here is the player's own, while the view hides declare war based on
        /// the other user's shield.
        /// </summary>
        public void DeclareWar(IUserInfo userInfo)
        {
            // if user is under shield confirm window should be showed
            if (_gameInfo.Player.Realm.IsUnderShieldProtection)
            {
                IPopupController tradeConfirm = AppTools.ConfirmationBox(
                    "diplomacy_state.declare_war_under_shield_warning".Localized(),
                    "diplomacy_state.declare_war_caption".Localized(),
                    PopupMessageTypeId.Confirmation);
                // Any popup result other than OK drops the declaration; userInfo is captured by
                // the lambda, so the choice applies to the user who was clicked.
                tradeConfirm.PopupClosed += (sender, e) =>
                {
                    // declare war if user confirmed this window
                    if (e.Command == PopupCommandId.OK)
                        DeclareWarToUser(userInfo);
                };
            }
            else
            {
                DeclareWarToUser(userInfo);
            }
        }

        public void OfferPeace(IUserInfo userInfo)
        {
            // If that user already has a pending peace offer to the player, the mailbox opens
            // instead of sending a new offer.
            var offer = GameHelpers.FindOfferFromUserToPlayer(userInfo.Id, UserRelationTypeId.Peace, OfferStatusId.Pending);

            // Sends offer status or shows warning if this user is in a battle
            if (offer != null)
            {
                _appTools.OpenMailbox();
            }
            else
            {
                // With a battle running between the two users, a warning shows instead and no
                // command is sent; the localized templates get the offer name and, in the message,
                // the user's name.
                bool battleIsStarted = _gameInfo.TaskManager.Battles.ContainsBattleBetweenUsers(_gameInfo.Player.Id, userInfo.Id);
                if (battleIsStarted)
                {
                    AppTools.MessageBox(
                        string.Format("diplomacy_state.cannot_offer_status_in_battle_warning".Localized(), MessageHelpers.GetLocalizedOfferName(UserRelationTypeId.Peace), userInfo.Name),
                        string.Format("diplomacy_state.offer_status_caption".Localized(), MessageHelpers.GetLocalizedOfferName(UserRelationTypeId.Peace)),
                        PopupMessageTypeId.Warning);
                }
                else
                {
                    _gameCommands.Diplomacy.OfferPeace(userInfo);
                }
            }
        }

        public void OfferAlliance(IUserInfo userInfo)
        {
            // Same flow as OfferPeace, but it looks up a pending alliance (Friend) offer and sends
            // the alliance command.
            var offer = GameHelpers.FindOfferFromUserToPlayer(userInfo.Id, UserRelationTypeId.Friend, OfferStatusId.Pending);

            // Sends offer status or shows warning if this user is in a battle
            if (offer != null)
            {
                _appTools.OpenMailbox();
            }
            else
            {
                bool battleIsStarted = _gameInfo.TaskManager.Battles.ContainsBattleBetweenUsers(_gameInfo.Player.Id, userInfo.Id);
                if (battleIsStarted)
                {
                    AppTools.MessageBox(
                        string.Format("diplomacy_state.cannot_offer_status_in_battle_warning".Localized(), MessageHelpers.GetLocalizedOfferName(UserRelationTypeId.Friend), userInfo.Name),
                        string.Format("diplomacy_state.offer_status_caption".Localized(), MessageHelpers.GetLocalizedOfferName(UserRelationTypeId.Friend)),
                        PopupMessageTypeId.Warning);
                }
                else
                {
                    _gameCommands.Diplomacy.OfferAlliance(userInfo);
                }
            }
            }

        // Dissolve an alliance
        public void DissolveAlliance(IUserInfo user)
        {
            _gameCommands.Diplomacy.DissolveAlliance(user);
            // Redraws the entry at once with no offer; later user or offer events will redraw it
            // again from game data.
            _stateBehaviour.AddOrUpdateView(user, null);
        }

        // Cancel peace offer to a user
        public void CancelPeaceOffer(IDiplomacyOffer offer)
        {
            // The offer comes from the view's cancel event and may be null if the view never
            // received one.
            _gameCommands.Diplomacy.CancelDiplomacyOffer(offer);
        }

        // Opens chat with user and close this window
        public void OpenChat(IUserInfo userInfo)
        {
            // Exit runs after the chat request, so this state is left as soon as the chat is asked
            // for.
            _appTools.OpenPrivateChat(userInfo.Id);
            Exit();
        }

        // Moves camera to user's capital position and close this window
        public void VisitCapital(IUserInfo userInfo)
        {
            _appTools.MapNavigationTools.MoveCameraOnTile(userInfo.Realm.CapitalPosition, 0.5f);
            Exit();
        }

        // Sends message to user about help request
        public void AskForHelp(IUserInfo userInfo)
        {
            // Users who are not allies get nothing, and no feedback is shown.
            if (userInfo.IsAlly)
            {
                // send help requst message
                // Technically we should send key, localize it on server side and return in a packet
                // but there is no way to do it in given time, so we'll extract string from localize file!
                string fullMessageKey = "notifications_state.help_request";
                string fullMessagePath = "notifications_state.xml_path".Localized();
                // Removes as many leading characters as the localized path string is long; a
                // 20-character path, for example, leaves the last 12 characters of this
                // 32-character key. A path longer than the key makes Remove throw
                // ArgumentOutOfRangeException.
                string messageKey = fullMessageKey.Remove(0, fullMessagePath.Length);
                // The same stripped key is passed for both message arguments.
                _gameCommands.Messages.SendMessage(userInfo.Id, messageKey, messageKey);
            }
        }

        #endregion

        public override StatePresentationModeId PresentationMode
        {
            get
            {
                return StatePresentationModeId.OverlayParent;
            }
        }

        /// <summary>
        /// Arguments are matched by type, so a later argument of the same type overwrites an
        /// earlier one, and arguments of other types are ignored.
        /// </summary>
        protected override void OnPush(params object[] args)
        {
            _analyticsGameEvents.LogScreenToGoogleAnalytics("Embassy_window");
            base.OnPush(args);
            // get all needed data for this state from state arguments
            foreach (object arg in args)
            {
                if (arg is GameInfo)
                {
                    _gameInfo = arg as GameInfo;
                }

                else if (arg is IGameCommands)
                {
                    _gameCommands = arg as IGameCommands;
                }

                else if (arg is IGameAppTools)
                {
                    _appTools = arg as IGameAppTools;
                }
            } 

            // This throws after base.OnPush and the analytics call have already run; _appTools is
            // not checked here and may stay null.
            if (_gameCommands == null || _gameInfo == null)
            {
                throw new Exception("GameInfo, IGameCommands and PushParams are expected as state arguments");
            }

            // Every handler added here is removed in OnPop, so the two lists must stay matched.
            _gameInfo.Map.Buildings.ObjectRemoved += OnBuildingsObjectRemoved;
            _gameInfo.Users.ObjectAdded += OnUserInfoAddedOrUpdated;
            _gameInfo.Users.ObjectChanged += OnUserInfoAddedOrUpdated;
            _gameInfo.Users.ObjectRemoved += OnUsersObjectRemoved;
            _gameInfo.NotificationManager.DiplomacyOffers.ObjectAdded += OnDiplomacyOffersAddedOrUpdated;
            _gameInfo.NotificationManager.DiplomacyOffers.ObjectChanged += OnDiplomacyOffersAddedOrUpdated;
            _gameInfo.NotificationManager.DiplomacyOffers.ObjectRemoved += OnDiplomacyOffersObjectRemoved;
        }

        /// <summary>
        /// After the unsubscribes, clearing _stateBehaviour makes the next OnLevelLoaded build the
        /// views again.
        /// </summary>
        protected override void OnPop()
        {
            base.OnPop();
            _gameInfo.Map.Buildings.ObjectRemoved -= OnBuildingsObjectRemoved;
            _gameInfo.Users.ObjectAdded -= OnUserInfoAddedOrUpdated;
            _gameInfo.Users.ObjectChanged -= OnUserInfoAddedOrUpdated;
            _gameInfo.Users.ObjectRemoved -= OnUsersObjectRemoved;
            _gameInfo.NotificationManager.DiplomacyOffers.ObjectAdded -= OnDiplomacyOffersAddedOrUpdated;
            _gameInfo.NotificationManager.DiplomacyOffers.ObjectChanged -= OnDiplomacyOffersAddedOrUpdated;
            _gameInfo.NotificationManager.DiplomacyOffers.ObjectRemoved -= OnDiplomacyOffersObjectRemoved;

            _gameInfo = null;
            _gameCommands = null;
            _appTools = null;

            _stateBehaviour = null;
        }

        /// <summary>
        /// Builds the views only once per push, while _stateBehaviour is null; later level loads
        /// reuse them.
        /// </summary>
        protected override void OnLevelLoaded()
        {
            base.OnLevelLoaded();
            if (_stateBehaviour == null)
            {
                int playerId = _gameInfo.Player.Id;

                _stateBehaviour = ContentManager.GetComponent<DiplomacyBehaviour>();
                _stateBehaviour.Initialize(GameResources);

                foreach (var user in _gameInfo.Users)
                {
                    // do not set enevts to player
                    if (user.Id != playerId)
                    {
                        UpdateUserView(user);
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the offer for an entry by precedence: first any offer to the user, then a
        /// pending alliance from the user, then a pending peace from the user. If none is found,
        /// null is passed, which leaves the entry with no offer.
        /// </summary>
        void UpdateUserView(IUserInfo user)
        {
            if (_stateBehaviour != null)
            {
                var offer = GameHelpers.FindOfferToUser(user.Id);

                if (offer == null)
                {
                    offer = GameHelpers.FindOfferFromUserToPlayer(user.Id, UserRelationTypeId.Friend, OfferStatusId.Pending);
                }

                if (offer == null)
                {
                    offer = GameHelpers.FindOfferFromUserToPlayer(user.Id, UserRelationTypeId.Peace, OfferStatusId.Pending);
                }

                _stateBehaviour.AddOrUpdateView(user, offer);
            }
        }

        void DeclareWarToUser(IUserInfo userInfo)
        {
            _gameCommands.Diplomacy.DeclareWar(userInfo);
            // Clears the entry's offer right after the command, so the view redraws with the
            // current relation.
            _stateBehaviour.AddOrUpdateView(userInfo, null);
        }

        #region Event handlers

        /// <summary>
        /// Reacts only to embassy removals, and only clears the contacts when the player has no
        /// embassy left.
        /// </summary>
        void OnBuildingsObjectRemoved(object sender, RemoteObjectEventArgs<ITileBuilding> e)
        {
            if (e.Object.Type == TileBuildingId.Embassy)
            {
                int playerId = _gameInfo.Player.Id;

                if (!_gameInfo.Map.Buildings.Contains(TileBuildingId.Embassy, playerId))
                {
                    _stateBehaviour.ClearAllContacts();
                    AppTools.MessageBox("embassy.build_embassy_message".Localized(), "embassy.build_embassy_header".Localized(), PopupMessageTypeId.Confirmation);
                }
            }
        }

        // If user's information is changed or removed - update button set
        void OnUsersObjectRemoved(object sender, RemoteObjectEventArgs<IUserInfo> e)
        {
            if (_stateBehaviour != null)
            {
                _stateBehaviour.RemoveView(e.Object);
            }
        }

        // Update button set if needed
        void OnUserInfoAddedOrUpdated(object sender, RemoteObjectEventArgs<IUserInfo> e)
        {
            var user = e.Object;

            // Events about the player are ignored, matching the skip in OnLevelLoaded.
            if (!user.IsPlayer)
            {
                UpdateUserView(user);
            }
        }

        // Update button set if needed
        void OnDiplomacyOffersObjectRemoved(object sender, RemoteObjectEventArgs<IDiplomacyOffer> e)
        {
            if (_stateBehaviour != null)
            {
                // The entry is redrawn with no offer. Offers that map to no displayed user, or to
                // the player, are skipped.
                var user = GameHelpers.GetDisplayedUserForOffer(e.Object);

                int playerId = _gameInfo.Player.Id;

                if (user != null && user.Id != playerId)
                {
                    _stateBehaviour.AddOrUpdateView(user, null);
                }
            }
        }

        // Update button set if needed
        void OnDiplomacyOffersAddedOrUpdated(object sender, RemoteObjectEventArgs<IDiplomacyOffer> e)
        {
            if (_stateBehaviour != null)
            {
                var offer = e.Object;
                // Unlike UpdateUserView, this passes the changed offer directly, with no
                // precedence between offers and whatever its status; the view treats only Pending
                // offers as active.
                var user = GameHelpers.GetDisplayedUserForOffer(offer);

                int playerId = _gameInfo.Player.Id;

                if (user != null && user.Id != playerId)
                {
                    _stateBehaviour.AddOrUpdateView(user, offer);
                }
            }
        }
        #endregion
    }
}
