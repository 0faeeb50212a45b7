/*
 * A fullscreen state that plays an auto battle. OnPush needs a UnitBattle and a GameInfo among its
 * arguments. OnLevelLoaded initializes the view with them and starts the battle through
 * GameBattleRoot, with that view as its scene object manager. OnPop disposes the battle view
 * before the base pop and clears the rest.
 */
using System;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    public class GameAutoBattleState : GarrolorFullscreenState
    {
        #region variables

        protected GameAutoBattleBehaviour _stateBehaviour;

        private UnitBattle _battle;
        private GameInfo _gameInfo;
        private IAutoBattleView _autoBattleView;

        #endregion variables

        #region GarrolorState methods

        protected override void OnPush(params object[] args)
        {
            base.OnPush(args);

            // Arguments may come in any order; for each type the last one wins.
            foreach (var arg in args)
            {
                if (arg is UnitBattle)
                {
                    _battle = arg as UnitBattle;
                }
                else if (arg is GameInfo)
                {
                    _gameInfo = arg as GameInfo;
                }
            }

            if (_battle == null || _gameInfo == null)
            {
                throw new Exception("UnitBattle and GameInfo are expected as state arguments");
            }
        }

        protected override void OnPop()
        {
            if (_autoBattleView != null)
            {
                _autoBattleView.Dispose();
                _autoBattleView = null;
            }

            base.OnPop();

            _stateBehaviour = null;
            _battle = null;
            _gameInfo = null;
        }

        protected override void OnLevelLoaded()
        {
            base.OnLevelLoaded();

            _stateBehaviour = ContentManager.GetComponent<GameAutoBattleBehaviour>();
            // The view is initialized before the battle starts, so the game info ShowBattleResult
            // needs is already set.
            _stateBehaviour.Initialize(_gameInfo, GameResources);
            _autoBattleView = GameBattleRoot.InitializeAutoBattle(ContentManager.Root, _battle, _gameInfo, GameResources, _stateBehaviour);
        }

        #endregion GarrolorState methods
    }
}
