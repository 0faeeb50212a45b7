/*
 * Runs the altar screen for one map tile. Pushing it requires a TileInfo argument, and loading its
 * level fetches the altar heroes behind a wait box and then pushes the hero store substate for
 * that tile. While open, it refreshes the resource HUD every frame and routes the boost button to
 * the active substate when that substate implements IAltarSubstate. It also exits itself if the
 * building on its tile is removed. OnInitDependencies must set the game info before OnLevelLoaded
 * subscribes to building removal, and OnPop undoes that subscription and drops its references.
 */
using System;
using System.Collections;
using PrineFen.Foundation;
using UnityEngine;

namespace Garrolor.Game
{
    public class AltarDialog : GarrolorFullscreenStateWithBoostButton
    {
        private GameInfo _gameInfo;
        private IGameCommands _gameCommands;
        private TileInfo _tile;

        private AltarDialogBehaviour _stateBehaviour;


        protected override bool CanBoost
        {
            get
            {
                // Boosting is offered only when the active substate is an altar substate that
                // allows it; any other substate, or none, yields false.
                IAltarSubstate substate = SubstateManager.ActiveState as IAltarSubstate;
                return substate != null && substate.CanBoostHeroSpawn;
            }
        }

        protected override void Boost()
        {
            IAltarSubstate substate = SubstateManager.ActiveState as IAltarSubstate;
            if (substate != null)
            {
                substate.BoostHeroSpawn();
            }
        }


        protected override void OnPush(params object[] args)
        {
            _analyticsGameEvents.LogScreenToGoogleAnalytics("Altar_screen");
            base.OnPush(args);

            // Every argument is scanned, so if several TileInfo values are passed, the last one
            // wins.
            foreach (object item in args)
            {
                if (item is TileInfo)
                {
                    _tile = item as TileInfo;
                }
            }

            if (_tile == null)
            {
                throw new Exception("TileInfo is expected as state argument");
            }
        }

        protected override void OnPop()
        {
            base.OnPop();

            // Unsubscribes the handler added in OnLevelLoaded; this must happen before the game
            // info reference is cleared, because the event is reached through it.
            _gameInfo.Map.Buildings.ObjectRemoved -= OnBuildingRemoved;
            _gameInfo = null;
            _tile = null;
            _gameCommands = null;
            _stateBehaviour = null;
        }

        protected override void OnLevelLoaded()
        {
            base.OnLevelLoaded();
            _stateBehaviour = ContentManager.GetComponent<AltarDialogBehaviour>();
            StartCoroutine(GetAltarHeroes());

            _gameInfo.Map.Buildings.ObjectRemoved += OnBuildingRemoved;
        }

        protected override void OnInitDependencies()
        {
            base.OnInitDependencies();
            _gameCommands = this.ResolveDependency<IGameCommands>();
            _gameInfo = GameInfo.Instance;
        }

        private void Update()
        {
            if (_stateBehaviour != null)
            {
                // Runs each frame once OnLevelLoaded has found the behaviour; before that and
                // after OnPop it does nothing.
                _stateBehaviour.UpdateResources(_gameInfo.RealmStats);
            }
        }

        private IEnumerator GetAltarHeroes()
        {
            IPopupController waitBox = AppTools.WaitBox();
            IAsyncWaitHandle command = _gameCommands.Units.GetAltarHeroes();
            yield return command.WaitHandle;

            waitBox.Close();

            // The store substate is pushed only after the command's wait handle completes and the
            // wait box is closed.
            SubstateManager.PushState<HeroStoreSubstate>(GameResources, _tile);
        }

        private void OnBuildingRemoved(object sender, RemoteObjectEventArgs<ITileBuilding> e)
        {
            // Close Dialog if Altar destroyed.
            if (_tile != null && _tile.Position == e.Object.Position)
            {
                Exit();
            }
        }
    }
}
