/*
 * Unity view for the disconnect dialog. Its state sets the caption texts and chooses which buttons
 * appear through a flags value. Every button click is re-raised as one DialogButtonClicked event
 * carrying that button's DisconnectDialogButtonId. Start adds the listeners and the localized
 * upper-case labels, and OnDestroy removes all listeners and subscribers.
 */
using System;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    // Behaviour for DisconnectDialogBehaviour
    public class DisconnectDialogBehaviour : GarrolorBehaviour<DisconnectDialogState>
    {
        [SerializeField]
        [Header("Text")]
        Text _headerText;

        [SerializeField]
        Text _messageCaptionText;

        [SerializeField]
        Text _messageDecriptionText;

        [SerializeField]
        [Header("Buttons")]
        Button _okButton;

        [SerializeField]
        Text _okButtonText;

        [SerializeField]
        Button _menuButton;

        [SerializeField]
        Text _menuButtonText;

        [SerializeField]
        Button _resetButton;

        [SerializeField]
        Text _resetButtonText;

        [SerializeField]
        Button _reloadButton;

        [SerializeField]
        Text _reloadButtonText;

        /// <summary>
        /// Null until something subscribes, so each click handler checks it before raising the
        /// event.
        /// </summary>
        EventHandler<DataEventArgs<DisconnectDialogButtonId>> _buttonClicked;

        public event EventHandler<DataEventArgs<DisconnectDialogButtonId>> DialogButtonClicked
        {
            add
            {
                _buttonClicked += value;
            }
            remove
            {
                _buttonClicked -= value;
            }
        }

        // Sets button visibility
        public void SetButtons(DisconnectDialogButtonId activeButtons)
        {
            // Each flag is tested on its own. For example, Ok | Menu shows the OK and Menu buttons
            // and hides Reset and Reload, and a value of zero hides all four.
            _okButton.gameObject.SetActive((activeButtons & DisconnectDialogButtonId.Ok) == DisconnectDialogButtonId.Ok);
            _resetButton.gameObject.SetActive((activeButtons & DisconnectDialogButtonId.Reset) == DisconnectDialogButtonId.Reset);
            _reloadButton.gameObject.SetActive((activeButtons & DisconnectDialogButtonId.Reload) == DisconnectDialogButtonId.Reload);
            _menuButton.gameObject.SetActive((activeButtons & DisconnectDialogButtonId.Menu) == DisconnectDialogButtonId.Menu);
        }

        public void SetCaption(string caption)
        {
            _headerText.text = caption;
        }

        public void SetMessageCaption(string messageCaption)
        {
            _messageCaptionText.text = messageCaption;
        }

        public void SetMessageDescription(string messageDecription)
        {
            _messageDecriptionText.text = messageDecription;
        }
 
        void Start()
        {
            // Each button gets two listeners, the shared OnButtonClick and its own handler that
            // raises DialogButtonClicked with the matching id.
            _okButton.onClick.AddListener(OnButtonClick);
            _okButton.onClick.AddListener(OnOkClicked);

            _menuButton.onClick.AddListener(OnButtonClick);
            _menuButton.onClick.AddListener(OnMenuClicked);

            _resetButton.onClick.AddListener(OnButtonClick);
            _resetButton.onClick.AddListener(OnResetClicked);

            _reloadButton.onClick.AddListener(OnButtonClick);
            _reloadButton.onClick.AddListener(OnReloadClicked);

            // Labels are set once here, so a language change afterwards does not update them.
            _okButtonText.text = "buttons.ok".Localized().ToUpper();
            _menuButtonText.text = "buttons.menu".Localized().ToUpper();
            // The reset button shows the continue label and the reload button shows the OK label,
            // while the events still report Reset and Reload.
            _resetButtonText.text = "buttons.continue".Localized().ToUpper();
            _reloadButtonText.text = "buttons.ok".Localized().ToUpper();
        }

        void OnDestroy()
        {
            // Removes every runtime listener, including the shared OnButtonClick, and then drops
            // the event subscribers.
            _okButton.onClick.RemoveAllListeners();
            _menuButton.onClick.RemoveAllListeners();
            _resetButton.onClick.RemoveAllListeners();
            _reloadButton.onClick.RemoveAllListeners();
            _buttonClicked = null; 
        }

        void OnOkClicked()
        {
            if (_buttonClicked != null)
            {
                // The sender is the clicked Button, and the id travels in the event arguments.
                _buttonClicked(_okButton, new DataEventArgs<DisconnectDialogButtonId>(DisconnectDialogButtonId.Ok));
            }
        }

        void OnMenuClicked()
        {
            if (_buttonClicked != null)
            {
                _buttonClicked(_menuButton, new DataEventArgs<DisconnectDialogButtonId>(DisconnectDialogButtonId.Menu));
            }
        }

        void OnResetClicked()
        {
            if (_buttonClicked != null)
            {
                _buttonClicked(_resetButton, new DataEventArgs<DisconnectDialogButtonId>(DisconnectDialogButtonId.Reset));
            }
        }

        void OnReloadClicked()
        {
            if (_buttonClicked != null)
            {
                _buttonClicked(_reloadButton, new DataEventArgs<DisconnectDialogButtonId>(DisconnectDialogButtonId.Reload));
            }
        }
    }
}
