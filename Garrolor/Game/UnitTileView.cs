/*
 * Keeps the 3D unit models on one map tile in step with the unit groups the unit manager reports
 * for that tile. Initialize must run first, and ResetPivot must supply a basement before any
 * model, tent or fog can be built. Each refresh through UpdateView has NeedUpdate compare the
 * visible units with the shown and reserved sets, and UpdateModels then removes stale entries
 * before creating models, tents or reserve entries. While a battle touching the tile is past
 * preparation, the attacker's tile holds a fog object, and the per-frame Update sends models to
 * battle slots and back to ordinary spots when the fog goes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using Garrolor.Game;
using Garrolor.Game.Resources;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Garrolor.Game
{
    /// <summary>
    /// Handle tile unit info and tile
    /// </summary>
    class UnitTileView : UnityGameViewBehaviour, IUnitTileView, ITileNotificationTarget
    {
        /// <summary>
        /// Every UnitTypeId value, read by InitializeUnitDictionary so each tile view can pre-fill
        /// its counters without calling Enum.GetValues again.
        /// </summary>
        private static readonly UnitTypeId[] _unitTypeIds;
        /// <summary>
        /// Runs once per type, so the copied array is shared by all instances.
        /// </summary>
        static UnitTileView()
        {
            Array values = Enum.GetValues(typeof(UnitTypeId));
            int count = values.Length;
            _unitTypeIds = new UnitTypeId[count];
            for (int i = 0; i < count; ++i)
                _unitTypeIds[i] = (UnitTypeId)values.GetValue(i);
        }

        #region Static methods for convert type to unique id
        /// <summary>
        /// Puts units and heroes into one int key space for _viewedUnitsCount and
        /// UnitModelController.UnitUniqueTypeId: unit types keep their enum value and hero types
        /// are mapped below zero.
        /// </summary>
        internal static int GetUnitUniqueTypeId(UnitRemoteId unitType)
        {
            return unitType.IsUnit
                        ? GetUnitUniqueTypeId(unitType.UnitType)
                        : GetUnitUniqueTypeId(unitType.HeroType);
        }

        internal static int GetUnitUniqueTypeId(UnitTypeId unitType)
        {
            return (int) unitType;
        }

        internal static int GetUnitUniqueTypeId(HeroTypeId heroType)
        {
            // Hero 0 gives -1 and hero 2 gives -3, so hero keys do not collide with unit keys as
            // long as unit enum values are not negative.
            return -1 - (int)heroType;
        }
        #endregion

        /// <summary>
        /// Sentinel target meaning "no battle"; HasWar callers compare against it to choose between
        /// battle and peaceful placement.
        /// </summary>
        private readonly TileId _defaultTileId = new TileId(int.MaxValue, int.MaxValue);
        /// <summary>
        /// Units that belong on the tile but got no model because their type had reached its cap;
        /// each one's stored position is pinned to the tile offset.
        /// </summary>
        private readonly HashSet<UnitRemoteId> _reservedUnitsIds = new HashSet<UnitRemoteId>(UnitRemoteId.EqualityComparer);
        /// <summary>
        /// Filled by NeedUpdate with every shown and reserved id; ids still present on the tile are
        /// taken back out, so what is left is gone.
        /// </summary>
        private readonly HashSet<UnitRemoteId> _unitsToRemove = new HashSet<UnitRemoteId>(UnitRemoteId.EqualityComparer);
        /// <summary>
        /// Ids present on the tile that are neither shown nor reserved, rebuilt on each NeedUpdate.
        /// </summary>
        private readonly List<UnitRemoteId> _unitsToAdd = new List<UnitRemoteId>(30);
        private readonly Dictionary<UnitRemoteId, UnitModelController> _viewedUnits =
            new Dictionary<UnitRemoteId, UnitModelController>(UnitRemoteId.EqualityComparer);
        private GameViewModeId _viewMode = GameViewModeId.Realm;

        /// <summary>
        /// Number of shown models per unique type id; InitializeUnitDictionary adds a zero entry
        /// for every unit and hero type, so UpdateModels can index it without a missing key.
        /// </summary>
        private readonly Dictionary<int, int> _viewedUnitsCount = new Dictionary<int, int>();
        /// <summary>
        /// Tents for one unit type: CreateTent adds one with the first model of that type, and
        /// RemoveFormView disposes them when the last model of the type is removed.
        /// </summary>
        private readonly List<ISubtileBuildingResource> _warriorTents = new List<ISubtileBuildingResource>();
        private readonly List<ISubtileBuildingResource> _archerTents = new List<ISubtileBuildingResource>();
        private readonly List<ISubtileBuildingResource> _wizardTents = new List<ISubtileBuildingResource>();
        /// <summary>
        /// Scratch list reused by GetNewPositionForUnit and GetNewRespawnPosition; each clears it
        /// before filling, so neither may rely on the other's contents.
        /// </summary>
        private List<Vector3> _availablePositionsForUnit = new List<Vector3>(7);

        //information
        private UnitManager _unitManager;
        private IGameResources _gameResources;
        private IGarrolorMapView _mapView;
        private IGameUi _gameUi;
        private GameInfo _gameInfo;

        private TileId _tileId;
        private bool _active;

        /// <summary>
        /// Tile position added to basement-local points to get the tile-space positions kept by the
        /// unit view manager.
        /// </summary>
        private Vector3 _offsetOfTile;

        /// <summary>
        /// Upper bound of models per unit type per group, and also the modulus that turns a unit id
        /// hash into a formation slot 0..14.
        /// </summary>
        private const int _viewedUnitCount = 15;

        private ITileBasementResource _basement;
        private UnitTileViewManager _unitViewManager;
        private IUnityResource _battleFog;

        internal void Initialize(UnitManager unitManager, GameInfo gameInfo, IGameResources gameResources, 
                                 IGarrolorMapView mapView, IGameUi gameUi, TileInfo tileInfo, UnitTileViewManager unitViewManager)
        {
            _unitManager = unitManager;
            _gameInfo = gameInfo;
            _gameResources = gameResources;
            _mapView = mapView;
            _gameUi = gameUi;
            _tileId = tileInfo.Position;
            _unitViewManager = unitViewManager;

            // Computed once here; SaveUnitPosition, GetInitPosition and the reserve helpers all
            // rely on it.
            _offsetOfTile = UnityTileHelpers.CalcTileBasementPosition3d(tileInfo);

            // Must run before the first UpdateModels, which reads _viewedUnitsCount[key] directly.
            InitializeUnitDictionary();
        }

        #region IUnitTileView
        public void SaveUnitPosition(UnitRemoteId unitId, Vector3 localPosition)
        {
            // Rotates the basement-local point by the basement parent's rotation and adds the tile
            // offset; GetInitPosition applies the inverse, so a point saved here is read back
            // unchanged while that rotation stays the same.
            _unitViewManager.SetUnitPosition(unitId, _basement.ParentTransform.rotation * localPosition + _offsetOfTile);
        }

        public Vector3 GetNewPositionForUnit(UnitRemoteId unitId)
        {
            UnitModelController controller;
            // Only shown models other than catapults get a fixed slot; everything else falls
            // through to a random graph point.
            if (_viewedUnits.TryGetValue(unitId, out controller) &&
                controller.UnitUniqueTypeId != GetUnitUniqueTypeId(UnitTypeId.Catapult))
            {
                // A stable slot from the id: a hash of 37 gives 37 % 15 = 7, so the same unit
                // keeps asking for the eighth collected point.
                int index = Mathf.Abs(unitId.GetHashCode()) % _viewedUnitCount;
                _availablePositionsForUnit.Clear();
                // Only components on the basement root object are searched, and only those
                // implementing ISubtileBuildingResource supply points.
                MonoBehaviour[] behaviours = _basement.RootTransform.GetComponents<MonoBehaviour>();
                foreach (MonoBehaviour behaviour in behaviours)
                {
                    ISubtileBuildingResource res = behaviour as ISubtileBuildingResource;
                    if (res != null)
                    {
                        foreach (Transform pos in res.UnitPosition)
                        {
                            // The world position of each marker is turned into basement-local
                            // space, the space IsAllowedUnitRespawnPosition and the models use.
                            Vector3 pos3 = _basement.RootTransform.InverseTransformPoint(pos.position);
                            if (IsAllowedUnitRespawnPosition(pos3))
                            {
                                _availablePositionsForUnit.Add(pos3);
                            }
                        }
                    }
                }

                // When fewer allowed points were found than the slot number, the slot is dropped
                // and a random point is used instead.
                if (index < _availablePositionsForUnit.Count)
                {
                    return _availablePositionsForUnit[index];
                }

            }
            // Picks a random point of the battle graph, filtered by the same allowance test used
            // for the marker points.
            return _unitViewManager.UnitTileBattleUtil.GetRandomGraphPoint(IsAllowedUnitRespawnPosition);
        }

        public Vector3 GetNewRespawnPosition(UnitRemoteId unitId)
        {
            return GetNewRespawnPosition(unitId, true);
        }

        public Vector3 GetNewAttackPosition(UnitRemoteId unitId)
        {
            TileId target = _defaultTileId;
            UnitBattle battle = null;
            bool isAttacker = false;
            // Target is the other side of the battle: the defender's tile when this tile attacks,
            // the attacker's tile otherwise.
            if (HasWar(out battle, out isAttacker))
            {
                target = isAttacker ? battle.TargetPosition : battle.AttackerPosition;
            }
            UnitModelController unitModelController;
            // Without a battle, or for a unit with no model here, the code falls through to a
            // respawn position drawn from buildings.
            if (target != _defaultTileId && _viewedUnits.TryGetValue(unitId, out unitModelController))
            {
                if (unitModelController.IsMelee)
                {
                    Quaternion rotation = _unitViewManager.NewUnitRotation(_tileId, target);
                    // Melee units line up 0.75 out along the target direction turned by -30
                    // degrees, with a random sideways spread of plus or minus 0.2.
                    return rotation * Quaternion.Euler(0, -30, 0) * new Vector3(UnityEngine.Random.Range(-0.2f, 0.2f), 0, 0.75f);
                }
                else if (unitModelController.UnitUniqueTypeId == GetUnitUniqueTypeId(UnitTypeId.Archer))
                {
                    Quaternion rotation = _unitViewManager.NewUnitRotation(_tileId, target);
                    // Archers use a four-row formation of 2, 4, 6 and 3 slots chosen from the id
                    // hash; posXOnDirection is the column relative to the row centre.
                    int index = Mathf.Abs(unitId.GetHashCode()) % _viewedUnitCount;
                    int zIndex;
                    float posXOnDirection;
                    // Row 0, slots 0 and 1: when an archer tent exists they stand at its first
                    // unit marker, shifted sideways by 0.025 and -0.025.
                    if (index < 2)
                    {
                        zIndex = 0;
                        posXOnDirection = index - 1.5f;
                        if (_archerTents.Count > 0)
                        {
                            return ((_basement.RootTransform.InverseTransformPoint(_archerTents[0].UnitPosition[0].position))
                                   + new Vector3(0.025f - index * 0.05f, 0f));
                        }
                    }
                    else if (index < 6) //2 + 4
                    {
                        // Row 1, slots 2..5: columns -2.5, -1.5, -0.5 and 0.5 before the spread
                        // below.
                        zIndex = 1;
                        posXOnDirection = index - 2.5f - 2;
                    }
                    else if (index < 12) //2 + 4 + 6
                    {
                        // Row 2, slots 6..11: columns -3.5 through 1.5.
                        zIndex = 2;
                        posXOnDirection = index - 3.5f - 6;
                    }
                    else //2 + 4 + 6 + 3(not visible all)
                    {
                        // Row 3, slots 12..14: columns 1.5, 2.5 and 3.5; with an archer tent,
                        // slots 13 and 14 go to its second marker instead.
                        zIndex = 3;
                        posXOnDirection = index - 4.5f - 6;
                        if (_archerTents.Count > 0)
                        {
                            if (index == 13 || index == 14)
                            {
                                return ((_basement.RootTransform.InverseTransformPoint(_archerTents[0].UnitPosition[1].position))
                                   + new Vector3(0.025f - (index - 13) * 0.05f, 0f));
                            }
                        }
                    }
                    // Pushes columns 1.5 away from the centre to leave a gap in the middle: slot 4
                    // goes from -0.5 to -2.0 and slot 5 from 0.5 to 2.0.
                    posXOnDirection = posXOnDirection < 0 ? posXOnDirection - 1.5f : posXOnDirection + 1.5f;
                    // Slot 5 ends at x 0.04 * 2.0 = 0.08 and z 0.45 - 0.03 = 0.42, then is turned
                    // toward the target like the melee line.
                    return rotation * Quaternion.Euler(0, -30, 0) * new Vector3(0.04f * posXOnDirection, 0, 0.45f - (zIndex * 0.03f));

                }
                else if (unitModelController.UnitUniqueTypeId == GetUnitUniqueTypeId(UnitTypeId.Swordsman))
                {
                    // Swordsmen skip buildings and get a random allowed graph point.
                    return GetNewRespawnPosition(unitId, false);
                }
            }

            // Other types, or no battle, get a respawn marker from buildings or tents when one
            // exists.
            return GetNewRespawnPosition(unitId);
        }

        public Quaternion? GetAttackRotation(UnitRemoteId unitId)
        {
            TileId target = _defaultTileId;
            UnitBattle battle = null;
            bool isAttacker = false;
            if (HasWar(out battle, out isAttacker))
            {
                target = isAttacker ? battle.TargetPosition : battle.AttackerPosition;
            }
            if (target != _defaultTileId)
            {
                // Rotation facing from this tile to the battle counterpart; null tells the caller
                // there is no battle to face.
                return _unitViewManager.NewUnitRotation(_tileId, target);
            }
            return null;
        }

        public Vector3[] CreatePath(Vector3 @from, Vector3 to)
        {
            // Delegates to the tile battle utility, which builds the randomised path between the
            // two points.
            return _unitViewManager.UnitTileBattleUtil.CalcFuzzyRandomPath(from, to);
        }

        public IEnumerator GetEnumerator()
        {
            // Enumerates the UnitModelController values of shown units, not their ids.
            return _viewedUnits.Values.GetEnumerator();
        }

        public TileId Tile { get { return _tileId; } }

        #endregion

        #region IUnitTileView implementation

        #region IView
        public void UpdateView()
        {
            // Models exist only in Map mode; any other mode drops every model, tent and the fog.
            if (_viewMode == GameViewModeId.Map)
            {
                UpdateTileView();
            }
            else
            {
                ReleaseBattleFog();
                ReleaseModels();
            }
        }
        #endregion

        #region IUnitTileView
        public void ResetPivot(Transform pivot)
        {
            if (pivot == null)
            {
                // A null pivot means the tile lost its basement, so all models attached to it are
                // released.
                ReleaseModels();
                return;
            }

            // A pivot without a basement component is ignored and the previous basement stays in
            // use.
            ITileBasementResource basement = pivot.GetComponent<ITileBasementResource>();
            if (basement != null)
            {
                _basement = basement;

                UpdateView();
            }
        }

        public void ResetDisplayMode(GameViewModeId displayMode)
        {
            // Refreshes only on a real change, so repeating the same mode does no work.
            if (_viewMode != displayMode)
            {
                _viewMode = displayMode;

                UpdateView();
            }
        }

        public void ResetActive(bool active)
        {
            // Same change-only refresh as the display mode.
            if (_active != active)
            {
                _active = active;

                UpdateView();
            }
        }

        #endregion

        #endregion

        #region UnityGameViewBehaviour private implementation
        protected override void Dispose(bool disposing)
        {
            // Releases models and tents before destroying the game object that owns this view.
            if (gameObject != null)
            {
                ReleaseModels();
                Object.Destroy(gameObject);
            }
        }
        #endregion

        #region UnityGameViewBehaviour Mono callback
        void Update()
        {
            // The fog is brought up to date first so the loop below reacts to a battle that
            // started or ended this frame.
            UpdateBattleFog();
            foreach (var viewedUnitsValue in _viewedUnits.Values)
            {
                viewedUnitsValue.UpdateModel();

                ActionForUnit action = viewedUnitsValue.CurrentAction;


                // With the fog present, any unit not already running or fighting is sent running
                // to its battle slot.
                if (_battleFog != null && action != ActionForUnit.RunTo && action != ActionForUnit.FightTo)
                {
                    viewedUnitsValue.SetAction(ActionForUnit.RunTo, GetNewAttackPosition(viewedUnitsValue.Id));
                }
                else if (_battleFog == null && (action == ActionForUnit.RunTo || action == ActionForUnit.FightTo))
                {
                    // Once the fog is gone, units still running or fighting walk back to an
                    // ordinary position.
                    viewedUnitsValue.SetAction(ActionForUnit.GoTo, GetNewPositionForUnit(viewedUnitsValue.Id));
                }
            }
        }

        void OnDestroy()
        {
            // Releases everything through Dispose before the manager references are cleared.
            Dispose();

            _unitViewManager = null;
            _mapView = null;
        }
        #endregion

        #region HandleUnits
        private void ReleaseModels()
        {
            foreach (var viewedUnit in _viewedUnits.Values)
                viewedUnit.Release();

            _viewedUnits.Clear();
            // Keys are copied out first so the dictionary is not written while its keys are being
            // enumerated; entries are zeroed, not removed, keeping every type key present.
            var keys = new int[_viewedUnitsCount.Keys.Count];
            int i = 0;
            foreach (var key in _viewedUnitsCount.Keys)
            {
                keys[i] = key;
                ++i;
            }
            foreach (int key in keys)
                _viewedUnitsCount[key] = 0;

            // Tents are disposed along with the models, since they exist only for shown unit
            // types.
            foreach (var tent in _warriorTents)
                tent.Dispose();
            _warriorTents.Clear();

            foreach (var tent in _archerTents)
                tent.Dispose();
            _archerTents.Clear();

            foreach (var tent in _wizardTents)
                tent.Dispose();
            _wizardTents.Clear();

            ReleaseBattleFog();
        }

        private void UpdateModels()
        {
            // Removals come first so that freed counts let units in the add pass take their slots.
            foreach (var removeUnitId in _unitsToRemove)
            {
                if (_reservedUnitsIds.Contains(removeUnitId))
                {
                    RemoveFromReserve(removeUnitId);
                }
                else if (_viewedUnits.ContainsKey(removeUnitId))
                {
                    RemoveFormView(removeUnitId);
                }
            }

            foreach (var addUniqueUnitId in _unitsToAdd)
            {
                int uniqueTypeKey = GetUnitUniqueTypeId(addUniqueUnitId);
                // Cap per unique type: 1 when CanAttack is true for the group's user, otherwise
                // 15; at the cap the unit is reserved and gets no model.
                if (_viewedUnitsCount[uniqueTypeKey] >= (_gameInfo.Users.CanAttack(addUniqueUnitId.Group.UserId) ? 1 : _viewedUnitCount))
                {
                    AddToReserve(addUniqueUnitId);
                }
                else if (_basement != null)
                {
                    // With no basement a unit is neither reserved nor shown, so the next
                    // NeedUpdate lists it for adding again.
                    if (addUniqueUnitId.IsUnit)
                    {
                        // The first shown model of a unit type brings its tent; heroes never get a
                        // tent.
                        if (_viewedUnitsCount[uniqueTypeKey] == 0)
                        {
                            CreateTent(addUniqueUnitId.UnitType);
                        }
                    }
                    CreateUnitModel(addUniqueUnitId);
                }

            }
        }

        private void RemoveFromReserve(UnitRemoteId removeUnitId)
        {
            // A unit leaving the reserve has its stored position reset to the tile offset.
            _unitViewManager.SetUnitPosition(removeUnitId, _offsetOfTile);
            _reservedUnitsIds.Remove(removeUnitId);
        }

        private void RemoveFormView(UnitRemoteId removeUnitId)
        {
            UnitModelController unitModelController = _viewedUnits[removeUnitId];
            int uniqueType = unitModelController.UnitUniqueTypeId;
            unitModelController.Release();
            _viewedUnits.Remove(removeUnitId);
            // Count goes down before the zero check below, so tents go only with the last model of
            // their type.
            _viewedUnitsCount[uniqueType]--;

            if (_viewedUnitsCount[uniqueType] == 0)
            {
                List<ISubtileBuildingResource> tentForRemove = null;
                if (uniqueType == GetUnitUniqueTypeId(UnitTypeId.Archer)) tentForRemove = _archerTents;
                else if (uniqueType == GetUnitUniqueTypeId(UnitTypeId.Militiaman)) tentForRemove = _warriorTents;
                else if (uniqueType == GetUnitUniqueTypeId(UnitTypeId.Swordsman)) tentForRemove = _wizardTents;
                if (tentForRemove != null)
                {
                    foreach (var tentController in tentForRemove)
                        tentController.Dispose();
                    tentForRemove.Clear();
                }
            }
        }

        private void SwitchUnitsFormReserve(UnitRemoteId uniqueUnitId, UnitRemoteId removeUnitId)
        {
            UnitModelController unitController = _viewedUnits[removeUnitId];
            unitController.Id = uniqueUnitId;
            _viewedUnits.Remove(removeUnitId);
            _viewedUnits.Add(uniqueUnitId, unitController);
            _unitsToAdd.Remove(uniqueUnitId);
        }

        private void AddToReserve(UnitRemoteId uniqueUnitId)
        {
            // Reserved units have no model, so their stored position is pinned to the tile offset.
            _unitViewManager.SetUnitPosition(uniqueUnitId, _offsetOfTile);
            _reservedUnitsIds.Add(uniqueUnitId);
        }
        #endregion

        #region Update viewed units and tile informaion
        private void UpdateTileView()
        {
            // Models are touched only when something was added or removed; the fog is refreshed
            // either way.
            if (NeedUpdate())
            {
                UpdateModels();
            }
            UpdateBattleFog();
        }

        private void UpdateBattleFog()
        {
            bool inBattle = _battleFog != null;
            UnitBattle battle = null;
            bool isAttacker = false;
            // A battle is needed only in Map mode with a battle on the tile past preparation.
            bool needBattle = _viewMode == GameViewModeId.Map && HasWar(out battle, out isAttacker);
            if (needBattle != inBattle)
            {
                if (!needBattle)
                {
                    ReleaseBattleFog();
                }
                else
                {
                    // Only the attacker's tile builds a fog; on the defender's tile needBattle
                    // stays true with no fog, and this runs again each time without effect.
                    if (isAttacker)
                    {
                        InitBattleFog(battle);
                    }
                }
            }
        }

        private void InitBattleFog(UnitBattle battle)
        {
            // The fog resource is parented to the basement root and turned to face from the
            // attacker's tile toward the target.
            _battleFog = _gameResources.GetResource(_gameResources.GetObjectTypeId(ObjectTypeId.BattleFog));
            _battleFog.RootTransform.parent = _basement.RootTransform;
            _battleFog.RootTransform.localRotation = _unitViewManager.NewUnitRotation(battle.AttackerPosition, battle.TargetPosition);
            _battleFog.RootTransform.localPosition = Vector3.zero;
        }

        private void ReleaseBattleFog()
        {
            if (_battleFog != null)
            {
                // Clears the reference so Update and UpdateBattleFog see that no fog exists.
                _battleFog.Dispose();
                _battleFog = null;
            }
        }

        private bool NeedUpdate()
        {
            // Groups standing on this tile, read from the unit manager given to Initialize.
            ReadOnlyList<UnitGroup> groups = _unitManager.Groups.Select(_tileId);
            _unitsToAdd.Clear();
            _unitsToRemove.Clear();

            // Every shown or reserved id starts marked for removal; CheckChanged unmarks those
            // still present.
            foreach (UnitRemoteId viewedUnitId in _viewedUnits.Keys)
            {
                _unitsToRemove.Add(viewedUnitId);
            }
            foreach (var reservedUnitsId in _reservedUnitsIds)
            {
                _unitsToRemove.Add(reservedUnitsId);
            }

            foreach (UnitGroup group in groups)
            {
                // Groups the rules hide on this tile do not count, so their shown units are
                // removed.
                if (_gameInfo.Rules.IsGroupVisibleOnTile(_gameInfo, group))
                {
                    if (group.Hero != null)
                    {
                        CheckChanged(new UnitRemoteId(group, group.Hero.Type));
                    }
                    foreach (UnitTypeId unitType in group.UnitTypes)
                    {
                        // At most 15 ids per unit type per group, indexed 0..count-1: a group of
                        // 40 archers yields ids 0..14.
                        int count = Mathf.Min(group.GetUnitCount(unitType), _viewedUnitCount);
                        for (int index = 0; index < count; ++index)
                        {
                            CheckChanged(new UnitRemoteId(group, unitType, index));
                        }
                    }
                }
            }
            // True when any unit appeared or disappeared since the last pass.
            return _unitsToAdd.Count > 0 || _unitsToRemove.Count > 0;
        }

        // When we check unit is changed - we shold move it from remove list
        private void CheckChanged(UnitRemoteId unitId)
        {
            bool isInView = _viewedUnits.ContainsKey(unitId);
            bool isInReserve = _reservedUnitsIds.Contains(unitId);
            // An unknown id is queued for adding; a known one, shown or reserved, is kept and
            // leaves the removal set.
            if (isInView == false && isInReserve == false)
            {
                _unitsToAdd.Add(unitId);
            }
            else
            {
                _unitsToRemove.Remove(unitId);
            }
        }

        private void CreateUnitModel(UnitRemoteId unitInfo)
        {
            int resourceId = 0;
            HeroTypeId heroType = default(HeroTypeId);
            UnitTypeId unitType = default(UnitTypeId);

            if (unitInfo.IsUnit)
            {
                unitType = unitInfo.UnitType;

                IUserInfo user;
                if (unitInfo.Group.UserId == _gameInfo.Player.Id)
                {
                    user = _gameInfo.Player;
                }
                else
                {
                    _gameInfo.Users.TryGetValue(unitInfo.Group.UserId, out user);
                }
                // Model level comes from the owner's realm; when the owner is not found level 1 is
                // used.
                int level = (user != null) ? user.Realm.GetUnitTypeLevel(unitType) : 1;
                resourceId = _gameResources.GetUnitTypeId(unitType, level, false);
            }
            else
            {
                heroType = unitInfo.HeroType;
                resourceId = _gameResources.GetUnitTypeId(heroType, false);
            }
            var unit = _gameResources.GetResource(resourceId);
            unit.ParentTransform = _basement.RootTransform;
            unit.Position = Vector3.zero;
            unit.Rotation = Quaternion.identity;
            // Tints the model by the relation between the local player and the unit's owner.
            SetupMapViewUnitColor(unit, unitInfo.Group.UserId, heroType, unitType);

            UnitModelController unitModelController = new UnitModelController(unitInfo, unit, _basement.RootTransform, this, unitInfo);
            _viewedUnits.Add(unitInfo, unitModelController);
            // Count goes up after registration so UpdateModels sees the new total for the next
            // unit of the same type.
            _viewedUnitsCount[GetUnitUniqueTypeId(unitInfo)]++;


            var task = unitInfo.Group.Task;
            // A unit created while its group's battle is in progress past preparation starts at
            // its battle slot, idle there and then running.
            if (task != null && task.Type == UnitTaskTypeId.Battle &&
                ((UnitBattle)task).PreparationEnded && task.Status == TaskStatusId.InProgress)
            {
                var position = GetNewAttackPosition(unitInfo);
                unitModelController.SetAction(ActionForUnit.Idle, position);
                unitModelController.SetAction(ActionForUnit.RunTo, position);
            }
            else
            {

                Vector3 newPosition;
                // Random allowed graph point, computed up front for both branches below.
                Vector3 newRespPosition = GetNewRespawnPosition(unitInfo, false);
                // A position stored earlier for this unit is restored; if it is no longer allowed,
                // the unit walks from there to the fallback point.
                if (GetInitPosition(unitInfo, out newPosition))
                {
                    unitModelController.SetAction(ActionForUnit.Idle, newPosition);
                    if (!IsAllowedUnitRespawnPosition(newPosition))
                    {
                        unitModelController.SetAction(ActionForUnit.GoTo, newRespPosition);
                    }
                }
                else
                {
                    unitModelController.SetAction(ActionForUnit.Idle, newRespPosition);
                }
            }
        }

        private void CreateTent(UnitTypeId unitType)
        {
            // Stronghold tiles never get tents.
            if (!_gameInfo.Map[_tileId].IsStronghold)
            {
                if ((unitType == UnitTypeId.Militiaman ||
                    unitType == UnitTypeId.Archer ||
                    unitType == UnitTypeId.Swordsman) &&
                    _basement != null)
                {
                    ISubtileBuildingResource tent = _gameResources.GetResource<ISubtileBuildingResource>(_gameResources.GetUnitTentTypeId(unitType));
                    tent.RootTransform.SetParent(_basement.RootTransform);
                    // Each tent gets a random yaw, while its position depends only on the unit
                    // type.
                    tent.RootTransform.rotation = Quaternion.Euler(0, UnityEngine.Random.Range(0f, 359.99f), 0);

                    if (unitType == UnitTypeId.Militiaman)
                    { 
                        // Tents sit 0.3 from the basement centre, one per type on separate sides:
                        // militiamen at (0, 0, -0.3), archers at (-0.3, 0, 0) and swordsmen at (0,
                        // 0, 0.3).
                        tent.RootTransform.localPosition = Quaternion.Euler(0, 90, 0) * new Vector3(0.3f, 0f, 0f);
                        _warriorTents.Add(tent);
                    }
                    else if (unitType == UnitTypeId.Archer)
                    {
                        tent.RootTransform.localPosition = Quaternion.Euler(0, 180, 0) * new Vector3(0.3f, 0f, 0f);
                        _archerTents.Add(tent);
                    }
                    else if (unitType == UnitTypeId.Swordsman)
                    {
                        tent.RootTransform.localPosition = Quaternion.Euler(0, 270, 0) * new Vector3(0.3f, 0f, 0f);
                        _wizardTents.Add(tent);
                    }
                    else
                        tent.RootTransform.localPosition = Quaternion.Euler(0, 0, 0) * new Vector3(0.3f, 0f, 0f);
                }
            }
        }

        private void InitializeUnitDictionary()
        {
            // Zero entries for every unit type and every hero type; existing keys are reset rather
            // than added twice, so a repeated call is harmless.
            foreach (UnitTypeId unitType in _unitTypeIds)
            {
                int uniqueTypeId = GetUnitUniqueTypeId(unitType);
                if (_viewedUnitsCount.ContainsKey(uniqueTypeId))
                {
                    _viewedUnitsCount[uniqueTypeId] = 0;
                }
                else
                {
                    _viewedUnitsCount.Add(uniqueTypeId, 0);
                }
            }

            foreach (HeroTypeId heroType in Enum.GetValues(typeof(HeroTypeId)))
            {
                int uniqueTypeId = GetUnitUniqueTypeId(heroType);
                if (_viewedUnitsCount.ContainsKey(uniqueTypeId))
                {
                    _viewedUnitsCount[uniqueTypeId] = 0;
                }
                else
                {
                    _viewedUnitsCount.Add(uniqueTypeId, 0);
                }
            }
        }
        #endregion

        #region Respowned/ strike position

        /// <summary>
        /// Ограничиваем экран боя, 3-я зона куда можно атаковать или 2-я из куда можно атаковать
        /// ибо на плитку не принадлежующую юниту лезть (спавниться или ходить) в принципе нельзя
        /// юниты будут убегать от предназначеной для них точки
        /// </summary>
        /// <param name="point">Проверяемая точка 3D Вектор в localspace</param>
        private bool IsAllowedUnitRespawnPosition(Vector3 point)
        {
            // Points farther than 0.866 from the basement origin are always rejected.
            if (point.magnitude > 0.866f)
            {
                return false; // локальное вычисление: миномально позволительная сторона: должна быть вне шестиугольника
            }
            TileId target = _defaultTileId;
            UnitBattle battle = null;
            bool isAttacker = false;
            if (HasWar(out battle, out isAttacker))
            {
                target = isAttacker ? battle.TargetPosition : battle.AttackerPosition;
            }

            // Without a battle any point within that radius is allowed.
            if (target == _defaultTileId) return true; // Если нет войны то не важно в каком секторе юниты появляются
            // Reference point 10.37 out along the target direction turned by -30 degrees, the same
            // turn used by the battle formations.
            Vector3 wPos = _unitViewManager.NewUnitRotation(_tileId, target) *
                            Quaternion.Euler(0, -30, 0) * new Vector3(0, 0, 10.37f); // позиция от куда руководство боем (высота ромба)
            // Rejects points within 10 of that reference: the origin is 10.37 away and allowed,
            // but a point 0.5 toward the target is only 9.87 away and rejected.
            return (point - wPos).magnitude > 10f;  // 10 - радиус наибольшей сферы в шестиугольнике
        }

        /// <summary>
        /// Возвращает позицию юнита на плитке 
        /// </summary>
        private bool GetInitPosition(UnitRemoteId unitId, out Vector3 result)
        {
            // Undoes SaveUnitPosition: removes the tile offset, then turns back by the basement
            // parent's rotation.
            if (_unitViewManager.TryGetTileUnitPosition(unitId, out result))
            {
                result = Quaternion.Inverse(_basement.ParentTransform.rotation) * (result - _offsetOfTile);
                return true;
            }
            return false;
        }

        private Vector3 GetNewRespawnPosition(UnitRemoteId unitId, bool fromBuilding = true)
        {
            if (fromBuilding)
            {
                // Collects respawn markers from every building component on the basement root,
                // then from the tents of the unit's own type.
                _availablePositionsForUnit.Clear();
                ISubtileBuildingResource[] buildings = _basement.RootTransform.GetComponents<ISubtileBuildingResource>();
                foreach (ISubtileBuildingResource subtileBuildingResource in buildings)
                {
                    foreach (Transform unitPos in subtileBuildingResource.UnitRespawn)
                    {
                        _availablePositionsForUnit.Add(_basement.RootTransform.InverseTransformPoint(unitPos.position));
                    }
                }

                UnitModelController unitModelController;
                if (_viewedUnits.TryGetValue(unitId, out unitModelController))
                {
                    List<ISubtileBuildingResource> tentForRemove = null;
                    int hashcode = unitModelController.UnitUniqueTypeId;
                    if (hashcode == GetUnitUniqueTypeId(UnitTypeId.Militiaman)) tentForRemove = _warriorTents;
                    else if (hashcode == GetUnitUniqueTypeId(UnitTypeId.Archer)) tentForRemove = _archerTents;
                    else if (hashcode == GetUnitUniqueTypeId(UnitTypeId.Swordsman)) tentForRemove = _wizardTents;

                    if (tentForRemove != null)
                    {
                        foreach (var tentController in tentForRemove)
                        {
                            foreach (Transform respTransoform in tentController.UnitRespawn)
                            {
                                _availablePositionsForUnit.Add(_basement.RootTransform.InverseTransformPoint(respTransoform.position));
                            }
                        }
                    }
                }
            }

            // With fromBuilding false, or no markers found, a random allowed graph point is used;
            // markers are not checked against the allowance test.
            if (!fromBuilding || _availablePositionsForUnit.Count == 0)
            {
                return _unitViewManager.UnitTileBattleUtil.GetRandomGraphPoint(IsAllowedUnitRespawnPosition);

            }
            // Uniform random choice among the collected markers; Range with int bounds excludes
            // the upper one.
            return _availablePositionsForUnit[UnityEngine.Random.Range(0, _availablePositionsForUnit.Count)];
        }
        #endregion

        #region Extra UnitCommon methods
        private void SetupMapViewUnitColor(IUnityResource unit, int userUnitId,
                                   HeroTypeId heroType, UnitTypeId unitType)
        {
            // Color depends only on the owner's relation to the player, not on the unit type.
            UserRelationTypeId userRelationTypeId = _gameInfo.Users.GetRelation(userUnitId);
            Color tileColor = _gameResources.GetUserColor(userRelationTypeId);
            UnitResourceHelper.UnitResourceColorization(unit, tileColor, heroType, unitType, false);
        }
        #endregion

        #region Extra tile ifnormation
        private bool HasWar(out UnitBattle battle, out bool isAttacker)
        {
            battle = null;
            isAttacker = false;
            // Uses the first group on the tile whose battle task has ended preparation; isAttacker
            // is true when this tile is the attacking one.
            foreach (UnitGroup group in _gameInfo.UnitManager.Groups.Select(_tileId))
            {
                if (group.Task != null && group.Task.Type == UnitTaskTypeId.Battle)
                {
                    battle = group.Task as UnitBattle;
                    // A battle still in preparation does not count, and the scan moves on to later
                    // groups.
                    if (battle.PreparationEnded)
                    {
                        isAttacker = _tileId == battle.AttackerPosition;
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion
    }
}
