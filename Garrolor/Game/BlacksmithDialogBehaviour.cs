/*
 * Drives the blacksmith screen for BlacksmithDialogState, which calls Initialize with game info
 * once the level is loaded. Initialize builds a bar holding one entry for every resource type
 * except Builders, then one content row for each unit type the rules allow to upgrade. Each frame,
 * Update pushes realm resources to the HUD and refreshes the progress view. It also shows and
 * refreshes the resource bar only while no unit upgrade task exists. Rows read shared data through
 * the public properties here and forward clicks to the state. Boost and hexanite events and the
 * HUD canvas are delegated to _hudContainer.
 */
using System;
using System.Collections.Generic;
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    public class BlacksmithDialogBehaviour : GarrolorBehaviour<BlacksmithDialogState>, IBoostButtonHolder, IResourcesHudContainer
    {
        [SerializeField]
        private BoostButtonHolderBehaviour _hudContainer;
        [SerializeField]
        private BlackSmithProgressBehaviour _progresBehaviour;
        [SerializeField]
        private Transform _contentRoot;
        [SerializeField]
        private FallDownDialogAnimation _appearAnimation;
        [SerializeField]
        private BlacksmithContentElementBehaviour _upgradesPrefab;
        [SerializeField]
        private Text _backButtonText;
        [SerializeField]
        private GameObject _resourceValueRoot;
        [SerializeField]
        private ResourceValueBehaviour _resourcePrefab;

        private GameInfo _gameInfo;
        private IGameResources _resources;
        private ResourceValueBehaviour[] _resourceValueBehaviour;

        /// <summary>
        /// Add and remove forward straight to the HUD container's event, so subscribers attach
        /// there and this class keeps no handler list.
        /// </summary>
        public event EventHandler BuyHexaniteClicked
        {
            add { _hudContainer.BuyHexaniteClicked += value; }
            remove { _hudContainer.BuyHexaniteClicked -= value; }
        }

        public event EventHandler BoostClicked
        {
            add { _hudContainer.BoostClicked += value; }
            remove { _hudContainer.BoostClicked -= value; }
        }

        public GameInfo GameInfo
        { get { return _gameInfo; } }
        public IGameResources Resources
        { get { return _resources; } }
        /// <summary>
        /// Null both when the building has no task and when its task is not a UnitUpgrade, because
        /// of the as cast.
        /// </summary>
        public UnitUpgrade CurrentTask
        { get { return Building.Task as UnitUpgrade; } }
        public ITileBuilding Building
        { get { return ParentState.Building; } }
        /// <summary>
        /// Reads the blacksmith building's level, falling back to 0 when the tile has no building;
        /// rows compare unit requirements against this.
        /// </summary>
        public int MaxUpgradeLevel
        {
            get
            {
                ITileBuilding building = ParentState.Building;
                return building != null ? building.Level : 0;
            }
        }

        /// <summary>
        /// The order matters: _gameInfo and _resources must be set before FillElements, because
        /// each row's Initialize immediately reads them through GameInfo and Resources.
        /// </summary>
        public void Initialize(GameInfo gameInfo)
        {
            _gameInfo = gameInfo;
            _resources = ParentState.GameResources;
            InitResources();
            FillElements();
            _progresBehaviour.UpdateView();
        }

        public void OnUpgradeClicked(UnitTypeId type)
        {
            ParentState.BuyUpgrade(type);
        }

        public void OnCancelClicked()
        {
            ParentState.CancelUpgrade();
        }

        public Canvas HudCanvas
        {
            get { return _hudContainer.HudCanvas; }
        }

        public Transform HexanitesPivot
        {
            get { return _hudContainer.HexanitesPivot; }
        }

        void Start()
        {
            _backButtonText.text = "buttons.back".Localized().ToUpper();
        }

        /// <summary>
        /// Skips everything while RealmStats is null, since the HUD, the progress view and the
        /// resource bar all read it.
        /// </summary>
        void Update()
        {
            if (_gameInfo.RealmStats != null)
            {
                _hudContainer.Hud.SetResource(_gameInfo.RealmStats.Resources);
                _progresBehaviour.UpdateView();
                // The resource bar is visible only while no unit upgrade is running. The
                // activeSelf checks avoid calling SetActive again when the state has not changed.
                if (CurrentTask == null)
                {
                    if (!_resourceValueRoot.activeSelf)
                    {
                        _resourceValueRoot.SetActive(true);
                    }
                    UpdateResources();
                }
                else if (_resourceValueRoot.activeSelf)
                {
                    _resourceValueRoot.SetActive(false);
                }
            }
        }

        private void OnDestroy()
        {
            _gameInfo = null;
            _resources = null;
        }

        private void FillElements()
        {
            foreach (UnitTypeId canUpgradeType in _gameInfo.Rules.GetUnitCanUpgrade())
            {
                // The row is initialized before it is parented and activated. SetParent with false
                // keeps the prefab's local layout instead of its world position.
                BlacksmithContentElementBehaviour element = Instantiate(_upgradesPrefab);
                element.Initialize(canUpgradeType);
                element.transform.SetParent(_contentRoot, false);
                element.gameObject.SetActive(true);
            }
            // Played once, after every row has been added.
            _appearAnimation.Play();
        }

        private void UpdateResources()
        {
            foreach (ResourceValueBehaviour behavior in _resourceValueBehaviour)
            {
                // Always passes true, so bar entries show as sufficient and only rows mark
                // shortfalls.
                behavior.SetValue(_gameInfo.RealmStats.Resources[behavior.ResourceType], true);
            }
        }

        /// <summary>
        /// Clears any existing bar children first so re-initializing does not duplicate entries. It
        /// then creates one entry per resource type except Builders and keeps them in an array for
        /// UpdateResources.
        /// </summary>
        private void InitResources()
        {
            Array values = Enum.GetValues(typeof(ResourceTypeId));
            List<ResourceValueBehaviour> behaviourList = new List<ResourceValueBehaviour>();
            _resourceValueRoot.DestroyChildren();
            foreach (ResourceTypeId resType in values)
            {
                if (resType != ResourceTypeId.Builders)
                {
                    ResourceValueBehaviour res = Instantiate(_resourcePrefab);
                    res.transform.SetParent(_resourceValueRoot.transform, false);
                    res.gameObject.SetActive(true);
                    res.ResourceType = resType;
                    res.SetValue(_gameInfo.RealmStats.Resources[resType], true);
                    res.Icon.sprite = ParentState.GameResources.GetResourceIcon(resType);

                    // The tooltip component is optional on the prefab; entries without it are
                    // still added.
                    TooltipController tooltipController = res.GetComponent<TooltipController>();
                    if (tooltipController != null)
                    {
                        tooltipController.LocalizeTextId = MessageHelpers.GetTooltipContentIdFromResourceType(resType);
                    }

                    behaviourList.Add(res);
                }
            }
            _resourceValueBehaviour = behaviourList.ToArray();
        }
    }
}
