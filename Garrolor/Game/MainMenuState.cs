/*
 * Runs the main menu scene and decides which substate to show once the level has loaded: login,
 * the pause menu of a running game, the start screen or world selection. A PushParams passed on
 * push can ask for login, name a server or give ready login parameters, and it is kept until the
 * state is popped. The view's buttons open settings and the global rating as full states on top of
 * this one.
 */
using System;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    public class MainMenuState : GarrolorFullscreenState
    {
        #region inner types

        /// <summary>
        /// Optional push argument; setting IsLoginRequired or LoginParams sends the menu to the
        /// login substate.
        /// </summary>
        public class PushParams
        {
            public bool IsLoginRequired;
            public ServerId ServerId;
            public GarrolorLoginSubstate.PushParams LoginParams;
        }

        #endregion inner types

        #region variables

        private PushParams _pushParams;

        #endregion variables

        #region UnityAppState methods

        /// <summary>
        /// Keeps the last PushParams found among the arguments; all arguments still go to the base
        /// first.
        /// </summary>
        protected override void OnPush(params object[] args)
        {
            base.OnPush(args);

            foreach (var arg in args)
            {
                if (arg is PushParams)
                {
                    _pushParams = arg as PushParams;
                }
            }
        }

        protected override void OnPop()
        {
            base.OnPop();
            // Cleared so that a later push without PushParams falls back to the defaults instead
            // of reusing old ones.
            _pushParams = null;
        }

        protected override void OnLevelLoaded()
        {
            base.OnLevelLoaded();

            // Login is shown when there are no params, when login is required, or when login
            // params are given; otherwise a running game, seen as a GameInfo instance, gets the
            // pause substate.
            if (_pushParams == null || _pushParams.IsLoginRequired || _pushParams.LoginParams != null)
            {
                ShowLogin();
            }
            else if (GameInfo.Instance != null)
            {
                SubstateManager.PushState<GarrolorPauseSubstate>(GameResources);
            }
            else
            {
                ShowStartMenu();
            }
        }

        #endregion UnityAppState methods

        #region ui interface

        public void OpenSettings()
        {
            StateManager.PushState<SettingsState>();
        }

        public void OpenRating()
        {
            StateManager.PushState<RatingDialogState>(new RatingDialogState.PushParams
            {
                ViewMode = RatingDialogViewModeId.GlobalRating
            });
        }

        #endregion ui interface

        #region methods

        private void ShowLogin()
        {
            // Given login params are passed on unchanged; when only IsLoginRequired is set, new
            // params carrying the requested server are built; with no PushParams the substate gets
            // only the game resources.
            GarrolorLoginSubstate.PushParams loginParams = null;
            if (_pushParams != null)
            {
                loginParams = _pushParams.LoginParams;
                if (loginParams == null && _pushParams.IsLoginRequired)
                {
                    loginParams = new GarrolorLoginSubstate.PushParams
                    {
                        ServerId = _pushParams.ServerId
                    };
                }
            }

            if (loginParams != null)
            {
                SubstateManager.PushState<GarrolorLoginSubstate>(loginParams, GameResources);
            }
            else
            {
                SubstateManager.PushState<GarrolorLoginSubstate>(GameResources);
            }
        }

        private void ShowStartMenu()
        {
            // Players whose tutorial progress is below 2 get the start substate, and the others
            // get world selection.
            if (GameInfo.GlobalPlayer.TutorialProgress < 2)
            {
                SubstateManager.PushState<GarrolorStartSubstate>(GameResources);
            }
            else
            {
                SubstateManager.PushState<GarrolorWorldSelectionSubstate>(GameResources);
            }
        }

        #endregion methods
    }
}
