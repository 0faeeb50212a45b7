/*
 * Drives the level-up popup's view, which first shows the previous level number and then hands the
 * reached level to a counting text animation while a separate UI animation plays. Start fills the
 * captions with localized text, wires the button listeners and hides the continue button. The
 * coroutine that PlayAnimation starts shows the continue button again only after that animation
 * reports it has finished. Share clicks are passed on to outside code through the ShareClicked
 * event.
 */
using System;
using System.Collections;
using PrineFen.Foundation;
using UnityEngine;
using UnityEngine.UI;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    public class UserLevelUpBehaviour : GarrolorBehaviour<UserLevelUpDialog>
    {
        [Header("Content")]
        [SerializeField]
        private UiAnimation _newLevelAnimation;
        [SerializeField]
        private Text _levelText;
        [SerializeField]
        private IntTextUiAnimation _levelTextAnimation;
        [SerializeField]
        private Button _shareButton;
        [Tutorial]
        [SerializeField]
        private Button _continueButton;

        [Header("Localization")]
        [SerializeField]
        private Text _caption;
        [SerializeField]
        private Text _congratulationText;
        [SerializeField]
        private Text _shareButtonText;
        [Tutorial]
        [SerializeField]
        private Text _continueButtonText;

        private EventHandler _shareClicked;

        public event EventHandler ShareClicked
        {
            add { _shareClicked += value; }
            remove { _shareClicked -= value; }
        }

        public void Initialize(int reachedLevel)
        {
            // For example, reachedLevel 5 shows "4" at first, and the text animation is given 5 as
            // its target.
            int oldLevel = reachedLevel - 1;
            _levelText.text = oldLevel.ToString();

            _levelTextAnimation.Initialize(reachedLevel);
        }

        public void PlayAnimation()
        {
            _newLevelAnimation.Play();
            StartCoroutine(EnableContinueButtonAfterAnimation());
        }

        private IEnumerator EnableContinueButtonAfterAnimation()
        {
            // WaitUntil checks IsFinished once per frame, so the continue button stays hidden for
            // as long as the animation runs.
            yield return new WaitUntil(() => _newLevelAnimation.IsFinished);
            EnableContinueButton(true);
        }

        [Tutorial]
        public void EnableShareButton(bool isEnabled)
        {
            _shareButton.gameObject.SetActive(isEnabled);
        }

        [Tutorial]
        public void EnableContinueButton(bool isEnabled)
        {
            _continueButton.gameObject.SetActive(isEnabled);
        }

        private void Start()
        {
            _shareButtonText.text = "buttons.share".Localized().ToUpper();
            _caption.text = "user_level_up.caption".Localized().ToUpper();
            _congratulationText.text = "user_level_up.congratulation_text".Localized();
            _continueButtonText.text = "buttons.continue".Localized().ToUpper();
            // On non-mobile platforms the share button stays visible but cannot be clicked.
            _shareButton.interactable = Application.isMobilePlatform;
            // Listeners run in the order they were added, so OnButtonClick runs before
            // ShareClicked is raised, while on the continue button OnClose runs before
            // OnButtonClick.
            _shareButton.onClick.AddListener(OnButtonClick);
            _shareButton.onClick.AddListener(OnShareButtonClicked);
            _continueButton.onClick.AddListener(OnClose);
            _continueButton.onClick.AddListener(OnButtonClick);
            _continueButton.gameObject.SetActive(false);
        }

        private void OnDestory()
        {
            _shareButton.onClick.RemoveAllListeners();
            _continueButton.onClick.RemoveAllListeners();
            _shareClicked = null;
        }

        private void OnShareButtonClicked()
        {
            // The null check skips raising the event when no handler is subscribed.
            if (_shareClicked != null)
                _shareClicked(this, EventArgs.Empty);
        }
    }
}
