/*
 * Pause-menu view that localizes its three button labels, turns continue and exit clicks into the
 * ContinueButtonClciked and ExitWorldButtonClicked events, and can restyle itself when there is
 * nothing to continue. A controlling substate calls Initialize with whether continuing is possible
 * and subscribes to the events. OnDestroy drops every subscriber.
 */
using System;
using UnityEngine.UI;
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
    public class GarrolorPauseBehaviour : MainMenuSubtateBehaviourBase
    {
        [SerializeField]
        [Header("Buttons")]
        Button _continueButton;
        [SerializeField]
        Button _resetButton;
        [SerializeField]
        Button _exitButton;

        [Header("Static Text")]
        [SerializeField]
        Text _continueButtonText;
        [SerializeField]
        Text _resetGameButtonText;
        [SerializeField]
        Text _exitButtonText;
      
        /// <summary>
        /// Private backing delegates for the two events. Keeping them here lets OnDestroy set them
        /// to null and release all subscribers at once.
        /// </summary>
        EventHandler _continueButtonClicked;
        Action _exitWorldButtonClickedHandler;
        
        public event EventHandler ContinueButtonClciked
        {
            add
            {
                _continueButtonClicked += value;
            }
            remove
            {
                _continueButtonClicked -= value;
            }
        }
        
        public event Action ExitWorldButtonClicked
        {
            add
            {
                _exitWorldButtonClickedHandler += value;
            }
            remove
            {
                _exitWorldButtonClickedHandler -= value;
            }
        }

        public void Initialize(bool isContinueAvaliable)
        {
            Initialize();
            // With no game to continue, the reset button takes over the continue button's slot. It
            // copies that button's text colour, font size, current label and preferred layout
            // size. The continue button is then hidden, and the reset button is moved to the first
            // sibling position so the layout places it where continue stood.
            if (!isContinueAvaliable)
            {
                // Начинаем новый мир
                var continueElement = _continueButton.gameObject.GetComponent<LayoutElement>();
                var resetElement = _resetButton.gameObject.GetComponent<LayoutElement>();
                _resetGameButtonText.color = _continueButtonText.color;
                _resetGameButtonText.fontSize = _continueButtonText.fontSize;
                _resetGameButtonText.text = _continueButtonText.text;
                resetElement.preferredWidth = continueElement.preferredWidth;
                resetElement.preferredHeight = continueElement.preferredHeight;
                _continueButton.gameObject.SetActive(false);
                _resetButton.transform.SetAsFirstSibling();
            }
        }

        protected override void Start()
        {
            base.Start();
            _continueButtonText.text = "buttons.continue".Localized();
            _resetGameButtonText.text = "buttons.reset".Localized();
            _exitButtonText.text = "buttons.exit".Localized();
            // Only continue and exit get listeners here, and each raises its event through the
            // handlers below.
            _continueButton.onClick.AddListener(OnContinueClicked);
            _exitButton.onClick.AddListener(OnExitButtonClicked);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            _continueButton.onClick.RemoveAllListeners();
            _continueButtonClicked = null;
            _exitWorldButtonClickedHandler = null;
        }

        void OnContinueClicked()
        {
            if(_continueButtonClicked != null)
            {
                // The continue button itself is passed as sender, with empty event args.
                _continueButtonClicked(_continueButton, EventArgs.Empty);
            }
        }

        void OnExitButtonClicked()
        {
            if (_exitWorldButtonClickedHandler != null)
            {
                _exitWorldButtonClickedHandler();
            }
        }
    }
}
