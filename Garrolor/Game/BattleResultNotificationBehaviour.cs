/*
 * Displays one finished-battle notification as a card that can expand into a detailed result view
 * and collapse back. The public Initialize works out from the attacker id and the result status
 * whether the local player won, builds the localized victory or failure message, tints the border
 * and sets up the embedded result view. PlayShowResultAnimation takes the moving content out of
 * the card, flies it to a target position, expands it and plays the result view, recording the
 * start position. PlayHideResultAnimation reverses these steps and depends on that recorded
 * position. Both coroutines step ContainerState through its transitional and final values, and
 * button clicks raise events carrying the stored result info.
 */
using Garrolor.Game;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    public class BattleResultNotificationBehaviour : NotificationBehaviour
    {
        #region ProtectedFields

        [Header("Result")]
        [SerializeField]
        private Color _victoryMessageColor;
        [SerializeField]
        private Color _looseMessageColor;
        [SerializeField]
        private Image _borderImage;

        [SerializeField]
        private GameAutoBattleResultBehaviour _battleResult;

        [Header("Animations")]
        [SerializeField]
        private GameObject _avatarRoot;
        [SerializeField]
        private GameObject _messageRoot;

        [SerializeField]
        private SizeUiAnimation _showResultAnimation;
        [SerializeField]
        private SizeUiAnimation _hideResultAnimation;

        [SerializeField]
        private ScaleUiAnimation _avatarShowAnimation;
        [SerializeField]
        private ScaleUiAnimation _avatarHideAnimation;

        [SerializeField]
        private MoveUIAnimation _moveAnimation;
        [SerializeField]
        private MoveUIAnimation _contentOpenMoveAnimation;
        [SerializeField]
        private MoveUIAnimation _contentCloseMoveAnimation;
        
        [SerializeField]
        private RectTransform _parentTransform;
        /// <summary>
        /// Anchored position the content flies to when opening, and flies back from when closing.
        /// </summary>
        [SerializeField]
        private Vector2 _moveTragetPosition;

        [Header("Buttons")]
        [SerializeField]
        private Button _detailsButton;
        [SerializeField]
        private Button _deleteButton;
        [SerializeField]
        private Button _closeDetailsButton;

        /// <summary>
        /// Result info kept by Initialize; every click event passes this object to subscribers.
        /// </summary>
        private IBattleResultInfo _battleResultNotification;
        /// <summary>
        /// Set by the private Initialize overload and read by the message text, the border colour,
        /// the result view setup and its animation.
        /// </summary>
        private bool _hasPlayerWon;

        #endregion

        #region Events

        /// <summary>
        /// Backing delegates behind the custom events, so that OnDestroy can drop every subscriber
        /// at once by nulling them.
        /// </summary>
        private System.Action<IBattleResultInfo> _detailsClicked;
        private System.Action<IBattleResultInfo> _deleteClicked;

        public event System.Action<IBattleResultInfo> DetailsClicked
        {
            add { _detailsClicked += value; }
            remove { _detailsClicked -= value; }
        }

        public event System.Action<IBattleResultInfo> DeleteClciked
        {
            add { _deleteClicked += value; }
            remove { _deleteClicked -= value; }
        }

        #endregion

        #region Properties

        private ContainerStateId _state;
        /// <summary>
        /// Anchored position the content had after it was reparented at the start of opening;
        /// closing moves it back here.
        /// </summary>
        Vector2 _currentPosition;

        public ContainerStateId ContainerState
        {
            get { return _state; }
        }

        #endregion

        #region PublicMethods

        public void Initialize(IGameResources gameResources, GameInfo gameInfo, IUserInfo player, IUserInfo userInfo, IBattleResultInfo battleResultNotification,  string enemyName, bool isBandits)
        {
            // The three calls must keep this order, because the last one reads
            // _battleResultNotification and _hasPlayerWon, and only the middle one sets them.
            Initialize(battleResultNotification, gameResources, userInfo, isBandits);
            Initialize(player, userInfo, battleResultNotification, enemyName);
            Initialize(gameResources, gameInfo, userInfo);
        }

        public IEnumerator PlayShowResultAnimation()
        {
            _state = ContainerStateId.Opening;
            // Passing true keeps the world position, so the content stays visually in place as it
            // leaves the card, and the anchored position read next is relative to the new parent.
            _moveAnimation.transform.SetParent(_parentTransform.parent, true);
            _currentPosition=_moveAnimation.gameObject.GetComponent<RectTransform>().anchoredPosition;
            
            _messageRoot.SetActive(false);
            _deleteButton.gameObject.SetActive(false);
            _detailsButton.gameObject.SetActive(false);
            // Flies from where the content now sits to the configured target.
            _moveAnimation.Initialize(_currentPosition, _moveTragetPosition);
            _moveAnimation.Play();

            // Waits for the animation's configured duration rather than for a completion signal,
            // so the next steps start as the move should end.
            yield return new WaitForSeconds(_moveAnimation.Duration);

            _contentOpenMoveAnimation.Play();
            _showResultAnimation.Play();
            _avatarHideAnimation.Play();

            // After the expand duration, one more end-of-frame wait comes before the result view
            // animates.
            yield return new WaitForSeconds(_showResultAnimation.Duration);
            yield return new WaitForEndOfFrame();

            yield return _battleResult.PlayResultAnimation(_hasPlayerWon, true);

            // The close button appears only once the opening sequence has finished.
            _closeDetailsButton.gameObject.SetActive(true);

            _state = ContainerStateId.Opened;
        }

        public IEnumerator PlayHideResultAnimation()
        {
            _state = ContainerStateId.Closing;

            // The detailed result view is switched off immediately, before the content shrinks.
            _battleResult.gameObject.SetActive(false);
            _closeDetailsButton.gameObject.SetActive(false);

            _contentCloseMoveAnimation.Play();
            _hideResultAnimation.Play();
            _avatarShowAnimation.Play();

            yield return new WaitForSeconds(_hideResultAnimation.Duration);

            // Reverse of the opening move, from the target back to the position recorded in
            // PlayShowResultAnimation.
            _moveAnimation.Initialize(_moveTragetPosition, _currentPosition);
            _moveAnimation.Play();

            yield return new WaitForSeconds(_moveAnimation.Duration);

            _moveAnimation.Stop();
            // Passing false, then zeroing the anchored position, puts the content back at the
            // card's own origin wherever the move ended.
            _moveAnimation.transform.SetParent(this.transform, false);
            _moveAnimation.gameObject.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

            _deleteButton.gameObject.SetActive(true);
            _detailsButton.gameObject.SetActive(true);
            _messageRoot.SetActive(true);

            _battleResult.Hide();

            _state = ContainerStateId.Closed;
        }

        #endregion

        #region MonoBehaviour

        private void Start()
        {
            _detailsButton.onClick.AddListener(OnDetailsClicked);
            _deleteButton.onClick.AddListener(OnDeleteClicked);
            // The close button shares OnDetailsClicked, so closing the details raises the same
            // DetailsClicked event as opening them.
            _closeDetailsButton.onClick.AddListener(OnDetailsClicked);
        }

        private void OnDestroy()
        {
            _detailsButton.onClick.RemoveAllListeners();
            _deleteButton.onClick.RemoveAllListeners();
            _closeDetailsButton.onClick.RemoveAllListeners();

            _detailsClicked = null;
            _deleteClicked = null;
        }

        #endregion

        #region Private

        /// <summary>
        /// The win rule compares the local player's id with the attacker id. For example, with
        /// player 7 as attacker and status AttackerWon the player won, while with attacker 3 and
        /// the same status the player lost. Any status other than AttackerWon or DefenderWon counts
        /// as a loss. The name in the message comes from userInfo when it is given, otherwise from
        /// enemyName.
        /// </summary>
        private void Initialize(IUserInfo player, IUserInfo userInfo, IBattleResultInfo battleResultNotification, string enemyName)
        {
            int playerId = player.Id;
            int attacker = battleResultNotification.AttackerUserId;
            bool isPlayerAttacker = playerId == attacker;

            BattleResult result = battleResultNotification.Result;
            _hasPlayerWon = (result.Status == BattleResultStatusId.AttackerWon && isPlayerAttacker)
                           || (result.Status == BattleResultStatusId.DefenderWon && !isPlayerAttacker);

            string name;

            if (userInfo != null)
                name = userInfo.Name;
            else
                name = enemyName;

            string messageFormat = _hasPlayerWon
                ? "notifications_state.victory_message_format".Localized()
                : "notifications_state.failure_message_format".Localized();

            // The chosen name fills the format's placeholder.
            string resultMessage = string.Format(messageFormat, name);

            _battleResultNotification = battleResultNotification;

            _borderImage.color = _hasPlayerWon ? _victoryMessageColor : _looseMessageColor;

            SetMessageText(resultMessage, DefaultMessageColor);
        }

        /// <summary>
        /// Recomputes the attacker side from gameInfo.Player instead of the player argument.
        /// </summary>
        private void Initialize(IGameResources gameResources, GameInfo gameInfo, IUserInfo userInfo)
        {
            bool isPlayerAttacker = gameInfo.Player.Id == _battleResultNotification.AttackerUserId;
            _battleResult.Initialize(gameInfo, gameResources, _battleResultNotification.Result, _hasPlayerWon, isPlayerAttacker, true);
        }

        private void OnDetailsClicked()
        {
            // With no subscriber a click does nothing.
            if (_detailsClicked != null)
            {
                _detailsClicked(_battleResultNotification);
            }
        }

        private void OnDeleteClicked()
        {
            if (_deleteClicked != null)
            {
                _deleteClicked(_battleResultNotification);
            }
        }

        #endregion
    }
}
