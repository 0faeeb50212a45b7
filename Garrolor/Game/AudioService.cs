/*
 * Plays sounds in response to game events. Static UI events (button clicks, notifications and
 * state activation) are hooked in the constructor. Game-data and map events are hooked by
 * Subscribe only once a GameMapController becomes the active substate, and Unsubscribe removes
 * them. Each handler turns its event into an AudioClipId and passes it to PlayOneShot,
 * PlayTileSound or PlayMusic. These do nothing until the audio manager resolves and
 * SetAudioResource has supplied the clips. One-shot sources are cached per clip so a clip that is
 * still playing is not started again, while tile sounds and the battle loop each keep a single
 * source of their own.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
    public class AudioService : UnityServiceManager
    {
        private AudioResources _audioResources;

        private IUnityAudioManager _audioManager;
        /// <summary>
        /// The one selection or tile sound currently allowed: PlayTileSound stops it before
        /// starting another, and SelectTileCallback checks IsCompleted so the plain select sound
        /// does not cut it off.
        /// </summary>
        private IUnityAudioSource _tileAudioSource;
        /// <summary>
        /// Looping battle clip started by WindowWarOpen and stopped and cleared by WindowWarClose,
        /// kept apart from the one-shot cache so it can be stopped on demand.
        /// </summary>
        private IUnityAudioSource _battleAudioSource;

        /// <summary>
        /// Static, so it is shared by every instance: maps each clip to the last source that played
        /// it, and PlayOneShot reuses that source while it is still running.
        /// </summary>
        private static Dictionary<AudioClip, IUnityAudioSource> _audioSourceByAudioClip = new Dictionary<AudioClip, IUnityAudioSource>();

        private GameMapController _gameMapController;
        /// <summary>
        /// Guards RunSubscribe against attaching handlers twice and tells Unsubscribe whether there
        /// is anything to detach.
        /// </summary>
        private bool _subscribed = false;

        /// <summary>
        /// These are static events, hooked once here and independent of Subscribe and Unsubscribe,
        /// so clicks, notifications and music changes sound even before any map controller exists.
        /// </summary>
        public AudioService()
        {
            UnityAppStateBase.ActivateEvent += GarrolorStateOnPushCallback;
            GarrolorState.ButtonClickEvent += ButtonClickCallback;
            GarrolorSubstate.ButtonClickEvent += ButtonClickCallback;
            GameNotificationManager.ButtonClickEvent += ButtonClickCallback;
            MessageBoxState.ButtonClickEvent += ButtonClickCallback;
            UnityUiFrameBase.ButtonClickEvent += ButtonClickCallback;
            UnitUiGroupView.ButtonClickEvent += ButtonClickCallback;
            AudioPointerDownHandler.ButtonClickEvent += ButtonClickCallback;
            GameNotificationManager.ShowNotificationEvent += NotificationCallback;
        }

        private AudioResources AudioResources
        {
            get { return _audioResources; }
        }

        private IUnityAudioManager AudioManager
        {
            // Resolved lazily and cached on first success; a null result is retried on the next
            // access, and every play helper checks for null.
            get { return _audioManager ?? (_audioManager = ResolveDependency<IUnityAudioManager>()); }
        }

        /// <summary>
        /// Until this is called every play helper returns silently; a second call logs a warning
        /// and replaces the resources. Menu music starts at once, and PlayMusic skips it if that
        /// clip is already the music.
        /// </summary>
        public void SetAudioResource(AudioResources value)
        {
            if (_audioResources != null)
            {
                Debug.LogWarning(GetType() + ": double initialization");
            }
            _audioResources = value;

            PlayMusic(AudioClipId.BackgroundMenu);
        }

        /// <summary>
        /// Runs as a coroutine because the map controller may not yet be the active substate when
        /// this is called.
        /// </summary>
        public void Subscribe(IAppStateManager substateManager)
        {
            StartCoroutine(RunSubscribe(substateManager));
        }

        /// <summary>
        /// Stopping coroutines first keeps a still-waiting RunSubscribe from attaching handlers
        /// after this call. Detaching happens only when _subscribed, mirroring RunSubscribe's list,
        /// and the controller is cleared in every case so the next Subscribe waits for a fresh one.
        /// </summary>
        public void Unsubscribe()
        {
            if (!_subscribed)
            {
                Debug.LogWarning(GetType() + ": unsubscribing before it subscribed");
            }
            StopAllCoroutines();
            if (_subscribed)
            {
                GameInfo.Instance.TaskManager.Routes.ObjectAdded -= GroupMoveCallback;
                GameInfo.Instance.TaskManager.Captures.ObjectAdded -= GroupCaptureCallback;
                GameInfo.Instance.TaskManager.Battles.ObjectAdded -= GroupBattleStartCallback;
                GameInfo.Instance.TaskManager.Merges.ObjectAdded -= GroupMergeCallback;

                GameInfo.Instance.TaskManager.TileRoadTasks.ObjectAdded -= TileRoadTaskAddCallback;
                GameInfo.Instance.TaskManager.TileRoadTasks.ObjectChanged -= TileRoadTaskChangeCallback;
                GameInfo.Instance.TaskManager.TileBuildingTasks.ObjectAdded -= TileBuildingTaskAddCallback;
                GameInfo.Instance.TaskManager.TileBuildingTasks.ObjectChanged -= TileBuildingTaskChangeCallback;

                GameInfo.Instance.TaskManager.RealmUpgrades.ObjectChanged -= RealmUpgradeTaskChangeCallback;
                GameInfo.Instance.TaskManager.UnitUpgrades.ObjectChanged -= UnitUpgradeTaskChangeCallback;

                GameInfo.Instance.Map.Buildings.ObjectRemoved -= BuildingDestroyedCallback;

                GameInfo.Instance.Users.PlayerLevelChanged -= PlayerLevelChangedCallback;

               _gameMapController.GroupSelectEvent -= GroupSelectCallback;
                _gameMapController.SelectTileEvent -= SelectTileCallback;
                _gameMapController.ZoomInTileEvent -= SelectTileCallback;
                _gameMapController.SelectResourceBoxEvent -= SelectResourceBoxCallback;

                GameTileControllerBase.SelectTileEvent -= SelectTileCallback;

                CancelOrDestroyBuildingDialog.ButtonDestroyClickEvent -= ButtonDestroyClickCallback;

                var gameController = ResolveDependency<IGameCommands>();
                if (gameController != null)
                {
                    gameController.ServerEvents.BonusChestCollected -= BonusChestsOpennedCallback;
                }
                _subscribed = false;
            }
            _gameMapController = null;
        }

        /// <summary>
        /// Yields before each check, so it polls once per frame starting on the next frame, until
        /// the active substate is a GameMapController; if that never happens it waits until
        /// Unsubscribe stops it. Only then are the task, map, user, controller and server handlers
        /// attached, once.
        /// </summary>
        private IEnumerator RunSubscribe(IAppStateManager substateManager)
        {
            while (_gameMapController == null)
            {
                yield return null;
                // The as cast gives null for any other state type, which keeps the loop waiting.
                _gameMapController = substateManager.ActiveState as GameMapController;
            }

            if (!_subscribed)
            {
                GameInfo.Instance.TaskManager.Routes.ObjectAdded += GroupMoveCallback;
                GameInfo.Instance.TaskManager.Captures.ObjectAdded += GroupCaptureCallback;
                GameInfo.Instance.TaskManager.Battles.ObjectAdded += GroupBattleStartCallback;
                GameInfo.Instance.TaskManager.Merges.ObjectAdded += GroupMergeCallback;

                GameInfo.Instance.TaskManager.TileRoadTasks.ObjectAdded += TileRoadTaskAddCallback;
                GameInfo.Instance.TaskManager.TileRoadTasks.ObjectChanged += TileRoadTaskChangeCallback;
                GameInfo.Instance.TaskManager.TileBuildingTasks.ObjectAdded += TileBuildingTaskAddCallback;
                GameInfo.Instance.TaskManager.TileBuildingTasks.ObjectChanged += TileBuildingTaskChangeCallback;

                GameInfo.Instance.TaskManager.RealmUpgrades.ObjectChanged += RealmUpgradeTaskChangeCallback;
                GameInfo.Instance.TaskManager.UnitUpgrades.ObjectChanged += UnitUpgradeTaskChangeCallback;

                GameInfo.Instance.Map.Buildings.ObjectRemoved += BuildingDestroyedCallback;

                GameInfo.Instance.Users.PlayerLevelChanged += PlayerLevelChangedCallback;

                _gameMapController.GroupSelectEvent += GroupSelectCallback;
                _gameMapController.SelectTileEvent += SelectTileCallback;
                _gameMapController.ZoomInTileEvent += SelectTileCallback;
                _gameMapController.SelectResourceBoxEvent += SelectResourceBoxCallback;

                GameTileControllerBase.SelectTileEvent += SelectTileCallback;

                CancelOrDestroyBuildingDialog.ButtonDestroyClickEvent += ButtonDestroyClickCallback;

                var gameController = ResolveDependency<IGameCommands>();
                if (gameController != null)
                {
                    gameController.ServerEvents.BonusChestCollected += BonusChestsOpennedCallback;
                }
                _subscribed = true;
            }
            else
            {
                // Reached when Subscribe is called again without Unsubscribe; nothing is attached
                // twice.
                Debug.LogWarning(GetType() + ": it's strange. double subscription");
            }
        }

        private void BuildingDestroyedCallback(object sender, RemoteObjectEventArgs<ITileBuilding> remoteObjectEventArgs)
        {
            PlayOneShot(AudioClipId.BuildDestroy);
        }

        /// <summary>
        /// The sender is the activated state: the main menu and the map state switch music, and any
        /// other state leaves the current track playing.
        /// </summary>
        private void GarrolorStateOnPushCallback(object sender, EventArgs eventArgs)
        {
            MainMenuState mainMenuState = sender as MainMenuState;
            if (mainMenuState != null)
            {
                PlayMusic(AudioClipId.BackgroundMenu);
            }
            else
            {
                GameMapState gameUnitsMapState = sender as GameMapState;
                if (gameUnitsMapState != null)
                {
                    PlayMusic(AudioClipId.BackgroundGame);
                }
            }
        }

        private void PlayerLevelChangedCallback()
        {
            PlayOneShot(AudioClipId.LevelUp);
        }

        private void TileBuildingTaskAddCallback(object sender, RemoteObjectEventArgs<TileBuildingConstruction> args)
        {
            PlayOneShot(AudioClipId.BuildStart);
        }

        private void TileBuildingTaskChangeCallback(object sender, RemoteObjectEventArgs<TileBuildingConstruction> objectEventArgs)
        {
            ProcessUpgradeTask(objectEventArgs.Object);
        }

        private void RealmUpgradeTaskChangeCallback(object sender, RemoteObjectEventArgs<RealmUpgrade> objectEventArgs)
        {
            ProcessUpgradeTask(objectEventArgs.Object);
        }

        private void UnitUpgradeTaskChangeCallback(object sender, RemoteObjectEventArgs<UnitUpgrade> objectEventArgs)
        {
            ProcessUpgradeTask(objectEventArgs.Object);
        }

        private void TileRoadTaskAddCallback(object sender, RemoteObjectEventArgs<TileRoadsConstruction> args)
        {
            PlayOneShot(AudioClipId.BuildStart);
        }

        private void TileRoadTaskChangeCallback(object sender, RemoteObjectEventArgs<TileRoadsConstruction> objectEventArgs)
        {
            ProcessUpgradeTask(objectEventArgs.Object);
        }

        /// <summary>
        /// Most ids map to a one-shot clip. The war window ids instead start and stop a looping
        /// battle source outside the cache, and an unknown id still clicks but logs a warning.
        /// </summary>
        private void ButtonClickCallback(ButtonClickId id)
        {
            switch (id)
            {
                case ButtonClickId.Default:
                    PlayOneShot(AudioClipId.ButtonClick);
                    break;
                case ButtonClickId.CollectAllResources:
                    PlayOneShot(AudioClipId.ButtonCollect);
                    break;
                case ButtonClickId.Trade:
                    PlayOneShot(AudioClipId.ButtonTrade);
                    break;
                case ButtonClickId.WindowOpen:
                    PlayOneShot(AudioClipId.OpenWindow);
                    break;
                case ButtonClickId.WindowClose:
                    PlayOneShot(AudioClipId.CloseWindow);
                    break;
                case ButtonClickId.WindowWarOpen:
                    if (AudioManager != null && AudioResources != null)
                    {
                        // Played directly rather than through PlayOneShot so this source can loop
                        // and be stopped by WindowWarClose without affecting the shared cache.
                        _battleAudioSource = AudioManager.Play(AudioResources.GetAudioClip(AudioClipId.Battle), true);
                        _battleAudioSource.Loop = true;
                        _battleAudioSource.Volume = AudioManager.SoundVolume;
                    }
                    break;
                case ButtonClickId.WindowWarClose:
                    // The null check makes a close with no earlier open do nothing.
                    if (_battleAudioSource != null)
                    {
                        _battleAudioSource.Stop();
                        _battleAudioSource = null;
                    }
                    break;
                default:
                    Debug.LogWarning("Unknown button id '" + id + "'");
                    PlayOneShot(AudioClipId.ButtonClick);
                    break;
            }
        }

        private void ButtonDestroyClickCallback()
        {
            PlayOneShot(AudioClipId.BuildDestroy);
        }

        private void BonusChestsOpennedCallback(object sender, BonusChestCollectedEventArgs e)
        {
            // A collection with null Rewards stays silent; any non-null rewards play the
            // box-opened tile sound.
            if (e.Rewards != null)
            {
                PlayTileSound(AudioClipId.ResourceBoxOpened);
            }
        }

        private void GroupBattleStartCallback(object sender, RemoteObjectEventArgs<UnitBattle> args)
        {
            // Unlike merge, march and capture, a battle start sounds whoever owns the group.
            PlayTileSound(AudioClipId.GroupBattleStart);
        }

        private void GroupMergeCallback(object sender, RemoteObjectEventArgs<UnitMerge> args)
        {
            // Only the local player's groups make this sound; IsPlayer also returns false for a
            // null group.
            if (IsPlayer(args.Object.Group))
            {
                PlayTileSound(AudioClipId.GroupMerge);
            }
        }

        private void GroupMoveCallback(object sender, RemoteObjectEventArgs<UnitRoute> args)
        {
            if (IsPlayer(args.Object.Group))
            {
                PlayTileSound(AudioClipId.GroupMarch);
            }
        }


        private void GroupCaptureCallback(object sender, RemoteObjectEventArgs<UnitCapture> args)
        {
            if (IsPlayer(args.Object.Group))
            {
                PlayTileSound(AudioClipId.GroupCapture);
            }
        }
        
        private void GroupSelectCallback(UnitGroup group)
        {
            // A null group counts as an enemy and gets the enemy selection sound.
            PlayTileSound(group != null && group.UserId == GameInfo.Instance.Player.Id ? AudioClipId.SelectAlliedGroup : AudioClipId.SelectEnemyGroup);
        }

        private void NotificationCallback(GameNotificationId id)
        {
            // Unknown notification ids fall back to the generic notification clip inside
            // GetAudioClipId.
            AudioClipId audioClipId = GetAudioClipId(id);
            PlayOneShot(audioClipId);
        }

        private void SelectResourceBoxCallback(TileInfo tileInfo)
        {
            PlayOneShot(AudioClipId.ButtonCollect);
        }

        /// <summary>
        /// Serves map tile selection, zoom-in and the static tile controller event. On a tile the
        /// player owns that has a building, the current tile sound is always interrupted: a pending
        /// building construction plays the construction sound, otherwise the building type's clip
        /// plays. On any other tile the plain select sound plays only when no tile sound is
        /// running, so a march or battle sound is not cut off.
        /// </summary>
        private void SelectTileCallback(TileInfo tileInfo)
        {
            if (tileInfo.Building != null && tileInfo.UserId == GameInfo.Instance.Player.Id)
            {
                // Stopping first means a building type with no clip leaves silence rather than the
                // previous sound.
                StopTileSound();
                if (tileInfo.Building.IsTaskAssigned && tileInfo.Building.Task is TileBuildingConstruction)
                {
                    PlayTileSound(AudioClipId.BuildStart);
                    return;
                }
                // Null for building types without a clip, so the caller logs instead of failing.
                AudioClipId? tileId = GetAudioClipIdSafely(tileInfo.Building.Type);
                if (tileId != null)
                {
                    PlayTileSound(tileId.Value);
                }
                else
                {
                    Debug.LogWarning("No audio clip for tile '" + tileInfo.Building.Type + "'");
                }
            }
            else if (_tileAudioSource == null || _tileAudioSource.IsCompleted)
            {
                PlayTileSound(AudioClipId.SelectTile);
            }
        }

        /// <summary>
        /// False for a null group or one owned by another user.
        /// </summary>
        private bool IsPlayer(UnitGroup group)
        {
            return group != null && group.UserId == GameInfo.Instance.Player.Id;
        }

        private AudioClipId GetAudioClipId(GameNotificationId id)
        {
            switch (id)
            {
                case GameNotificationId.BattleWin:
                    return AudioClipId.NotificationBattleWin;
                case GameNotificationId.BattleLose:
                    return AudioClipId.NotificationBattleLose;
                case GameNotificationId.Default:
                    return AudioClipId.Notification;
                default:
                    Debug.LogWarning("Unknown GameNotificationId '" + id + "'");
                    return AudioClipId.Notification;
            }
        }

        /// <summary>
        /// Nullable result so unmapped building types can be told apart from a real clip id.
        /// </summary>
        private AudioClipId? GetAudioClipIdSafely(TileBuildingId tileBuildingId) 
        {
            switch (tileBuildingId)
            {
                case TileBuildingId.Palace:
                    return AudioClipId.BuildingPalace;
                case TileBuildingId.Market:
                    return AudioClipId.BuildingMarket;
                case TileBuildingId.Barrack:
                    return AudioClipId.BuildingBarrack;
                case TileBuildingId.Temple:
                    return AudioClipId.BuildingAltar;
                case TileBuildingId.Smithy:
                    return AudioClipId.BuildingBlacksmith;
                case TileBuildingId.Farm:
                    return AudioClipId.BuildingFarm;
                case TileBuildingId.Mine:
                    return AudioClipId.BuildingMine;
                case TileBuildingId.Lumbermill:
                    return AudioClipId.BuildingSawmill;
                case TileBuildingId.Storage:
                    return AudioClipId.BuildingStorage;
                case TileBuildingId.Embassy:
                    return AudioClipId.BuildingEmbassy;
                case TileBuildingId.Fortress:
                    return AudioClipId.BuildingGarrison;
                case TileBuildingId.Watchtower:
                    return AudioClipId.BuildingTower;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Shared by road, building, realm and unit task changes: only a change to Finished sounds,
        /// and every other status change is ignored.
        /// </summary>
        private void ProcessUpgradeTask(Task task)
        {
            if (task.Status == TaskStatusId.Finished)
            {
                PlayOneShot(AudioClipId.UpgradeFinish);
            }
        }

        /// <summary>
        /// Only one tile sound at a time. If the manager or resources are missing, the previous
        /// sound is still stopped and the field stays null.
        /// </summary>
        private void PlayTileSound(AudioClipId audioClipId)
        {
            StopTileSound();
            if (AudioManager != null && AudioResources != null)
            {
                _tileAudioSource = PlayOneShot(AudioManager, AudioResources, audioClipId);
            }
        }

        private void StopTileSound()
        {
            if (_tileAudioSource != null)
            {
                _tileAudioSource.Stop();
                _tileAudioSource = null;
            }
        }

        private void PlayOneShot(AudioClipId audioClipId)
        {
            PlayOneShot(AudioManager, AudioResources, audioClipId);
        }

        /// <summary>
        /// Example: a button pressed twice quickly. The first call plays the clip and caches its
        /// source. The second finds that source not completed and returns it without playing again,
        /// so the sound is not doubled. Once the source completes, the next call plays a new one
        /// and replaces the entry. Returns null without a manager or resources.
        /// </summary>
        private static IUnityAudioSource PlayOneShot(IUnityAudioManager audioManager, AudioResources audioResources, AudioClipId audioClipId)
        {
            if (audioManager != null && audioResources != null)
            {
                AudioClip audioClip = audioResources.GetAudioClip(audioClipId);
                IUnityAudioSource result;
                if (!_audioSourceByAudioClip.TryGetValue(audioClip, out result))
                {
                    result = audioManager.Play(audioClip, true);
                    result.Volume = audioManager.SoundVolume;
                    _audioSourceByAudioClip.Add(audioClip, result);
                }
                else if (result.IsCompleted)
                {
                    result = audioManager.Play(audioClip, true);
                    result.Volume = audioManager.SoundVolume;
                    _audioSourceByAudioClip[audioClip] = result;
                }
                return result;
            }
            return null;
        }

        private void PlayMusic(AudioClipId audioClipId)
        {
            PlayMusic(AudioManager, AudioResources, audioClipId);
        }

        /// <summary>
        /// Comparing with the current music clip avoids restarting the same track. For example,
        /// SetAudioResource followed by the main menu state activating starts the menu music only
        /// once.
        /// </summary>
        private static void PlayMusic(IUnityAudioManager audioManager, AudioResources audioResources, AudioClipId audioClipId)
        {
            if (audioManager != null && audioResources != null)
            {
                AudioClip audioClip = audioResources.GetAudioClip(audioClipId);
                if (audioManager.MusicSource.clip != audioClip)
                {
                    audioManager.PlayMusic(audioClip);
                }
            }
        }
    }
}
