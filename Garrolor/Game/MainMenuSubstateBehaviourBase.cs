/*
 * Common base for the main menu views. Start sets the localized button labels and wires the
 * profile button to the UserProfileClicked event, and OnDestroy removes both. Show runs the base
 * show and then a staggered animation that moves each active menu button in turn. Derived views
 * call Initialize to show the HUD and hero image, and UpdateUserInfo to fill the experience bar
 * and avatar.
 */
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    public abstract class MainMenuSubtateBehaviourBase : GarrolorSubstateBehaviour
    {
        [SerializeField]
        [Header("Buttons")]
        private VerticalLayoutGroup _buttonsLayout;

        [SerializeField]
        private Button _settingsButton;

        [SerializeField]
        private Button _ratingButton;

        [SerializeField]
        [Header("Hud")]
        private GameObject _hudPanel;

        [SerializeField]
        private GameObject _heroImage;

        [SerializeField]
        [Header("Player info")]
        private Button _profileEditButton;

        [SerializeField]
        private UserExperienceBehaviour _userXpSetter;

        [SerializeField]
        private Image _playerAvatar;

        [SerializeField]
        [Header("Static Text")]
        private Text _settingsButtonText;

        [SerializeField]
        private Text _ratingButtonText;

        /// <summary>
        /// Kept as a private delegate behind explicit add and remove accessors, so OnDestroy can
        /// drop every subscriber at once.
        /// </summary>
        private Action _userProfileClicked;

        public event Action UserProfileClicked
        {
            add
            {
                _userProfileClicked += value;
            }
            remove
            {
                _userProfileClicked -= value;
            }
        }

        protected void Initialize()
        {
            _hudPanel.SetActive(true);
            _heroImage.SetActive(true);
        }

        public void UpdateUserInfo(IGameResources gameResources, IUserInfo userInfo)
        {
            _userXpSetter.ForceSetPlayerLevelProgress(userInfo.Level.LevelXp, userInfo.Level.Xp, userInfo.Level.Level);
            // AvatarId is used directly as the key into the avatar collection.
            _playerAvatar.sprite = gameResources.UserAvatars[userInfo.AvatarId];
        }

        /// <summary>
        /// Sealed so every derived menu plays the same show sequence after the base show.
        /// </summary>
        public sealed override IEnumerator Show()
        {
            yield return base.Show();
            yield return PlayShowAnimation();
        }

        protected virtual void Start()
        {
            _settingsButtonText.text = UnityExtensions.Localized("buttons.settings");
            _ratingButtonText.text = UnityExtensions.Localized("buttons.rating");
            _profileEditButton.onClick.AddListener(OnUserInfoClicked);
        }

        protected virtual void OnDestroy()
        {
            _userProfileClicked = null;
            _profileEditButton.onClick.RemoveAllListeners();
        }

        private IEnumerator PlayShowAnimation()
        {
            yield return new WaitForFixedUpdate();
            // Turns off the layout group once layout has run, so it no longer sets the child
            // positions the move animations change.
            _buttonsLayout.enabled = false;

            yield return new WaitForEndOfFrame();

            int buttonsCount = _buttonsLayout.transform.childCount;
            for (int i = 0; i < buttonsCount; i++)
            {
                var button = _buttonsLayout.transform.GetChild(i).gameObject.GetComponent<Button>();
                // Buttons move in child order; each active one holds the next back by half its
                // animation time, and inactive ones are skipped without a wait.
                yield return AnimateButton(button);
            }
        }

        private IEnumerator AnimateButton(Button button)
        {
            if (button.gameObject.activeSelf)
            {
                var moveAnimation = button.gameObject.GetComponent<MoveUIAnimation>();
                var buttonRectTransorm = button.transform as RectTransform;
                // The animation gets the button's current anchored position and a point at x −980
                // on the same row.
                moveAnimation.Initialize(buttonRectTransorm.anchoredPosition, new Vector2(-980f, buttonRectTransorm.anchoredPosition.y));
                moveAnimation.Play();

                yield return new WaitForSeconds(moveAnimation.Duration * 0.5f);
            }
        }

        private void OnUserInfoClicked()
        {
            if (_userProfileClicked != null)
            {
                _userProfileClicked();
            }
        }
    }
}
