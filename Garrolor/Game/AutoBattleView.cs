/*
 * Drives the on-screen view of one automatic unit battle. AutoBattleView.Initialize builds a 20 by
 * 20 GridMap over the units plane, a two-cell-wide UnitBattleWall down the middle of the grid and
 * a UnitAutoBattle model. It then picks which player sits on the left, attaches the unit view and
 * effects components, and subscribes to user and battle collection events. Every full refresh goes
 * through UpdateView, which syncs the battle's current state into the model, where
 * UnitBattleArmy.Sync rebuilds the tile building, buildings and groups. It then pushes players,
 * wall, units, buildings, score and result to the scene object manager. Right-side shapes are
 * mirrored across the grid width, and GridMap maps grid cells to world space with grid y growing
 * downward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PrineFen.Foundation.Threading;
using UnityEngine;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using EventArgs = System.EventArgs;

namespace Garrolor.Game {
    using GridRect = UnityEngine.Rect;
    using WorldRect = UnityEngine.Rect;
    using GridRectI = UnityEngine.RectInt;

    /// <summary>
    /// Unity component that owns the model and view helpers for one battle. Initialize must run
    /// before anything else, because every other member reads the fields it sets.
    /// </summary>
    class AutoBattleView : UnityDisposableBehaviour, IAutoBattleView {

        public bool Enabled {
            get { return enabled; }
            set { enabled = value; }
        }

        public UnitBattle Model {
            get { return _unitBattle; }
        }

        /// <summary>
        /// Order matters here: the model needs the grid and wall, the view manager needs the model,
        /// and the effects need the view manager. Events are hooked only after all fields are set,
        /// and the closing UpdateView draws the first frame.
        /// </summary>
        internal void Initialize(
            UnitBattle battle,
            GameInfo gameInfo,
            IGameResources gameResources,
            IAutoBattleSceneObjectManager sceneObjectsManager
        ) {
            var battles = gameInfo.TaskManager.Battles;
            var users = gameInfo.Users;
            var attackerUserId = GameHelpers.GetAttackerUserId(battle);
            var defenderUserId = GameHelpers.GetDefenderUserId(battle);
            var playerUserId = gameInfo.Player.Id;
            var map = gameInfo.Map;
            var firstTile = map.GetValue(battle.InitialPosition);
            var secondTile = map.GetValue(battle.TargetPosition);
            // The wall owner is the user on the initial tile, or the target tile's user when the
            // first tile is missing or has user id 0.
            var theOnlyWallUserId = firstTile?.UserId ?? 0;
            if (theOnlyWallUserId == 0 && secondTile != null) {
                theOnlyWallUserId = secondTile.UserId;
            }
            // The grid is 20 by 20 cells whatever the plane's world size is; GridMap derives the
            // cell scale from the plane's localScale.
            var gridMap = new GridMap(sceneObjectsManager.UnitsRoot, 20, 20);
            var gridRect = gridMap.GridRect;
            // With the 20-wide grid this gives x = 20 / 2 - 1 = 9, so the wall covers cells 9 to
            // 11 across the full height.
            var battleWall = new UnitBattleWall(
                new Rect(gridRect.width / 2f - 1f, 0f, 2f, gridRect.height),
                theOnlyWallUserId
            );
            battleWall.Sync(battle.State.WallState);

            _unitBattle = battle;
            _gameInfo = gameInfo;
            _gameResources = gameResources;
            _sceneObjectsManager = sceneObjectsManager;
            // Parsed as alive OR (owner > 0 AND owner is not the attacker). A destroyed wall is
            // still shown when a non-attacker owns the tile.
            _isWallPresent = battleWall.IsAlive || theOnlyWallUserId > 0 && theOnlyWallUserId != attackerUserId;
            // When the local player takes part, they are always placed on the left and the other
            // side goes on the right. Otherwise the attacker is on the left.
            if (GameHelpers.IsPlayerInBattle(battle)) {
                _leftPlayerId = playerUserId;
                _rightPlayerId = playerUserId == attackerUserId ? defenderUserId : attackerUserId;
            } else {
                _leftPlayerId = attackerUserId;
                _rightPlayerId = defenderUserId;
            }
            _isLeftPlayerAttacker = _leftPlayerId == attackerUserId;
            _unitAutoBattle = new UnitAutoBattle(
                gameInfo,
                _unitBattle,
                gridMap,
                battleWall,
                _isLeftPlayerAttacker
            );
            _viewManager = gameObject.AddComponent<UnitAutoBattleViewManager>();
            _viewManager.Initialize(gameInfo, _unitAutoBattle, gridMap, _gameResources, _sceneObjectsManager);
            _battleEffectsManager = sceneObjectsManager.EffectsRoot.gameObject.AddComponent<UnitAutoBattleEffects>();
            _battleEffectsManager.Initialize(gameInfo, gameResources, gridMap, _viewManager);
            // Starts true if preparation has already ended, so Update does not trigger a redundant
            // second refresh.
            _wasUpdatedAfterPreparationOver = _unitAutoBattle.IsStarted;
            users.CollectionSynced += OnUsersCollectionSynced;
            users.ObjectAdded += OnUsersCollectionChanged;
            users.ObjectChanged += OnUsersCollectionChanged;
            battles.ObjectChanged += OnBattlesObjectChanged;
            // Redraws every panel from the current battle state, in a fixed order. UpdateUnits
            // syncs the model armies before the view manager reads them.
            UpdateView();
        }

        public void UpdateView() {
            UpdatePlayers();
            UpdateWall();
            UpdateUnits();
            UpdateBuildings();
            UpdateScore();
            UpdateStatus();
        }

        /// <summary>
        /// Polls each frame only to catch the moment preparation ends. It then forces one full
        /// refresh, because that transition may not come with a battles change event.
        /// </summary>
        void Update() {
            if (!_wasUpdatedAfterPreparationOver && _unitAutoBattle.IsStarted) {
                _wasUpdatedAfterPreparationOver = true;
                UpdateView();
            }
        }

        /// <summary>
        /// Detaches the four handlers attached in Initialize, so that collection events stop
        /// reaching a destroyed view.
        /// </summary>
        void OnDestroy() {
            var users = _gameInfo.Users;
            var battles = _gameInfo.TaskManager.Battles;
            users.CollectionSynced -= OnUsersCollectionSynced;
            users.ObjectAdded -= OnUsersCollectionChanged;
            users.ObjectChanged -= OnUsersCollectionChanged;
            battles.ObjectChanged -= OnBattlesObjectChanged;
        }

        /// <summary>
        /// Releases the view manager and destroys this GameObject. Nulling the manager turns any
        /// later Dispose call into a no-op.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (_viewManager != null) {
                _viewManager.Dispose();
                _viewManager = null;
                Destroy(gameObject);
            }
        }

        void UpdatePlayers() {
            UpdatePlayer(_leftPlayerId, true);
            UpdatePlayer(_rightPlayerId, false);
        }

        /// <summary>
        /// Resolves a display name, avatar and level for a user id. The local player comes from
        /// GameInfo.Player and others from the users collection. Ids with no user fall back to the
        /// bandits or neutral palace labels, or else to the generic none name, with avatar 0 and
        /// level 0.
        /// </summary>
        void UpdatePlayer(int id, bool isLeft) {
            var player = _gameInfo.Player;
            var user = player.Id == id ? player : _gameInfo.Users.GetValue(id);
            var hasUser = user != null;
            var isBandits = id == -1;
            var isNeutralPalace = id == -3;
            var userName = "users.none_name".Localized();
            if (hasUser) {
                userName = user.Name;
            } else if (isBandits) {
                userName = "users.bandits".Localized();
            } else if (isNeutralPalace) {
                userName = "users.neutral_palace".Localized();
            }
            var userAvatar = hasUser ? _gameResources.UserAvatars[user.AvatarId] : _gameResources.UserAvatars[0];
            var userLevel = hasUser ? user.Level.Level : 0;
            // A bandits level is searched in order: attacking group, defending group, then the
            // building on the battle tile, then the building on the target tile. If none are
            // bandits, the level stays 0.
            if (isBandits) {
                var attackerGroup = _unitBattle.Group;
                var defenderGroup = _unitBattle.TargetGroup;
                if (attackerGroup != null && attackerGroup.IsBandits) {
                    userLevel = attackerGroup.Level;
                } else if (defenderGroup != null && defenderGroup.IsBandits) {
                    userLevel = defenderGroup.Level;
                } else {
                    var tile = _gameInfo.Map.GetValue(_unitBattle.Position);
                    var target = _gameInfo.Map.GetValue(_unitBattle.TargetPosition);
                    if (tile.BuildingType == TileBuildingId.Bandits) {
                        userLevel = tile.Building.Level;
                    } else if (target.BuildingType == TileBuildingId.Bandits) {
                        userLevel = target.Building.Level;
                    }
                }
                userAvatar = _gameResources.BanditsAvatar;
            }
            // A bandits side whose level stayed 0 is not pushed, so its panel keeps whatever it
            // last showed. Each side's attacker flag is derived from which side the attacker sits
            // on.
            if (userLevel != 0 || !isBandits) {
                if (isLeft) {
                    _sceneObjectsManager.SetLeftPlayerInfo(userAvatar, userName, userLevel, _isLeftPlayerAttacker);
                } else {
                    _sceneObjectsManager.SetRightPlayerInfo(userAvatar, userName, userLevel, !_isLeftPlayerAttacker);
                }
            }
        }

        /// <summary>
        /// Syncs the shared wall instance from the latest state. The manager is told whether the
        /// wall belongs to the left player, so it can draw it on that side's colours.
        /// </summary>
        void UpdateWall() {
            var battleWallState = _unitBattle.State.WallState;
            var battleWall = _unitAutoBattle.Wall;
            _unitAutoBattle.Wall.Sync(battleWallState);
            _sceneObjectsManager.UpdateWall(_isWallPresent, battleWall.UserId == _leftPlayerId, battleWall.Health);
        }

        /// <summary>
        /// Model first, then view: the view manager renders the groups that UpdateState has just
        /// rebuilt.
        /// </summary>
        void UpdateUnits() {
            _unitAutoBattle.UpdateState();
            _viewManager.UpdateView();
        }

        /// <summary>
        /// A side whose army state is null keeps its previous building display.
        /// </summary>
        void UpdateBuildings() {
            var leftPlayerArmyState = GetArmyState(true);
            var rightPlayerArmyState = GetArmyState(false);
            if (leftPlayerArmyState != null) {
                _sceneObjectsManager.UpdateLeftPlayerBuildings(leftPlayerArmyState.Buildings);
                _sceneObjectsManager.UpdateLeftPlayerTileBuilding(leftPlayerArmyState.TileBuildingHealth);
            }
            if (rightPlayerArmyState != null) {
                _sceneObjectsManager.UpdateRightPlayerBuildings(rightPlayerArmyState.Buildings);
                _sceneObjectsManager.UpdateRightPlayerTileBuilding(rightPlayerArmyState.TileBuildingHealth);
            }
        }

        /// <summary>
        /// Scores are divided by 100 before display, so a raw score of 2550 is shown as 25.5.
        /// </summary>
        void UpdateScore() {
            var leftPlayerArmyState = GetArmyState(true);
            var rightPlayerArmyState = GetArmyState(false);
            if (leftPlayerArmyState != null) {
                var score = leftPlayerArmyState.Score / 100f;
                _sceneObjectsManager.SetLeftPlayerScore(score);
            }
            if (rightPlayerArmyState != null) {
                var score = rightPlayerArmyState.Score / 100f;
                _sceneObjectsManager.SetRightPlayerScore(score);
            }
        }

        /// <summary>
        /// Nothing is shown while the result is still Unknown. Once it is set, the result is shown
        /// again on every refresh.
        /// </summary>
        void UpdateStatus() {
            if (_unitBattle.ResultStatus != BattleResultStatusId.Unknown) {
                _sceneObjectsManager.ShowBattleResult(_unitBattle);
            }
        }

        /// <summary>
        /// Reacts only to the two users on screen, refreshing that side's panel and the units view.
        /// Changes to any other user are ignored.
        /// </summary>
        void OnUsersCollectionChanged(object sender, RemoteObjectEventArgs<IUserInfo> e) {
            var id = e.Object.Id;
            if (id == _leftPlayerId) {
                UpdatePlayer(id, true);
                _viewManager.UpdateView();
            } else if (id == _rightPlayerId) {
                UpdatePlayer(id, false);
                _viewManager.UpdateView();
            }
        }

        void OnUsersCollectionSynced(object sender, EventArgs e) {
            UpdatePlayersOnEvent();
        }

        /// <summary>
        /// The battles collection reports every battle, so the id filter keeps refreshes to this
        /// battle only.
        /// </summary>
        void OnBattlesObjectChanged(object sender, RemoteObjectEventArgs<UnitBattle> e) {
            if (e.Object.Id == _unitBattle.Id) {
                UpdateView();
            }
        }

        void UpdatePlayersOnEvent() {
            UpdatePlayers();
            _viewManager.UpdateView();
        }

        /// <summary>
        /// Maps screen side to state. ArmyState is the attacker's and TargetArmyState the
        /// defender's, so the left side gets ArmyState only when the left player attacks. The
        /// result may be null, and callers check it.
        /// </summary>
        BattleArmyState GetArmyState(bool forLeftPlayer) {
            var battleState = _unitBattle.State;
            if (forLeftPlayer) {
                return _isLeftPlayerAttacker ? battleState.ArmyState : battleState.TargetArmyState;
            }
            return _isLeftPlayerAttacker ? battleState.TargetArmyState : battleState.ArmyState;
        }

        GameInfo _gameInfo;
        UnitBattle _unitBattle;
        IGameResources _gameResources;
        IAutoBattleSceneObjectManager _sceneObjectsManager;
        /// <summary>
        /// User ids shown on each side. They are fixed in Initialize, and event handlers compare
        /// incoming user ids against them.
        /// </summary>
        int _leftPlayerId;
        int _rightPlayerId;
        bool _isWallPresent;
        bool _isLeftPlayerAttacker;
        bool _wasUpdatedAfterPreparationOver;
        UnitAutoBattle _unitAutoBattle;
        UnitAutoBattleViewManager _viewManager;
        UnitAutoBattleEffects _battleEffectsManager;
    }

    /// <summary>
    /// A building drawn beside an army, with its type, how many exist and its rectangle in grid
    /// cells.
    /// </summary>
    struct UnitBattleBuilding {
        public TileBuildingId Type {
            get { return _type; }
            set { _type = value; }
        }

        public int Count {
            get { return _count; }
            set { _count = value; }
        }

        public GridRect Position {
            get { return _position; }
            set { _position = value; }
        }

        public UnitBattleBuilding(TileBuildingId type, int count, GridRect position) {
            _type = type;
            _count = count;
            _position = position;
        }

        TileBuildingId _type;
        int _count;
        GridRect _position;
    }

    /// <summary>
    /// The army's tile building as a grid rectangle with health.
    /// </summary>
    struct UnitBattleTileBuilding {

        public GridRect Position {
            get { return _position; }
        }

        /// <summary>
        /// Needs both a positive health and a positive id, so a missing state (id 0, health 0) is
        /// never alive.
        /// </summary>
        public bool IsAlive {
            get { return _health > 0 && _id > 0; }
        }

        public int Health {
            get { return _health; }
        }

        public UnitBattleTileBuilding(int id, GridRect position, int health) {
            _id = id;
            _health = health;
            _position = position;
        }

        int _id;
        int _health;
        GridRect _position;
    }

    /// <summary>
    /// Maps between grid cells and world space for a plane centred on its parent. The world rect
    /// starts at (-scale.x / 2, scale.y / 2), its top-left corner, and grid y grows downward in
    /// world space.
    /// </summary>
    class GridMap {
        public float ScaleX { get { return _kX; } }
        public float ScaleY { get { return _kY; } }
        public GridRect GridRect { get { return _gridRect; } }
        public GridRect WorldRect { get { return _worldRect; } }

        /// <summary>
        /// Example: a plane scale of (10, 8) with a 20 by 20 grid gives the world rect (-5, 4, 10,
        /// 8) and scales kX = 0.5 and kY = 0.4.
        /// </summary>
        public GridMap(Transform plane, int width, int height) {
            var v = plane.localScale;
            var h0 = -v.x * 0.5f;
            var v0 = v.y * 0.5f;
            _worldRect = new Rect(h0, v0, v.x, v.y);
            _gridRect = new Rect(0f, 0f, width, height);
            _kX = _worldRect.size.x / _gridRect.size.x;
            _kY = _worldRect.size.y / _gridRect.size.y;
        }

        /// <summary>
        /// With the example scales, grid (4, 5) maps to (4 * 0.5 - 5, 4 - 5 * 0.4) = (-3, 2).
        /// </summary>
        public Vector2 GridToWorld(Vector2 gridPosition) {
            var h = gridPosition.x * _kX + _worldRect.xMin;
            var v = _worldRect.yMin - gridPosition.y * _kY;
            return new Vector2(h, v);
        }

        /// <summary>
        /// Exact inverse of GridToWorld: world (-3, 2) maps back to ((-3 + 5) / 0.5, (4 - 2) / 0.4)
        /// = (4, 5).
        /// </summary>
        public Vector2 WorldToGrid(Vector2 worldPosition) {
            var h = (worldPosition.x - _worldRect.xMin) / _kX;
            var v = (_worldRect.yMin - worldPosition.y) / _kY;
            return new Vector2(h, v);
        }

        GridRect _gridRect;
        GridRect _worldRect;
        float _kX;
        float _kY;
    }

    /// <summary>
    /// Model of one auto battle: the two armies, the wall and the grid. The battle state itself
    /// stays in the UnitBattle, and the armies are re-synced from it.
    /// </summary>
    class UnitAutoBattle {
        public UnitBattleArmy AttackerArmy {
            get { return _attackerArmy; }
        }

        public UnitBattleArmy DefenderArmy {
            get { return _defenderArmy; }
        }

        public UnitBattleWall Wall {
            get { return _wall; }
        }

        public GridMap Battlefield {
            get { return _battlefield; }
        }

        public BattleState State {
            get { return _unitBattle.State; }
        }

        public bool IsStarted {
            get { return _unitBattle.PreparationEnded; }
        }

        public bool IsFinished {
            get { return _unitBattle.IsFinished; }
        }

        public UnitAutoBattle(
            GameInfo gameInfo,
            UnitBattle unitBattle,
            GridMap battlefield,
            UnitBattleWall wall,
            bool isLeftPlayerAttacker
        ) {
            // The attacker army is on the left side exactly when the left player attacks, and the
            // defender takes the other side.
            _attackerArmy = new UnitBattleArmy(gameInfo, this, unitBattle, true, isLeftPlayerAttacker);
            _defenderArmy = new UnitBattleArmy(gameInfo, this, unitBattle, false, !isLeftPlayerAttacker);
            _wall = wall;
            _battlefield = battlefield;
            _unitBattle = unitBattle;
        }

        /// <summary>
        /// Pulls both armies from the latest battle state, the defender first and then the
        /// attacker.
        /// </summary>
        public void UpdateState() {
            _defenderArmy.Sync(_unitBattle.State.TargetArmyState);
            _attackerArmy.Sync(_unitBattle.State.ArmyState);
        }

        UnitBattleArmy _attackerArmy;
        UnitBattleArmy _defenderArmy;
        UnitBattleWall _wall;
        GridMap _battlefield;
        UnitBattle _unitBattle;
    }

    /// <summary>
    /// Value type for one unit group placed on the grid. Copies must be written back to their
    /// container for changes to stick.
    /// </summary>
    struct UnitBattleGroup {
        public UnitBattleGroupId Id {
            get { return _id; }
        }

        public UnitHeroTypeIdUnion UnitType {
            get { return _unitType; }
        }

        public int AttackRange {
            get { return _attackRange; }
        }

        public int Count {
            get { return _count; }
            set { _count = value; }
        }

        public GridRect Position {
            get { return _position; }
            set { _position = value; }
        }

        public int UserId {
            get { return _userId; }
        }

        public bool IsLeftSide {
            get { return _isLeftSide; }
        }

        /// <summary>
        /// Remaining units as a whole percentage of the starting count, truncated toward zero. For
        /// example, 15 of 60 gives 25.
        /// </summary>
        public int Health {
            get { return (int) (_count / (float)_initialCount * 100f); }
        }

        public int Level {
            get { return _level; }
        }

        public UnitBattleGroup(
            UnitBattleGroupId id,
            UnitHeroTypeIdUnion unitType,
            int level,
            int attackRange,
            int userId,
            int count,
            int initialCount,
            GridRect position,
            bool isLeftSide
        ) {
            _unitType = unitType;
            _count = count;
            _initialCount = initialCount;
            _position = position;
            _userId = userId;
            _id = id;
            _attackRange = attackRange;
            _isLeftSide = isLeftSide;
            _level = level;
        }

        UnitBattleGroupId _id;
        UnitHeroTypeIdUnion _unitType;
        int _userId;
        int _count;
        int _initialCount;
        int _attackRange;
        int _level;
        GridRect _position;
        bool _isLeftSide;
    }

    /// <summary>
    /// List of unit groups plus a running total of their unit counts.
    /// </summary>
    class UnitBattleGroupCollection {
        public int UnitCount {
            get { return _unitCount; }
        }

        /// <summary>
        /// Returns a new array, so edits to its elements do not reach the collection.
        /// </summary>
        public UnitBattleGroup[] UnitGroups {
            get { return _unitGroups.ToArray(); }
        }

        public UnitBattleGroupCollection(List<UnitBattleGroup> unitGroups, int userId) {
            // The input list is copied, so later changes to the caller's list are not reflected
            // here.
            _unitGroups = new List<UnitBattleGroup>(unitGroups);
            foreach (var unitGroup in unitGroups) {
                _unitCount += unitGroup.Count;
            }
        }

        public UnitBattleGroupCollection(UnitBattleGroup unitGroup, int userId) {
            _unitGroups = new List<UnitBattleGroup>();
            AddGroup(unitGroup);
        }

        public void AddGroup(UnitBattleGroup unitGroup) {
            _unitGroups.Add(unitGroup);
            _unitCount += unitGroup.Count;
        }

        /// <summary>
        /// The group is a struct, so the count is raised on a copy and stored back at index 0.
        /// Without the write-back the increment would be lost.
        /// </summary>
        public void AddUnit() {
            if (_unitGroups != null) {
                var unitGroup = _unitGroups[0];
                unitGroup.Count++;
                _unitGroups[0] = unitGroup;
            }
        }

        int _unitCount;
        List<UnitBattleGroup> _unitGroups;
    }

    /// <summary>
    /// One side of the battle. Its buildings, tile building and unit groups are rebuilt from
    /// scratch on every Sync, and enumeration yields the current groups.
    /// </summary>
    class UnitBattleArmy : IEnumerable<UnitBattleGroup> {
        public int UserId {
            get { return _userId; }
        }

        public bool IsAttacker {
            get {
                return _isAttacker;
            }
        }

        public bool IsLeftSideArmy {
            get { return _isLeftSideArmy; }
        }

        public int Count {
            get { return _units.Count; }
        }

        public UnitBattleTileBuilding TileBuilding {
            get { return _tileBuilding; }
        }

        public UnitBattleBuilding[] Buildings {
            get { return _buildings.ToArray(); }
        }

        public int Level {
            get { return _level; }
        }

        public UnitBattleArmy(
            GameInfo gameInfo,
            UnitAutoBattle autoBattle,
            UnitBattle unitBattle,
            bool isAttacker,
            bool isLeftSideArmy
        ) {
            // The attacker's level always comes from its group. A defender without a group
            // defaults to level 1. If its user id is -1 and the target tile holds a Bandits
            // building, it takes that building's level instead.
            if (isAttacker) {
                _userId = GameHelpers.GetAttackerUserId(unitBattle);
                _level = unitBattle.Group.Level;
            } else {
                _userId = GameHelpers.GetDefenderUserId(unitBattle);
                if (unitBattle.TargetGroup == null) {
                    _level = 1;
                    if (_userId == -1) {
                        var tile = gameInfo.Map.GetValue(unitBattle.TargetPosition);
                        if (tile.BuildingType == TileBuildingId.Bandits) {
                            _level = tile.Building.Level;
                        }
                    }
                } else {
                    _level = unitBattle.TargetGroup.Level;
                }
            }
            _unitAutoBattle = autoBattle;
            _unitBattle = unitBattle;
            _isLeftSideArmy = isLeftSideArmy;
            _isAttacker = isAttacker;
            // The layout is given this army and the battle model, and it decides where groups are
            // placed on the grid.
            _groupsLayout = new UnitBattleGroupsLayout(gameInfo, _unitAutoBattle, this);
        }

        public bool ContainsGroup(UnitBattleGroupId groupId) {
            return _units.ContainsKey(groupId);
        }

        public bool TryGetRandomGroupFromFirstLine(out UnitBattleGroup result) {
            return _groupsLayout.TryGetRandomGroupFromFirstLine(out result);
        }

        /// <summary>
        /// Rebuilds all three parts in order: tile building, buildings, then groups.
        /// </summary>
        public void Sync(BattleArmyState state) {
            UpdateTileBuilding(state);
            UpdateBuildings(state);
            UpdateGroups(state);
        }

        public IEnumerator<UnitBattleGroup> GetEnumerator() {
            return _units.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return _units.Values.GetEnumerator();
        }

        /// <summary>
        /// State.Buildings is indexed by TileBuildingId and holds a count per type. Only U_0, G_3
        /// and U_1 with a positive count get a slot, and only those advance the slot index.
        /// </summary>
        void UpdateBuildings(BattleArmyState state) {
            _buildings.Clear();
            if (state == null || state.Buildings == null) {
                return;
            }
            var buildings = state.Buildings;
            var index = 0;
            for (var i = 0; i < buildings.Length; i++) {
                var type = (TileBuildingId) i;
                var count = buildings[i];
                if (count > 0) {
                    if (type == TileBuildingId.U_0 ||
                        type == TileBuildingId.G_3 ||
                        type == TileBuildingId.U_1
                    ) {
                        // Each slot is 2 cells wide. It sits 4 cells above the grid bottom and is
                        // 4 cells tall for U_0, 2 for the others.
                        var height = type == TileBuildingId.U_0 ? 4f : 2f;
                        var gridMapRect = _unitAutoBattle.Battlefield.GridRect;
                        var rect = new GridRect(gridMapRect.xMin + 2f * index, gridMapRect.height - 4f, 2f, height);
                        // Mirrors across the grid width: on a 20-wide grid, slot 1 at x = 2
                        // becomes 20 - 2 - 2 = 16.
                        if (!_isLeftSideArmy) {
                            rect.x = gridMapRect.width - rect.x - rect.width;
                        }
                        var building = new UnitBattleBuilding(type, count, rect);
                        _buildings.Add(building);
                        index++;
                    }
                }
            }
        }

        /// <summary>
        /// The group list comes entirely from the layout; the state argument is not read here.
        /// Dictionary.Add throws if the layout returns two groups with the same id.
        /// </summary>
        void UpdateGroups(BattleArmyState state) {
            var gridUnitGroups = _groupsLayout.GetGroupsPlacedOnGrid();
            _units.Clear();
            for (var i = 0; i < gridUnitGroups.Length; i++) {
                var group = gridUnitGroups[i];
                _units.Add(group.Id, group);
            }
        }

        /// <summary>
        /// A null state yields id 0 and health 0, which makes the tile building not alive.
        /// </summary>
        void UpdateTileBuilding(BattleArmyState state) {
            var id = state?.TileBuildingId ?? 0;
            var health = state?.TileBuildingHealth ?? 0;
            var gridMapRect = _unitAutoBattle.Battlefield.GridRect;
            var width = 3f;
            var height = 4f;
            // A 3 by 4 rectangle, centred vertically (y = 8 on a 20-tall grid) and starting at x =
            // -2, so it extends past the left edge. Mirrored, it spans 19 to 22 on the right.
            var rect = new GridRect(-2f, gridMapRect.height * 0.5f - height * 0.5f, width, height);
            if (!_isLeftSideArmy) {
                rect.x = gridMapRect.width - rect.x - rect.width;
            }
            _tileBuilding = new UnitBattleTileBuilding(id, rect, health);
        }

        const float _buildingHeight = 4f;
        const float _buildingWidth = 2f;
        /// <summary>
        /// Keyed with the id type's own comparer and rebuilt on each sync, so it holds the groups
        /// of the latest sync only.
        /// </summary>
        Dictionary<UnitBattleGroupId, UnitBattleGroup> _units = new Dictionary<UnitBattleGroupId, UnitBattleGroup>(16, UnitBattleGroupId.EqualityComparer);
        List<UnitBattleBuilding> _buildings = new List<UnitBattleBuilding>(4);
        int _userId;
        int _level;
        UnitBattleTileBuilding _tileBuilding;
        UnitAutoBattle _unitAutoBattle;
        UnitBattle _unitBattle;
        UnitBattleGroupsLayout _groupsLayout;
        bool _isLeftSideArmy;
        bool _isAttacker;
    }
}
