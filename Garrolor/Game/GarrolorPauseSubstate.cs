/*
 * Runs a pause menu substate that lets the player continue or leave the current world. On push it
 * sets up the behaviour by whether the player is in a world and subscribes to both button events,
 * which are unsubscribed on pop. Leaving asks for confirmation, then sends an exit request to the
 * server in a coroutine; success clears the state stack and shows the main menu, while failure
 * shows the status text and retries once that box is closed.
 */
using System;
using System.Collections;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    public class GarrolorPauseSubstate : MainMenuSubstateBase<GarrolorPauseBehaviour>
    {
        IServerApi _serverApi;

        protected override void OnPush(params object[] args)
        {
            base.OnPush(args);
            
            // A missing game resource stops the push with an exception, before any button handler
            // is attached.
            if (GameResources == null)
            {
                throw new Exception("IGameResources is expected as substate argument");
            }
            var user = GameInfo.Instance.Player;
            // The flag is false only when the player's state is NotInWorld.
            SubstateBehaviour.Initialize(user.State != UserStateId.NotInWorld);
            SubstateBehaviour.ExitWorldButtonClicked += OnExitWorldButtonClicked;
            SubstateBehaviour.ContinueButtonClciked += OnContinueButtonClciked;
            UpdatePlayerInfo(user);
        }

        protected override void OnInitDependencies()
        {
            base.OnInitDependencies();

            // ExitWorldRequest uses this reference, so it must be resolved before any exit is
            // confirmed.
            _serverApi = this.ResolveDependency<IServerApi>();
        }

        protected override void OnPop()
        {
            base.OnPop();
            SubstateBehaviour.ExitWorldButtonClicked -= OnExitWorldButtonClicked;
            SubstateBehaviour.ContinueButtonClciked -= OnContinueButtonClciked;
        }

        void OnContinueButtonClciked(object sender, EventArgs e)
        {
            AppTools.StateManager.ActiveState.Exit();
        }

        void OnExitWorldButtonClicked()
        {
            var confirm = AppTools.ConfirmationBox("exit.text".Localized(), "exit.title", PopupMessageTypeId.YesNo);
            confirm.PopupClosed += OnExitWorldConfirmed;
        }

        void OnExitWorldConfirmed(object sender, PopupEventArgs args)
        {
            if (args.Command == PopupCommandId.Yes)
            {
                var serverName = string.Empty;
                var info = GameInfo.Instance;
                if (info != null && info.World !=null)
                    serverName = info.World.Name;

                // The exit event is raised without waiting for the server's reply, and serverName
                // stays empty when there is no world info.
                StartCoroutine(ExitWorldRequest());

                var events = this.ResolveDependency<IGameEvents>();
                events.ExitWorld(serverName);
            }
        }

        IEnumerator ExitWorldRequest()
        {
            var waitbox = AppTools.WaitBox();
            var request = _serverApi.ExitWorld();
            yield return request.WaitHandle;
            if(request.IsCompletedSuccessfully)
            {
                AppTools.StateManager.PopAll();
                AppTools.StateManager.PushState<MainMenuState>();
            }
            else
            {
                var msgBox = AppTools.MessageBox(request.StatusText, null, PopupMessageTypeId.OK);
                msgBox.PopupClosed += OnErrorWindowClosed;
                waitbox.Close();
            }
        }
        
        /// <summary>
        /// Any command that closes the error box restarts the request, so a failed exit is retried
        /// until it succeeds.
        /// </summary>
        void OnErrorWindowClosed(object sender, PopupEventArgs e)
        {
            StartCoroutine(ExitWorldRequest());
        }
    }
}
