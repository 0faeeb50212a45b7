/*
 * Base of the main menu substates. It takes the game resources from the push arguments and keeps
 * the behaviour's profile click wired up while the substate is pushed. That click opens the
 * profile of the current player. Subclasses refresh the shown player through UpdatePlayerInfo.
 */
using System;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    public abstract class MainMenuSubstateBase<TBehaviour> : GarrolorSubstate<TBehaviour> where TBehaviour : MainMenuSubtateBehaviourBase
    {
        #region variables

        private IGameResources _gameResources;

        #endregion variables

        #region properties

        public IGameResources GameResources
        {
            get { return _gameResources; }
        }

        #endregion properties

        #region methods

        /// <summary>
        /// Does nothing until OnPush has supplied game resources, or when no user info is given.
        /// </summary>
        protected void UpdatePlayerInfo(IUserInfo userInfo)
        {
            if (userInfo != null && _gameResources != null)
            {
                SubstateBehaviour.UpdateUserInfo(_gameResources, userInfo);
            }
        }

        private void OpenUserProfile()
        {
            var gameInfo = GameInfo.Instance;
            // Uses the player and world of a running game; without a game it uses the global
            // player and an empty world name.
            var player = (gameInfo != null) ? gameInfo.Player : GameInfo.GlobalPlayer;
            var worldName = (gameInfo != null && gameInfo.World != null) ? gameInfo.World.Name : string.Empty;

            AppTools.StateManager.PushState<UserProfileState>(new UserProfileState.PushParams(player, null, worldName));
        }

        #endregion methods

        #region UnityAppState methods

        protected override void OnPush(params object[] args)
        {
            base.OnPush(args);

            foreach (var arg in args)
            {
                // The last IGameResources argument wins; the field is never cleared, so without
                // one it keeps the value from an earlier push.
                if (arg is IGameResources)
                {
                    _gameResources = arg as IGameResources;
                }
            }

            // Paired with the removal in OnPop, so pushing the substate again does not add the
            // handler twice.
            SubstateBehaviour.UserProfileClicked += OnUserProfileClicked;
        }

        protected override void OnPop()
        {
            base.OnPop();

            SubstateBehaviour.UserProfileClicked -= OnUserProfileClicked;
        }

        #endregion UnityAppState methods

        #region events handlers

        private void OnUserProfileClicked()
        {
            OnButtonClick(ButtonClickId.Default);
            OpenUserProfile();
        }

        #endregion events handlers
    }
}
