/*
 * Renders one chat list row from a ChatElementData: level and names in the header, a relative
 * "time ago" label, a truncated message preview, an optional warning, an online-status icon and a
 * highlight colour for new incoming contact messages. Initialize stores the services and rebuilds
 * every part of the row, but only when it receives a different data instance. Update then
 * refreshes the time label every 30 seconds. Whenever the message text changes, a coroutine
 * measures the active content at end of frame, writes the total to the LayoutElement and then asks
 * the ExtendedScrollRect to refresh its content. A click is forwarded through OnButtonClick only
 * when the row has a sender.
 */
using System;
using System.Collections;
using Garrolor.Localization;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Garrolor.Game {
    [RequireComponent(typeof(Button))]
    public class ChatElement : MonoBehaviour {
        /// <summary>
        /// Preview limit in characters: GetShortMessage cuts longer texts to this length and
        /// appends " ...", so a 300-character message shows its first 250 characters plus the
        /// suffix.
        /// </summary>
        private const int MaxPreviewMessageCharts = 250;
        /// <summary>
        /// Seconds between refreshes of the time label, counted in Update through _timeAccumulator.
        /// </summary>
        private const float _timeUpdateInterval = 30f;

        [SerializeField] private ChatManager _chatManager;
        
        [SerializeField]
        [Header("Header")]
        private Text _levelText;
        [SerializeField] private Text _senderNameText;
        [SerializeField] private Text _spacerText;
        [SerializeField] private Text _recipientNameText;
        [SerializeField] private Text _timeText;

        [SerializeField]
        [Header("Message")]
        private Text _messageText;
        [SerializeField] private Text _warningText;
        /// <summary>
        /// Rects whose heights UpdateContentSize adds together, counting only those active in the
        /// hierarchy.
        /// </summary>
        [SerializeField] private RectTransform[] _content;

        [SerializeField]
        [Header("OnlineSatus")]
        private GameObject _statusGo;
        [SerializeField] private Image _statusImage;
        [SerializeField] private Sprite _onlineSprite;
        [SerializeField] private Sprite _offlineSprite;
        [SerializeField] private Sprite _undefindSprite;

        [SerializeField]
        [Header("BackGround")]
        private Image _backGround;
        [SerializeField] private Color _default;
        [SerializeField] private Color _newMessage;

        [SerializeField] private LayoutElement _layoutElement;
        [SerializeField] private ExtendedScrollRect _extendedScrollRect;

        private GameInfo _gameInfo;
        private IGameResources _gameResources;
        private ChatElementData _data;
        /// <summary>
        /// Seconds since the time label was last refreshed; Initialize resets it to zero when new
        /// data arrives.
        /// </summary>
        private float _timeAccumulator;
        private bool _fullMessage;

        public event Action<ChatElement> OnButtonClick;

        public ChatElementData Data { get { return _data; } }

        /// <summary>
        /// Moves from the pivot to the vertical centre in local space, then converts that point to
        /// world space. For example, pivot y 1 and height 100 give a local y of -50.
        /// </summary>
        public float GetCenterYInWorldCoordinates() {
            var rectTransform = GetComponent<RectTransform>();
            var localPosition = Vector3.zero;
            localPosition.y += (0.5f - rectTransform.pivot.y) * rectTransform.rect.height;
            return rectTransform.TransformPoint(localPosition).y;
        }

        public void Initialize(GameInfo gameInfo, IGameResources gameResources, ChatElementData data) {
            _gameInfo = gameInfo;
            _gameResources = gameResources;

            // Plain reference comparison, so passing the same instance again keeps the current
            // display and only swaps the services. StopAllCoroutines cancels a pending resize that
            // belonged to the previous data before the row is refilled.
            if (_data != data) {
                _data = data;
                _timeAccumulator = 0f;
                StopAllCoroutines();
                FillSenderData();
                UpdateTime();
                UpdateMessage();
                UpdateOnlineStatus();
            }
        }

        /// <summary>
        /// Expects _data and its Message to be set. It replaces the truncated preview with the full
        /// text and measures the row again.
        /// </summary>
        public void ShowFullMessage() {
            _messageText.text = _data.Message.Text;
            StartCoroutine(UpdateContentSize());
        }
        
        private void UpdateMessage() {
            if (_data.Message != null) {
                _messageText.text = GetShortMessage();
                _messageText.gameObject.SetActive(true);
            }
            else {
                _messageText.text = string.Empty;
                _messageText.gameObject.SetActive(false);
            }

            // Visibility is set first, and the text is assigned only when the warning is shown.
            _warningText.gameObject.SetActive(!string.IsNullOrEmpty(Data.WarningMessage));
            if (_warningText.gameObject.activeSelf) {
                _warningText.text = Data.WarningMessage;    
            }

            var isContactsChat = _data.ChatTab == ChatTab.Contacts;
            var isNewMessage = _data.Message != null && _data.Message.IsNew;
            var isMessageReceived = _data.Sender == null || !_data.Sender.IsPlayer;
            // Highlight applies only on the Contacts tab, when a sender exists, is not the player,
            // and the message is flagged new; every other case gets the default colour.
            _backGround.color = _data.Sender != null && isContactsChat && isNewMessage && isMessageReceived ? 
                _newMessage : _default;

            // Height is measured in a coroutine after the end of the frame rather than right away.
            StartCoroutine(UpdateContentSize());
        }

        private void Awake() {
            GetComponent<Button>().onClick.AddListener(OnButtonClickCallback);
        }

        private void Start() {
            _spacerText.text = "chat.specer_text".Localized();
        }

        /// <summary>
        /// Subtracting the interval keeps the overshoot; for example, 30.02 s leaves 0.02 s toward
        /// the next refresh, and at most one refresh happens per frame.
        /// </summary>
        private void Update() {
            _timeAccumulator += Time.deltaTime;

            if (_timeAccumulator > _timeUpdateInterval) {
                _timeAccumulator -= _timeUpdateInterval;
                UpdateTime();
            }
        }
        
        private void OnButtonClickCallback() {
            // Rows without a sender never raise OnButtonClick.
            if (_data.Sender != null && OnButtonClick != null) {
                OnButtonClick(this);
            }
        }

        /// <summary>
        /// The warning text is measured apart from _content and added on top. preferredHeight is
        /// written only when it differs by more than float.Epsilon, and the scroll rect is
        /// refreshed one end-of-frame later, so an unchanged height causes no scroll update. With
        /// no LayoutElement assigned, nothing is written.
        /// </summary>
        private IEnumerator UpdateContentSize() {
            yield return new WaitForEndOfFrame();
            
            var height = 0f;
            
            foreach (var contentTransform in _content) {
                if (contentTransform.gameObject.activeInHierarchy) {
                    height += contentTransform.rect.height;
                }
            }

            if (_warningText.gameObject.activeSelf) {
                height += _warningText.rectTransform.rect.height;
            }

            if (_layoutElement != null && Mathf.Abs(_layoutElement.preferredHeight - height) > float.Epsilon) {
                _layoutElement.preferredHeight = height;

                yield return new WaitForEndOfFrame();
                _extendedScrollRect.UpdateContent();
            }
        }

        private void UpdateOnlineStatus() {
            IUserInfo userInfo = null;
            
            // The icon shows the other party. On Contacts that is the recipient when the player
            // sent the message and the sender otherwise; on Private it is only a sender who is not
            // the player. A null userInfo hides the icon, which is also what happens after the
            // unknown-tab error.
            switch (_data.ChatTab) {
                case ChatTab.Contacts:
                    if (_data.Sender != null) {
                        userInfo = _data.Sender.IsPlayer ? _data.Recipient : _data.Sender;
                    }
                    break;
                case ChatTab.Private:
                    if (_data.Sender != null && !_data.Sender.IsPlayer) {
                        userInfo = _data.Sender;
                    }
                    break;
                default:
                    Debug.LogError("unknown chat tab '" + _data.ChatTab + "'");
                    break;
            }

            SetOnlineStatus(userInfo);
        }

        private string GetShortMessage() {
            var result = _data.Message != null ? _data.Message.Text : string.Empty;

            if (result.Length > MaxPreviewMessageCharts) {
                result = result.Substring(0, MaxPreviewMessageCharts) + " ...";
            }

            return result;
        }

        private void UpdateTime() {
            _timeText.gameObject.SetActive(_data.Message != null);

            if (_data.Message != null) {
                // Age is measured from the message's receive time against local DateTime.Now.
                var ts = DateTime.Now - _data.Message.ReceiveTime;
                _timeText.text = MessageHelpers.GetLocalizedTimeSpanAgo(ts);
            }
        }

        private void FillSenderData() {
            // On Contacts, a message the player sent shows only the recipient, with the spacer
            // only when a message exists. Anything else shows only the sender. An unknown tab logs
            // an error and falls back to the placeholder header.
            switch (_data.ChatTab) {
                case ChatTab.Contacts:
                    if (_data.Sender != null && _data.Sender.IsPlayer) {
                        Show(null, _data.Recipient, _data.Message != null);
                    }
                    else {
                        Show(_data.Sender, null, false);
                    }
                    break;
                case ChatTab.Private:
                    Show(_data.Sender, null, false);
                    break;
              default:
                  Debug.LogError("Unknown state chat tab '" + _data.ChatTab + "'");
                  Show(null, null, false);
                  break;
            }
        }

        /// <summary>
        /// With no user at all, the row shows a localized no-level and out-of-world placeholder in
        /// the colour for Other. Otherwise each name label is shown only for its non-null user, and
        /// the level text ends as the sender's level whenever a sender is given, because that
        /// branch assigns it last.
        /// </summary>
        private void Show(IUserInfo sender, IUserInfo recipient, bool showSpacer) {
            if (sender == null && recipient == null) {
                _levelText.text = "users.no_level".Localized();
                _senderNameText.text = "users.out_of_world".Localized();
                _senderNameText.color = _gameResources.GetUserColor(UserRelationTypeId.Other);
                _senderNameText.gameObject.SetActive(true);
                _recipientNameText.gameObject.SetActive(false);
                _spacerText.gameObject.SetActive(false);
            }
            else {
                _levelText.text = sender != null ? sender.Level.Level.ToString() : recipient.Level.Level.ToString();

                _recipientNameText.gameObject.SetActive(recipient != null);
                if (_recipientNameText.gameObject.activeSelf) {
                    _levelText.text = recipient.Level.Level.ToString();
                    _recipientNameText.text = recipient.Name;
                    SetTextColorByRelation(_recipientNameText, recipient.Id);
                }

                _senderNameText.gameObject.SetActive(sender != null);
                if (_senderNameText.gameObject.activeSelf) {
                    _levelText.text = sender.Level.Level.ToString();
                    _senderNameText.text = sender.Name;
                    SetTextColorByRelation(_senderNameText, sender.Id);
                }

                _spacerText.gameObject.SetActive(showSpacer);
            }
        }

        /// <summary>
        /// Looks up the player's relation to userId in GameInfo.Users and colours the label with
        /// the matching resource colour.
        /// </summary>
        private void SetTextColorByRelation(Text uiText, int userId) {
            var relation = _gameInfo.Users.GetRelation(userId);
            uiText.color = _gameResources.GetUserColor(relation);
        }
        
        /// <summary>
        /// The icon is hidden when userInfo is null. An unrecognized status logs an error and
        /// leaves the sprite unchanged.
        /// </summary>
        private void SetOnlineStatus(IUserInfo userInfo) {
            _statusImage.gameObject.SetActive(userInfo != null);

            if (_statusImage.gameObject.activeSelf) {
                var status = userInfo.ChatStatus.OnlineStatus;

                switch (status) {
                    case UserOnlineStatusId.Online:
                        _statusImage.sprite = _onlineSprite;
                        break;
                    case UserOnlineStatusId.Offline:
                        _statusImage.sprite = _offlineSprite;
                        break;
                    default:
                        Debug.LogError(string.Format("Unknown status passed '{0}'", status));
                        break;
                }
            }
        }
    }
}
