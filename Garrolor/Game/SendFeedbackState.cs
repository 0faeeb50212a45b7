/*
 * Dialog state behind the feedback window. When its level loads it finds SendFeedbackBehaviour on
 * the content root and subscribes to its send event; on pop it unsubscribes and drops the
 * reference. Each send starts a coroutine that picks the player id and name, shows a wait box,
 * calls IServerApi.SendFeedback and waits on the request, then, depending on connection state,
 * closes the dialog and confirms with a notification.
 */
using System.Collections;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
    public class SendFeedbackState : GarrolorState
    {
        #region Constants
        public override StatePresentationModeId PresentationMode
        {
            get { return StatePresentationModeId.Dialog; }
        }
        #endregion

        #region Implementation
        private SendFeedbackBehaviour _stateBehaviour;
        protected override void OnLevelLoaded()
        {
            base.OnLevelLoaded();
            this._stateBehaviour = this.ContentManager.GetComponent<SendFeedbackBehaviour>();
            // Must be matched by the unsubscribe in OnPop, or the behaviour keeps a handler
            // pointing at this state.
            this._stateBehaviour.OnSendFeedbackButtonClicked += this.OnSendFeedbackButtonClicked;
        }
        protected override void OnPop()
        {
            base.OnPop();
            this._stateBehaviour.OnSendFeedbackButtonClicked -= this.OnSendFeedbackButtonClicked;
            this._stateBehaviour = null;
        }
        private void OnSendFeedbackButtonClicked(object sender, SendFeedbackBehaviour.FeedbackEventArgs e)
        {
            this.StartCoroutine(this.SendInternal(e.Email, e.Feedback));
        }
        private IEnumerator SendInternal(string email, string feedback)
        {
            // Id and name default to the global player and are replaced by the instance player's
            // when a GameInfo instance exists.
            var gameInfo = GameInfo.Instance;
            var playerId = GameInfo.GlobalPlayer.Id;
            var playerName = GameInfo.GlobalPlayer.Name;
            if (gameInfo != null)
            {
                playerId = gameInfo.Player.Id;
                playerName = gameInfo.Player.Name;
            }
            
            var waitPopup = this.AppTools.WaitBox(null);
            var serverApi = this.ResolveDependency<IServerApi>();
            
            IServerRequest feedbackRequest = serverApi.SendFeedback(playerId, playerName, email, feedback);
            yield return feedbackRequest.WaitHandle;
            
            // The wait box is closed and the state exited only when the server reports a
            // connection or there is no GameInfo instance; otherwise neither happens here.
            if (serverApi.IsConnected || gameInfo == null)
            {
                waitPopup.Close();
                this.Exit();
                var notificationService = this.ResolveDependency<INotificationService>();
                if (notificationService != null)
                    notificationService.ShowNotification("feedback.feedback_sent_text".Localized());
            }
            // A failed request still exits and shows the "sent" notice when the condition above
            // holds; failure is only logged.
            if (!feedbackRequest.IsCompletedSuccessfully)
            {
                Debug.LogWarning("Send Feedback request is not successful");
            }
        }
        #endregion

    }
}
