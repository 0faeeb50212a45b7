/*
 * Renders one other user's entry in the diplomacy window. It shows the avatar and name, and
 * decides which buttons, pending markers and animations appear from the user's relation, the
 * user's shield state and the currently pending offer. Initialize must run before UpdateView,
 * because UpdateView reads the stored resources and user; SetDiplomacyOffer only stores the
 * optional offer, and UpdateView applies it. Start links each Unity button to a private handler
 * that re-raises the click as an event carrying the stored IUserInfo, or the stored offer for
 * cancel. Some handlers also change button state locally until the next UpdateView.
 */
using PrineFen.Foundation;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    // responsible for showing different buttons and animations for Diplomacy state based on passed IUserInfo
    // also responsible for transforming button clicked events (click event doesnt contain IUserInfo data)
    // to button clicked events using IUserInfo
    public class DiplomacyContentBehaviour : MonoBehaviour, IMvcView, IMvcView<IUserInfo>
    {
        [SerializeField]
        [Header("User info")]
        Image _avatar;

        [SerializeField]
        Text _name;

        [SerializeField]
        [Header("Buttons")]
        Button _declareWarButton;

        [SerializeField]
        Button _offerPeaceButton;

        [SerializeField]
        Button _offerAllianceButton;

        [SerializeField]
        Button _openChatButton;

        [SerializeField]
        Button _infoButton;

        [SerializeField]
        Button _cancelOfferButton;

        [SerializeField]
        Button _visitCapitalButton;

        [SerializeField]
        Button _helpRequestButton;

        [SerializeField]
        Button _dissolveAllianceButton;

        /// <summary>
        /// UpdateView shows this marker, like the one below, when the pending offer's sender is
        /// this entry's user; OnFriendOfferButtonClicked reads its active state to decide whether
        /// to switch to the waiting layout.
        /// </summary>
        [SerializeField]
        [Header("Pending")]
        GameObject _peaceOfferToUserPending;

        [SerializeField]
        GameObject _allyOfferToUserPending;

        /// <summary>
        /// UpdateView shows both animations together when the pending offer's recipient is this
        /// entry's user, whatever kind of offer it is.
        /// </summary>
        [SerializeField]
        [Header("Animation")]
        RotateAxisUiAnimation _offerPeacePendingAnimation;

        [SerializeField]
        RotateAxisUiAnimation _offerAlliancePendingAnimation;

        /// <summary>
        /// Set by Initialize and read on every UpdateView; UpdateView fails with a null reference
        /// if Initialize was not called first.
        /// </summary>
        IGameResources _gameResources;

        IUserInfo _userInfo;

        /// <summary>
        /// Null means no offer; only a Pending offer changes the layout in UpdateView.
        /// </summary>
        IDiplomacyOffer _offer;

        /// <summary>
        /// Backing delegates for the explicit event accessors below; each stays null until
        /// something subscribes, so every handler checks for null before invoking.
        /// </summary>
        System.Action<IUserInfo> _declareWarClicked;

        System.Action<IUserInfo> _offerPeaceClicked;

        System.Action<IUserInfo> _offerAllianceClicked;

        System.Action<IUserInfo> _dissolveAllianceClicked;

        System.Action<IUserInfo> _visitCapitalClicked;

        System.Action<IUserInfo> _openChatClicked;

        System.Action<IUserInfo> _infoClicked;

        System.Action<IUserInfo> _helpRequstClicked;

        /// <summary>
        /// Unlike the other events, this one carries the stored offer rather than the user, so
        /// subscribers receive null if SetDiplomacyOffer was never called.
        /// </summary>
        System.Action<IDiplomacyOffer> _cancelOfferClicked;

        /// <summary>
        /// Each accessor pair only adds to or removes from its backing delegate, which lets the
        /// Unity click handlers raise the event with data the click itself lacks.
        /// </summary>
        public event System.Action<IUserInfo> DeclareWarClicked
        {
            add
            {
                _declareWarClicked += value;
            }
            remove
            {
                _declareWarClicked -= value;
            }
        }

        public event System.Action<IUserInfo> OfferPeaceClicked
        {
            add
            {
                _offerPeaceClicked += value;
            }
            remove
            {
                _offerPeaceClicked -= value;
            }
        }

        public event System.Action<IUserInfo> OfferAllianceClicked
        {
            add
            {
                _offerAllianceClicked += value;
            }
            remove
            {
                _offerAllianceClicked -= value;
            }
        }

        public event System.Action<IUserInfo> DissolveAllianceClicked
        {
            add
            {
                _dissolveAllianceClicked += value;
            }
            remove
            {
                _dissolveAllianceClicked -= value;
            }
        }

        public event System.Action<IUserInfo> VisitCapitalClicked
        {
            add
            {
                _visitCapitalClicked += value;
            }
            remove
            {
                _visitCapitalClicked -= value;
            }
        }

        public event System.Action<IUserInfo> OpenChatClicked
        {
            add
            {
                _openChatClicked += value;
            }
            remove
            {
                _openChatClicked -= value;
            }
        }

        public event System.Action<IUserInfo> InfoClicked
        {
            add
            {
                _infoClicked += value;
            }
            remove
            {
                _infoClicked -= value;
            }
        }

        public event System.Action<IUserInfo> HelpRequstClicked
        {
            add
            {
                _helpRequstClicked += value;
            }
            remove
            {
                _helpRequstClicked -= value;
            }
        }

        public event System.Action<IDiplomacyOffer> CancelOfferClicked
        {
            add
            {
                _cancelOfferClicked += value;
            }
            remove
            {
                _cancelOfferClicked -= value;
            }
        }

        /// <summary>
        /// Only stores the references and redraws nothing; call UpdateView afterwards to show this
        /// user.
        /// </summary>
        public void Initialize(IGameResources gameResources, IUserInfo userInfo)
        {
            _gameResources = gameResources;
            _userInfo = userInfo;
        }

        /// <summary>
        /// Passing null clears the offer, and the buttons change only on the next UpdateView.
        /// </summary>
        public void SetDiplomacyOffer(IDiplomacyOffer offer)
        {
            _offer = offer;
        }

        /// <summary>
        /// Unity calls Start once before the first frame, so listeners are added once per
        /// component; any button left unassigned in the inspector is skipped by
        /// SetOnClickListenerToButton.
        /// </summary>
        void Start()
        {
            SetOnClickListenerToButton(_declareWarButton, OnDeclareWarClicked);
            SetOnClickListenerToButton(_helpRequestButton, OnHelpRequstClicked);
            SetOnClickListenerToButton(_dissolveAllianceButton, OnDissolveAllianceClicked);
            SetOnClickListenerToButton(_offerPeaceButton, OnOfferPeaceClicked);
            SetOnClickListenerToButton(_offerAllianceButton, OnOfferAllianceClicked);
            SetOnClickListenerToButton(_cancelOfferButton, OnCancelOfferClicked);
            SetOnClickListenerToButton(_visitCapitalButton, OnVisitCapitalClicked);
            SetOnClickListenerToButton(_openChatButton, OnOpenChatClicked);
            SetOnClickListenerToButton(_infoButton, OnInfoClicked);
        }

        /// <summary>
        /// Drops the subscriber lists assigned here so that a destroyed entry stops holding
        /// references to its listeners.
        /// </summary>
        void OnDestroy()
        {
            _declareWarClicked = null;
            _helpRequstClicked = null;
            _offerPeaceClicked = null;
            _offerAllianceClicked = null;
            _cancelOfferClicked = null;
            _visitCapitalClicked = null;
            _openChatClicked = null;
        }

        public IUserInfo Model
        {
            get
            {
                return _userInfo;
            }
        }

        /// <summary>
        /// Maps the view interface's flag onto MonoBehaviour.enabled, which stops Unity callbacks
        /// such as Update but does not hide the GameObject.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                enabled = value;
            }
        }

        /// <summary>
        /// Recomputes every visible part of the entry from scratch. For example, take relation
        /// Peace, no shield and a pending offer whose recipient is this user. Declare war is hidden
        /// because an offer exists, the alliance button shows but cannot be clicked, cancel shows
        /// and can be clicked, and both animations run.
        /// </summary>
        public void UpdateView()
        {
            // AvatarId must be a valid key into UserAvatars, or this lookup fails before any part
            // of the view is updated.
            Sprite avatarSprite = _gameResources.UserAvatars[_userInfo.AvatarId];
            UserRelationTypeId relation = _userInfo.Relation;
            // An offer with any status other than Pending counts as no offer here.
            bool isOfferExists = _offer != null
                && _offer.OfferStatus == OfferStatusId.Pending;

            // The two flags below cannot both be true unless one offer names this user as both
            // sender and recipient.
            bool isOfferToUser = isOfferExists
                && _offer.RecipientUserId == _userInfo.Id;

            bool isOfferFromUser = isOfferExists
                && _offer.SenderUserId == _userInfo.Id;

            bool isUnderShield = _userInfo.Realm.IsUnderShieldProtection;

            _avatar.sprite = avatarSprite;
            _name.text = _userInfo.Name;
            // Declare war needs Peace relation, no shield on this user's realm, and no pending
            // offer in either direction.
            _declareWarButton.gameObject.SetActive(!isUnderShield && !isOfferExists && relation == UserRelationTypeId.Peace);
            _offerPeaceButton.gameObject.SetActive(relation == UserRelationTypeId.War);
            _offerAllianceButton.gameObject.SetActive(relation == UserRelationTypeId.Peace);
            _helpRequestButton.gameObject.SetActive(relation == UserRelationTypeId.Friend);
            _dissolveAllianceButton.gameObject.SetActive(relation == UserRelationTypeId.Friend);
            // Whether a button is clickable is set separately from whether it is shown, so a
            // hidden button may still carry either value until its relation makes it visible.
            _offerPeaceButton.interactable = !isOfferToUser;
            _offerAllianceButton.interactable = !isOfferToUser;
            _declareWarButton.interactable = !isOfferToUser;
            _dissolveAllianceButton.interactable = !isOfferToUser;
            _cancelOfferButton.interactable = isOfferToUser;
            _cancelOfferButton.gameObject.SetActive(isOfferToUser);
            _offerAlliancePendingAnimation.gameObject.SetActive(isOfferToUser);
            _offerPeacePendingAnimation.gameObject.SetActive(isOfferToUser);
            _peaceOfferToUserPending.SetActive(isOfferFromUser);
            _allyOfferToUserPending.SetActive(isOfferFromUser);
        }
            

        void OnDeclareWarClicked()
        {
            if (_declareWarClicked != null)
            {
                _declareWarClicked(_userInfo);
            }
        }

        /// <summary>
        /// Subscribers run first, and then the clicked button is switched to the waiting layout on
        /// the spot, without waiting for an offer update.
        /// </summary>
        void OnOfferPeaceClicked()
        {
            if (_offerPeaceClicked != null)
            {
                _offerPeaceClicked(_userInfo);
            }

            OnFriendOfferButtonClicked(_offerPeaceButton);
        }

        void OnOfferAllianceClicked()
        {
            if (_offerAllianceClicked != null)
            {
                _offerAllianceClicked(_userInfo);
            }

            OnFriendOfferButtonClicked(_offerAllianceButton);
        }

        void OnDissolveAllianceClicked()
        {
            if (_dissolveAllianceClicked != null)
            {
                _dissolveAllianceClicked(_userInfo);
            }
        }

        void OnVisitCapitalClicked()
        {
            if (_visitCapitalClicked != null)
            {
                _visitCapitalClicked(_userInfo);
            }
        }

        void OnOpenChatClicked()
        {
            if (_openChatClicked != null)
            {
                _openChatClicked(_userInfo);
            }
        }

        void OnInfoClicked()
        {
            if (_infoClicked != null)
            {
                _infoClicked(_userInfo);
            }
        }

        /// <summary>
        /// Disables cancel straight after raising the event, so repeated taps do nothing until an
        /// UpdateView with an offer to this user enables it again.
        /// </summary>
        void OnCancelOfferClicked()
        {
            if (_cancelOfferClicked != null)
            {
                _cancelOfferClicked(_offer);
            }
            _cancelOfferButton.interactable = false;
        }

        /// <summary>
        /// The cooldown starts before subscribers run. The coroutine belongs to this component, so
        /// deactivating the GameObject stops it and can leave the button disabled.
        /// </summary>
        void OnHelpRequstClicked()
        {
            this.StartCoroutine(SendHelpRequestCooldownAnimation());
            if (_helpRequstClicked != null)
            {
                _helpRequstClicked(_userInfo);
            }
        }

        /// <summary>
        /// Acts only for the peace and alliance buttons, and only when neither marker for an offer
        /// from this user is active. It then disables the clicked button, shows cancel as not yet
        /// clickable, and hides declare war.
        /// </summary>
        void OnFriendOfferButtonClicked(Button button)
        {
            if (button == _offerPeaceButton || button == _offerAllianceButton)
            {
                if (!_allyOfferToUserPending.activeSelf && !_peaceOfferToUserPending.activeSelf)
                {
                    button.interactable = false;
                    _cancelOfferButton.interactable = false;
                    _declareWarButton.gameObject.SetActive(false);
                    _cancelOfferButton.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// WaitForSeconds uses scaled time, so the one-second lock follows Time.timeScale.
        /// </summary>
        System.Collections.IEnumerator SendHelpRequestCooldownAnimation()
        {
            _helpRequestButton.interactable = false;
            yield return new WaitForSeconds(1.0f);
            _helpRequestButton.interactable = true;
        }

        /// <summary>
        /// Tolerates null buttons, so an entry prefab may leave out any of the buttons.
        /// </summary>
        void SetOnClickListenerToButton(Button button, UnityEngine.Events.UnityAction listener)
        {
            if (button != null)
            {
                button.onClick.AddListener(listener);
            }
        }
    }
}
