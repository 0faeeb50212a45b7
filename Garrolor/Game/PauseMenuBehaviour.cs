/*
 * Drives the pause menu's view: it localizes the button labels, forwards clicks on the reset,
 * exit, settings and camp buttons as C# events that PauseMenu subscribes to, and animates the
 * buttons in and out. Initialize must be called with the player state to adjust the layout; for
 * LochLess the reset button takes the continue button's place. The show animation waits for the
 * layout to size the buttons, then moves them out of the layout group into the main panel and
 * slides each to the panel's horizontal middle in turn. The hide animation slides them back to the
 * x recorded at show time.
 */
using System;
using System.Collections;
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Garrolor.Game
{
    public class PauseMenuBehaviour : GarrolorBehaviour<Game.PauseMenu>
    {
        [Header("Content")]
        [SerializeField]
        private VerticalLayoutGroup _buttonsContainer;
        [SerializeField]
        private RectTransform _mainPanel;

        [Header("Buttons")]
        [SerializeField]
        private Button _continueButton;
        [SerializeField]
        private Button _resetButton;
        [SerializeField]
        private Button _exitButton;
        [SerializeField]
        private Button _settingsButton;
        [SerializeField]
        private Button _campButton;

        [Header("Localization")]
        [SerializeField]
        private Text _continueText;
        [SerializeField]
        private Text _resetText;
        [SerializeField]
        private Text _exitWorldText;
        [SerializeField]
        private Text _settingsText;
        [SerializeField]
        private Text _myCampText;

        public event EventHandler ResetButtonClicked;
        public event EventHandler ExitButtonCliked;
        public event EventHandler SettingsButtonClicked;
        public event EventHandler MyCampButtonClicked;

        /// <summary>
        /// Anchored x of the reset button after re-parenting, reused as the target for every button
        /// when hiding.
        /// </summary>
        private float _buttonsStartXPosition;

        internal void Initialize(UserStateId playerState)
        {
            // The reset button copies the continue button's text style, label and preferred size,
            // the continue button is hidden, and reset is moved to the top of the layout.
            if (playerState == UserStateId.LochLess)
            {
                LayoutElement continueButtonLayout = _continueButton.gameObject.GetComponent<LayoutElement>();
                LayoutElement resetButtonLayout = _resetButton.gameObject.GetComponent<LayoutElement>();

                _resetText.color = _continueText.color;
                _resetText.fontSize = _continueText.fontSize;
                _resetText.resizeTextMaxSize = _continueText.resizeTextMaxSize;
                _resetText.text = _continueText.text;
                resetButtonLayout.preferredWidth = continueButtonLayout.preferredWidth;
                resetButtonLayout.preferredHeight = continueButtonLayout.preferredHeight;
                _continueButton.gameObject.SetActive(false);
                _resetButton.transform.SetAsFirstSibling();
            }
        }

        public override IEnumerator PlayShowAnimation()
        {
            RectTransform buttonTransform = _resetButton.transform as RectTransform;

            // A zero width means the layout has not sized the buttons yet, so any positions read
            // now would be wrong.
            while (buttonTransform.sizeDelta.x == 0)
            {
                yield return new WaitForEndOfFrame();
            }

            // The layout group is disabled and one more frame passes, so it stops repositioning
            // its children while they are moved out.
            _buttonsContainer.enabled = false;
            yield return new WaitForEndOfFrame();
            int childCount = _buttonsContainer.transform.childCount;

            for (int i = 0; i < childCount; i++)
            {
                // Index 0 is taken on every pass because each SetParent removes that child from
                // the container, and passing true keeps each button's world position. For example,
                // with 4 children the loop moves the current first child four times as the list
                // shrinks.
                RectTransform buttonRect = _buttonsContainer.transform.GetChild(0) as RectTransform;
                buttonRect.SetParent(_mainPanel, true);
            }

            _buttonsStartXPosition = buttonTransform.anchoredPosition.x;

            // Half of the main panel's width is the shared target x for all buttons.
            yield return PlayButtonAnimation(_mainPanel.rect.width * 0.5f);
        }

        public override IEnumerator PlayHideAnimation()
        {
            yield return PlayButtonAnimation(_buttonsStartXPosition);
        }

        private void Start()
        {
            _continueText.text = "buttons.continue".Localized().ToUpper();
            _resetText.text = "buttons.reset".Localized().ToUpper();
            _exitWorldText.text = "buttons.exit".Localized().ToUpper();
            _settingsText.text = "buttons.settings".Localized().ToUpper();
            _myCampText.text = "buttons.my_camp".Localized().ToUpper();

            _resetButton.onClick.AddListener(OnResetClicked);
            _exitButton.onClick.AddListener(OnExitClicked);
            _settingsButton.onClick.AddListener(OnSettingsClicked);
            _campButton.onClick.AddListener(OnMyCampClicked);
        }
        
        /// <summary>
        /// Clears both the Unity button listeners added in Start and every subscriber of the public
        /// events.
        /// </summary>
        private void OnDestroy()
        {
            _resetButton.onClick.RemoveAllListeners();
            _exitButton.onClick.RemoveAllListeners();
            _settingsButton.onClick.RemoveAllListeners();
            _campButton.onClick.RemoveAllListeners();

            ResetButtonClicked = null;
            ExitButtonCliked = null;
            SettingsButtonClicked = null;
            MyCampButtonClicked = null;
        }

        private IEnumerator PlayButtonAnimation(float x)
        {
            int buttonsCount = _mainPanel.childCount;

            for (int i = 0; i < buttonsCount; i++)
            {
                // Children without a Button component are skipped here, and inactive buttons are
                // skipped in AnimateButton, neither adding any delay.
                Button button = _mainPanel.GetChild(i).gameObject.GetComponent<Button>();

                if (button != null)
                {
                    yield return AnimateButton(button, x);
                }
            }
        }

        private IEnumerator AnimateButton(Button button, float x)
        {
            if (button.gameObject.activeSelf)
            {
                MoveUIAnimation moveAnimation = button.gameObject.GetComponent<MoveUIAnimation>();
                var buttonRectTransorm = button.transform as RectTransform;

                moveAnimation.Initialize(buttonRectTransorm.anchoredPosition, new Vector2(x, buttonRectTransorm.anchoredPosition.y));
                moveAnimation.Play();
                // The next button starts after a quarter of this one's duration, so with a 0.4 s
                // duration the moves begin 0.1 s apart.
                yield return new WaitForSeconds(moveAnimation.Duration * 0.25f);
            }
        }

        private void OnResetClicked()
        {
            // Each click handler raises its event only when there is a subscriber, passing the
            // clicked button as sender.
            if (ResetButtonClicked != null)
            {
                ResetButtonClicked(_resetButton, EventArgs.Empty);
            }
        }

        private void OnExitClicked()
        {
            if (ExitButtonCliked != null)
            {
                ExitButtonCliked(_exitButton, EventArgs.Empty);
            }
        }

        private void OnSettingsClicked()
        {
            if (SettingsButtonClicked != null)
            {
                SettingsButtonClicked(_settingsButton, EventArgs.Empty);
            }
        }

        private void OnMyCampClicked()
        {
            if (MyCampButtonClicked != null)
            {
                MyCampButtonClicked(_campButton, EventArgs.Empty);
            }
        }
    }
}
