/*
 * Runs the chat panel: it opens and closes it with animations, lists either the player's
 * conversations or one private conversation, and passes sending, muting, profile and map actions
 * on to the game's services. Clicks and API calls only change the state or set a rebuild flag.
 * Update moves the open/close state forward once an animation reports it has finished, and
 * rebuilds the list from GameInfo while the flag is set; it can only rebuild after Initialize has
 * run. Chat and user events also set the flag, so many changes within one frame cost a single
 * rebuild.
 */
using System;
using System.Collections.Generic;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game {
    public class ChatManager : MonoBehaviour, IChatService, IHideablePanel {
        /// <summary>
        /// Raised on each OnClick with BoxOpen or BoxClose, chosen from the state after the click.
        /// </summary>
        public event Action<ButtonClickId> ButtonClickEvent;

        [Header("Container")]
        [SerializeField] private Transform _elementsRoot;
        [SerializeField] private ChatElement _elementPrefab;
        [SerializeField] private ChatSubMenu _subMenu;
        [SerializeField] private ChatNotificationController _notificationController;

        [Header("Tabs")]
        [SerializeField] private Button _contactsTabButton;
        [SerializeField] private Button _privateTabButton;
        [SerializeField] private Text _privateTabText;

        [Header("Input")]
        [SerializeField] private InputField _messageInput;
        [SerializeField] private Button _sendButton;

        [Header("Button")]
        [SerializeField] private Button _openCloseButton;

        [Header("Animation")]
        [SerializeField] private MoveUIAnimation _openAnimation;
        [SerializeField] private MoveUIAnimation _closeAnimation;

        [Header("External")]
        [SerializeField] private UnitUiGroupViewManager _armyManager;

        /// <summary>
        /// Pool of row views reused across rebuilds; rows beyond the current data are hidden, not
        /// destroyed.
        /// </summary>
        private readonly List<ChatElement> _elements = new List<ChatElement>();

        private GameInfo _gameInfo;
        private IGameResources _gameResources;
        private IGameCommands_Messages _messageCommands;
        private IGameAppTools _gameAppTools;

        /// <summary>
        /// Cycles Closed, Opening, Opened, Closing and back to Closed: OnClick starts each
        /// animation and Update completes each step.
        /// </summary>
        private ContainerStateId _currentState;
        private ChatTab _activeTab = ChatTab.Contacts;
        /// <summary>
        /// The other user of the private tab; 0 means no user has been chosen, and sending is
        /// refused while it is 0.
        /// </summary>
        private int _privateUserId;
        /// <summary>
        /// Set by events and clicks and consumed by Update, so the list is rebuilt at most once per
        /// frame.
        /// </summary>
        private bool _needRebuild;

        public ContainerStateId Stat { get { return _currentState; } }

        /// <summary>
        /// Connects the panel to the game data and subscribes to chat and user changes; until this
        /// runs, Update never rebuilds.
        /// </summary>
        public void Initialize(GameInfo gameInfo, IGameResources gameResources, IGameCommands_Messages messageCommands,
                INotificationService notifications, IGameAppTools gameAppTools) {
            _gameInfo = gameInfo;
            _gameResources = gameResources;
            _messageCommands = messageCommands;

            Initialize(gameAppTools);

            _gameInfo.Chat.MessageAdded += OnMessageAdded;
            _gameInfo.Users.ObjectChanged += OnUserChanged;

            _notificationController.Initialize(this);
            _needRebuild = true;
        }

        /// <summary>
        /// Sets only the tools used by the kingdom and profile actions, without any game data.
        /// </summary>
        public void Initialize(IGameAppTools gameAppTools) {
            _gameAppTools = gameAppTools;
        }

        public void OnClick() {
            // A click during Opening or Closing changes no state, and the event below then repeats
            // BoxOpen or BoxClose.
            if (_currentState == ContainerStateId.Closed) {
                _currentState = ContainerStateId.Opening;
                _openAnimation.Play();
                _needRebuild = true;

                if (_armyManager != null) {
                    // Opening the chat hides the army panel, if one is linked.
                    _armyManager.Hide();
                }
            }
            else if (_currentState == ContainerStateId.Opened) {
                _currentState = ContainerStateId.Closing;
                _closeAnimation.Play();
                _subMenu.ChangeVisibility(null);
            }

            if (ButtonClickEvent != null) {
                ButtonClickEvent(_currentState == ContainerStateId.Opened || _currentState == ContainerStateId.Opening
                    ? ButtonClickId.BoxOpen
                    : ButtonClickId.BoxClose);
            }
        }

        /// <summary>
        /// Acts only when the panel is fully closed, so a call during an animation does nothing.
        /// </summary>
        public void Show() {
            if (_currentState == ContainerStateId.Closed) {
                OnClick();
            }
        }

        /// <summary>
        /// Acts only when the panel is fully open, so a panel that is still opening stays open.
        /// </summary>
        public void Hide() {
            if (_currentState == ContainerStateId.Opened) {
                OnClick();
            }
        }

        #region IChatService

        /// <summary>
        /// Selects the user and the tab, sets the rebuild flag, and opens the panel if it is
        /// closed.
        /// </summary>
        public void OpenPrivateChat(int userId) {
            _privateUserId = userId;
            SetActiveTab(ChatTab.Private);
            Show();
        }

        public void ClearNotifications() {
            _notificationController.ClearNotifications();
        }

        #endregion

        private void Start() {
            _openCloseButton.onClick.AddListener(OnClick);
            _contactsTabButton.onClick.AddListener(OnContactsTabClicked);
            _privateTabButton.onClick.AddListener(OnPrivateTabClicked);
            _sendButton.onClick.AddListener(OnSendClicked);

            _subMenu.OnKingdomButtonClick += OnKingdomClicked;
            _subMenu.OnMessageButtonClick += OnMessageClicked;
            _subMenu.OnMuteButtonClick += OnMuteClicked;
            _subMenu.OnProfileButtonClick += OnProfileClicked;
        }

        private void OnDestroy() {
            _openCloseButton.onClick.RemoveAllListeners();
            _contactsTabButton.onClick.RemoveAllListeners();
            _privateTabButton.onClick.RemoveAllListeners();
            _sendButton.onClick.RemoveAllListeners();

            _subMenu.OnKingdomButtonClick -= OnKingdomClicked;
            _subMenu.OnMessageButtonClick -= OnMessageClicked;
            _subMenu.OnMuteButtonClick -= OnMuteClicked;
            _subMenu.OnProfileButtonClick -= OnProfileClicked;

            if (_gameInfo != null) {
                _gameInfo.Chat.MessageAdded -= OnMessageAdded;
                _gameInfo.Users.ObjectChanged -= OnUserChanged;
                _gameInfo = null;
            }

            ButtonClickEvent = null;
        }

        private void Update() {
            // Polls the animations every frame; the state settles to Closed or Opened only here.
            if (_currentState == ContainerStateId.Closing && _closeAnimation.IsFinished) {
                _currentState = ContainerStateId.Closed;
            }
            else if (_currentState == ContainerStateId.Opening && _openAnimation.IsFinished) {
                _currentState = ContainerStateId.Opened;
            }

            // Skipped until Initialize has set the game data; the flag stays set, so the first
            // frame after Initialize rebuilds.
            if (_needRebuild && _gameInfo != null) {
                _needRebuild = false;
                Rebuild();
            }
        }

        private void SetActiveTab(ChatTab tab) {
            _activeTab = tab;
            _subMenu.ChangeVisibility(null);
            // Only the private tab can send, so the input field and the send button are shown only
            // there.
            _messageInput.gameObject.SetActive(tab == ChatTab.Private);
            _sendButton.gameObject.SetActive(tab == ChatTab.Private);
            _needRebuild = true;
        }

        private void Rebuild() {
            // Both builders return new lists, which are sorted with ChatElementData.Comparer
            // before they are shown.
            var data = _activeTab == ChatTab.Private ? GetPrivateChatData() : GetContactsData();
            data.Sort(ChatElementData.Comparer);

            if (_activeTab == ChatTab.Private) {
                var user = _gameInfo.Users.GetValue(_privateUserId);
                // When no user is found, for example id 0 before any user is chosen, the tab shows
                // the localized placeholder name.
                _privateTabText.text = user != null ? user.Name : "users.none_name".Localized();
            }

            for (var i = 0; i < data.Count; ++i) {
                ChatElement element;
                // Existing rows are reused by index; for example, with 5 rows and 7 entries, rows
                // 0 to 4 are refilled and 2 new rows are created.
                if (i < _elements.Count) {
                    element = _elements[i];
                }
                else {
                    element = Instantiate(_elementPrefab);
                    element.transform.SetParent(_elementsRoot, false);
                    element.OnButtonClick += OnElementClicked;
                    _elements.Add(element);
                }

                element.gameObject.SetActive(true);
                element.Initialize(_gameInfo, _gameResources, data[i]);
            }

            // Continuing that example, with 3 entries on the next rebuild, rows 3 to 6 are hidden.
            for (var i = data.Count; i < _elements.Count; ++i) {
                _elements[i].gameObject.SetActive(false);
            }
        }

        // The last message of each conversation of the player.
        private List<ChatElementData> GetContactsData() {
            var playerId = _gameInfo.Player.Id;
            var lastMessages = new Dictionary<int, IChatMessage>();

            foreach (var message in _gameInfo.Chat) {
                // The key is the other party: the recipient for the player's own messages, and the
                // sender otherwise.
                var contactId = message.SenderUserId == playerId ? message.RecipientUserId : message.SenderUserId;
                IChatMessage last;
                // Because the test is <=, a message with an equal timestamp replaces the stored
                // one, so a tie goes to whichever message comes later in chat order.
                if (!lastMessages.TryGetValue(contactId, out last) || last.CreateTimestamp <= message.CreateTimestamp) {
                    lastMessages[contactId] = message;
                }
            }

            var result = new List<ChatElementData>(lastMessages.Count);
            foreach (var pair in lastMessages) {
                var message = pair.Value;
                var sender = _gameInfo.Users.GetValue(message.SenderUserId);
                var recipient = _gameInfo.Users.GetValue(message.RecipientUserId);
                // Conversations whose sender is not found in Users are left out; the recipient may
                // still be null.
                if (sender != null) {
                    result.Add(new ChatElementData(message, sender, recipient, ChatTab.Contacts));
                }
            }

            return result;
        }

        // The messages between the player and the chosen user.
        private List<ChatElementData> GetPrivateChatData() {
            var playerId = _gameInfo.Player.Id;
            var result = new List<ChatElementData>();

            foreach (var message in _gameInfo.Chat) {
                // Matches messages in both directions between the player and the chosen user; the
                // sender or the recipient may be null here.
                var isPrivate = (message.SenderUserId == playerId && message.RecipientUserId == _privateUserId)
                    || (message.SenderUserId == _privateUserId && message.RecipientUserId == playerId);
                if (isPrivate) {
                    var sender = _gameInfo.Users.GetValue(message.SenderUserId);
                    var recipient = _gameInfo.Users.GetValue(message.RecipientUserId);
                    result.Add(new ChatElementData(message, sender, recipient, ChatTab.Private));
                }
            }

            return result;
        }

        /// <summary>
        /// The user a row is about: its sender, unless the sender is the player or unknown, in
        /// which case its recipient, which may be null.
        /// </summary>
        private IUserInfo GetOpponent(ChatElement element) {
            var sender = element.Data.Sender;
            return sender != null && !sender.IsPlayer ? sender : element.Data.Recipient;
        }

        private void OnElementClicked(ChatElement element) {
            _subMenu.ChangeVisibility(element);
        }

        private void OnContactsTabClicked() {
            SetActiveTab(ChatTab.Contacts);
        }

        private void OnPrivateTabClicked() {
            SetActiveTab(ChatTab.Private);
        }

        private void OnSendClicked() {
            var text = _messageInput.text;
            // Empty text or no chosen user sends nothing; a send clears the input, and the list
            // changes only on a later rebuild.
            if (!string.IsNullOrEmpty(text) && _privateUserId != 0) {
                _messageCommands.SendChatMessage(_privateUserId, text);
                _messageInput.text = string.Empty;
            }
        }

        private void OnKingdomClicked() {
            var user = GetOpponent(_subMenu.ChatElement);
            if (user != null && _gameAppTools != null) {
                // Moves the map to the user's capital, then closes the chat.
                _gameAppTools.MapNavigationTools.MoveCameraOnTile(user.Realm.CapitalPosition);
                Hide();
            }
        }

        private void OnMessageClicked() {
            var user = GetOpponent(_subMenu.ChatElement);
            if (user != null) {
                OpenPrivateChat(user.Id);
            }
        }

        private void OnMuteClicked() {
            var user = GetOpponent(_subMenu.ChatElement);
            if (user != null) {
                // Sends the opposite of the user's current mute state, which toggles it.
                _messageCommands.SetMuteFlag(user.Id, !user.ChatStatus.MuteState);
            }
        }

        private void OnProfileClicked() {
            var user = GetOpponent(_subMenu.ChatElement);
            if (user != null && _gameAppTools != null) {
                _gameAppTools.OpenUserInfoDialog(user);
            }
        }

        private void OnMessageAdded(object sender, MessageEventArgs e) {
            _needRebuild = true;
        }

        private void OnUserChanged(object sender, RemoteObjectEventArgs<IUserInfo> e) {
            // A user change can flip the mute state shown for the selected row, so the button is
            // refreshed along with the list.
            _subMenu.UpdateMuteButton();
            _needRebuild = true;
        }
    }
}
