/*
 * The view side of the hero-store page. It owns the previous, next and info buttons and the page
 * counter text, and turns button clicks into plain Action events that HeroStoreSubstate listens
 * to. Button listeners are added and removed in the SubscribeButtons and UnSubscribeButtons
 * overrides, each after the base call. Adding and removing use the same private handler methods,
 * so RemoveListener can match them. SetPage writes a one-based "n/count" label and enables each
 * arrow only when there is a page in that direction.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    public class HeroStoreSubstateBehaviour : AltarSubstateBehaviourBase
    {
        #region Editor
        [SerializeField, Header("Store navigation")]
        private Button _previousButton;

        [SerializeField]
        private Button _nextButton;

        [SerializeField]
        private Button _infoButton;

        [SerializeField]
        private Text _pageText;
        #endregion

        #region Notifications
        public event Action PreviousButtonClicked
        {
            add
            {
                _previousButtonClicked += value;
            }
            remove
            {
                _previousButtonClicked -= value;
            }
        }

        public event Action NextButtonClicked
        {
            add
            {
                _nextButtonClicked += value;
            }
            remove
            {
                _nextButtonClicked -= value;
            }
        }

        public event Action InfoButtonClicked
        {
            add
            {
                _infoButtonClicked += value;
            }
            remove
            {
                _infoButtonClicked -= value;
            }
        }
        #endregion

        #region Public methods
        public void SetPage(int index, int count)
        {
            // Index 0 of 3 shows "1/3" with previous disabled and next enabled. Index 2 of 3 shows
            // "3/3" with next disabled.
            _pageText.text = string.Format("{0}/{1}", index + 1, count);
            _previousButton.interactable = index > 0;
            _nextButton.interactable = index < count - 1;
        }
        #endregion

        #region AltarSubstateBehaviourBase methods
        protected override void SubscribeButtons()
        {
            base.SubscribeButtons();
            _previousButton.onClick.AddListener(OnPreviousButtonClicked);
            _nextButton.onClick.AddListener(OnNextButtonClicked);
            _infoButton.onClick.AddListener(OnInfoButtonClicked);
        }

        protected override void UnSubscribeButtons()
        {
            base.UnSubscribeButtons();
            // RemoveListener matches by delegate equality; delegates made from the same method on
            // the same object compare equal, so these calls undo the AddListener calls.
            _previousButton.onClick.RemoveListener(OnPreviousButtonClicked);
            _nextButton.onClick.RemoveListener(OnNextButtonClicked);
            _infoButton.onClick.RemoveListener(OnInfoButtonClicked);
        }
        #endregion

        #region Private fields
        /// <summary>
        /// Backing delegates for the custom event accessors above; each stays null until a handler
        /// is added.
        /// </summary>
        private Action _previousButtonClicked;

        private Action _nextButtonClicked;

        private Action _infoButtonClicked;
        #endregion

        #region Private handlers
        private void OnPreviousButtonClicked()
        {
            // Null when nothing is subscribed; a click is then ignored.
            if (_previousButtonClicked != null)
            {
                _previousButtonClicked();
            }
        }

        private void OnNextButtonClicked()
        {
            if (_nextButtonClicked != null)
            {
                _nextButtonClicked();
            }
        }

        private void OnInfoButtonClicked()
        {
            if (_infoButtonClicked != null)
            {
                _infoButtonClicked();
            }
        }
        #endregion
    }
}
