/*
 * Popup state that takes a GameInfo and a TileInfo from its push arguments, in any order, and
 * hands the tile to TileInfoDialogBehaviour once the level has loaded. OnPop clears all the
 * references it holds.
 */
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using System;
using UnityEngine;

namespace Garrolor.Game
{
    public class TileInfoDialogState : GarrolorState
    {
        private GameInfo _gameInfo;
        private TileInfo _tile;

        private TileInfoDialogBehaviour _stateBehaviour;


        public override StatePresentationModeId PresentationMode
        {
            get
            {
                return StatePresentationModeId.Popup;
            }
        }

        #region Overrides
        /// <summary>
        /// Throws if either the GameInfo or the TileInfo is missing; when several arguments share a
        /// type, the last one wins.
        /// </summary>
        protected override void OnPush(params object[] args)
        {
            base.OnPush(args);

            foreach(var argument in args)
            {
                if(argument is GameInfo)
                {
                    _gameInfo = argument as GameInfo;
                }
                else if(argument is TileInfo)
                {
                    _tile = argument as TileInfo;
                }
            }

            if(_gameInfo == null || _tile == null)
            {
                throw new Exception("GameInfo, TileInfo and IGameCommands are expected as state arguments");
            }
        }

        protected override void OnPop()
        {
            base.OnPop();

            _tile = null;
            _gameInfo = null;
            _stateBehaviour = null;
        }

        protected override void OnLevelLoaded()
        {
            base.OnLevelLoaded();

            _stateBehaviour = ContentManager.GetComponent<TileInfoDialogBehaviour>();

            // Runs once per level load, because the behaviour is looked up again each time.
            _stateBehaviour.Initialize(_tile);
        }
        #endregion
    }
}
