using System;

using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

using UnityEngine;


namespace Garrolor.Game
{
    /// <summary>
    /// Map view of one unit group. Each reset rebuilds a resource controller and an optional UI
    /// frame, and every frame keeps both in sync with the model. The view reports itself locked
    /// while the resource holds its dispose lock.
    /// </summary>
    internal class UnitGroupView : GarrolorUnitView, IUnitMapView
    {
        IGameResources _gameResources;
        IGameUi _gameUi;

        /// <summary>
        /// Moves shorter than 0.01 units are applied to the transform but are not passed to the
        /// resource as movement.
        /// </summary>
        const float _epsilon = .01f;

        // NOTE: Group can store all units but we present only some part on the field
        UnitGroupResourceController _resource;
        IUiUnitGroupFrame _uiFrame;

        [SerializeField]
        [ReadOnlyField]
        bool _isLocked;

        Transform _resourceRoot;

        // NOTE: refresh on reset event
        bool _isPlayerGroup;
        UnitGroupFrameModeId _frameMode;
        float _prefabHeight; // from model or from resources

        /// <summary>
        /// Copied on every update while the model is alive. Once the model is disposed, this is the
        /// only source for its position.
        /// </summary>
        internal UnitTask _lastValidTask; // in case task is deleted by server we will keep info at hand

        #region Init & Locals

        /// <summary>
        /// The unit root is created only once, 2 units above the view pivot, so repeated calls
        /// reuse it. The resources and UI are kept because OnReset uses them later.
        /// </summary>
        internal void Initialize(UnitMapViewManager unitViewManager, IGameResources gameResources, GameInfo gameInfo, IGameUi gameUi)
        {
            Initialize(gameInfo);

            if (_resourceRoot == null)
            {
                _resourceRoot = new GameObject("UnitRoot").transform;
                _resourceRoot.SetParent(transform, false);
                _resourceRoot.localPosition = new Vector3(0, 2, 0);
            }

            // save to use on view constructor (it will be constructed outside current context)
            _gameResources = gameResources;
            _gameUi = gameUi;
        }

        /// <summary>
        /// Needs OnReset to have run so that _resource exists. UpdateView runs only when the
        /// selection actually changes.
        /// </summary>
        internal void SetSelection(bool value)
        {
            if (_resource.IsSelected != value)
            {
                _resource.IsSelected = value;
                UpdateView();
            }
        }

        #endregion

        #region IUnitMapView members

        public UnitAnimationStates CurrentAnimationState
        {
            get { return _resource != null ? _resource.CurrentAnimationState : UnitAnimationStates.Idle; }
        }

        /// <summary>
        /// Resource root position lifted by the cached model height. For example, a root at y = 3
        /// with a height of 1.5 gives y = 4.5.
        /// </summary>
        public Vector3 OnHeadWorldPosition
        {
            get
            {
                Vector3 pos = _resource.RootTransform.position;
                return new Vector3(pos.x, pos.y + _prefabHeight, pos.z);
            }
        }

        public IUiUnitGroupFrame UiFrame
        {
            get { return _uiFrame; }
        }

        #endregion

        public override bool IsLocked
        {
            get { return _isLocked; }
        }

        /// <summary>
        /// Both positions are local. The delta (new minus old) goes to the resource before
        /// base.SetPosition, while the transform still holds the old position.
        /// </summary>
        protected override void SetPosition(Vector3 position)
        {
            // NOTE: Use to cook unit movement: grab value before we change position
            Vector3 oldWorldPos = transform.localPosition;

            // Update position
            if ((oldWorldPos - position).magnitude > _epsilon)
            {
                _resource?.ViewPositionChange(position - oldWorldPos);
            }

            // NOTE: this will override world position (so resource can be moved separately!)
            // GarrolorUnitResource doesn't use world coordinats!
            // UnitGroupView will click inner colliders so world and local coordinates have a meaning during this call!
            base.SetPosition(position);
        }

        /// <summary>
        /// Needs a UnitMapViewManager as the view manager. A group with a hero takes its height
        /// from the hero model. Otherwise the height comes from the strongest unit type at the
        /// owner's realm level, or level 1 when the owner has no known realm.
        /// </summary>
        protected override void OnReset(object arg)
        {
            base.OnReset(arg);

            UnitGroup model = Model;

            bool isSelectedFrame = model.Id == (GetViewManager() as UnitMapViewManager).SelectedGroupId;

            _isPlayerGroup = model.UserId == _gameInfo.Player.Id;

            _resource = new UnitGroupResourceController(model, _resourceRoot, isSelectedFrame, _gameResources);

            // Stays null when no game UI was given. Every later use of the frame checks for null.
            _uiFrame = _gameUi?.MapFrames.CreateUnitGroupFrame(_resource.RootTransform);

            // cache cool config values
            _prefabHeight = 0;

            if (model.Hero != null)
            {
                HeroTypeId type = model.Hero.Type;

                var resources = ResolveDependency<IGameResources>();
                _prefabHeight = resources.GetHero3dModelHeight(type);
            }
            else
            {
                IUserRealmInfo realm = _gameInfo.Users.GetValue(model.UserId)?.Realm;

                // realm can be null here when the owner is not in the user list.
                UnitTypeId theCoolestType = _gameInfo.Rules.GetTheCoolestUnitInGroup(realm, model);

                int level = GameInfo.Instance.Player.Realm.GetUnitTypeLevel(theCoolestType);

                // override for outside user
                level = realm != null ? realm.GetUnitTypeLevel(theCoolestType) : 1;


                var resources = ResolveDependency<IGameResources>();

                _prefabHeight = resources.GetUnit3dModelHeight(theCoolestType, level);
            }

            _uiFrame?.SetGroupInfo(model.Id, _prefabHeight);
        }

        /// <summary>
        /// Order matters. Position is applied first, then the resource and the frame mode, and the
        /// task is cached last. So the UnitMoveInstantly check sees the task from the previous
        /// update. An instant move snaps without smoothing.
        /// </summary>
        protected override void OnUpdate()
        {
            if (_lastValidTask is UnitMoveInstantly)
            {
                // no animation or smooth
                ApplyPosition(false);
            }
            else
            {
                ApplyPosition(true);
            }

            // Resource changes
            _resource?.UpdateResource();

            // prepare state
            UpdateUiFrameMode();

            // keep last valid task
            if (!Model.IsDisposed)
            {
                _lastValidTask = Model.Task;
            }
        }

        /// <summary>
        /// After disposal the model position no longer holds, so the last cached task's tile is
        /// used instead. Without a cached task, Model.Position is still read.
        /// </summary>
        protected override TileId GetGroupPosition()
        {
            // on invalid position (ressurect check) return last valid one
            if (Model.IsDisposed && _lastValidTask != null)
            {
                return _lastValidTask.Position;
            }
            else
            {
                return Model.Position;
            }
        }

        /// <summary>
        /// The resource updates first so that DisposeLocked reflects this frame. _isLocked then
        /// mirrors the dispose lock every frame.
        /// </summary>
        void LateUpdate()
        {
            // NOTE: query dispose lock before animation update (so if it's locked we can try to dispose again on locked dispose coroutine)
            _resource?.Update();

            UpdateUiFrame();

            // Lock check
            bool isDisposeLocked = _resource != null ? _resource.DisposeLocked : false;
            // True only on the frame the lock goes from held to released. That frame triggers one
            // view manager refresh and one resource update.
            bool isUnlocked = _isLocked && !isDisposeLocked;
            _isLocked = isDisposeLocked;
            if (isUnlocked)
            {
                ViewManager.UpdateView();
                _resource?.UpdateResource();
            }
        }

        /// <summary>
        /// The frame and the resource are disposed and nulled, so later updates skip them through
        /// their null checks.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Cleanup attached UiFrame
            if (_uiFrame != null)
            {
                _uiFrame.Dispose();
                _uiFrame = null;
            }

            // Destroy attached resources
            if (_resource != null)
            {
                _resource.Dispose();
                _resource = null;
            }

            _lastValidTask = null;

            _frameMode = UnitGroupFrameModeId.None;

            base.Dispose(disposing);
        }

        /// <summary>
        /// Picks at most one frame mode per update. The mode starts at None on every call. Modes
        /// that return early win over any later checks, and a CaptureTile, PlaceHero or Attacked
        /// mode replaces Untouchable. A group with no units loses its frame until the next reset.
        /// </summary>
        void UpdateUiFrameMode()
        {
            UnitGroup model = Model;

            if (model.Count == 0)
            {
                if (_uiFrame != null)
                {
                    _uiFrame.Dispose();
                    _uiFrame = null;
                }
            }

            _frameMode = UnitGroupFrameModeId.None;

            // The player's group with a task keeps mode None, because UpdateUiFrame shows task
            // progress for it instead.
            if (_uiFrame == null || (model.IsTaskAssigned && _isPlayerGroup))
            {
                return;
            }

            IUserInfo playerInfo = _gameInfo.Player;
            int playerUserId = playerInfo.Id;
            UserStateId playerState = playerInfo.State;

            UnitMapViewManager viewManager = ViewManager as UnitMapViewManager;

            UnitGroup selectedGroup = viewManager.Model.Groups.GetValue(viewManager.SelectedGroupId);

            IUserInfo userInfo = _gameInfo.Users.GetValue(model.UserId);

            // An enemy must be attackable and also have a relation other than None.
            bool isEnemy = _gameInfo.Users.CanAttack(model.UserId) && _gameInfo.Users.GetRelation(model.UserId) != UserRelationTypeId.None;
            // An owner missing from the user list counts as not shielded.
            bool isUserUnderShield = (userInfo != null) && userInfo.Realm.IsUnderShieldProtection;

            // modify frame
            if (isEnemy && isUserUnderShield)
            {
                _frameMode = UnitGroupFrameModeId.Untouchable;
            }

            // UI frame modes
            if (viewManager.SelectedGroupId == model.Id) // this group selected
            {
                if (model.UserId == playerUserId) // this group is player's one
                {
                    // capture building?
                    if (playerState == UserStateId.MapView)
                    {
                        // NOTE: Use pos instead of Source because it's can be not player's group & Uibuttons will work for it's owners (capturing e.g.)
                        if (_gameInfo.Rules.CanTileBeCapturedByGroup(model, MapPosition, _gameInfo.Map, _gameInfo.RealmStats))
                        {
                            _frameMode = UnitGroupFrameModeId.CaptureTile;
                            return; // capturing module exclusive!
                        }
                    }
                    // show position if user tries to place hero (!frameMode == Battle cause can also be undeploid)
                    else if (playerState == UserStateId.Battle)
                    {
                        if (_isPlayerGroup && model.Hero != null)
                        {
                            if (_gameInfo.Rules.IsEmptyRealmLocation(_gameInfo, MapPosition, playerUserId))
                            {
                                _frameMode = UnitGroupFrameModeId.PlaceHero;
                                return;
                            }
                        }
                    }
                }
                else // enemy group selected
                {
                    // A selected foreign group gets Attacked only when its owner is in the user
                    // list.
                    if (_gameInfo.Users.ContainsKey(model.UserId))
                    {
                        _frameMode = UnitGroupFrameModeId.Attacked;
                        return; // attack module exclusive!
                    }
                }
            }
            // show tile action if this group is neighbor for player group selected
            else if (selectedGroup != null)
            {
                if (selectedGroup.UserId == playerUserId)
                {
                    // 1. Manage selected group tiles interaction
                    // neighbor tiles to selected group?
                    bool isNeigbor = TileHelpers.IsNeighborTiles(MapPosition, selectedGroup.Position);

                    // not in action, selected group has units to help or take, this group also has units
                    if (!selectedGroup.IsTaskAssigned && !selectedGroup.IsEmpty && !model.IsEmpty)
                    {
                        if (isNeigbor)
                        {
                            if (model.UserId == playerUserId)
                            {
                                // A transfer needs at most one of the two groups to have a hero.
                                if (model.Hero == null || selectedGroup.Hero == null)
                                {
                                    _frameMode = UnitGroupFrameModeId.Transfer;
                                    return;
                                }
                            }

                            // enemy group
                            if (!isUserUnderShield && isEnemy && !model.IsInBattle)
                            {
                                _frameMode = UnitGroupFrameModeId.Assault;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs in LateUpdate after the resource update. The frame is disposed as soon as the
        /// resource is gone.
        /// </summary>
        void UpdateUiFrame()
        {
            if (_uiFrame == null)
            {
                return;
            }

            // Remove unwanted UI frame
            if (_resource == null)
            {
                _uiFrame.Dispose();
                _uiFrame = null;
                return;
            }

            // NOTE: Update anchor as LOD transform can be moved
            if (_uiFrame.Anchor != _resource.RootTransform)
            {
                _uiFrame.Anchor = _resource.RootTransform;
            }


            UnitGroup model = Model;

            // 1. Update unit count
            bool hasInformation = _isPlayerGroup || _gameInfo.Rules.IsUserUnitNear(model.Position, _gameInfo.Player.Id, UnitTypeId.Scout, _gameInfo.UnitManager.Groups);

            // The count shows as 0 unless this is the player's group or a player scout is near its
            // tile.
            int count = hasInformation ? Model.Count : 0;

            if (model.IsTaskAssigned && hasInformation)
            {
                UnitTask task = model.Task;

                if (task.IsInitialized && model.IsInBattle)
                {
                    UnitBattle battle = task as UnitBattle;

                    // While in battle, the count comes from whichever side of the battle the owner
                    // holds. The cast expects an initialized task of a group in battle to be a
                    // UnitBattle.
                    count = (model.UserId == battle.UserId) ? battle.UnitCount : battle.TargetUnitCount;

                    _uiFrame.SetUnitCount(count);
                }
            }

            _uiFrame.SetUnitCount(count);

            // 2. Progress bar hints
            if (model.IsTaskAssigned && _isPlayerGroup)
            {
                UnitTask task = model.Task;

                _uiFrame.SetProgress(task.Progress);
                _uiFrame.SetUnitTask(task.Type);
                // Remaining seconds are EstimatedTime minus ElapsedTime. For example, 120 - 45
                // gives 75 s.
                _uiFrame.SetProgressTime(TimeSpan.FromSeconds(task.EstimatedTime - task.ElapsedTime));

                _uiFrame.Mode = UnitGroupFrameModeId.None;
            }
            else
            {
                _uiFrame.SetProgress(0);
                _uiFrame.SetUnitTask(UnitTaskTypeId.None);

                // Attacked is rechecked on every frame even when unchanged, because the result
                // depends on where the group stands. Other modes are written only when they
                // change.
                if (_uiFrame.Mode != _frameMode || _uiFrame.Mode == UnitGroupFrameModeId.Attacked)
                {
                    if (_frameMode == UnitGroupFrameModeId.Attacked)
                    {
                        ITileBuilding playerRealmCenter = _gameInfo.Map.Buildings.GetBuilding(TileBuildingId.Realm, model.UserId);
                        // A group on its owner's realm center tile gets no frame mode at all.
                        bool isGroupInsidePlayerRealmCenter = (playerRealmCenter != null) && (model.Position == playerRealmCenter.Position);

                        if (isGroupInsidePlayerRealmCenter)
                        {
                            if (_uiFrame.Mode != UnitGroupFrameModeId.None)
                            {
                                _uiFrame.Mode = UnitGroupFrameModeId.None; // not even Attack
                            }
                        }
                        else
                        {
                            // Attack
                            _uiFrame.Mode = _frameMode;
                        }
                    }
                    else
                    {
                        _uiFrame.Mode = _frameMode;
                    }
                }
            }

            // 3. Set user name or bandits
            if (model.IsBandits)
            {
                _uiFrame.SetUserName(UnityExtensions.Localized("units.bandit.name"));
            }
            else
            {
                IUserInfo userInfo = _gameInfo.Users.GetValue(model.UserId);

                if (userInfo != null)
                {
                    _uiFrame.SetUserName(userInfo.Name);
                }
            }

            // 4. Apply UI frame view transform
            _uiFrame.UpdateFrame();
        }
    }
}
