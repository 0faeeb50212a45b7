/*
 * Storage dialog. Initialize creates one row per resource with a positive amount, except None and
 * Hexanites, and shows an empty-storage message when the storage sum is zero. It also localizes
 * the texts, keeps the realm statistics and plays the appear animation. From then on, Update
 * pushes those statistics' resources and storage filling into the HUD every frame. The HUD canvas,
 * Hexanites pivot and BuyHexaniteClicked event all delegate to the embedded HUD container.
 */
using System;
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    public class StorageBehaviour : GarrolorBehaviour<StorageState>, IResourcesHudContainer
    {
        [Header("IResourcesHudContainer")]
        [SerializeField] private ResourcesHudContainerBehaviour _hudContainer;
        
        [Header("Main Panel")]
        [SerializeField] private Transform _resourcesContentRoot;
        [SerializeField] private StorageContentElementBehaviour _resourcePrefab;
        [SerializeField] private FallDownDialogAnimation _appearAnimation;
        [SerializeField] private GameObject _emptyStorageMessageRoot;
        [SerializeField] private Text _emptyStorgaeMessage;
        [SerializeField] private Text _infoMessage;
        
        [Header("Buttons")]
        [SerializeField] private Text _marketButtonText;
        [SerializeField] private Text _backButtonText;
        
        private RealmStatistics _playerStats;
        public event EventHandler BuyHexaniteClicked
        {
            add { this._hudContainer.BuyHexaniteClicked += value; }
            remove { this._hudContainer.BuyHexaniteClicked -= value; }
        }
        /// <summary>
        /// Rows are appended to the content root without clearing it, so calling this twice adds a
        /// second set of rows.
        /// </summary>
        public void Initialize(GameInfo gameInfo, ResourceArray resources)
        {
            var stats = gameInfo.RealmStats;
            for (int i = 0; i < resources.Count; i++)
            {
                var pair = resources[i];
                var value = pair.Value;
                var key = pair.Type;

                if (value > 0 && key != ResourceTypeId.None && key != ResourceTypeId.Hexanites)
                {
                    var elementBehaviour = Instantiate(this._resourcePrefab);
                    elementBehaviour.Initialize(key, value, this.ParentState.GameResources.GetResourceIcon(key));
                    elementBehaviour.transform.SetParent(this._resourcesContentRoot, false);
                    elementBehaviour.gameObject.SetActive(true);
                }
            }
            // The empty message follows SumOfStorageResources rather than whether any rows were
            // created.
            _emptyStorageMessageRoot.SetActive(resources.SumOfStorageResources==0);
            _emptyStorgaeMessage.text = "storage_state.empty".Localized();
            _infoMessage.text = "storage_state.info".Localized();
            // Stored only here, so the HUD stays untouched until Initialize has run.
            this._playerStats = stats;
            this._appearAnimation.Play();
        }

        public void OnMarketButtonClicked()
        {
            this.ParentState.OpenMarketDialog();
        }

        public Canvas HudCanvas
        {
            get { return _hudContainer.HudCanvas; }
        }
        public Transform HexanitesPivot
        {
            get { return _hudContainer.HexanitesPivot; }
        }

        private void Start()
        {
            this._backButtonText.text = "buttons.back".Localized().ToUpper();
            this._marketButtonText.text = MessageHelpers.GetLocalizedBuildingName(TileBuildingId.Market, 0).ToUpper();
        }

        private void Update()
        {
            UpdateHud();
        }

        
        /// <summary>
        /// Re-applies the resource and storage values every frame, so later changes in the
        /// statistics object show in the HUD.
        /// </summary>
        private void UpdateHud()
        {
            if (this._playerStats != null)
            {
                _hudContainer.Hud.SetResource(this._playerStats.Resources);
                _hudContainer.Hud.SetStorage(this._playerStats.StorageFilling, this._playerStats.TotalStorageCapacity);
            }
        }
    }
}
