/*
 * Popup state that shows the user level-up screen. OnPush needs exactly one PushParams argument
 * and stores it. Once the level content has loaded, the state finds the behaviour, passes it the
 * reached level, starts the animation and subscribes to share clicks. OnPop unsubscribes and
 * clears both references. A share click starts a coroutine that shows a wait box, shares a fixed
 * text through the Facebook controller, closes the wait box when the operation's wait handle
 * yields, and exits the state only if the share succeeded.
 */
using System;
using System.Collections;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    public class UserLevelUpDialog : GarrolorState
    {
        public class PushParams
        {
            public readonly int ReachedLevel;

            public PushParams(int reachedLevel)
            {
                ReachedLevel = reachedLevel;
            }
        }

        public override StatePresentationModeId PresentationMode
        {
            get { return StatePresentationModeId.Popup; }
        }

        protected UserLevelUpBehaviour _behaviour;
        private PushParams _pushParams;

        protected sealed override string GetLevelName()
        {
            return "UserLevelUpDialog";
        }

        protected override void OnPush(params object[] args)
        {
            base.OnPush(args);

            // A null argument, several arguments or an argument of another type all throw, so the
            // state is never entered without a level.
            if (args.Length == 1 && args[0] is PushParams)
                _pushParams = args[0] as PushParams;
            else
                throw new Exception("WorldFinishDialogState.PushParams is expected as state argument");
        }

        protected override void OnPop()
        {
            base.OnPop();
            // This assumes OnLevelLoaded has already run, because _behaviour is only assigned
            // there.
            _behaviour.ShareClicked -= OnShareClicked;
            _behaviour = null;
            _pushParams = null;
        }

        protected override void OnLevelLoaded()
        {
            base.OnLevelLoaded();
            _behaviour = ContentManager.GetComponent<UserLevelUpBehaviour>();
            _behaviour.Initialize(_pushParams.ReachedLevel);
            _behaviour.PlayAnimation();
            _behaviour.ShareClicked += OnShareClicked;
        }

        private void OnShareClicked(object sender, EventArgs e)
        {
            StartCoroutine(Share());
        }

        private IEnumerator Share()
        {
            IPopupController waitPopup = AppTools.WaitBox(null);

            FacebookController fbController = ResolveDependency<FacebookController>();
            IAsyncOperation operation = fbController.ShareText("New level in the Garrolorium! Hurry up and join the new game!");
            yield return operation.WaitHandle;
            // The wait box closes whether or not the share succeeded; after a failed share the
            // dialog stays open.
            waitPopup.Close();

            if (operation.IsCompletedSuccessfully)
                Exit();
        }
    }
}
