/*
 * Drives the feedback dialog. On start it localizes the labels and fills the email field, first
 * from the current player and otherwise from a logged-in Facebook account; it also keeps a
 * "typed/limit" counter under the feedback box. The send action checks that the feedback text is
 * not empty and then raises OnSendFeedbackButtonClicked with both field values for subscribers
 * such as SendFeedbackState to handle. Empty text instead shows a localized warning through the
 * notification service. The public event wraps a private field event, so handlers added from
 * outside go on the same delegate that OnSendFeedback invokes.
 */
using System;
using System.Collections;
using PrineFen.Foundation;
using UnityEngine;
using UnityEngine.UI;
using PrineFen.Foundation.Unity;
namespace Garrolor.Game
{
    public class SendFeedbackBehaviour: GarrolorBehaviour<SendFeedbackState>
    {
        #region Embedded Types
        public class FeedbackEventArgs: EventArgs
        {
            public string Email { get; set; }
            public string Feedback { get; set; }
        }
        #endregion
        #region Constants
        /// <summary>
        /// First placeholder is the current text length and second is the input's character limit,
        /// e.g. 42 characters with a limit of 500 gives "42/500".
        /// </summary>
        private const string symbolsCounterPattern = "{0}/{1}";
        #endregion
        #region Editor Fields
        [SerializeField]
        private RectTransform _background;
        [SerializeField]
        private Button _sendButton;
        [SerializeField]
        private InputField _emailInput;
        [SerializeField]
        private InputField _feedbackInput;
        [SerializeField]
        private Text _feedbackSymbolsCounterText;
        #endregion
        #region Event Handlers
        /// <summary>
        /// Explicit add/remove let outside code subscribe and unsubscribe while only this class can
        /// raise the event.
        /// </summary>
        public event EventHandler<FeedbackEventArgs> OnSendFeedbackButtonClicked
        {
            add { this._onSendFeedbackButtonClicked += value; }
            remove { this._onSendFeedbackButtonClicked -= value; }
        }
        /// <summary>
        /// Raises the event only for non-empty feedback; the email is passed through unchecked and
        /// may be empty. The null check skips raising when nobody has subscribed.
        /// </summary>
        public void OnSendFeedback()
        {
            if (this.IsValidFeedbackText())
            {
                if (this._onSendFeedbackButtonClicked != null)
                {
                    this._onSendFeedbackButtonClicked(this, new FeedbackEventArgs
                    {
                        Email = this._emailInput.text,
                        Feedback = this._feedbackInput.text
                    });
                }
            }
            else
            {
                // If no notification service resolves, the empty-text warning is silently skipped.
                var notificationService = ResolveDependency<INotificationService>();
                if (notificationService != null)
                    notificationService.ShowNotification(new EmptyFeedbackTextNotificationArgs(
                        "feedback.empty_text_warning".Localized()));
            }
        }
        /// <summary>
        /// The text argument is ignored; the counter reads the input field directly, so it is
        /// correct however this handler is wired.
        /// </summary>
        public void OnFeedbackValueChanged(string text)
        {
            this.SetSymbolsCounterText();
        }
        #endregion
        #region Unity Lifecycle
        /// <summary>
        /// On iPhone the background pivot moves to bottom-centre (0.5, 0) and the email field is
        /// focused. The counter is set last so it reflects any text already present when the dialog
        /// opens.
        /// </summary>
        private void Start ()
        {
            this.LocalizeElements();
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                this._background.pivot = new Vector2(0.5f, 0);
                this._emailInput.Select();
            }
            var playerEmail = GameInfo.GlobalPlayer.Email;
            // When a GameInfo instance exists its player's email replaces the global one even if
            // empty, and an empty result falls through to the Facebook lookup.
            if (GameInfo.Instance != null)
                playerEmail = GameInfo.Instance.Player.Email;
            if (!string.IsNullOrEmpty(playerEmail))
                this._emailInput.text = playerEmail;
            else 
                this.StartCoroutine(this.GetUserFacebookEmail());
            this.SetSymbolsCounterText();
        }
        #endregion
        #region Implementation
        private event EventHandler<FeedbackEventArgs> _onSendFeedbackButtonClicked;
        private bool IsValidFeedbackText()
        {
            // Only a null or empty string counts as invalid; whitespace-only text passes.
            return !string.IsNullOrEmpty(this._feedbackInput.text);
        }
        /// <summary>
        /// Leaves the email field untouched when Facebook is not logged in. A cached email is used
        /// directly; otherwise a wait box is shown, the coroutine yields on the request's
        /// WaitHandle, and Result is read only on success. The wait box is closed after the request
        /// finishes, whatever the outcome.
        /// </summary>
        private IEnumerator GetUserFacebookEmail()
        {
            var facebookController = this.ResolveDependency<FacebookController>();
            if (facebookController.IsLogined)
            {
                var facebookEmail = string.Empty;
                if (facebookController.IsEmailAvailable)
                {
                    facebookEmail = facebookController.Email;
                }
                else
                {
                    var waitPopup = this.AppTools.WaitBox(null);
                    var getUserEmailOperation = facebookController.GetUserEmail();
                    yield return getUserEmailOperation.WaitHandle;
                    if (getUserEmailOperation.IsCompletedSuccessfully)
                    {
                        facebookEmail = getUserEmailOperation.Result;
                    }
                    waitPopup.Close();
                }
                // After a failed request facebookEmail is still empty, so this clears the field.
                this._emailInput.text = facebookEmail;
            }
        }
        private void SetSymbolsCounterText()
        {
            // Unity treats a characterLimit of 0 as unlimited, in which case the counter shows
            // e.g. "12/0".
            this._feedbackSymbolsCounterText.text = string.Format(symbolsCounterPattern,
                this._feedbackInput.text.Length, this._feedbackInput.characterLimit);
        }
        /// <summary>
        /// Each label is found with GetComponentInChildren&lt;Text&gt;, so the button and both
        /// placeholders need a Text on themselves or a child.
        /// </summary>
        private void LocalizeElements()
        {
            this._sendButton.GetComponentInChildren<Text>().text = "feedback.send_label_button".Localized();
            this._emailInput.placeholder.GetComponentInChildren<Text>().text = "feedback.email_placeholder".Localized();
            this._feedbackInput.placeholder.GetComponentInChildren<Text>().text = "feedback.feedback_placeholder".Localized();
        }
        #endregion
    }
}
