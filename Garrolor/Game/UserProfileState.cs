/*
 * Drives a modal profile screen for one user, named by the push arguments: the player can edit
 * their own name, avatar and emblem, link a Facebook account, or act on diplomacy towards another
 * user. OnPush stores the required PushParams, OnLevelLoaded builds an editable snapshot and the
 * view and subscribes to user and offer events, and OnPop unsubscribes and clears every reference.
 * Edits live in UserProfileChangableParams, which is shared with the avatar and coat selection
 * states, and reach the server only through SaveUserInfo. A null GameInfo.Instance has three
 * effects: the main Facebook endpoint is used, a successful result is synced to the global player,
 * and no events are subscribed.
 */
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
	public class UserProfileState : GarrolorState
	{
		private IServerApi _serverApi;
		private IGameCommands _gameCommands;
		private GameInfo _gameInfo;
		private FacebookController _facebookController;

		protected UserProfileBehaviour _stateBehaviour;
		private UserProfileChangableParams _changeableParams;

		private PushParams _pushParams;

		/// <summary>
		/// Arguments the state requires on push. UserInfo, GameAppTools and ParentWindow are fixed
		/// at construction, while the world name, animation pivot and HUD canvas may be reassigned;
		/// ParentWindow, when set, is exited together with this state by OpenChat.
		/// </summary>
		public sealed class PushParams
		{
			public readonly IUserInfo UserInfo;
			public readonly IGameAppTools GameAppTools;
			public readonly IAppState ParentWindow;
			public string WorldName;
			public Transform FbLoginAnimationPivot;
			public Canvas HudCanvas;

			public PushParams(IUserInfo userInfo, IGameAppTools appTools, string worldName, 
			                  IAppState parentWindow = null, Transform fbLoginAnimationPivot = null, Canvas hudCanvas = null)
			{
				UserInfo = userInfo;
				GameAppTools = appTools;
				ParentWindow = parentWindow;
				WorldName = worldName;
				FbLoginAnimationPivot = fbLoginAnimationPivot;
				HudCanvas = hudCanvas;
			}
		}

		public UserProfileState()
		{
		}

		/// <summary>
		/// True only once dependencies and push arguments are in place and the shown user is the
		/// player; with no push arguments it returns false rather than throwing.
		/// </summary>
		public bool CanSave
		{
			get { return _gameCommands != null && _gameCommands.Profile != null && _pushParams != null && _pushParams.UserInfo.IsPlayer; }
		}

		public void ShowRegisterEmailDialog()
		{
			StateManager.PushState<RegisterEmailState>(_pushParams.UserInfo.Id);
		}
		public void ShowRegisterFbPopup()
		{ 
			// Runs as a coroutine so the wait box stays up across both the Facebook login and the
			// server round trip.
			StartCoroutine(LoginFBProcess());

		}

		public void ShowSelectCoatDialog()
		{
			// Both selection dialogs receive the same editable snapshot, so a pick made there
			// changes only the snapshot, and the view refresh in OnActivate shows it.
			StateManager.PushState<SelectCoat>(SelectUserImageStateId.Coats, _changeableParams);
		}

		public void ShowSelectAvatarDialog()
		{
			StateManager.PushState<SelectCoat>(SelectUserImageStateId.Avatars, _changeableParams);
		}

		/// <summary>
		/// Writes edits into the user record and sends them only when the shown user is the player
		/// and at least one of name, avatar or emblem differs. The state exits in every case, so
		/// unsent edits are dropped with the snapshot.
		/// </summary>
		public void SaveUserInfo()
		{
			IUserInfo profile = _pushParams.UserInfo;
			if (profile.IsPlayer)
			{
				if (profile.Name != _changeableParams.Name
					|| profile.AvatarId != _changeableParams.AvatarId
					|| profile.EmblemId != _changeableParams.EmblemId)
				{
					profile.Name = _changeableParams.Name;
					profile.AvatarId = _changeableParams.AvatarId;
					profile.EmblemId = _changeableParams.EmblemId;
					_gameCommands.Profile.SaveUserInfo(profile, ResolveDependency<IGameSettings>().CurrentLocalization.Name);
				}
			}

			Exit();
		}

		public void DeclareWar(IUserInfo userInfo)
		{
			// Under shield protection, war is declared only when the confirmation popup closes
			// with Ok; any other command leaves relations unchanged.
			if (_gameInfo.Player.Realm.IsUnderShieldProtection)
			{
				var popup = AppTools.ConfirmationBox("diplomacy_state.declare_war_under_shield_warning".Localized(), 
				                                     "diplomacy_state.declare_war_caption".Localized());
				popup.PopupClosed += (sender, e) =>
				{
					if (e.Command == PopupCommandId.Ok)
					{
						DeclareWarToUser(userInfo);
					}
				};
			}
			else
			{
				DeclareWarToUser(userInfo);
			}
		}

		internal void OpenRatingDialog()
		{
			StateManager.PushState<RatingDialogState>(new RatingDialogState.PushParams() { ViewMode = RatingDialogViewModeId.RealmRating});
		}

		public void OfferPeace(IUserInfo userInfo)
		{
			// A pending peace offer from this user takes priority: the mailbox is opened instead
			// of sending a new offer.
			var offer = GameHelpers.FindOfferFromUserToPlayer(userInfo.Id, UserRelationTypeId.Peace);
			if (offer != null)
			{
				_pushParams.GameAppTools.OpenMailbox(0);
			}
			else
			{
				// True when the task manager holds a battle between the player and this user; in
				// that case a warning is shown and no offer is sent.
				bool isUserAvailable = _gameInfo.TaskManager.Battles.ContainsBattleBetweenUsers(_gameInfo.Player.Id, userInfo.Id);
				if (isUserAvailable)
				{
					AppTools.MessageBox(string.Format("diplomacy_state.cannot_offer_status_in_battle_warning".Localized(), 
					                                  MessageHelpers.GetLocalizedOfferName(UserRelationTypeId.Peace), userInfo.Name),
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
			// Same flow as OfferPeace, applied to alliance offers.
			var offer = GameHelpers.FindOfferFromUserToPlayer(userInfo.Id, UserRelationTypeId.Ally);
			if (offer != null)
			{
				_pushParams.GameAppTools.OpenMailbox(0);
			}
			else
			{
				bool isUserAvailable = _gameInfo.TaskManager.Battles.ContainsBattleBetweenUsers(_gameInfo.Player.Id, userInfo.Id);
				if (isUserAvailable)
				{
					AppTools.MessageBox(string.Format("diplomacy_state.cannot_offer_status_in_battle_warning".Localized(), 
					                                  MessageHelpers.GetLocalizedOfferName(UserRelationTypeId.Ally), userInfo.Name),
					                    string.Format("diplomacy_state.offer_status_caption".Localized(), MessageHelpers.GetLocalizedOfferName(UserRelationTypeId.Ally)), 
					                    PopupMessageTypeId.Warning);
				}
				else
				{
					_gameCommands.Diplomacy.OfferAlliance(userInfo);
				}
			}
		}

		public void DissolveAlliance(IUserInfo user)
		{
			// The view is refreshed right after the command rather than waiting for a user update
			// event.
			_gameCommands.Diplomacy.DissolveAlliance(user);
			_stateBehaviour.UpdateView();
		}

		public void CancelPeaceOffer(IDiplomacyOffer offer)
		{
			_gameCommands.Diplomacy.CancelDiplomacyOffer(offer);
		}

		public void OpenChat(IUserInfo userInfo)
		{
			// The private chat opens first; then this state exits, and the parent window exits too
			// when one was given.
			_pushParams.GameAppTools.OpenPrivateChat(userInfo.Id);
			Exit();
			if (_pushParams.ParentWindow != null)
			{
				_pushParams.ParentWindow.Exit();
			}
		}

		public void AskForHelp(IUserInfo user)
		{
			if (user.IsAlly)
			{
				// Only allies are asked. The message text is the key with as many leading
				// characters removed as the localized path string has, and that remainder is
				// passed as both text arguments.
				string fullStringName = "notifications_state.help_request";
				string xmlPath = "notifications_state.xml_path".Localized();
				string text = fullStringName.Remove(0, xmlPath.Length);
                _gameCommands.Messages.SendMessage(user.Id, text, text);
			}
		}

		public sealed override StatePresentationModeId PresentationMode
		{
			get
			{
				return StatePresentationModeId.Modal;
			}
		}

		protected override string GetLevelName()
		{
			return "UserProfile";
		}

		protected override void OnPush(params object[] args)
		{
			base.OnPush(args);

			// Exactly one argument of type PushParams is accepted; any other argument list leaves
			// _pushParams null, and the push fails with an exception.
			if (args.Length == 1 && args[0] is PushParams)
			{
				_pushParams = args[0] as PushParams;
			}
			if (_pushParams == null)
			{
				throw new System.Exception("UserProfileState.PushParams is expected as state argument");
			}
		}

		protected override void OnPop()
		{
			base.OnPop();

			// Handlers are detached only when GameInfo existed, mirroring OnLevelLoaded. The
			// fields are then cleared so a later push starts without stale references.
			if (_gameInfo != null)
			{
				_gameInfo.Users.ObjectChanged -= OnUserInfoAddedOrUpdated;
				_gameInfo.Users.ObjectRemoved -= OnUsersObjectRemoved;

				_gameInfo.NotificationManager.DiplomacyOffers.ObjectAdded -= OnDiplomacyOffersAddedOrUpdated;
				_gameInfo.NotificationManager.DiplomacyOffers.ObjectChanged -= OnDiplomacyOffersAddedOrUpdated;
				_gameInfo.NotificationManager.DiplomacyOffers.ObjectRemoved -= OnDiplomacyOffersObjectRemoved;
			}

			_gameInfo = null;
			_gameCommands = null;
			_changeableParams = null;
			_facebookController = null;
			_serverApi = null;
			_pushParams = null;
		}

		protected override void OnLevelLoaded()
		{
			base.OnLevelLoaded();

			IUserInfo userInfo = _pushParams.UserInfo;
			int rating = userInfo.GlobalRating;
			_stateBehaviour = ContentManager.GetComponent<UserProfileBehaviour>();
			// The snapshot records the user's current values as the baseline that IsChanged
			// compares against.
			_changeableParams = new UserProfileChangableParams(userInfo.Name, userInfo.AvatarId, userInfo.EmblemId);
			_stateBehaviour.Initialize(GameResources, userInfo, _pushParams.WorldName, rating, _changeableParams);

			// Without GameInfo no user or offer updates arrive, and the view keeps the values read
			// here.
			if (_gameInfo != null)
			{
				_gameInfo.Users.ObjectChanged += OnUserInfoAddedOrUpdated;
				_gameInfo.Users.ObjectRemoved += OnUsersObjectRemoved;

				_gameInfo.NotificationManager.DiplomacyOffers.ObjectAdded += OnDiplomacyOffersAddedOrUpdated;
				_gameInfo.NotificationManager.DiplomacyOffers.ObjectChanged += OnDiplomacyOffersAddedOrUpdated;
				_gameInfo.NotificationManager.DiplomacyOffers.ObjectRemoved += OnDiplomacyOffersObjectRemoved;
			}

			UpdateUserView(userInfo);
		}

		protected override void OnActivate(bool firstActivated)
		{
			base.OnActivate(firstActivated);

			// When no edit is pending, the snapshot is reloaded from the user record; a pending
			// edit is kept as it is.
			if (!_changeableParams.IsChanged)
			{
				IUserInfo userInfo = _pushParams.UserInfo;
				_changeableParams.AvatarId = userInfo.AvatarId;
				_changeableParams.EmblemId = userInfo.EmblemId;
				_changeableParams.Name = userInfo.Name;
			}
			_stateBehaviour.UpdateView();
		}

		protected override void OnInitDependencies()
		{
			base.OnInitDependencies();

			_facebookController = ResolveDependency<FacebookController>();
			_serverApi = ResolveDependency<IServerApi>();
			_gameCommands = ResolveDependency<IGameCommands>();
			_gameInfo = GameInfo.Instance;
		}

		private void Update()
		{
			if (_stateBehaviour != null)
			{
				_stateBehaviour.UpdateExperience(_pushParams.UserInfo);
			}
		}

		private System.Collections.IEnumerator LoginFBProcess()
		{
			IPopupController waitPopup = AppTools.WaitBox();
			var notificationManager = ResolveDependency<INotificationService>();

			// The wait box opened above is closed on both branches below before any result popup
			// appears.
			yield return _facebookController.Login();
			if (_facebookController.IsLogined)
			{
				int playerId = _pushParams.UserInfo.Id;
				// Registers the Facebook user id taken from the current access token; the endpoint
				// depends on whether GameInfo exists.
				var registerRequest = CreateRegisterFacebookRequest(_facebookController.CurrentAccessToken.UserId);
				yield return registerRequest.WaitHandle;


				waitPopup.Close();
				if (registerRequest.IsCompletedSuccessfully)
				{
					notificationManager.ShowNotification("login_email.login_success".Localized());
					// update
					UserInfoData data = registerRequest.Result;
					// A returned id that differs from the shown user's id clears the whole state
					// stack and opens the main menu. A matching id updates the local record,
					// either as the player in GameInfo or as the global player.
					if (data.Id != playerId)
					{
						AppTools.StateManager.PopAll();
						AppTools.StateManager.PushState<MainMenuState>();
					}
					else if (_gameInfo != null)
					{
						data.Relation = UserRelationTypeId.Player;
						_gameInfo.Users.AddOrUpdate(data, registerRequest.Timestamp);
					}
					else
					{
						GameInfo.GlobalPlayer.Sync(data, registerRequest.Timestamp);
					}
					_stateBehaviour.PlayHexanitesAnimation(_pushParams.FbLoginAnimationPivot, _pushParams.HudCanvas);
				}
				else
				{
					string errortext = "errors.sapi_common_failure".Localized();
					string responceError = registerRequest.StatusText;
					// The first known error code found in the status text selects the message. For
					// the device duplication code, the server name is read instead from the second
					// comma-separated field of the status text; with no match, the common failure
					// text stays.
					string[] errorCodes = MessageHelpers.GetLoginFacebookErrors();
					for (int i = 0; i < errorCodes.Length; i++)
					{
						if (responceError.Contains(errorCodes[i]))
						{
							if (responceError.Contains("login_facebook.device_dublication_another_server"))
							{
								string serverName = responceError.Split(',')[1];
								errortext = string.Format("login_facebook.device_dublication_another_server".Localized(), serverName);
							}
							else
							{
								errortext = errorCodes[i].Localized();
							}
							break;
						}

					}
					AppTools.MessageBox(errortext, "login_email.login_fail_header".Localized(), PopupMessageTypeId.Error);
					// After a failed link the Facebook session is logged out before the view
					// refresh below.
					yield return _facebookController.Logout();
				}
			}
			else
			{
				waitPopup.Close();
			}

			_stateBehaviour.UpdateView();
		}

		private IServerRequest<UserInfoData> CreateRegisterFacebookRequest(string facebookId)
		{
			if (_gameInfo == null)
			{
				return _serverApi.RegisterFacebookMain(facebookId);
			}
			else
			{
				return _serverApi.RegisterFacebook(facebookId);
			}
		}


		private void UpdateUserView(IUserInfo user)
		{
			if (_stateBehaviour != null)
			{
				// Lookup order is an offer sent to this user, then an alliance offer from the
				// user, then a peace offer; a null result clears the offer shown.
				var offer = GameHelpers.FindOfferToUser(user.Id);
				if (offer == null)
					offer = GameHelpers.FindOfferFromUserToPlayer(user.Id, UserRelationTypeId.Ally);
				if (offer == null)
					offer = GameHelpers.FindOfferFromUserToPlayer(user.Id, UserRelationTypeId.Peace);
				_stateBehaviour.UpdateView();
				_stateBehaviour.SetDiplomacyOffer(offer);
			}
		}

		private void DeclareWarToUser(IUserInfo userInfo)
		{
			_gameCommands.Diplomacy.DeclareWar(userInfo);
			_stateBehaviour.UpdateView();
		}

		private void OnUsersObjectRemoved(object sender, RemoteObjectEventArgs<IUserInfo> e)
		{
			// If the shown user is removed from the user list, the profile closes.
			if (e.Object.Id == _pushParams.UserInfo.Id)
			{
				Exit();
			}
		}

		private void OnUserInfoAddedOrUpdated(object sender, RemoteObjectEventArgs<IUserInfo> e)
		{
			if (e.Object.Id == _pushParams.UserInfo.Id)
			{
				UpdateUserView(e.Object);
			}
		}

		private void OnDiplomacyOffersObjectRemoved(object sender, RemoteObjectEventArgs<IDiplomacyOffer> e)
		{
			if (_stateBehaviour != null)
			{
				IDiplomacyOffer offer = e.Object;
				IUserInfo displayedUser = GameHelpers.GetDisplayedUserForOffer(offer);
				// Only offers whose displayed user is the shown user clear the offer panel; others
				// are ignored.
				if (displayedUser != null && displayedUser.Id == _pushParams.UserInfo.Id)
				{
					_stateBehaviour.SetDiplomacyOffer(null);
				}
			}
		}

		private void OnDiplomacyOffersAddedOrUpdated(object sender, RemoteObjectEventArgs<IDiplomacyOffer> e)
		{
			if (_stateBehaviour != null)
			{
				IDiplomacyOffer offer = e.Object;
				IUserInfo displayedUser = GameHelpers.GetDisplayedUserForOffer(offer);
				// An added or changed offer for the shown user replaces the one displayed, without
				// the priority order used by UpdateUserView.
				if (displayedUser != null && displayedUser.Id == _pushParams.UserInfo.Id)
				{
					_stateBehaviour.SetDiplomacyOffer(offer);
				}
			}
		}

		/// <summary>
		/// Keeps the values captured at construction next to the edited values, and the properties
		/// expose only the edited ones. For example, built with name A, avatar 3 and emblem 5,
		/// setting AvatarId to 4 makes IsChanged true, and setting it back to 3 makes it false
		/// again.
		/// </summary>
		public class UserProfileChangableParams
		{
			private readonly string _name;
			private readonly int _avatarId;
			private readonly int _emblemId;

			private string _newName;
			private int _newAvatarId;
			private int _newEmblemId;

			public UserProfileChangableParams(string name, int avatarId, int emblemId)
			{
				_name = _newName = name;
				_avatarId = _newAvatarId = avatarId;
				_emblemId = _newEmblemId = emblemId;
			}

			public string Name
			{
				get { return _newName; }
				set { _newName = value; }
			}

			public int AvatarId
			{
				get { return _newAvatarId; }
				set { _newAvatarId = value; }
			}

			public int EmblemId
			{
				get { return _newEmblemId; }
				set { _newEmblemId = value; }
			}

			public bool IsChanged
			{
				get { return _name != _newName ||
						_avatarId != _newAvatarId ||
						_emblemId != _newEmblemId; }
			}
		}
	}
}
