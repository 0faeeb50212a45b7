/*
 * Lets the player register an email and password for an account. RegisterEmailBehaviour checks
 * that both fields are filled and passes them to RegisterEmailState. That state starts a coroutine
 * that shows a wait box, sends the request and then handles the outcome. On success it either
 * restarts at the main menu, when the server returns a different player than the id given at push
 * time, or it stores the returned user data and closes the popup. On failure it shows a message
 * box with the best matching localized error.
 */
namespace Garrolor.Game
{
    using PrineFen.Foundation;
	using PrineFen.Foundation.Unity;
    using System.Collections;
    using UnityEngine;

    public class RegisterEmailBehaviour : GarrolorBehaviour<RegisterEmailState>
    {
        [SerializeField] private RectTransform _background;
        [SerializeField] private UnityEngine.UI.Button _registerButton;
        [SerializeField] private UnityEngine.UI.InputField _emailInput;
        [SerializeField] private UnityEngine.UI.InputField _passwordInput;
        [SerializeField] private UnityEngine.UI.Text _emailText;
        [SerializeField] private UnityEngine.UI.Text _passwordText;

        public void OnRegister()
        {
            // Both checks reject only empty text; when either field is empty the click does
            // nothing.
            if (IsValidEmail() && IsValidPassword())
            {
                RegisterEmailState state = ParentState;
                if (state != null)
                {
                    state.Register(_emailInput.text, _passwordInput.text);
                }
            }
        }

        private void Start()
        {
            _registerButton.GetComponentInChildren<UnityEngine.UI.Text>().text = "buttons.login".Localized().ToUpper();
            _emailInput.placeholder.GetComponent<UnityEngine.UI.Text>().text = "game.email".Localized();
            _passwordInput.placeholder.GetComponent<UnityEngine.UI.Text>().text = "game.password".Localized();

            // On Android only, the background pivot moves to its bottom centre and the email field
            // takes focus.
            if (Application.platform == RuntimePlatform.Android)
            {
                _background.pivot = new Vector2(0.5f, 0);
                _emailInput.Select();
            }
        }

        private bool IsValidEmail()
        {
            return !string.IsNullOrEmpty(_emailInput.text);
        }

        private bool IsValidPassword()
        {
            return !string.IsNullOrEmpty(_passwordInput.text);
        }
    }


    public class RegisterEmailState : GarrolorState
    {
        private IServerApi _serverApi;
        private GameInfo _gameInfo;

        private int _playerId;

        public RegisterEmailState()
        {

        }

        public void Register(string email, string password)
        {
            StartCoroutine(RegisterInternal(email, password));
        }

        public override StatePresentationModeId PresentationMode
        {
            get { return StatePresentationModeId.PopupNotOverlapped; }
        }

        protected override void OnPush(object[] args)
        {
            base.OnPush(args);

            // The push must carry exactly one argument, the player id as an int; anything else
            // throws.
            if (args.Length == 1 && args[0] is int)
            {
                _playerId = (int)args[0];
            }
            else
            {
                throw new System.Exception("Player id is expected as state argument");
            }
        }

        protected override void OnPop()
        {
            base.OnPop();
            _gameInfo = null;
            _serverApi = null;
        }

        protected override void OnInitDependencies()
        {
            base.OnInitDependencies();

            _serverApi = this.ResolveDependency<IServerApi>();
            _gameInfo = GameInfo.Instance;
        }

        private IEnumerator RegisterInternal(string email, string password)
        {
            // The wait box is closed as soon as the request finishes, before either outcome is
            // handled.
            IPopupController waitPopup = AppTools.WaitBox();
            INotificationService notificationManager = this.ResolveDependency<INotificationService>();

            IServerRequest<UserInfoData> registerRequest = CreateRegisterEmailRequest(email, password);

            yield return registerRequest.WaitHandle;

            waitPopup.Close();

            if (registerRequest.IsCompletedSuccessfully)
            {
                notificationManager.ShowNotification("login_email.login_success".Localized(), NotificationScreenPositionId.TopCenter);
                var data = registerRequest.Result;

                // A different id means the account belongs to another player, so the whole state
                // stack is replaced by the main menu.
                if (data.Id != _playerId)
                {
                    StateManager.PopAll();
                    StateManager.PushState<MainMenuState>();
                }
                else if (_gameInfo != null)
                {
                    // With game data loaded, the user is stored as the local player's own record;
                    // without it, the global player is synced instead.
                    data.Relation = UserRelationTypeId.Self;
                    _gameInfo.Users.AddOrUpdate(data, registerRequest.Timestamp);
                    Exit();
                }
                else
                {
                    GameInfo.GlobalPlayer.Sync(data, registerRequest.Timestamp);
                    Exit();
                }
            }
            else
            {
                // Starts with the generic failure text and keeps it when no known code occurs in
                // the status text.
                string errortext = "errors.sapi_common_failure".Localized();
                string responceError = registerRequest.StatusText;
                string[] errorCodes = MessageHelpers.GetLoginEmailErrors();

                for (int i = 0; i < errorCodes.Length; ++i)
                {
                    if (responceError.Contains(errorCodes[i]))
                    {
                        // This code carries a server name after the first comma; for example, a
                        // status text of the code followed by ",Second" passes "Second" into the
                        // format string.
                        if (responceError.Contains("login_email.device_dublication_another_server"))
                        {
                            string serverName = responceError.Split(new char[] { ',' })[1];
                            errortext = string.Format("login_email.device_dublication_another_server".Localized(), serverName);
                        }
                        else
                        {
                            errortext = errorCodes[i].Localized();
                        }
                            
                        // Only the first code in the list that matches is used.
                        break;
                    }
                }

                AppTools.MessageBox(errortext, "login_email.login_fail_header".Localized());
            }
        }

        private IServerRequest<UserInfoData> CreateRegisterEmailRequest(string email, string password)
        {
            // The request kind depends on whether game data is loaded: RegisterEmailMain without
            // it, RegisterEmail with it.
            if (_gameInfo == null)
            {
                return _serverApi.RegisterEmailMain(email, password);
            }
            else
            {
                return _serverApi.RegisterEmail(email, password);
            }
        }

    }
}
