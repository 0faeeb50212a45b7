/*
 * Tutorial versions of the game map state and of several dialogs. Two map states, Melsia and
 * Tribus, get scenarios from a factory, play one at a time and start the next when the current one
 * raises Finished. They give scenarios map, UI and coroutine helpers that wait for the map
 * controller substate before they act. The map controller is pushed with predicates that limit
 * tile selection and group moves to the active scenario's target. The dialog subclasses use the
 * hint service's mask and arrow to point at one control and hide them again on deactivate or pop;
 * Tribus also hides and restores the arrow as states are pushed and popped.
 */
using System;
using System.Collections;
using Garrolor.Game.Map;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    /// <summary>
    /// Map state for the Melsia tutorial. It passes itself to the scenario factory, so each
    /// scenario calls back into it through ITutorialHelpTools members such as SelectTile,
    /// LockMapMovement and EnableUnitMapGroupViewManager.
    /// </summary>
    public class GameMapStateWithTutorialMelsia : GameMapState, ITutorialHelpTools, IGameAppTools
    {
        /// <summary>
        /// Resolved in OnInitDependencies and read in CreateExtraModules for its ScenarioRoot, so
        /// dependencies must be resolved before extra modules are created.
        /// </summary>
        private IGameHintService _gameHints;
        /// <summary>
        /// Holds at most one scenario. It is disposed and cleared on disconnect, on module teardown
        /// and before the next one is fetched; the map-controller predicates also read it.
        /// </summary>
        private ITutorialScenario _activeScenario;
        private ITutorialScenarioFactory _tutorialScenarioFactory;

        public ITileMapView MapView
        {
            get { return _mapView; }
        }

        public IUnitMapViewManager GroupViewManager
        {
            get { return _unitGroupViewManager; }
        }

        public IGameUi GameUi
        {
            get { return _gameUi; }
        }

        public IGarrolorMapObjectManager MapObjectsManager
        {
            get { return _mapObjectsManager; }
        }

        /// <summary>
        /// Returns at once. The lock is applied later by a coroutine, once the map controller
        /// substate is active, which may take several frames.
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

        /// <summary>
        /// Unlike the void helpers, this wraps its coroutine in a wait handle, so a scenario can
        /// wait until the camera has moved and the tile is selected.
        /// </summary>
        public IAsyncWaitHandle SelectTile(TileId tileId)
        {
            return UnityUtility.CreateWaitObject(this, StartCoroutine(SelectTileInternal(tileId)));
        }

        public void EnableUnitMapGroupViewManager(bool isEnabled)
        {
            StartCoroutine(EnableUnitMapGroupViewManagerInternal(isEnabled));
        }

        protected override void CreateUiModule()
        {
            base.CreateUiModule();
            
            _gameUi.SetDisplayMode(UiDisplayMode.Tutorial);
            // Besides the tutorial display mode, the map frames start switched off for this
            // tutorial.
            _gameUi.MapFrames.Enabled = false;            
        }

        protected override void CreateMapViewModule()
        {
            base.CreateMapViewModule();
            // The whole map object manager starts disabled; scenarios can reach it again through
            // MapObjectsManager.
            _mapObjectsManager.Enabled = false;
        }

        protected override void CreateExtraModules()
        {
            base.CreateExtraModules();

            // The factory needs both game info and the hint service's scenario root, so _gameHints
            // must already be resolved here.
            _tutorialScenarioFactory = new TutorialScenarioFactoryMelsia(_gameInfo, _gameHints.ScenarioRoot);
        }

        protected override void CretaeMapController()
        {
            // The building menu is never offered. A group may move only to the target of a
            // group-navigation scenario. Tile selection is open unless the active scenario is a
            // tile-selection one, and then only its target passes. For example, with no scenario
            // active, any tile can be selected but no group can move.
            SubstateManager.PushState<GameMapController>(new GameMapController.PushParams
            {
                ResetCameraPosition = true,
                GameAppTools = this,
                IsBuildingMenuAvaliableForTile = id => false,
                IsGroupTransitionToTileAllowed = (position) =>
                {
                    if (_activeScenario is IGroupNavigationTutorialScenario)
                        return position == (_activeScenario as IGroupNavigationTutorialScenario).TargetMapPosition;
                    return false;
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
            // The base implementation is not called, so the disconnect event is the only server
            // event this state subscribes to here.
            _gameCommands.ServerEvents.DisconnectReceived += OnDisconnectReceived;
        }

        protected override void DestroyModules()
        {
            base.DestroyModules();

            // The null check lets teardown run after a disconnect has already disposed and cleared
            // the scenario.
            if(_activeScenario != null)
            {
                _activeScenario.Dispose();
                _activeScenario = null;
            }
        }

        /// <summary>
        /// The scenario is disposed before the base handler runs. A second disconnect finds the
        /// field null and goes straight to the base handler.
        /// </summary>
        protected override void OnDisconnectReceived(object sender, DisconnectFromServerEventArgs eventArgs)
        {
            if(_activeScenario != null)
            {
                _activeScenario.Dispose();
                _activeScenario = null;
            }

            base.OnDisconnectReceived(sender, eventArgs);
        }

        public void OpenGarrisonDialog(TileInfo tile)
        {
            // Pushes the tutorial garrison dialog, which only lets the player act on the first
            // unit in the army.
            StateManager.PushState<GarrisonDialogWithTutorial>(_gameCommands, tile);
        }

        public void OpenUserInfoDialog(IUserInfo userInfo)
        {
            UserProfileState.PushParams pushParams = new UserProfileState.PushParams(userInfo, this, _gameInfo.World.Name, null, null, null);
            // Pushes the tutorial profile variant instead of the regular profile state, with this
            // state as the tools argument.
            StateManager.PushState<UserProfileStateWithTutorial>(pushParams);
        }

        public void OpenAutoBattleView(UnitBattle unitBattle)
        {
            StateManager.PushState<GameAutoBattleStateWithTutorial>(unitBattle, _gameInfo, _gameCommands);
        }

        protected override void OnActivate(bool firstActivated)
        {
            base.OnActivate(firstActivated);
            // Set after the base call, so the tutorial mode is the one in effect when activation
            // returns.
            _gameUi.SetDisplayMode(UiDisplayMode.Tutorial);
        }

        protected override void OnDeactivate()
        {
            base.OnDeactivate();
            // Deactivation re-applies the same tutorial mode after the base call, as activation
            // does.
            _gameUi.SetDisplayMode(UiDisplayMode.Tutorial);
        }

        protected override void OnFirstTimeActivate()
        {
            // Only the first activation starts the scenario chain, and the base method is not
            // called; later activations leave the running scenario alone.
            PlayNextTutorialScenario();
        }

        protected override void OnInitDependencies()
        {
            base.OnInitDependencies();
            _gameHints = ResolveDependency<IGameHintService>();
        }

        private void Update()
        {
            
        }

        /// <summary>
        /// Disposes any current scenario, then asks the factory for the next one. A null result
        /// ends the chain, because nothing then subscribes to Finished again.
        /// </summary>
        private void PlayNextTutorialScenario()
        {
            if (_activeScenario != null)
            {
                _activeScenario.Dispose();
                _activeScenario = null;
            }

            _activeScenario = _tutorialScenarioFactory.GetNextScenario(this);
            if (_activeScenario != null)
            {
                _activeScenario.Play();
                // Subscribed after Play, so Finished is handled only if it is raised after Play
                // returns.
                _activeScenario.Finished += OnActiveScenarioFinished;
            }
        }

        private void OnActiveScenarioFinished(object sender, EventArgs e)
        {
            PlayNextTutorialScenario();
        }

        /// <summary>
        /// Polls at the end of each frame until the active substate is a map controller, then locks
        /// its movement. The lock and unlock helpers below follow the same pattern.
        /// </summary>
        private IEnumerator LockMapMovementInternal()
        {
            WaitForEndOfFrame endOfFrame = new WaitForEndOfFrame();
            while (!(SubstateManager.ActiveState is GameMapControllerBase))
            {
                yield return endOfFrame;
            }
            (SubstateManager.ActiveState as GameMapControllerBase).LockMovement();
        }        

        private IEnumerator UnlockMapMovementInternal()
        {
            WaitForEndOfFrame endOfFrame = new WaitForEndOfFrame();
            while (!(SubstateManager.ActiveState is GameMapControllerBase))
            {
                yield return endOfFrame;
            }
            (SubstateManager.ActiveState as GameMapControllerBase).UnlockMovement();
        }

        private IEnumerator DeselectTileInternal()
        {
            WaitForEndOfFrame endOfFrame = new WaitForEndOfFrame();
            while (!(SubstateManager.ActiveState is GameMapControllerBase))
            {
                yield return endOfFrame;
            }
            (SubstateManager.ActiveState as GameMapController).DeselectTile();
        }

        private IEnumerator SelectTileInternal(TileId tileId)
        {
            // Waits for the camera to move onto the tile, with 0.5f as the duration argument. The
            // tile's info is then looked up on the map and selected on the active controller.
            yield return MoveCameraOnTile(tileId, 0.5f);
            (SubstateManager.ActiveState as GameMapController).SelectTile(_gameInfo.Map.GetValue(tileId));
        }

        private IEnumerator EnableUnitMapGroupViewManagerInternal(bool isEnabled)
        {
            WaitForEndOfFrame endOfFrame = new WaitForEndOfFrame();
            while (!(SubstateManager.ActiveState is GameMapControllerBase))
            {
                yield return endOfFrame;
            }
            // Toggles the group view manager, then refreshes the map view so the change shows.
            _unitGroupViewManager.Enabled = isEnabled;
            _mapView.UpdateView();
        }
    }

    /// <summary>
    /// Garrison dialog for the tutorial. It masks everything except the first unit's click area
    /// and, when that area is clicked, confirms the transfer of that unit and closes the dialog.
    /// </summary>
    public class GarrisonDialogWithTutorial : GarrisonDialogState
    {
        private IGameHintService _gameHints;
        private GarrisonContentBehaviour _targetView;

        protected override void OnInitDependencies()
        {
            base.OnInitDependencies();
            _gameHints = ResolveDependency<IGameHintService>();
        }

        protected override void OnActivate(bool firstActivate)
        {
            base.OnActivate(firstActivate);
            _targetView = _stateBehaviour.GetFirstUnitInArmy();
            var clickArea = _targetView.ClickArea;
            // The mask leaves a hole over the first unit's click area, and the arrow points at it
            // from the top.
            _gameHints.Mask.Show(clickArea, 50, true);
            _gameHints.Arrow.Show(clickArea, HintArrowAnchorId.Top);
            // This handler is removed both in OnDeactivate and in the click handler, so one click
            // fires the transfer only once.
            _gameHints.Mask.HoleAreaClicked += OnMaskHoleAreaClicked;
        }

        protected override void OnPop()
        {
            base.OnPop();
            // The references are cleared on pop, after the base call.
            _targetView = null;
            _gameHints = null;
        }

        protected override void OnDeactivate()
        {
            base.OnDeactivate();
            _gameHints.Mask.Hide();
            _gameHints.Mask.HoleAreaClicked -= OnMaskHoleAreaClicked;
            _gameHints.Arrow.Hide();
        }

        /// <summary>
        /// Hides the hints first, then confirms a transfer of that unit's full count, passing true,
        /// and closes the dialog.
        /// </summary>
        private void OnMaskHoleAreaClicked(object sender, System.EventArgs e)
        {
            _gameHints.Mask.Hide();
            _gameHints.Mask.HoleAreaClicked -= OnMaskHoleAreaClicked;
            _gameHints.Arrow.Hide();
            _stateBehaviour.OnConfirmTransmition(_targetView.CombatUnitId, _targetView.Count, true);
            _stateBehaviour.OnClose();
        }
    }

    /// <summary>
    /// Level-up dialog with sharing disabled once the level has loaded, and the continue button
    /// enabled on every activation.
    /// </summary>
    public class UserLevelUpDialogWithTutorial : UserLevelUpDialog
    {
        protected override void OnLevelLoaded()
        {
            base.OnLevelLoaded();
            _behaviour.EnableShareButton(false);
        }

        protected override void OnActivate(bool firstActivate)
        {
            base.OnActivate(firstActivate);
            _behaviour.EnableContinueButton(true);
        }
    }

    /// <summary>
    /// Profile state that switches to compact mode and points an arrow at the user-name input until
    /// the field gets focus.
    /// </summary>
    public class UserProfileStateWithTutorial : UserProfileState
    {
        private IGameHintService _gameHints;

        protected override void OnInitDependencies()
        {
            base.OnInitDependencies();
            _gameHints = ResolveDependency<IGameHintService>();
        }

        protected override void OnLevelLoaded()
        {
            base.OnLevelLoaded();
            _stateBehaviour.SetCompactMode();
        }

        protected override void OnActivate(bool firstActivated)
        {
            base.OnActivate(firstActivated);

            var userNameField = _stateBehaviour.UserNameField;
            
            _gameHints.Arrow.Show(_stateBehaviour.UserNameInputArrowPivot, HintArrowAnchorId.Left);

            // The arrow is hidden by the coroutine on focus, or by OnDeactivate or OnPop,
            // whichever comes first.
            StartCoroutine(WaitForUserNameIsFocusedAndHideArrow(userNameField));
        }

        protected override void OnDeactivate()
        {
            base.OnDeactivate();
            _gameHints.Arrow.Hide();
        }

        protected override void OnPop()
        {
            base.OnPop();
            _gameHints.Arrow.Hide();
            _gameHints = null;
        }

        /// <summary>
        /// Checks once per frame, since yield null resumes on the next frame. It hides the arrow as
        /// soon as the field reports focus.
        /// </summary>
        private IEnumerator WaitForUserNameIsFocusedAndHideArrow(InputField userNameField)
        {
            while (!userNameField.isFocused)
            {
                yield return null;
            }

            _gameHints.Arrow.Hide();
        }
    }

    /// <summary>
    /// Building info dialog for the tutorial. It masks and points at the confirm button and logs an
    /// analytics screen when confirm is clicked.
    /// </summary>
    public class BuildingInfoDialogWithTutorial : BuildingInfoDialog
    {
        private IGameHintService _gameHints;

        protected override void OnConfirmButtonClicked(object sender, EventArgs e)
        {
            // Logs only when a screen name was given. CreateBuildingDialogStateWithTutorial passes
            // string.Empty when it has no analytics monitor, so in that case nothing is logged
            // here.
            if (!string.IsNullOrEmpty(_pushParams.AnalyticsScreenName))
            {
                _analyticsGameEvents.LogTutorialScreenToGoogleAnalytics(_pushParams.AnalyticsScreenName);
            }

            // Logging happens before the base confirm handling runs.
            base.OnConfirmButtonClicked(sender, e);
        }

        protected override void OnDeactivate()
        {
            base.OnDeactivate();
            _gameHints.Arrow.Hide();
            _gameHints.Mask.Hide();
        }

        protected override void OnPop()
        {
            base.OnPop();
            _gameHints = null;
        }

        protected override void OnActivate(bool firstActivate)
        {
            base.OnActivate(firstActivate);

            var buildButton = _stateBehaviour.ConfirmButton;
            // The mask opens over the confirm button, and the arrow points at the same button from
            // the left through its RectTransform.
            _gameHints.Mask.Show(_stateBehaviour.ConfirmButton, 95);
            _gameHints.Arrow.Show(buildButton.gameObject.GetComponent<RectTransform>(), HintArrowAnchorId.Left);
        }

        protected override void OnInitDependencies()
        {
            base.OnInitDependencies();
            _gameHints = ResolveDependency<IGameHintService>();
        }
    }

    /// <summary>
    /// Building picker for the tutorial. It offers a fixed set of buildings and points the hints at
    /// the one building the scenario wants built.
    /// </summary>
    public class CreateBuildingDialogStateWithTutorial : CreateBuildingDialogState
    {
        private IGameHintService _gameHints;
        private TileBuildingId _targetBuilding;
        private BuildingAnalyticsMonitorParameter _analyticsMonitor;

        /// <summary>
        /// Returns the same four building types whatever the tile is.
        /// </summary>
        protected override TileBuildingId[] GetAvailableBuildings()
        {
            return new[]
            {
                TileBuildingId.Farm,
                TileBuildingId.Storage,
                TileBuildingId.Mine,
                TileBuildingId.Market
            };
        }

        public override void CreateBuilding(TileBuildingId buildingType, int level)
        {
            // Stays empty when there is no analytics monitor, so the info dialog's confirm-click
            // log is skipped.
            string screenNameAfterCreate = string.Empty;

            if (_analyticsMonitor != null)
            {
                screenNameAfterCreate = _analyticsMonitor.ScreenNameAfterCreateBuilding;
                // The select-building screen is logged here. The after-create screen name travels
                // on to the info dialog and is logged there when confirm is clicked.
                _analyticsGameEvents.LogTutorialScreenToGoogleAnalytics(_analyticsMonitor.ScreenNameAfterSelectBuilding);
            }

            var pushParams = new BuildingInfoDialog.PushParams(_tile, buildingType, level, UpgradeDialogViewModeId.Upgrade, screenNameAfterCreate);
            StateManager.PushState<BuildingInfoDialogWithTutorial>(pushParams);
            // The empty mask and the hidden arrow remove this dialog's pointer at the target
            // building.
            _gameHints.Mask.ShowEmpty();
            _gameHints.Arrow.Hide();
        }

        protected override void OnPush(params object[] args)
        {
            base.OnPush(args);

            // Arguments are matched by type, so their order does not matter; if more than one
            // TileBuildingId is passed, the last one wins. Tribus pushes tile, game info,
            // commands, building and monitor.
            foreach(var arg in args)
            {
                if(arg is TileBuildingId)
                {
                    _targetBuilding = (TileBuildingId)arg;
                }
                else if(arg is BuildingAnalyticsMonitorParameter)
                {
                    _analyticsMonitor = (BuildingAnalyticsMonitorParameter)arg;
                }
            }

            // Throws when the target equals the enum's default value, which is also the case when
            // no TileBuildingId argument was passed at all.
            if(_targetBuilding == default(TileBuildingId))
            {
                throw new ArgumentException("Invalid building type for tutorial");
            }
        }

        protected override void OnPop()
        {
            base.OnPop();
            _gameHints.Mask.Hide();
            _gameHints.Arrow.Hide();
            _gameHints = null;
        }

        protected override void OnLevelLoaded()
        {
            base.OnLevelLoaded();
            StartCoroutine(ShowTutorial());
        }

        protected override void OnActivate(bool firstActivate)
        {
            base.OnActivate(firstActivate);
        }

        protected override void OnInitDependencies()
        {
            base.OnInitDependencies();
            _gameHints = ResolveDependency<IGameHintService>();            
        }

        /// <summary>
        /// Waits until the appear animation has finished before placing the hints. If the level has
        /// no click area for the target building, no hint is shown.
        /// </summary>
        private IEnumerator ShowTutorial()
        {
            var endOfFrame = new WaitForEndOfFrame();
            while(!_levelBehaviour.IsAppearAnimationFinished)
            {
                yield return endOfFrame;
            }
            var clickArea = _levelBehaviour.GetClickAreaForBuilding(_targetBuilding);
            if(clickArea != null)
            {
                _gameHints.Mask.Show(clickArea, 55);
                _gameHints.Arrow.Show(clickArea.gameObject.GetComponent<RectTransform>(), HintArrowAnchorId.Left);
            }
        }
    }

    /// <summary>
    /// Map state for the Tribus tutorial. Unlike Melsia, it plays each scenario only when it is
    /// itself the active top-level state, sends building and market dialogs to tutorial versions
    /// while matching scenarios run, and hides or restores the hint arrow as other states come and
    /// go.
    /// </summary>
    public class GameMapStateWithTutorialTribus : GameMapState, ITutorialHelpTools, IGameAppTools
    {
        private IGameHintService _gameHints;
        private ITutorialScenario _activeScenario;
        private ITutorialScenarioFactory _tutorialScenarioFactory;
        /// <summary>
        /// Whether the arrow was visible when the last state was pushed; the pop handler uses it to
        /// decide whether to show the arrow again.
        /// </summary>
        private bool _isHintArrowVisible;
        /// <summary>
        /// States during which the arrow may stay visible. The check compares exact types through
        /// GetType, so subclasses of these types do not count.
        /// </summary>
        private readonly System.Collections.Generic.List<System.Type> _allowedStatesForShowingArrow;

        public GameMapStateWithTutorialTribus()
        {
            _allowedStatesForShowingArrow = new System.Collections.Generic.List<System.Type>
            {
                typeof(MarketStateWithTutorial),
                typeof(CreateBuildingDialogStateWithTutorial),
                typeof(BuildingInfoDialogWithTutorial),
                typeof(GameMapStateWithTutorialTribus),
            };
        }

        public ITileMapView MapView
        {
            get
            {
                return _mapView;
            }
        }

        public IUnitMapViewManager GroupViewManager
        {
            get
            {
                return _unitGroupViewManager;
            }
        }

        public IGameUi GameUi
        {
            get
            {
                return _gameUi;
            }
        }

        public IGarrolorMapObjectManager MapObjectsManager
        {
            get
            {
                return _mapObjectsManager;
            }
        }

        public void LockMapMovement()
        {
            StartCoroutine(LockMapMovementInternal());
        }

        public void UnlockMapMovement()
        {
            StartCoroutine(UnlockMapMovementInternal());
        }

        public void EnableUnitMapGroupViewManager(bool isEnabled)
        {
            StartCoroutine(EnableUnitMapGroupViewManagerInternal(isEnabled));
        }

        public void DeselectTile()
        {
            StartCoroutine(DeselectTileInternal());
        }

        public IAsyncWaitHandle SelectTile(TileId tileId)
        {
            return UnityUtility.CreateWaitObject(this, StartCoroutine(SelectTileInternal(tileId)));
        }

        public override void OpenUserInfoDialog(IUserInfo userInfo)
        {
            var pushParams = new UserProfileState.PushParams(userInfo, this, _gameInfo.World.Name, null, null, null);
            StateManager.PushState<UserProfileStateWithTutorial2>(pushParams);
        }

        protected override void CreateMapViewModule()
        {
            base.CreateMapViewModule();
            // Only the resource boxes are disabled here, where Melsia disables the whole map
            // object manager.
            _mapObjectsManager.ResourceBoxes.Enabled = false;
        }

        protected override void CreateUiModule()
        {
            base.CreateUiModule();
            // Uses the Tribus tutorial display mode; the map frames are left as the base sets
            // them.
            _gameUi.SetDisplayMode(UiDisplayMode.TutorialTribus);
        }

        protected override void CreateExtraModules()
        {
            base.CreateExtraModules();

            _tutorialScenarioFactory = new TutorialScenarioFactoryTribus(_gameInfo, _gameHints.ScenarioRoot);
        }

        protected override void CretaeMapController()
        {
            // The building menu is offered only when the lambda's id equals the player's id. Both
            // other predicates return false unless a matching scenario is active, so, unlike
            // Melsia, no tile can be selected outside a tile-selection scenario.
            SubstateManager.PushState<GameMapController>(new GameMapController.PushParams
            {
                ResetCameraPosition = true,
                GameAppTools = this,
                IsBuildingMenuAvaliableForTile = id => id == _gameInfo.Player.Id,
                IsGroupTransitionToTileAllowed = position =>
                {                    
                    return _activeScenario is IGroupNavigationTutorialScenario && position == (_activeScenario as IGroupNavigationTutorialScenario).TargetMapPosition;
                },
                IsTileSelectionAllowed = (position) =>
                {
                    return _activeScenario is ITileSelectionTutorialScenario && position == (_activeScenario as ITileSelectionTutorialScenario).TargetTilePosition;
                }
            });
        }

        protected override void SubscribeForEvents()
        {
            _gameCommands.ServerEvents.DisconnectReceived += OnDisconnectReceived;
        }

        protected override void DestroyModules()
        {
            base.DestroyModules();

            if (_activeScenario != null)
            {
                _activeScenario.Dispose();
                _activeScenario = null;
            }
        }

        protected override void OnDisconnectReceived(object sender, DisconnectFromServerEventArgs eventArgs)
        {
            if (_activeScenario != null)
            {
                _activeScenario.Dispose();
                _activeScenario = null;
            }

            base.OnDisconnectReceived(sender, eventArgs);
        }

        public void OpenCreateNewBuildingDialog(TileInfo tile)
        {
            // Only a create-building scenario opens the tutorial dialog, with the scenario's
            // target building and analytics monitor as push arguments; otherwise the base dialog
            // opens.
            if (_activeScenario != null && _activeScenario is ICreateBuildingTutorialScenario)
            {
                var buildingCreationScenario = _activeScenario as ICreateBuildingTutorialScenario;
                var building = buildingCreationScenario.TargetBuilding;
                var analyticsMonitor = buildingCreationScenario.AnalyticsMonitor;

                StateManager.PushState<CreateBuildingDialogStateWithTutorial>(tile, _gameInfo, _gameCommands, building, analyticsMonitor);
            }
            else
            {
                base.OpenCreateNewBuildingDialog(tile);
            }
        }

        public void OpenMarketDialog(TileInfo tile)
        {
            // Uses the same routing as building creation: a market scenario supplies the target
            // resource and monitor to the tutorial market state.
            if (_activeScenario != null && _activeScenario is IMarketTutorialScenario)
            {
                var marketScenario = _activeScenario as IMarketTutorialScenario;
                var resource = marketScenario.TargetResource;
                var analyticsMonitor = marketScenario.AnalyticsMonitor;
                StateManager.PushState<MarketStateWithTutorial>(tile, _gameInfo, _gameCommands, resource, analyticsMonitor);
            }
            else
            {
                base.OpenMarketDialog(tile);
            }
        }

        protected override void OnPush(params object[] args)
        {
            base.OnPush(args);
            // Listens to the application-level state manager so it can react to dialogs pushed
            // over this state; both handlers are removed in OnPop.
            AppTools.StateManager.StatePushed += OnStateManagerStatePushed;
            AppTools.StateManager.StatePopped += OnStateManagerStatePopped;
        }

        protected override void OnPop()
        {
            base.OnPop();
            AppTools.StateManager.StatePushed -= OnStateManagerStatePushed;
            AppTools.StateManager.StatePopped -= OnStateManagerStatePopped;
        }

        protected override void OnActivate(bool firstActivated)
        {
            base.OnActivate(firstActivated);
            _gameUi.SetDisplayMode(UiDisplayMode.TutorialTribus);
        }

        protected override void OnDeactivate()
        {
            base.OnDeactivate();
            _gameUi.SetDisplayMode(UiDisplayMode.TutorialTribus);
        }

        protected override void OnFirstTimeActivate()
        {
            // Runs as a coroutine because playing may have to wait for this state to become
            // active.
            StartCoroutine(PlayNextTutorialScenario());
        }

        protected override void OnInitDependencies()
        {
            base.OnInitDependencies();
            _gameHints = ResolveDependency<IGameHintService>();
        }

        /// <summary>
        /// Disposes the old scenario and fetches the next one. Before Play it yields a frame at a
        /// time until the top-level active state is of this type; a null scenario ends the chain
        /// without waiting.
        /// </summary>
        private IEnumerator PlayNextTutorialScenario()
        {
            if (_activeScenario != null)
            {
                _activeScenario.Dispose();
                _activeScenario = null;
            }
            _activeScenario = _tutorialScenarioFactory.GetNextScenario(this);
            if (_activeScenario != null)
            {   
                while (!(AppTools.StateManager.ActiveState is GameMapStateWithTutorialTribus))
                    yield return null;

                _activeScenario.Play();
                _activeScenario.Finished += OnActiveScenarioFinished;
            }
        }

        private void OnActiveScenarioFinished(object sender, EventArgs e)
        {
            // Refreshes _currentPlayerState from the global game info before moving on. It also
            // unsubscribes from the finished scenario, which the next call then disposes.
            _currentPlayerState = GameInfo.Instance.Player.State;
            _activeScenario.Finished -= OnActiveScenarioFinished;
            StartCoroutine(PlayNextTutorialScenario());
        }

        private IEnumerator LockMapMovementInternal()
        {
            yield return WaitForGameMapControllerIsActive();
            (SubstateManager.ActiveState as GameMapControllerBase).LockMovement();
        }

        private IEnumerator UnlockMapMovementInternal()
        {
            yield return WaitForGameMapControllerIsActive();
            (SubstateManager.ActiveState as GameMapControllerBase).UnlockMovement();
        }

        private IEnumerator EnableUnitMapGroupViewManagerInternal(bool isEnabled)
        {
            yield return WaitForGameMapControllerIsActive();
            _unitGroupViewManager.Enabled = isEnabled;
            _mapView.UpdateView();
        }

        private IEnumerator DeselectTileInternal()
        {
            yield return WaitForGameMapControllerIsActive();
            (SubstateManager.ActiveState as GameMapController).DeselectTile();
        }

        private IEnumerator SelectTileInternal(TileId tileId)
        {
            yield return MoveCameraOnTile(tileId, 0.5f);
            (SubstateManager.ActiveState as GameMapController).SelectTile(_gameInfo.Map.GetValue(tileId));
        }

        /// <summary>
        /// The wait loop used by all the controller helpers. It checks at the end of each frame
        /// until the active substate is a map controller.
        /// </summary>
        private IEnumerator WaitForGameMapControllerIsActive()
        {
            WaitForEndOfFrame endOfFrame = new WaitForEndOfFrame();
            while (!(SubstateManager.ActiveState is GameMapControllerBase))
            {
                yield return endOfFrame;
            }
        }

        /// <summary>
        /// On every push, records whether the arrow is showing. If the pushed state is not in the
        /// allowed list while the arrow shows, the arrow is hidden and push tracking stops, so a
        /// nested push cannot overwrite the saved true value. For example, pushing a profile dialog
        /// over the map hides the arrow and leaves the flag true.
        /// </summary>
        private void OnStateManagerStatePushed(object sender, StateManagerEventArgs e)
        {
            _isHintArrowVisible = _gameHints.Arrow.IsVisible;

            if (!_allowedStatesForShowingArrow.Contains(e.State.GetType()) && _isHintArrowVisible)
            {
                _gameHints.Arrow.Hide();

                AppTools.StateManager.StatePushed -= OnStateManagerStatePushed;
            }
        }

        private void OnStateManagerStatePopped(object sender, StateManagerEventArgs e)
        {
            // Pops of the WaitForPoppedState kind are ignored. The arrow returns at its old
            // position only if it was showing and the state now on top is allowed. Push tracking
            // then resumes, and the flag is cleared so later pops do not show the arrow again.
            if (e.OpType != PdaStackOperationId.WaitForPoppedState && _isHintArrowVisible && _allowedStatesForShowingArrow.Contains(AppTools.StateManager.ActiveState.GetType()))
            {
                _gameHints.Arrow.ShowWithOldPosition();

                AppTools.StateManager.StatePushed += OnStateManagerStatePushed;

                _isHintArrowVisible = false;
            }
        }
    }
}
