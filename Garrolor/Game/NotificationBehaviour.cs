/*
 * Base for the views of mailbox items. Subclasses call Initialize to show the sender's name and
 * avatar and the age of the notification, and to enable the sender button. They then call
 * SetMessageText to show the body. The sender given to Initialize is what the avatar click passes
 * on, and PlayRemoveAnimation is a coroutine that waits for the optional remove animation to
 * finish.
 */
using System;
using System.Collections;
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    /// <summary>Base of the mailbox items: the sender (avatar and name), the time and the message of a notification.</summary>
    public abstract class NotificationBehaviour : MonoBehaviour
    {
        #region ProtectedFields

        [Header("Sender")]
        [SerializeField]
        private Image _avatarImage;
        [SerializeField]
        private Text _userNameText;
        [SerializeField]
        private Button _userInfoButton;

        [Header("Message")]
        [SerializeField]
        private Text _messageText;
        [SerializeField]
        private Text _timeText;
        [SerializeField]
        private Color _defaultMessageColor = Color.white;

        [Header("Remove")]
        [SerializeField]
        private UiAnimation _removeAnimation;

        /// <summary>
        /// Set by Initialize; null when the sender is unknown, which also makes the sender button
        /// non-interactive.
        /// </summary>
        private IUserInfo _userInfo;

        #endregion

        #region Events

        private Action<IUserInfo> _userInfoClicked;

        /// <summary>The sender's avatar was clicked.</summary>
        public event Action<IUserInfo> UserInfoClicked
        {
            add { _userInfoClicked += value; }
            remove { _userInfoClicked -= value; }
        }

        #endregion

        #region Properties

        protected Color DefaultMessageColor
        {
            get { return _defaultMessageColor; }
        }

        protected IUserInfo UserInfo
        {
            get { return _userInfo; }
        }

        #endregion

        #region PublicMethods

        /// <summary>Plays the remove animation, if any; the item is destroyed after it.</summary>
        public IEnumerator PlayRemoveAnimation()
        {
            // With no animation, or one whose object is inactive, the coroutine ends at once.
            if (_removeAnimation != null && _removeAnimation.gameObject.activeInHierarchy)
            {
                _removeAnimation.Play();
                while (!_removeAnimation.IsFinished)
                {
                    // Checks once per frame until the animation reports that it has finished.
                    yield return null;
                }
            }
        }

        #endregion

        #region Protected

        /// <summary>Shows the sender (the user, bandits or nobody) and the time of the notification.</summary>
        protected void Initialize(ITextNotification notification, IGameResources gameResources, IUserInfo userInfo, bool isBandits = false)
        {
            _userInfo = userInfo;

            if (_userNameText != null)
            {
                // Without a user, the name falls back to the localized bandits name when isBandits
                // is set, and to the none name otherwise.
                if (userInfo != null)
                    _userNameText.text = userInfo.Name;
                else if (isBandits)
                    _userNameText.text = "users.bandits".Localized();
                else
                    _userNameText.text = "users.none_name".Localized();
            }

            if (_avatarImage != null && gameResources != null)
            {
                // With no user and no bandits flag, the avatar keeps whatever sprite it already
                // had.
                if (userInfo != null)
                    _avatarImage.sprite = gameResources.UserAvatars[userInfo.AvatarId];
                else if (isBandits)
                    _avatarImage.sprite = gameResources.BanditsAvatar;
            }

            if (_userInfoButton != null)
            {
                _userInfoButton.interactable = userInfo != null;
            }

            if (_timeText != null && notification != null)
            {
                // The age is the local time now minus the creation time; a timestamp ahead of the
                // local clock gives a negative span, which is clamped to zero. For example, a
                // notification created two minutes ago gives a span of two minutes.
                TimeSpan age = DateTime.Now - DateTimeHelpers.GetDateTime(notification.CreateTimestamp);
                _timeText.text = MessageHelpers.GetLocalizedTimeSpanAgo(age < TimeSpan.Zero ? TimeSpan.Zero : age);
            }
        }

        protected void SetMessageText(string text, Color color)
        {
            // The message text field is required, since unlike the other fields it is not checked
            // for null.
            _messageText.text = text;
            _messageText.color = color;
        }

        /// <summary>Handler of the sender's avatar button.</summary>
        public void OnUserInfoClicked()
        {
            // Does nothing when the sender is unknown or nobody listens.
            if (_userInfo != null && _userInfoClicked != null)
            {
                _userInfoClicked(_userInfo);
            }
        }

        #endregion
    }
}
