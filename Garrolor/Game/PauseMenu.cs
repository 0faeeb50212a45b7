/*
 * A pushed game state shows a pause menu over gameplay and sends its four buttons to other states
 * or to server requests. OnPush stores the required PushParams, and OnLevelLoaded then reads them
 * to set up the behaviour, subscribe to its button events and hide the HUD. OnPop removes those
 * handlers and shows the HUD again unless a handler has cleared _needEnableHudBack. Exit and reset
 * run coroutines that wait on a server request and, on success, clear the state stack and push the
 * main menu. OnPush must run before OnLevelLoaded and OnPop, because both dereference _pushParams.
 */
using System;
using System.Collections;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    public class PauseMenu : GarrolorState
    {
        private IServerApi _serverApi;
        private IGameSettings _gameSettings;
        private PauseMenuBehaviour _stateBehaviour;
        private PushParams _pushParams;
        /// <summary>
        /// Cleared when leaving for settings or after a successful exit or reset, so OnPop leaves
        /// the HUD hidden in those cases.
        /// </summary>
        private bool _needEnableHudBack = true;

        public PauseMenu() { }

        /// <summary>
        /// Carries the player state used by the menu behaviour and an optional game UI; a null
        /// GameUi skips all HUD toggling.
        /// </summary>
        public class PushParams
        {
            public readonly IGameUi GameUi;
            public readonly UserStateId PlayerState;

            public PushParams(UserStateId playerState, IGameUi gameUi = null)
            {
                GameUi = gameUi;
                PlayerState = playerState;
            }
        }

        public override StatePresentationModeId PresentationMode
        {
            get { return StatePresentationModeId.Push; }
        }

        protected override void OnPush(params object[] args)
        {
            base.OnPush(args);

            // Zero arguments, extra arguments, a null first argument or any other type all throw,
            // since a null value is not PushParams.
            if (args.Length != 1 || !(args[0] is PushParams))
            {
                throw new Exception("PauseMenu.PushParams is expected as state argument");
            }

            _pushParams = args[0] as PushParams;
        }

        protected override void OnPop()
        {
            base.OnPop();

            // These removals mirror the subscriptions made in OnLevelLoaded, so a popped menu no
            // longer reacts to button clicks.
            _stateBehaviour.ResetButtonClicked -= OnResetButtonClicked;
            _stateBehaviour.ExitButtonCliked -= OnExitButtonCliked;
            _stateBehaviour.SettingsButtonClicked -= OnSettingsButtonClicked;
            _stateBehaviour.MyCampButtonClicked -= OnMyCampButtonClicked;

            if (_needEnableHudBack && _pushParams.GameUi != null)
            {
                _pushParams.GameUi.Hud.SetHudVisible(true);
            }

            _serverApi = null;
            _stateBehaviour = null;
        }

        protected override void OnInitDependencies()
        {
            base.OnInitDependencies();

            _serverApi = ResolveDependency<IServerApi>();
            _gameSettings = ResolveDependency<IGameSettings>();
        }

        protected override void OnLevelLoaded()
        {
            base.OnLevelLoaded();

            _stateBehaviour = ContentManager.GetComponent<PauseMenuBehaviour>();
            _stateBehaviour.Initialize(_pushParams.PlayerState);
            _stateBehaviour.ResetButtonClicked += OnResetButtonClicked;
            _stateBehaviour.ExitButtonCliked += OnExitButtonCliked;
            _stateBehaviour.SettingsButtonClicked += OnSettingsButtonClicked;
            _stateBehaviour.MyCampButtonClicked += OnMyCampButtonClicked;

            if (_pushParams.GameUi != null)
            {
                _pushParams.GameUi.Hud.SetHudVisible(false);
            }
        }

        private void OnMyCampButtonClicked(object sender, EventArgs e)
        {
            StateManager.SetState<MainMenuState>(new MainMenuState.PushParams { IsLoginRequired = false });
        }

        private void OnSettingsButtonClicked(object sender, EventArgs e)
        {
            // Hands typeof(PauseMenu) and the same push parameters to settings; the HUD flag is
            // cleared so it stays hidden when this state pops.
            StateManager.SetState<SettingsState>(new SettingsState.PushParams(typeof(PauseMenu), _pushParams));
            _needEnableHudBack = false;
        }

        private void OnExitButtonCliked(object sender, EventArgs e)
        {
            var popup = AppTools.ConfirmationBox("exit.text".Localized(), "exit.title");
            popup.PopupClosed += OnExitWorldConfirmed;
        }

        private void OnResetButtonClicked(object sender, EventArgs e)
        {
            UnityEngine.Debug.LogWarning("RESET");

            // Any state other than LochLess asks for confirmation first; LochLess starts the reset
            // at once.
            if (_pushParams.PlayerState != UserStateId.LochLess)
            {
                var popup = AppTools.ConfirmationBox("reset.text", "reset.title");
                popup.PopupClosed += OnResetGame;
            }
            else
            {
                StartCoroutine(ResetGameRequest());
            }
        }

        private void OnExitWorldConfirmed(object sender, PopupEventArgs args)
        {
            if (args.Command == PopupCommandId.Yes)
            {
                StartCoroutine(ExitWorldRequest());
            }
        }

        private IEnumerator ExitWorldRequest()
        {
            var waitbox = AppTools.WaitBox();
            var request = _serverApi.ExitWorld();

            // The coroutine pauses here until the server request signals completion.
            yield return request.WaitHandle;

            if (request.IsCompletedSuccessfully)
            {
                _needEnableHudBack = false;
                AppTools.StateManager.PopAll();
                AppTools.StateManager.PushState<MainMenuState>();
            }
            else
            {
                // Closing the error box starts ExitWorldRequest again, so exit is retried after
                // each dismissed error until it succeeds.
                var msgBox = AppTools.MessageBox(request.StatusText);
                msgBox.PopupClosed += OnErrorWindowClosed;
                waitbox.Close();
            }
        }

        private void OnErrorWindowClosed(object sender, PopupEventArgs e)
        {
            StartCoroutine(ExitWorldRequest());
        }

        private void OnResetGame(object sender, PopupEventArgs args)
        {
            if (args.Command == PopupCommandId.Yes)
            {
                StartCoroutine(ResetGameRequest());
            }
        }

        private IEnumerator ResetGameRequest()
        {
            var waitBox = AppTools.WaitBox();
                
            var resetGameRequest = _serverApi.ResetGame();
            // The flag is set before the request finishes, whatever its outcome.
            _gameSettings.IsWorldLoadedAfterReset = true;
            yield return resetGameRequest.WaitHandle;

            // The wait box is closed only if the server is still connected after the request.
            if (_serverApi.IsConnected)
            {
                waitBox.Close();
            }

            if (resetGameRequest.IsCompletedSuccessfully)
            {
                _needEnableHudBack = false;
                AppTools.StateManager.PopAll();
                // The main menu is pushed with the current server id and a required login.
                AppTools.StateManager.PushState<MainMenuState>(new MainMenuState.PushParams
                    {
                        ServerId = _serverApi.ServerId,
                        IsLoginRequired = true
                    });
            }
            else
            {
                // Unlike exit, a failed reset only shows the error and is not retried.
                AppTools.MessageBox(resetGameRequest.StatusText);
            }
        }
    }
}
