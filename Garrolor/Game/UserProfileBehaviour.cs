/*
 * Initialize must run first. It stores the resources, the user and the editable parameters, fills
 * the world name and rating, hooks name edits and sets the experience bar; UpdateView does nothing
 * until then. For the player, the shown name, avatar and emblem come from the changeable
 * parameters, so unsaved edits appear at once. For other users they come from IUserInfo. Every
 * button handler plays the click and forwards to ParentState. SetDiplomacyOffer refreshes only the
 * diplomacy buttons.
 */
using System.Collections;
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
	/// <summary>
	/// View of UserProfileState: a user's name, avatar, coat of arms, level and rating;
	/// the player edits their own profile, for another user the diplomacy actions show by relation.
	/// </summary>
	public class UserProfileBehaviour : GarrolorBehaviour<UserProfileState>
	{
		#region variables

		[Header("Profile")]
		[SerializeField]
		private InputField _userNameField;
		[SerializeField]
		private RectTransform _userNameInputArrowPivot;
		[SerializeField]
		private Image _avatarImage;
		[SerializeField]
		private Image _emblemImage;
		[SerializeField]
		private Text _worldNameText;
		[SerializeField]
		private Text _ratingText;
		[SerializeField]
		private Text _relationText;
		[SerializeField]
		private UserExperienceBehaviour _experience;

		[Header("Own profile")]
		[SerializeField]
		private GameObject _playerButtonsRoot;
		[SerializeField]
		private GameObject _registerEmailButton;
		[SerializeField]
		private GameObject _facebookButton;

		[Header("Diplomacy")]
		[SerializeField]
		private GameObject _diplomacyButtonsRoot;
		[SerializeField]
		private GameObject _declareWarButton;
		[SerializeField]
		private GameObject _offerPeaceButton;
		[SerializeField]
		private GameObject _offerAllianceButton;
		[SerializeField]
		private GameObject _dissolveAllianceButton;
		[SerializeField]
		private GameObject _askForHelpButton;
		[SerializeField]
		private GameObject _offerPendingRoot;
		[SerializeField]
		private GameObject _cancelOfferButton;
		[SerializeField]
		private GameObject _incomingOfferRoot;

		[Header("Tutorial")]
		[SerializeField]
		private GameObject[] _hiddenInCompactMode;
		[SerializeField]
		private GameObject[] _hiddenInTutorial2Mode;

		[Header("Facebook reward")]
		[SerializeField]
		private StorePurchaseAnimation _hexanitesAnimation;

		private IGameResources _gameResources;
		private IUserInfo _userInfo;
		/// <summary>
		/// Holds the player's pending edits. OnUserNameEdited writes into it and UpdateView reads
		/// from it, so the view shows edits before ParentState.SaveUserInfo runs.
		/// </summary>
		private UserProfileState.UserProfileChangableParams _changeableParams;
		/// <summary>
		/// The offer between the player and the viewed user, or null when there is none. It drives
		/// the pending and cancel controls.
		/// </summary>
		private IDiplomacyOffer _offer;

		#endregion variables

		#region properties

		[Tutorial]
		public InputField UserNameField
		{
			get { return _userNameField; }
		}

		[Tutorial]
		public RectTransform UserNameInputArrowPivot
		{
			get { return _userNameInputArrowPivot; }
		}

		#endregion properties

		public void Initialize(IGameResources gameResources, IUserInfo userInfo, string worldName, int rating, UserProfileState.UserProfileChangableParams changeableParams)
		{
			_gameResources = gameResources;
			_userInfo = userInfo;
			_changeableParams = changeableParams;

			_worldNameText.text = worldName;
			_ratingText.text = rating.ToString();
			_userNameField.onEndEdit.AddListener(OnUserNameEdited);
			// Initialize uses the Force variant; later changes go through UpdateExperience, which
			// calls SetPlayerLevelProgress.
			_experience.ForceSetPlayerLevelProgress(userInfo.Level.LevelXp, userInfo.Level.Xp, userInfo.Level.Level);

			UpdateView();
		}

		public void UpdateView()
		{
			// There is nothing to show before Initialize, or after OnDestroy has cleared the user.
			if (_userInfo == null)
			{
				return;
			}

			bool isPlayer = _userInfo.IsPlayer;

			_userNameField.text = isPlayer ? _changeableParams.Name : _userInfo.Name;
			_userNameField.interactable = isPlayer;
			// The avatar and emblem ids index UserAvatars and UserEmblems directly.
			_avatarImage.sprite = _gameResources.UserAvatars[isPlayer ? _changeableParams.AvatarId : _userInfo.AvatarId];
			_emblemImage.sprite = _gameResources.UserEmblems[isPlayer ? _changeableParams.EmblemId : _userInfo.EmblemId];
			// The relation text is optional; the null check lets a prefab leave it unassigned.
			if (_relationText != null)
			{
				_relationText.text = isPlayer ? string.Empty : MessageHelpers.GetLocalizedUserRelationTypeId(_userInfo.Relation);
			}

			_playerButtonsRoot.SetActive(isPlayer);
			if (isPlayer)
			{
				// Each button is shown only while the player still lacks that link: an empty Email
				// shows the register button, and an empty FacebookId shows the Facebook button.
				_registerEmailButton.SetActive(string.IsNullOrEmpty(_userInfo.Email));
				_facebookButton.SetActive(string.IsNullOrEmpty(_userInfo.FacebookId));
			}

			_diplomacyButtonsRoot.SetActive(!isPlayer);
			if (!isPlayer)
			{
				UpdateDiplomacyButtons();
			}
		}

		public void UpdateExperience(IUserInfo userInfo)
		{
			_experience.SetPlayerLevelProgress(userInfo.Level.LevelXp, userInfo.Level.Xp, userInfo.Level.Level);
		}

		/// <summary>The offer between the player and the user, or null.</summary>
		public void SetDiplomacyOffer(IDiplomacyOffer offer)
		{
			_offer = offer;
			// The player's own profile has no diplomacy buttons. The check also skips the update
			// before Initialize has set the user.
			if (_userInfo != null && !_userInfo.IsPlayer)
			{
				UpdateDiplomacyButtons();
			}
		}

		/// <summary>Hexanites fly from the pivot to the HUD (the reward of a Facebook login).</summary>
		public void PlayHexanitesAnimation(Transform pivot, Canvas hudCanvas)
		{
			// If the animation or either argument is missing, nothing plays.
			if (_hexanitesAnimation != null && pivot != null && hudCanvas != null)
			{
				_hexanitesAnimation.Initialize(pivot, hudCanvas);
				StartCoroutine(PlayHexanitesAnimation());
			}
		}

		public void SetCompactMode()
		{
			SetActive(_hiddenInCompactMode, false);
		}

		public void SetTutorial2Mode()
		{
			SetActive(_hiddenInTutorial2Mode, false);
		}

		#region buttons

		public void OnSaveClicked()
		{
			OnButtonClick();
			ParentState.SaveUserInfo();
		}

		public void OnSelectAvatarClicked()
		{
			OnButtonClick();
			ParentState.ShowSelectAvatarDialog();
		}

		public void OnSelectCoatClicked()
		{
			OnButtonClick();
			ParentState.ShowSelectCoatDialog();
		}

		public void OnRegisterEmailClicked()
		{
			OnButtonClick();
			ParentState.ShowRegisterEmailDialog();
		}

		public void OnFacebookClicked()
		{
			OnButtonClick();
			ParentState.ShowRegisterFbPopup();
		}

		public void OnRatingClicked()
		{
			OnButtonClick();
			ParentState.OpenRatingDialog();
		}

		public void OnDeclareWarClicked()
		{
			OnButtonClick();
			ParentState.DeclareWar(_userInfo);
		}

		public void OnOfferPeaceClicked()
		{
			OnButtonClick();
			ParentState.OfferPeace(_userInfo);
		}

		public void OnOfferAllianceClicked()
		{
			OnButtonClick();
			ParentState.OfferAlliance(_userInfo);
		}

		public void OnDissolveAllianceClicked()
		{
			OnButtonClick();
			ParentState.DissolveAlliance(_userInfo);
		}

		public void OnCancelOfferClicked()
		{
			OnButtonClick();
			// With no offer stored, the click only plays the button sound.
			if (_offer != null)
			{
				ParentState.CancelPeaceOffer(_offer);
			}
		}

		public void OnChatClicked()
		{
			OnButtonClick();
			ParentState.OpenChat(_userInfo);
		}

		public void OnAskForHelpClicked()
		{
			OnButtonClick();
			ParentState.AskForHelp(_userInfo);
		}

		#endregion buttons

		private void UpdateDiplomacyButtons()
		{
			// An offer counts as outgoing when its sender is not the viewed user; every other
			// non-null offer is incoming. For example, when viewing user 7, an offer from user 7
			// is incoming and any other sender makes it outgoing.
			bool isOutgoingOffer = _offer != null && _offer.SenderUserId != _userInfo.Id;
			bool isIncomingOffer = _offer != null && !isOutgoingOffer;
			bool isAlly = _userInfo.IsAlly;
			bool isEnemy = _userInfo.IsEnemy;

			// A neutral user shows declare war and, unless an outgoing offer is pending, offer
			// alliance. An enemy shows offer peace unless an outgoing offer is pending. An ally
			// shows dissolve alliance and ask for help.
			_declareWarButton.SetActive(!isAlly && !isEnemy);
			_offerPeaceButton.SetActive(isEnemy && !isOutgoingOffer);
			_offerAllianceButton.SetActive(!isAlly && !isEnemy && !isOutgoingOffer);
			_dissolveAllianceButton.SetActive(isAlly);
			_askForHelpButton.SetActive(isAlly);
			_offerPendingRoot.SetActive(isOutgoingOffer);
			_cancelOfferButton.SetActive(isOutgoingOffer);
			// The incoming-offer root is optional in the prefab.
			if (_incomingOfferRoot != null)
			{
				_incomingOfferRoot.SetActive(isIncomingOffer);
			}
		}

		private void OnUserNameEdited(string name)
		{
			// Empty input and edits on another user's profile leave the pending name unchanged.
			if (_userInfo != null && _userInfo.IsPlayer && !string.IsNullOrEmpty(name))
			{
				_changeableParams.Name = name;
			}
		}

		private IEnumerator PlayHexanitesAnimation()
		{
			yield return _hexanitesAnimation.Play();
		}

		private static void SetActive(GameObject[] objects, bool active)
		{
			// A null array from the inspector is allowed and does nothing.
			if (objects == null)
			{
				return;
			}

			foreach (var go in objects)
			{
				go.SetActive(active);
			}
		}

		private void OnDestroy()
		{
			// Clearing the references makes UpdateView and SetDiplomacyOffer no-ops for a
			// destroyed view.
			_gameResources = null;
			_userInfo = null;
			_changeableParams = null;
			_offer = null;
		}
	}
}
