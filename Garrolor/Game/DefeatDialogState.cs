/*
 * Drives the defeat dialog. The enemy player name arrives as the first push argument and
 * IServerApi comes from dependency injection. Once the level loads, the DefeatDialogBehaviour
 * found through ContentManager is initialised with that name. The behaviour calls back into
 * OpenMainMenu or ResetWorld. A reset runs the server request behind a wait box and, on success,
 * clears the whole state stack and pushes a main menu that requires login. OnPop drops every
 * cached reference, so a later push starts fresh.
 */
using System.Collections;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
    /// <summary>
    /// Стэйт диалога поражения
    /// </summary>
    public class DefeatDialogState : GarrolorState
    {
        private IServerApi _serverApi;
        private string _enemyPlayerName;
        private DefeatDialogBehaviour _stateBehaviour;

        /// <summary>
        /// Метод перехода в стейт главного меню
        /// </summary>
        public void OpenMainMenu()
        {
            // Pushes on top of this state rather than popping it, and does not require login,
            // unlike the path taken after a successful reset.
            StateManager.PushState<MainMenuState>(new MainMenuState.PushParams()
                {
                    IsLoginRequired = false
                });
        }

        /// <summary>
        /// Метод сброса мира игрока
        /// </summary>
        public void ResetWorld()
        {
            StartCoroutine(ResetGameRequest());
        }
        
        public override StatePresentationModeId PresentationMode
        {
            get
            {
                return StatePresentationModeId.BlurAndDim;
            }
        }
        
        protected override void OnPush(params object[] args)
        {
            base.OnPush(args);

            // Requires at least one argument: an empty array throws IndexOutOfRangeException and a
            // non-string throws InvalidCastException. Null is allowed and later shows the default
            // killer name.
            _enemyPlayerName = (string)args[0];
        }

        protected override void OnPop()
        {
            base.OnPop();
            _serverApi = null;
            _enemyPlayerName = null;
            _stateBehaviour = null;
        }

        protected override void OnLevelLoaded()
        {
            base.OnLevelLoaded();
            // The null check keeps Initialize from running twice if the level-loaded callback
            // repeats during one push, which would double the button listeners; OnPop clears the
            // field so the next push initialises again.
            if (_stateBehaviour == null)
            {
                _stateBehaviour = ContentManager.GetComponent<DefeatDialogBehaviour>();
                _stateBehaviour.Initialize(_enemyPlayerName);
            }
        }

        protected override void OnInitDependencies()
        {
            base.OnInitDependencies();
            _serverApi = this.ResolveDependency<IServerApi>();
        }

        private IEnumerator ResetGameRequest()
        {
            // The wait box stays up until the request's WaitHandle completes and is closed in both
            // outcomes before the result is checked.
            IPopupController dialog = AppTools.WaitBox();
            IServerRequest resetGameRequest = _serverApi.ResetGame();

            yield return resetGameRequest.WaitHandle;
            dialog.Close();

            if (resetGameRequest.IsCompletedSuccessfully)
            {
                // PopAll runs before the push, so after a successful reset the main menu is the
                // only state, told to log in again to the same server id.
                AppTools.StateManager.PopAll();
                AppTools.StateManager.PushState<MainMenuState>(new MainMenuState.PushParams()
                    {
                        IsLoginRequired = true,
                        ServerId = _serverApi.ServerId
                    });
            }
            else
            {
                // On failure the state stack is left as it is and the server's StatusText is shown
                // as an error message.
                AppTools.MessageBox(resetGameRequest.StatusText, type: PopupMessageTypeId.Error);
            }
        }
    }
}
