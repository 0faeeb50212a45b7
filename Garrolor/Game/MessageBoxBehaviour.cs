/*
 * Draws a popup from the controller of its parent MessageBoxState. OnStart first hides both
 * windows and all buttons, then fills in the title and text. Depending on the popup type, it shows
 * either the wait window or the dialog window, with either an OK button alone or OK and Cancel. It
 * also picks an icon from the message type. The OK and Cancel handlers close the state with the
 * matching command, and show and hide animations run only for the dialog window.
 */
using System.Collections;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    public class MessageBoxBehaviour : GarrolorBehaviour<MessageBoxState>
    {

        [SerializeField][Header("Root objects")]
        private GameObject _dialogWindow;
        [SerializeField]
        private GameObject _waitWindow;

        [SerializeField][Header("Content")]
        private Text _title;
        [SerializeField]
        private Text _messageText;
        [SerializeField]
        private Text _waitMessageText;
      
        [SerializeField]
        private Button _okMiddleButton;
        [SerializeField]
        private Button _okRightButton;
        [SerializeField]
        private Button _cancelButton;
        [SerializeField][Header("Icons")]
        private Image _icon;
        [SerializeField]
        private Sprite _infoIcon;
        [SerializeField]
        private Sprite _errorIcon;
        [SerializeField]
        private Sprite _warningIcon;

        public override void OnStart()
        {
            // Hiding everything first means only the parts chosen below become visible; a popup
            // type other than the three handled leaves both windows hidden.
            ResetToDefualt();
            if (ParentState != null)
            {
                var popupController = ParentState.Controller;
                if (popupController != null)
                {
                    // The title and text are written for every popup type, including the wait
                    // popup, whose dialog window stays hidden.
                    _title.text = popupController.TitleText;
                    _messageText.text = popupController.Text;
                    if (popupController.PopupType == PopupTypeId.Wait)
                    {
                        _waitWindow.SetActive(true);
                        _waitMessageText.text = "wait_window.message".Localized().ToUpper();
                    }
                    else if (popupController.PopupType == PopupTypeId.Inform)
                    {
                        _dialogWindow.SetActive(true);
                        
                        // Informational popups use the middle OK button alone; interactive ones
                        // use the right OK button plus Cancel.
                        _okMiddleButton.gameObject.SetActive(true);

                        SetButtonText(_okMiddleButton, "buttons.ok".Localized().ToUpper());
                    }
                    else if (popupController.PopupType == PopupTypeId.Interactive)
                    {
                        _dialogWindow.SetActive(true);
                        
                        _okRightButton.gameObject.SetActive(true);
                        _cancelButton.gameObject.SetActive(true);

                        SetButtonText(_okRightButton, "buttons.ok".Localized().ToUpper());
                        SetButtonText( _cancelButton, "buttons.cancel".Localized().ToUpper());
                    }
                    // The icon is set for any popup type; GetDialogIcon can return null.
                    _icon.sprite = GetDialogIcon(popupController.MessageType);
                }
            }
        }


        public void OnOk()
        {
            // Reading ParentState once into a local and checking it means a click does nothing
            // when there is no parent state.
            var state = ParentState;
            if (state != null)
                state.Exit(PopupCommandId.Ok);
        }

        public void OnCancel()
        {
            var state = ParentState;
            if (state != null)
                state.Exit(PopupCommandId.Cancel);
        }

        public override IEnumerator PlayShowAnimation()
        {
            // When the dialog window is hidden, as for a wait popup, no animation coroutine is
            // returned.
            return _dialogWindow.activeSelf ? base.PlayShowAnimation() : null;
        }

        public override IEnumerator PlayHideAnimation()
        {
            return _dialogWindow.activeSelf ? base.PlayHideAnimation() : null;
        }



        private void SetButtonText(Button buttonGo, string text)
        {
            // Passing true also finds labels on inactive children. Only the first label found is
            // set, and a button with no Text is left untouched.
            var labels = buttonGo.GetComponentsInChildren<Text>(true);
            
            if(labels.Length>0)
                labels[0].text = text;
        }

        private Sprite GetDialogIcon(PopupMessageTypeId messageType)
        {
            switch (messageType)
            {
                // Information and Other share the info icon; any message type not listed gets
                // null.
                case PopupMessageTypeId.Information:
                case PopupMessageTypeId.Other:
                    return _infoIcon;
                case PopupMessageTypeId.Warning:
                    return _warningIcon;
                case PopupMessageTypeId.Fatal:
                    return _errorIcon;
            }
            return null;
        }

        void ResetToDefualt()
        {
            _waitWindow.SetActive(false);
            _dialogWindow.SetActive(false);
            _okRightButton.gameObject.SetActive(false);
            _cancelButton.gameObject.SetActive(false);
            _okMiddleButton.gameObject.SetActive(false);
        }
       

    }
}
