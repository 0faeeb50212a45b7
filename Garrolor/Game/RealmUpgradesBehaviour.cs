/*
 * Drives the realm-upgrade screen for one building: it lists the upgrades the rules allow for that
 * building, shows the running upgrade through a RealmUpgradeProgressBehaviour, and keeps the
 * resource and builder HUD current. RealmUpgradesState calls Initialize once the screen is loaded.
 * From then on Update refreshes the HUD each frame and swaps between the resource row and the
 * progress panel, depending on whether a realm upgrade is running. Clicks on upgrades and on
 * cancel go back to the parent state, and the buy and boost events are forwarded to the HUD
 * container.
 */
namespace Garrolor.Game
{
    using PrineFen.Foundation;
    using PrineFen.Foundation.Unity;
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    public class RealmUpgradesBehaviour : GarrolorBehaviour<RealmUpgradesState>, IBoostButtonHolder, IResourcesHudContainer
    {
        [SerializeField] private RealmUpgradeProgressBehaviour _progresBehaviour;
        [SerializeField] private Transform _contentRoot;
        [SerializeField] private FallDownDialogAnimation _appearAnimation;
        [SerializeField] private BoostButtonHolderBehaviour _hudContainer;
        [SerializeField] private ResourceValueBehaviour _buildersHud;
        [SerializeField] private RealmUpgradeContentElementBehaviour _upgradesPrefab;
        [SerializeField] private Text _backButtonText;
		[SerializeField] private GameObject _resourceValueRoot;
		[SerializeField] private ResourceValueBehaviour _resourcePrefab;

        /// <summary>
        /// Subscribing here attaches the handler straight to the HUD container's event; these
        /// accessors keep no handler list of their own.
        /// </summary>
        public event EventHandler BuyHexaniteClicked
        {
            add {  _hudContainer.BuyHexaniteClicked += value; }
            remove { _hudContainer.BuyHexaniteClicked -= value; }
        }

        public event EventHandler BoostClicked
        {
            add { _hudContainer.BoostClicked += value; }
            remove { _hudContainer.BoostClicked -= value; }
        }
        [Tutorial]
        public bool IsAppearAnimationFinished { get { return _appearAnimation.IsDone; } }

        public GameInfo GameInfo { get { return _gameInfo; } }
        /// <summary>
        /// Null both when the building has no task and when its task is not a RealmUpgrade.
        /// </summary>
        public RealmUpgrade CurrentTask { get { return Building.Task as RealmUpgrade; } }
        public ITileBuilding Building { get { return ParentState.Building; } }
        /// <summary>
        /// Falls back to 0 when the state has no building.
        /// </summary>
        public int MaxUpgradeLevel { get { return Building != null ? Building.Level : 0; } }

		#region Fields

		private GameInfo _gameInfo;
		/// <summary>
		/// Filled by InitResources and walked by UpdateResources on frames when no realm upgrade is
		/// running.
		/// </summary>
		private ResourceValueBehaviour[] _resourceValueBehaviour;
		#endregion
		// ------------------------------------------------------------------------------------------------
        public void Initialize(GameInfo gameInfo)
        {
            // Set first because InitResources and FillElements both read it.
            _gameInfo = gameInfo;
			InitResources();
            FillElements();
            _progresBehaviour.UpdateView();
            // The builders counter sits under a parent object that is shown only for the palace.
            _buildersHud.transform.parent.gameObject.SetActive(Building.Type == TileBuildingId.Palace);
        }
        public void OnUpgradeClicked(RealmUpgradeId type)
        {
            ParentState.OpenUpgradeDialog(type);
        }
        public void OnCancelClicked()
        {
            ParentState.CancelUpgrade(CurrentTask);
        }
        [Tutorial]
        public Button GetClickAreaForUpgrade(RealmUpgradeId upgradeId)
        {
            // Linear scan of the spawned elements. Returns the first whose id matches, or null
            // when none matches; children without the component are skipped.
            for (var i = 0; i < _contentRoot.childCount; i++)
            {
                var element = _contentRoot.GetChild(i).GetComponent<RealmUpgradeContentElementBehaviour>();
                if (element != null &&
                    element.UpgradeId == upgradeId)
                    return element.ClickArea;
            }

            return null;
        }

        public Canvas HudCanvas { get { return _hudContainer.HudCanvas; } }

        public Transform HexanitesPivot { get { return _hudContainer.HexanitesPivot; } }

        #region for internal usage
        // ------------------------------------------------------------------------------------------------
        private void Start()
        {
            _backButtonText.text = "buttons.back".Localized().ToUpper();
        }
        private void Update()
        {
            if (_gameInfo.RealmStats != null)
            {
                // Passed as the second argument of the builders counter; it is true only when at
                // least one builder is free.
                bool isCanFastFinish = _gameInfo.RealmStats.AvailableBuilders > 0;
                _hudContainer.Hud.SetResource(_gameInfo.RealmStats.Resources);
                // Formatted as available over total; for example 2 free builders out of 5 show
                // "2/5".
                _buildersHud.SetValue(string.Format("{0}/{1}",
                    _gameInfo.RealmStats.AvailableBuilders,
                    _gameInfo.RealmStats.TotalBuilders),
                    isCanFastFinish);
                // Called each frame so the progress panel can show or hide itself even while it is
                // inactive.
                _progresBehaviour.UpdateView();

                // The resource row and the progress panel take turns. The row is shown and
                // refreshed only while no realm upgrade is running, and hidden otherwise.
                if (CurrentTask == null)
                {
                    if (!_resourceValueRoot.activeSelf)
                    {
                        _resourceValueRoot.SetActive(true);
                    }

                    UpdateResources();
                }
                else
                {
                    if (_resourceValueRoot.activeSelf)
                    {
                        _resourceValueRoot.SetActive(false);
                    }
                }
            }
        }
        private void OnDestroy()
        {
            _gameInfo = null;
        }
        private void FillElements()
        {
            var upgrades = _gameInfo.Rules.GetRealmUpgradesForBuilding(Building);
            foreach (RealmUpgradeId type in upgrades)
            {
                // One element per upgrade id from the rules. SetParent with false keeps the
                // prefab's local layout rather than its world position.
                var behaviour = Instantiate(_upgradesPrefab);
                behaviour.Initialize(type);
                behaviour.transform.SetParent(_contentRoot, false);
                behaviour.gameObject.SetActive(true);
            }
            // The appear animation starts only after every element exists;
            // IsAppearAnimationFinished reports when it is done.
            _appearAnimation.Play();
        }

		private void UpdateResources()
		{
			foreach (ResourceValueBehaviour behaviour in _resourceValueBehaviour)
			{
				behaviour.SetValue(_gameInfo.RealmStats.Resources[behaviour.ResourceType], true);
			}
		}

		private void InitResources()
		{
			Array resources = Enum.GetValues(typeof(ResourceTypeId));
			List<ResourceValueBehaviour> enabledBehaviours = new List<ResourceValueBehaviour>();

			// Clears widgets from any earlier call, so repeated initialization does not duplicate
			// them.
			_resourceValueRoot.DestroyChildren();

			foreach (ResourceTypeId type in resources)
			{
				// Every resource type except Booster gets a widget.
				if (type != ResourceTypeId.Booster)
				{
					ResourceValueBehaviour behaviour = Instantiate<ResourceValueBehaviour>(_resourcePrefab);
					behaviour.transform.SetParent(_resourceValueRoot.transform, false);
					behaviour.gameObject.SetActive(true);

					behaviour.ResourceType = type;
					behaviour.SetValue(_gameInfo.RealmStats.Resources[type], true);
					behaviour.Icon.sprite = ParentState.GameResources.GetResourceIcon(type);
                    // The tooltip text id is set only when the prefab carries a TooltipController.
                    var twc = behaviour.GetComponent<TooltipController>();
                    if(twc!=null)
                    {
                        twc.LocalizeTextId = MessageHelpers.GetTooltipContentIdFromResourceType(type);
                    }
					enabledBehaviours.Add(behaviour);
				}
			}

			// The array keeps the enum's value order, minus Booster.
			_resourceValueBehaviour = enabledBehaviours.ToArray();
		}


		#endregion
	}
}
