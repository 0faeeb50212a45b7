/*
 * Runs the game map as a chain of tutorial scenarios, limiting the map, HUD and dialogs while a
 * scenario is active. A factory built with the hint service's scenario root hands out one scenario
 * at a time, and each one's Finished event starts the next until the factory returns null.
 * Scenarios control the map through the ITutorialHelpTools members, most of which start coroutines
 * that wait for the map controller substate. Free play means the active scenario implements
 * IAllowAllHudTutorialScenario.
 */
using UnityEngine;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    public class GameMapStateWithTutorialAnabia : GameMapState, ITutorialHelpTools, IGameAppTools
    {
        private IGameHintService _gameHints;

        private ITutorialScenario _activeScenario;
        private ITutorialScenarioFactory _tutorialScenarioFactory;

        public GameMapStateWithTutorialAnabia() : base() { }

        /// <summary>
        /// False when no scenario is active, since null matches no type.
        /// </summary>
        protected bool IsFreeGame
        {
            get
            {
                return _activeScenario is IAllowAllHudTutorialScenario;
            }
        }

        #region ITutorialHelpTools implementation

        public ITileMapView MapView { get { return _mapView; } }
        public IUnitMapViewManager GroupViewManager { get { return _unitGroupViewManager; } }
        public IGameUi GameUi { get { return _gameUi; } }
        public IGarrolorMapObjectManager MapObjectsManager { get { return _mapObjectsManager; } }

        /// <summary>
        /// Returns at once; a coroutine applies the lock later, once the map controller substate is
        /// active.
        /// </summary>
        public void LockMapMovement()
        {
            StartCoroutine(LockMapMovementInternal());
        }

        public void UnlockMapMovement()
        {
            StartCoroutine(UnlockMapMovementInternal());
        }

        public void DeselectTile()
        {
            StartCoroutine(DeselectTileInternal());
        }

        public IAsyncWaitHandle SelectTile(TileId tileId)
        {
            // The handle lets a scenario wait until the camera move and the selection are done.
            return UnityUtility.CreateWaitObject(this, StartCoroutine(SelectTileInternal(tileId)));
        }

        public void EnableUnitMapGroupViewManager(bool isEnabled)
        {
            StartCoroutine(EnableUnitMapGroupViewManagerInternal(isEnabled));
        }

        public override void OpenUserInfoDialog(IUserInfo userInfo)
        {
            // The user info dialog always opens as the Tutorial2 profile variant, given the world
            // name and null for the last three parameters.
            var parameter = new UserProfileState.PushParams(userInfo, this,
                _gameInfo.World.Name, null, null, null);
            StateManager.PushState<UserProfileStateWithTutorial2>(parameter);
        }

        #endregion

        #region Common overriden methods

        protected override void CreateUiModule()
        {
            base.CreateUiModule();

            UpdateHudMode();
        }

        protected override void CreateMapViewModule()
        {
            base.CreateMapViewModule();

            // This is checked once, at creation. If no scenario is active at that point,
            // IsFreeGame is false, so map objects start disabled.
            if (!IsFreeGame)
                _mapObjectsManager.Enabled = false;
        }

        protected override void CreateExtraModules()
        {
            base.CreateExtraModules();
            // Needs _gameHints, which OnInitDependencies resolves, to be set before this runs.
            _tutorialScenarioFactory = new TutorialScenarioFactoryAnabia(_gameInfo, _gameHints.ScenarioRoot);
        }

        protected override void CretaeMapController()
        {
            // Pushes the map controller as a substate with hooks that check the active scenario.
            // The building menu opens only when the id equals the player's id. Group moves and
            // tile selection are limited to the scenario's target position only while the scenario
            // implements the matching interface; otherwise they are allowed.
            SubstateManager.PushState<GameMapController>(new GameMapController.PushParams
            {
                ResetCameraPosition = true,
                GameAppTools = this,
                IsBuildingMenuAvaliableForTile = (id) => id == _gameInfo.Player.Id,
                IsGroupTransitionToTileAllowed = (position) =>
                {
                    if (_activeScenario is IGroupNavigationTutorialScenario)
                        return position == (_activeScenario as IGroupNavigationTutorialScenario).TargetMapPosition;
                    return true;
                },
                IsTileSelectionAllowed = (position) =>
                {
                    if (_activeScenario is ITileSelectionTutorialScenario)
                        return position == (_activeScenario as ITileSelectionTutorialScenario).TargetTilePosition;
                    return true;
                }
            });
        }

        protected override void SubscribeForEvents()
        {
            base.SubscribeForEvents();
        }

        protected override void DestroyModules()
        {
            base.DestroyModules();
            // Disposes the scenario after the base modules are torn down, and clears the field so
            // it is not disposed again.
            if (_activeScenario != null)
            {
                _activeScenario.Dispose();
                _activeScenario = null;
            }
        }

        #endregion

        #region Event handlers

        protected override void OnTileBuildingTaskRemoved(object sender, RemoteObjectEventArgs<TileBuildingConstruction> e)
        {
            // Outside free play the base reaction to a removed building task is skipped;
            // OnPlayerLevelChanged below follows the same rule.
            if (IsFreeGame)
                base.OnTileBuildingTaskRemoved(sender, e);
        }

        protected override void OnPlayerLevelChanged()
        {
            if (IsFreeGame)
                base.OnPlayerLevelChanged();
        }

        protected override void OnDisconnectReceived(object sender, DisconnectFromServerEventArgs eventArgs)
        {
            // The scenario is disposed and cleared before the base disconnect handling, so
            // DestroyModules will not dispose it again.
            if (_activeScenario != null)
            {
                _activeScenario.Dispose();
                _activeScenario = null;
            }

            base.OnDisconnectReceived(sender, eventArgs);
        }

        protected override void OnMessageAdded(object sender, RemoteObjectEventArgs<ITextNotification> e)
        {
            // System notifications are dropped in every mode; only non-system messages reach the
            // base handler.
            if (!e.Object.IsSystem)
                base.OnMessageAdded(sender, e);
        }

        #endregion

        #region Simulated UI requests

        public void OpenBuildingInfoDialog(TileInfo tile, TileBuildingId buildingType, bool isInfoOnly)
        {
            // Info-only requests and free play use the normal dialog; otherwise the tutorial
            // dialog opens in upgrade mode at the building's current level.
            if (isInfoOnly || IsFreeGame)
                base.OpenBuildingInfoDialog(tile, buildingType, isInfoOnly);
            else
            {
                var upgradeBehaviour = UpgradeDialogViewModeId.Upgrade;
                byte level = tile.Building.Level;
                StateManager.PushState<BuildingInfoDialogWithTutorial>(
                    new BuildingInfoDialog.PushParams(tile, buildingType, level, upgradeBehaviour, string.Empty));
            }
        }

        public void OpenChooseResourceDialog(TileInfo tile)
        {
            // Free play opens the normal dialog; otherwise the tutorial version gets the game
            // info, commands and tile.
            if (IsFreeGame)
                base.OpenChooseResourceDialog(tile);
            else
                StateManager.PushState<ChooseResourceStateWithTutorial>(_gameInfo, _gameCommands, tile);
        }

        public void OpenRealmUpgradeDialog(TileInfo tile)
        {
            if (IsFreeGame)
                base.OpenRealmUpgradeDialog(tile);
            else
                StateManager.PushState<RealmUpgradesStateWithTutorial>(tile, _gameCommands);
        }

        public override void ShowPauseMenu()
        {
            StateManager.PushState<SettingsState>(new SettingsState.PushParams(_gameUi.Hud, false));
        }

        #endregion

        protected override void OnActivate(bool firstActivated)
        {
            base.OnActivate(firstActivated);
            // The HUD mode is applied again after the base call on both activation and
            // deactivation, so it follows the current scenario.
            UpdateHudMode();
        }

        protected override void OnDeactivate()
        {
            base.OnDeactivate();
            UpdateHudMode();
        }

        protected override void OnFirstTimeActivate()
        {
            // Starts the scenario chain once, on first activation; the base method is not called.
            PlayNextTutorialScenario();
        }

        protected override void OnInitDependencies()
        {
            base.OnInitDependencies();
            _gameHints = this.ResolveDependency<IGameHintService>();
        }

        private void UpdateHudMode()
        {
            bool isFree = IsFreeGame;

            // Free play uses WorldTutorial, which shows the realm and Tutorial3 groups; any other
            // scenario gets Tutorial3, which hides the Tutorial3 group. Notifications are turned
            // on only in free play.
            UiDisplayMode displayMode = isFree
                ? UiDisplayMode.WorldTutorial
                : UiDisplayMode.Tutorial3;

            _gameUi.SetDisplayMode(displayMode);

            if (_gameUi.Notifications != null)
                _gameUi.Notifications.Enabled = isFree;
        }

        private void PlayNextTutorialScenario()
        {
            // The previous scenario is disposed before the factory is asked, so at most one runs
            // at a time.
            if (_activeScenario != null)
            {
                _activeScenario.Dispose();
                _activeScenario = null;
            }

            _activeScenario = _tutorialScenarioFactory.GetNextScenario(this);
            // A null result ends the chain: nothing plays and no Finished handler is attached.
            if (_activeScenario != null)
            {
                _activeScenario.Play();
                _activeScenario.Finished += OnActiveScenarioFinished;
            }
        }

        private void OnActiveScenarioFinished(object sender, System.EventArgs e)
        {
            PlayNextTutorialScenario();
        }

        private System.Collections.IEnumerator LockMapMovementInternal()
        {
            var endOfFrame = new WaitForEndOfFrame();
            // Waits one end of frame at a time until the map controller is the active substate, so
            // a call made while another substate is on top takes effect once it leaves.
            while (!(SubstateManager.ActiveState is GameMapControllerBase))
            {
                yield return endOfFrame;
            }

            (SubstateManager.ActiveState as GameMapControllerBase).LockMovement();
        }

        private System.Collections.IEnumerator UnlockMapMovementInternal()
        {
            var endOfFrame = new WaitForEndOfFrame();
            while (!(SubstateManager.ActiveState is GameMapControllerBase))
            {
                yield return endOfFrame;
            }

            (SubstateManager.ActiveState as GameMapControllerBase).UnlockMovement();
        }

        private System.Collections.IEnumerator DeselectTileInternal()
        {
            var endOfFrame = new WaitForEndOfFrame();
            while (!(SubstateManager.ActiveState is GameMapControllerBase))
            {
                yield return endOfFrame;
            }

            (SubstateManager.ActiveState as GameMapController).DeselectTile();
        }

        private System.Collections.IEnumerator SelectTileInternal(TileId tileId)
        {
            // Waits for the camera to move to the tile, then selects the tile info looked up in
            // the map by id.
            yield return MoveCameraOnTile(tileId, 0.5f);

            (SubstateManager.ActiveState as GameMapController).SelectTile(_gameInfo.Map.GetValue(tileId));
        }

        private System.Collections.IEnumerator EnableUnitMapGroupViewManagerInternal(bool isEnabled)
        {
            var endOfFrame = new WaitForEndOfFrame();
            while (!(SubstateManager.ActiveState is GameMapControllerBase))
            {
                yield return endOfFrame;
            }

            _unitGroupViewManager.Enabled = isEnabled;
            // The map view is refreshed after the toggle so the change is redrawn.
            _mapView.UpdateView();
        }
    }
}
