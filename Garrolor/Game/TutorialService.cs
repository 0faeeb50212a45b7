/*
 * Tracks which tutorial hints the player has seen as a bit set of TutorialHintId flags saved under
 * one user-settings key, and shows each hint at most once through a TutorialServiceView in a
 * separately loaded scene. OnInitialize loads the saved bits. Subscribe starts a coroutine that
 * waits for a GameMapController substate, resolves dependencies, loads the view scene and only
 * then hooks game, state-manager and idle-timer events. Every trigger funnels into ExecuteHint,
 * which saves the flag, raises HintExecuted, lights the button glow and queues the localized text.
 * Unsubscribe, also run from OnDestroy, undoes this.
 */
using System;
using System.Collections;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Garrolor.Game
{
    /// <summary>
    /// Сервис подсказок обучения в матче
    /// </summary>
    public sealed class TutorialService : UnityServiceManager
    {
        /// <summary>
        /// Имя сцены с уи панелью подсказок
        /// </summary>
        private const string sceneName = "TutorialHint";
        
        /// <summary>
        /// Ключ на сохранение прогресса в настройках
        /// </summary>
        private const string _tutorialProgressKey = "UnityApp.TutorialPrograsFlags";
        
        /// <summary>
        /// Таймер подсказки
        /// </summary>
        private const float _hintTimeOut = 60.0f;

        /// <summary>
        /// Set by InitInner and cleared by Unsubscribe; the handlers read the local player's id and
        /// the tile map through it.
        /// </summary>
        private GameInfo _gameInfo;
        private GameMapController _gameMapController;
        /// <summary>
        /// Resolved lazily in LoadProgress and again in InitInner; SetTutorialHints needs it to
        /// persist every change.
        /// </summary>
        private IUserSettings _userSettings;
        private TutorialServiceView _view;

        /// <summary>
        /// Both managers are watched for push and pop, but every callback looks only at the main
        /// manager's active state.
        /// </summary>
        private IAppStateManager _substateManager;
        private IAppStateManager _stateManager;

        /// <summary>
        /// CallBack выполнения хинта
        /// </summary>
        private Action<TutorialHintId> _hintExecuted;
        /// <summary>
        /// CallBack времени таймера
        /// </summary>
        private Action _hintTimeOver;

        /// <summary>
        /// Grows only through SetTutorialHints, apart from being replaced by the stored value in
        /// LoadProgress.
        /// </summary>
        private TutorialHintId _tutorialProgres;
        /// <summary>
        /// Tutorial button of the current map state, captured in OnMapStateActivated; SetGlowFlag
        /// skips the call while it is null.
        /// </summary>
        private TutorialUiButton _workingButton;

        /// <summary>
        /// Флаг корректного стэйта
        /// </summary>
        private bool _correctState;

        /// <summary>
        /// Seconds until the next idle hint; starts at the full 60-second timeout and is reset to
        /// it whenever a new hint is shown.
        /// </summary>
        private float _hintTimeLeft = _hintTimeOut;
        
        /// <summary>
        /// Raised from SetTutorialHints with the flags of that call, not the whole progress,
        /// including flags marked done at startup without being shown.
        /// </summary>
        public event Action<TutorialHintId> HintExecuted
        {
            add { _hintExecuted += value; }
            remove { _hintExecuted -= value; }
        }

        /// <summary>
        /// Новое сообщенрие
        /// </summary>
        public bool NewMessage { get; private set; }

        /// <summary>
        /// Only SubscribeInner attaches a handler here, so Update's countdown triggers nothing
        /// before subscription.
        /// </summary>
        private event Action HintTimeOver
        {
            add { _hintTimeOver += value; }
            remove { _hintTimeOver -= value; }
        }

        /// <summary>
        /// Метод - событие при переходе в стэйт игровой карты
        /// </summary>
        public void OnMapStateActivated()
        {
            IAppStateManager stateManager = this.ResolveDependency<IAppStateManager>();

            // The OpenWorldMap hint is shown only the first time this runs while the world map is
            // active.
            if (stateManager.ActiveState is WorldMapState)
            {
                ExecuteHint(TutorialHintId.OpenWorldMap);
            }

            // Precondition: the active state must be a MapBaseState that also implements
            // ITutorialUiButtonHolder, or these casts throw InvalidCastException. The button's
            // glow is then synced with any unread message.
            MapBaseState state = (MapBaseState)stateManager.ActiveState;
            _workingButton = ((ITutorialUiButtonHolder)state).TutorialUiButton;
            _workingButton.SetGlowFlag(NewMessage);
        }
        
        /// <summary>
        /// Метод подписки сервиса
        /// </summary>
        /// <param name="substateManager"> Стэйт менеджер сабстейтов </param>
        public void Subscribe(IAppStateManager substateManager)
        {
            // Returns at once; setup runs over later frames, so nothing is subscribed or shown
            // until InitInner finishes.
            StartCoroutine(InitInner(substateManager));
        }

        /// <summary>
        /// Метод отписки сервиса
        /// </summary>        
        public void Unsubscribe()
        {
            // Stops a still-running InitInner first, so a setup in progress cannot complete after
            // this call.
            StopAllCoroutines();

            // Handlers are attached only after the view exists, so a missing view means there is
            // nothing to detach.
            if (_view == null)
            {
                Debug.LogWarning($"{GetType()} is already unsubscribed");
                return;
            }

            UnsubscribeInner();

            DestroyView();
            _gameInfo = null;
            _gameMapController = null;
            _userSettings = null;
        }

        /// <summary>
        /// Метод получения держателя кнопки туториала из активного стэйта
        /// </summary>
        /// <returns>Кнопка туториала </returns>
        public ITutorialUiButtonHolder GetUiButtonHolder()
        {
            IAppStateManager stateManager = this.ResolveDependency<IAppStateManager>();

            return stateManager.ActiveState as ITutorialUiButtonHolder;
        }

        /// <summary>
        /// Метод получения локализованного сообщения подсказки
        /// </summary>
        /// <param name="hint">Id сообщения подсказки</param>
        /// <returns>Cтрока сообщения подсказки</returns>
        public string GetLocalizedTutorialHintDescription(TutorialHintId hint)
        {
            // Flags are tested in this fixed order and the first one wholly contained in hint
            // wins, so a combined value gets the text of its earliest listed flag. A value holding
            // none of the listed flags gets the no_hint text.
            if ((hint & TutorialHintId.WelcomeWorld) == TutorialHintId.WelcomeWorld)
            {
                return "tutorial.hint_text.welcome_world".Localized();
            }

            if ((hint & TutorialHintId.BuildCapital) == TutorialHintId.BuildCapital)
            {
                return "tutorial.hint_text.build_capital".Localized();
            }

            if ((hint & TutorialHintId.HeroSelection) == TutorialHintId.HeroSelection)
            {
                return "tutorial.hint_text.hero_selection".Localized();
            }

            if ((hint & TutorialHintId.CaptureTile) == TutorialHintId.CaptureTile)
            {
                return "tutorial.hint_text.capture_tile".Localized();
            }

            if ((hint & TutorialHintId.BuildStorage) == TutorialHintId.BuildStorage)
            {
                return "tutorial.hint_text.build_storage".Localized();
            }

            if ((hint & TutorialHintId.CaptureTileNearEnemy) == TutorialHintId.CaptureTileNearEnemy)
            {
                return "tutorial.hint_text.capture_tile_near_enemy".Localized();
            }

            if ((hint & TutorialHintId.NoAction) == TutorialHintId.NoAction)
            {
                return "tutorial.hint_text.no_action".Localized();
            }

            if ((hint & TutorialHintId.StepOutRealm) == TutorialHintId.StepOutRealm)
            {
                return "tutorial.hint_text.step_out_realm".Localized();
            }

            if ((hint & TutorialHintId.OpenWorldMap) == TutorialHintId.OpenWorldMap)
            {
                return "tutorial.hint_text.open_world_map".Localized();
            }

            if ((hint & TutorialHintId.BuildGarrison) == TutorialHintId.BuildGarrison)
            {
                return "tutorial.hint_text.build_garrison".Localized();
            }

            if ((hint & TutorialHintId.BuildAcademy) == TutorialHintId.BuildAcademy)
            {
                return "tutorial.hint_text.build_academy".Localized();
            }

            if ((hint & TutorialHintId.NeutralCamp) == TutorialHintId.NeutralCamp)
            {
                return "tutorial.hint_text.neutral_camp".Localized();
            }

            if ((hint & TutorialHintId.NoAction2) == TutorialHintId.NoAction2)
            {
                return "tutorial.hint_text.no_action_2".Localized();
            }

            if ((hint & TutorialHintId.CaptureTilePart2) == TutorialHintId.CaptureTilePart2)
            {
                return "tutorial.hint_text.capture_tile_part2".Localized();
            }

            return "tutorial.hint_text.no_hint".Localized();
        }

        /// <summary>
        /// Метод проверки флага подсказки
        /// </summary>
        /// <param name="hints">Подсказка</param>
        public bool IsEnabledTutorialHints(TutorialHintId hints)
        {
            // True only when every bit of hints is already set: with progress bits A|B, asking for
            // A gives true and A|C gives false. An argument with no bits set gives true.
            return  (_tutorialProgres & hints) == hints;
        }

        /// <summary>
        /// Метод блокировки подсказки
        /// </summary>
        public void LockHint()
        {
            // Clears the unread marker and hides the current hint; the lock then keeps queued
            // hints from appearing until UnlockHint.
            NewMessage = false;
            _view.HideHint();
            _view.SetHintLockFlag(true);
        }

        /// <summary>
        /// Метод разблкировки подсказки
        /// </summary>        
        public void UnlockHint()
        {
            // Only lifts the lock; a queued hint appears at the view's next show attempt, such as
            // a new hint, a resume or the current hint being destroyed.
            _view.SetHintLockFlag(false);
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // Progress is loaded here, before Subscribe, so hints already seen are filtered from
            // the first event on.
            LoadProgress();
        }

        private void Update()
        {
            // Counts down every frame even when unsubscribed. Adding the timeout instead of
            // resetting keeps the overshoot: at -0.02 the timer becomes 59.98.
            _hintTimeLeft -= Time.deltaTime;
            if (_hintTimeLeft <= 0.0f)
            {
                _hintTimeLeft += _hintTimeOut;

                // Null until SubscribeInner attaches OnViewTimeup.
                if (_hintTimeOver != null)
                {
                    _hintTimeOver();
                }
            }
        }
        
        private void OnDestroy()
        {
            // Releases handlers and the view scene when the service object goes away; if already
            // unsubscribed, this only logs a warning.
            Unsubscribe();
        }

        private IEnumerator CreateView()
        {
            // Both checks throw rather than create a second view or load the hint scene twice.
            if (_view != null)
            {
                throw new Exception("View of '" + typeof(TutorialService).Name + "' already exist");
            }

            if (AppTools.SceneManager.IsSceneLoaded(sceneName))
            {
                throw new Exception("Double load of '" + sceneName + "' scene");
            }

            IAsyncOperation<IUnityScene> op = AppTools.SceneManager.LoadScene(sceneName);
            // Polls once per frame until the async scene load completes.
            while (!op.IsCompleted)
            {
                yield return null;
            }

            // The view must be a component on the loaded scene's object; Init hands it this
            // service, which it passes to each hint UI.
            _view = AppTools.SceneManager.GetScene(sceneName).GetComponent<TutorialServiceView>();

            if (_view == null)
            {
                throw new Exception("Scene '" + sceneName + "' doesn't have gameobject with '" + typeof(TutorialServiceView).Name + "' component");
            }

            _view.Init(this);
        }

        private void DestroyView()
        {
            IUnityAppServices appServices = AppTools;
            // Unloads the scene only when a view exists, and does nothing if the app services are
            // gone.
            if (appServices != null)
            {
                if (_view != null)
                {
                    appServices.SceneManager.UnloadScene(sceneName);
                    _view = null;
                }
            }
        }

        /// <summary>
        /// Requires the view to exist, since any of these handlers can reach ExecuteHint, which
        /// writes to it. Every handler added here must also be removed in UnsubscribeInner.
        /// </summary>
        private void SubscribeInner()
        {
            // GameMapController handlers
            _gameMapController.SelectedUnitGroupChanged += OnGameMapSelectedUnitGroupChanged;
            _gameMapController.View.ViewAdded += OnGameMapViewAdded;

            // GameIno handlers
            _gameInfo.Users.ObjectChanged += OnGameInfoUsersObjectChanged;
            _gameInfo.UnitManager.Groups.ObjectChanged += OnGameInfoGroupsObjectChanged;
            _gameInfo.Map.Buildings.ObjectChanged += OnGameInfoBuildingsObjectChanged;
            _gameInfo.TaskManager.Captures.ObjectRemoved += OnGameInfoTaskCapturesObjectRemoved;
            
            // Time-Out handlers
            HintTimeOver += OnViewTimeup;

            // State handlers 
            _substateManager.StatePushed += SubstateManagerPushCallback;
            _substateManager.StatePopped += SubstateManagerPopCallback;

            // State handlers 
            _stateManager.StatePushed += StateManagerPushCallback;
            _stateManager.StatePopped += StateManagerPopCallback;
        }

        /// <summary>
        /// Only the map controller is null-checked; the rest relies on the references InitInner set
        /// before the view was created.
        /// </summary>
        private void UnsubscribeInner()
        {
            // GameMapController handlers
            if (_gameMapController != null)
            {
                _gameMapController.SelectedUnitGroupChanged -= OnGameMapSelectedUnitGroupChanged;
                _gameMapController.View.ViewAdded -= OnGameMapViewAdded;
            }

            // GameIno handlers
            _gameInfo.Users.ObjectChanged -= OnGameInfoUsersObjectChanged;
            _gameInfo.UnitManager.Groups.ObjectChanged -= OnGameInfoGroupsObjectChanged;
            _gameInfo.Map.Buildings.ObjectChanged -= OnGameInfoBuildingsObjectChanged;
            _gameInfo.TaskManager.Captures.ObjectRemoved -= OnGameInfoTaskCapturesObjectRemoved;
            
            // Time-Out handlers
            HintTimeOver -= OnViewTimeup;

            // State handlers 
            _substateManager.StatePushed -= SubstateManagerPushCallback;
            _substateManager.StatePopped -= SubstateManagerPopCallback;

            // State handlers 
            _stateManager.StatePushed -= StateManagerPushCallback;
            _stateManager.StatePopped -= StateManagerPopCallback;
        }

        private void OnGameInfoGroupsObjectChanged(object sender, RemoteObjectEventArgs<UnitGroup> remoteObjectEventArgs)
        {
            // Skips once StepOutRealm is set or when the group belongs to another user; otherwise
            // a player group standing on a neutral tile triggers the hint.
            if (IsEnabledTutorialHints(TutorialHintId.StepOutRealm)
                || remoteObjectEventArgs.Object.UserId != _gameInfo.Player.Id)
                return;

            TileId position = remoteObjectEventArgs.Object.Position;
            TileInfo tileInfo;
            if (_gameInfo.Map.TryGetValue(position, out tileInfo) && tileInfo.IsNetural)
            {
                ExecuteHint(TutorialHintId.StepOutRealm);
            }
        }

        private void OnGameMapViewAdded(object sender, GameViewEventArgs<ITileView> e)
        {
            // Fires for every added tile view that matches, but ExecuteHint ignores all calls
            // after the first.
            if (e.View.Model.UserId == -1)
            {
                ExecuteHint(TutorialHintId.NeutralCamp);
            }
        }

        private void OnGameInfoTaskCapturesObjectRemoved(object sender, RemoteObjectEventArgs<UnitCapture> e)
        {
            // Counts only a finished capture, removed from the task list, made by the player's own
            // group.
            if (e.Object != null && e.Object.Group != null && e.Object.Group.UserId == _gameInfo.Player.Id && e.Object.IsFinished)
            {
                TileId position = e.Object.Position;

                // The first such capture queues two hints, shown one after the other by the view;
                // later captures only look for nearby enemies until that hint has been shown.
                if (!IsEnabledTutorialHints(TutorialHintId.CaptureTile))
                {
                    ExecuteHint(TutorialHintId.CaptureTile);
                    ExecuteHint(TutorialHintId.CaptureTilePart2);
                }
                else if (!IsEnabledTutorialHints(TutorialHintId.CaptureTileNearEnemy))
                {
                    CheckCaptureTileNearEnemy(position);
                }
            }
        }

        private void OnGameInfoBuildingsObjectChanged(object sender, RemoteObjectEventArgs<ITileBuilding> e)
        {
            // Reacts only to the player's own buildings at level 1, so later upgrades never
            // trigger it; other building types are ignored.
            if (e.Object == null || e.Object.Tile.UserId != _gameInfo.Player.Id || e.Object.Level != 1)
                return;

            if (e.Object.Type == TileBuildingId.Storage)
            {
                ExecuteHint(TutorialHintId.BuildStorage);
            }
            else if (e.Object.Type == TileBuildingId.Garrison)
            {
                ExecuteHint(TutorialHintId.BuildGarrison);
            }
        }

        private void OnGameInfoUsersObjectChanged(object sender, RemoteObjectEventArgs<IUserInfo> e)
        {
            // For a player who was already a starter at startup, CheckStartupHints has set this
            // flag, so this event then shows nothing.
            if (e.Object != null && e.Object.IsPlayer && e.Object.State == UserStateId.Starter)
            {
                ExecuteHint(TutorialHintId.BuildCapital);
            }
        }
        
        private void OnGameMapSelectedUnitGroupChanged(object sender, GameViewEventArgs<UnitGroup> e)
        {
            if (e.View != null && e.View.Hero != null)
            {
                ExecuteHint(TutorialHintId.HeroSelection);
            }
        }

        private void OnViewTimeup()
        {
            // Picks one of the two idle hints at random; once both flags are set, the timer keeps
            // firing with no visible effect.
            ExecuteHint(UnityEngine.Random.value > 0.5f ? TutorialHintId.NoAction : TutorialHintId.NoAction2);
        }

        private void LoadProgress()
        {
            // Settings are resolved here because OnInitialize runs before InitInner; a missing key
            // counts as no progress (0).
            if (_userSettings == null)
            {
                _userSettings = this.ResolveDependency<IUserSettings>();
            }
            int val;
            if (!_userSettings.GetValue(_tutorialProgressKey, out val))
            {
                val = 0;
            }

            _tutorialProgres = (TutorialHintId)val;
        }

        private void CheckStartupHints()
        {
            // WorldSelection is always marked done without display. A starter gets BuildCapital
            // and WelcomeWorld marked silently; any other player sees WelcomeWorld once.
            SetTutorialHints(TutorialHintId.WorldSelection);
            if (_gameInfo.Player.State == UserStateId.Starter)
            {
                SetTutorialHints(TutorialHintId.BuildCapital);
                SetTutorialHints(TutorialHintId.WelcomeWorld);
            }
            else
            {
                ExecuteHint(TutorialHintId.WelcomeWorld);
            }
        }

        private void CheckCaptureTileNearEnemy(TileId position)
        {
            TileMap map = _gameInfo.Map;
            TileId[] positions = new TileId[3];
            int enemyPlayerId = _gameInfo.Player.Id;

            // Probes tiles two steps from the captured one. For each of the six directions i, it
            // steps to the adjacent tile, then one step further in direction i and one step in
            // direction (i + 1) % 6, so i = 5 pairs with direction 0. Index 0 is only a stepping
            // stone, which is why the inner loop starts at 1.
            for (int i = 0; i < 6; i++)
            {
                positions[0] = TileHelpers.GetTileNeighborId(position, i);
                positions[1] = TileHelpers.GetTileNeighborId(positions[0], i);
                positions[2] = TileHelpers.GetTileNeighborId(positions[0], (i + 1) % 6);

                for (int y = 1; y < positions.Length; y++)
                {
                    TileInfo neighbor;
                    // Positions missing from the map are skipped.
                    if (map.TryGetValue(positions[y], out neighbor))
                    {
                        int userId = neighbor.UserId;
                        // Any owner other than the local player and user id 0 counts; repeated
                        // matches do nothing because ExecuteHint shows the hint only once.
                        if (userId != enemyPlayerId && userId != 0)
                        {
                            ExecuteHint(TutorialHintId.CaptureTileNearEnemy);
                        }
                    }
                }
            }
        }

        private void SetGlowFlag(bool value)
        {
            if (_workingButton != null)
            {
                _workingButton.SetGlowFlag(value);
            }
        }
        
        /// <summary>
        /// Метод активации подсказки
        /// </summary>
        /// <param name="hint"> Подсказка </param>
        private void ExecuteHint(TutorialHintId hint)
        {
            // Skipped entirely when the flag is already set, so each hint appears at most once
            // across sessions. The flag is saved and HintExecuted raised before the text reaches
            // the view.
            if (!IsEnabledTutorialHints(hint))
            {
                NewMessage = true;
                SetGlowFlag(NewMessage);
                // Showing a new hint restarts the idle countdown.
                _hintTimeLeft = _hintTimeOut;
                SetTutorialHints(hint);
                string message = GetLocalizedTutorialHintDescription(hint);
                _view.ShowHint(message);
            }
        }

        /// <summary>
        /// Метод установки подсказки обучения
        /// </summary>
        /// <param name="hints"> Подсказка </param>
        private void SetTutorialHints(TutorialHintId hints)
        {
            // OR-merges the flags and writes the whole set back as an int at once, so progress is
            // stored even if the session ends before Unsubscribe.
            _tutorialProgres |= hints;
            _userSettings.SetValue(_tutorialProgressKey, (int)_tutorialProgres);

            if (_hintExecuted != null)
            {
                _hintExecuted(hints);
            }
            Debug.Log("Tutorial progress changed to: " + _tutorialProgres);
        }

        private IEnumerator InitInner(IAppStateManager substateManager)
        {
            // One WaitForEndOfFrame instance is reused for every wait in the loop.
            WaitForEndOfFrame endOfFrame = new WaitForEndOfFrame();

            // wait for move into active state
            while (_gameMapController == null)
            {
                yield return endOfFrame;
                // The first check happens only after one frame end; polling continues until the
                // substate manager's active state is a GameMapController.
                _gameMapController = substateManager.ActiveState as GameMapController;
            }

            _gameInfo = GameInfo.Instance;
            _userSettings = this.ResolveDependency<IUserSettings>();
            _stateManager = this.ResolveDependency<IAppStateManager>();
            _substateManager = substateManager;

            // The view is created before SubscribeInner because handlers reach ExecuteHint, and
            // before ProcessChangeState, which pauses or resumes it. Startup hints come last so
            // they can be queued in the view.
            yield return CreateView();
            SubscribeInner();
            ProcessChangeState(_stateManager.ActiveState);
            CheckStartupHints();
        }

        private void SubstateManagerPushCallback(object sender, StateManagerEventArgs e)
        {
            // Substate changes also re-evaluate the main manager's active state, since only that
            // state decides whether hints may show.
            ProcessChangeState(_stateManager.ActiveState);
        }

        private void SubstateManagerPopCallback(object sender, StateManagerEventArgs e)
        {
            ProcessChangeState(_stateManager.ActiveState);
        }

        private void StateManagerPushCallback(object sender, StateManagerEventArgs e)
        {
            ProcessChangeState(_stateManager.ActiveState);
        }

        private void StateManagerPopCallback(object sender, StateManagerEventArgs e)
        {
            ProcessChangeState(_stateManager.ActiveState);
        }

        private void ProcessChangeState(IAppState state)
        {
            // Hints run only on the world map or the game map. In any other state the view is
            // paused, which removes the hint on screen; on return it resumes and the glow is
            // restored.
            _correctState = state is WorldMapState || state is GameMapState;
            if (_correctState)
            {
                SetGlowFlag(NewMessage);
                _view.ResumeHint();
            }
            else
            {
                _view.PauseHint();
            }
        }
    }
}
