/*
 * Runs the unit creation screen of a building. It lists each unit type the rules enable, shows the
 * build queue and its boost button, and keeps resource and unit limit readouts current. Initialize
 * must run first: it creates the elements, stores the realm stats copy and builds the resource
 * rows. Every frame, Update refreshes the HUD and then the queue, the boost panel and the resource
 * rows. The queue step stores the building's current unit task in _activeTask, and the boost panel
 * step reads it in the same frame. Clicks on units and on cancel buttons go on to CreateUnitState.
 */
using UnityEngine;
using System.Collections;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using System;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Garrolor.Game {
    public class CreateUnitBehaviour : GarrolorBehaviour<CreateUnitState>, IBoostButtonHolder, IResourcesHudContainer {
        
        [SerializeField, Header("Main Panel")] private Transform _unitsContentRoot;
        [SerializeField] private CreateUnitContentElementBehaviour _createUnitContentPrefab;
        [SerializeField] private BoostButtonHolderBehaviour _hudContainer;
        [SerializeField] private ResourceValueBehaviour _limitHud;
        [SerializeField] private FallDownDialogAnimation _appearAnimation;
        [SerializeField, Header("Build Queue")] private CreateUnitQueueHolder _queueHolder;
        [SerializeField, Header("Buttons")] private Button _boostButton;
        [SerializeField] private Text _boostPriceText;
        [SerializeField] private GraphicRaycaster _inputPanel;
        [SerializeField] private Text _backButtonText;
        [SerializeField, Header("Resource down panel")] private GameObject _resourceValueRoot;
        [SerializeField] private ResourceValueBehaviour _resourcePrefab;

        private CreateUnitState.RealmStatsCopy _playerStats;
        private UnitSpawn _activeTask;
        private ResourceValueBehaviour[] _resourceValueBehaviour;
        private CreateUnitContentElementBehaviour[] _createUnitElements;
        private ResourceArray _boostPrice;

        /// <summary>
        /// Handlers are attached straight to the HUD container's event, so this class only passes
        /// them through.
        /// </summary>
        public event EventHandler BuyHexaniteClicked {
            add { _hudContainer.BuyHexaniteClicked += value; }
            remove { _hudContainer.BuyHexaniteClicked -= value; }
        }

        /// <summary>
        /// Like BuyHexaniteClicked, subscribers are forwarded to the HUD container's boost event.
        /// </summary>
        public event EventHandler BoostClicked {
            add { _hudContainer.BoostClicked += value; }
            remove { _hudContainer.BoostClicked -= value; }
        }

        public bool AnimationDone {
            get {
                return _appearAnimation.IsDone;
            }
        }

        internal void Initialize(GameInfo gameInfo, CreateUnitState.RealmStatsCopy realmStatsCopy) {
            Array unitTypes = Enum.GetValues(typeof (UnitTypeId));
            GameRules rules = gameInfo.Rules;
            IUserRealmInfo userRealmInfo = gameInfo.Player.Realm;
            List<CreateUnitContentElementBehaviour> createUnitElements = new List<CreateUnitContentElementBehaviour>(unitTypes.Length);

            // Unit types the rules disable for the player get no element. Each element is named
            // after its unit type.
            foreach (UnitTypeId unitType in unitTypes) {
                if (!rules.IsUnitEnabledForPlayer(unitType)) {
                    continue;
                }

                CreateUnitContentElementBehaviour go = Instantiate(_createUnitContentPrefab);
                go.name = unitType.ToString();
                go.Initialize(unitType, gameInfo, userRealmInfo, realmStatsCopy, ParentState.Tile);
                go.transform.SetParent(_unitsContentRoot, false);
                go.gameObject.SetActive(true);
                createUnitElements.Add(go);
            }
            _createUnitElements = createUnitElements.ToArray();
            _playerStats = realmStatsCopy;

            _backButtonText.text = UnityExtensions.Localized("buttons.back").ToUpper();

            InitResources();
            _queueHolder.Initialize(ParentState.GameResources, gameInfo);
            _appearAnimation.Play();
        }

        /// <summary>
        /// Writes the raycaster flag only when it changes, so repeated calls with the same value do
        /// nothing.
        /// </summary>
        internal void EnableInput(bool isEnabled) {
            bool isInputPanelEnabled = _inputPanel.enabled;
            if (isInputPanelEnabled != isEnabled) {
                _inputPanel.enabled = isEnabled;
            }
        }

        public void OnCreateUnitButtonClicked(UnitTypeId unitType) {
            ParentState.CreateUnit(unitType);
        }

        public void OnCancelTaskButtonClicked(UnitSpawn unitSpawn) {
            ParentState.CancelTask(unitSpawn);
        }

        /// <summary>
        /// Elements that are destroyed or inactive are skipped.
        /// </summary>
        public void OnBuildingsChanged() {
            foreach (CreateUnitContentElementBehaviour elementBehaviour in _createUnitElements) {
                if (elementBehaviour != null && elementBehaviour.isActiveAndEnabled) {
                    elementBehaviour.UpdateRequiredBuildings();
                }
            }
        }

        #region IBoostButtonHolder implementation

        public Canvas HudCanvas {
            get { return _hudContainer.HudCanvas; }
        }

        public Transform HexanitesPivot {
            get { return _hudContainer.HexanitesPivot; }
        }

        #endregion

        /// <summary>
        /// The order matters: UpdateBuildQueue sets _activeTask before UpdateBoostPanel uses it.
        /// </summary>
        private void Update() {
            UpdateHud();
            UpdateBuildQueue();
            UpdateBoostPanel();
            UpdateResources();
        }

        private void OnDestroy() {
            _createUnitElements = null;
            _resourceValueBehaviour = null;
            _playerStats = null;
        }

        private void UpdateHud() {
            if (_playerStats != null) {
                _hudContainer.Hud.SetResource(_playerStats.Resources);
                // The limit counts as fine when nothing is used or the value is below the maximum.
                // For example, 5/10 and 0/0 pass, but 10/10 does not.
                _limitHud.SetValue(string.Format("{0}/{1}", _playerStats.LimitValue, _playerStats.LimitMax),
                    _playerStats.LimitValue == 0 || _playerStats.LimitValue < _playerStats.LimitMax);
            }
        }

        /// <summary>
        /// The boost price is the price of the active task plus the price of every queued task. The
        /// button is enabled only when both the active task and the last queued task are
        /// initialized and not finished or suspended, and neither the tile nor the building is
        /// suspended.
        /// </summary>
        private void UpdateBoostPanel() {
            CreateUnitState state = ParentState;
            GameInfo gameData = state.GameData;
            GameRules rules = gameData.Rules;
            TileInfo tile = state.Tile;
            ITileBuilding building = tile.Building;
            UnitSpawn activeTask = _activeTask;
            bool activeTaskExists = _activeTask != null;

            if (building != null && activeTaskExists) {
                _boostPrice = rules.GetBoostPrice(_activeTask);
                _boostPrice = _boostPrice + rules.GetBoostPrice(building.QueuedTasks);

                if (building.QueuedTasks.Length > 0) {
                    // When tasks are queued, the second task checked for the button is the last
                    // one in the queue. Otherwise it stays the active task.
                    activeTask = building.QueuedTasks[building.QueuedTasks.Length - 1] as UnitSpawn;
                }
            } else if (_boostPrice.IsEmpty == false) {
                _boostPrice = new ResourceArray();
            }

            int boostersCount = _boostPrice.Boosters;
            _boostButton.interactable = activeTaskExists &&
                                        _activeTask.IsFinishedOrSuspended == false &&
                                        _activeTask.IsInitialized &&
                                        activeTask.IsFinishedOrSuspended == false &&
                                        activeTask.IsInitialized &&
                                        tile.IsSuspended == false &&
                                        building != null &&
                                        building.IsSuspended == false;
            _boostPriceText.text = boostersCount.ToString();
            // The boost button is hidden while the building has no unit task.
            _boostButton.gameObject.SetActive(activeTaskExists);
        }

        /// <summary>
        /// Relies on the array from InitResources and the ResourceType stored on each row.
        /// </summary>
        private void UpdateResources() {
            foreach (ResourceValueBehaviour behaviour in _resourceValueBehaviour) {
                behaviour.SetValue(_playerStats.Resources[behaviour.ResourceType]);
            }
        }

        private void UpdateBuildQueue() {
            TileInfo tile = ParentState.Tile;
            ITileBuilding building = tile.Building;
            // The active task counts only if it is a UnitSpawn. Without a building there is no
            // task and no queue.
            UnitSpawn activeTask = building != null ? building.Task as UnitSpawn : null;
            TileBuildingTask[] queuedTasks = building != null ? building.QueuedTasks : null;
            bool isBuildingActive = building != null ? (building.IsSuspended == false && tile.IsSuspended == false) : false; 

            _activeTask = activeTask;
            _queueHolder.UpdateQueue(_activeTask, queuedTasks, isBuildingActive);
            // The resource row shows only while no unit is being built.
            _resourceValueRoot.SetActive(_activeTask == null);
        }

        private void InitResources() {
            Array resourceTypes = Enum.GetValues(typeof (ResourceTypeId));
            List<ResourceValueBehaviour> resourceValueBehaviours = new List<ResourceValueBehaviour>();

            // Clears old rows first, so calling this again does not leave duplicates.
            _resourceValueRoot.DestroyChildren();
            foreach (ResourceTypeId resourceType in resourceTypes) {
                if (resourceType == ResourceTypeId.None) {
                    continue;
                }

                ResourceValueBehaviour resourceElement = Instantiate(_resourcePrefab);

                resourceElement.transform.SetParent(_resourceValueRoot.transform, false);
                resourceElement.gameObject.SetActive(true);
                // Stored on the row so that UpdateResources can look up the right value each
                // frame.
                resourceElement.ResourceType = resourceType;
                resourceElement.SetValue(_playerStats.Resources[resourceType]);
                resourceElement.Icon.sprite = ParentState.GameResources.GetResourceIcon(resourceType);
                TooltipController tooltip = resourceElement.GetComponent<TooltipController>();
                if (tooltip != null) {
                    tooltip.LocalizeTextId = MessageHelpers.GetTooltipContentIdFromResourceType(resourceType);
                }
                resourceValueBehaviours.Add(resourceElement);
            }

            _resourceValueBehaviour = resourceValueBehaviours.ToArray();
        }
    } 
}
