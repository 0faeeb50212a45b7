/*
 * Adds the resources HUD to full-screen states: after the level loads it requires an
 * IResourcesHudContainer view and opens the store when its buy-hexanite button is clicked.
 * OpenStore is also available to subclasses and pushes StoreState only on Android, iOS or in the
 * editor with an initialized purchase manager; otherwise it shows a localized message box.
 */
using System;

using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

using UnityEngine;

namespace Garrolor.Game
{
    public abstract class GarrolorFullscreenStateWithResourcesHud : GarrolorFullscreenState
    {
        #region variables

        private IResourcesHudContainer _resourcesHudContainer;

        #endregion variables

        #region methods

        protected void OpenStore()
        {
            var platform = Application.platform;
            // Read before the platform checks; OpenStore relies on OnLevelLoaded having set
            // _resourcesHudContainer.
            var hexanitePivot = _resourcesHudContainer.HexanitesPivot;
            var hudCanvas = _resourcesHudContainer.HudCanvas;

            if(platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer || Application.isEditor)
            {
                if(ResolveDependency<IPurchaseManager>().IsInitialized)
                {
                    // The pivot and HUD canvas are handed to StoreState as its push arguments.
                    StateManager.PushState<StoreState>(hexanitePivot, hudCanvas);
                }
                else
                {
                    // Supported platform, but the purchase manager is not initialized, so the
                    // store is not opened.
                    AppTools.MessageBox("purchase.store_unavailable".Localized(), "purchase.store".Localized(), PopupMessageTypeId.Ok);
                }
            }
            else
            {
                AppTools.MessageBox("purchase.store_unavailable_platform".Localized(), "purchase.store".Localized(), PopupMessageTypeId.Ok);
            }
        }

        #endregion methods

        #region UnityAppState methods

        protected override void OnPop()
        {
            base.OnPop();

            _resourcesHudContainer.BuyHexaniteClicked -= OnBuyHexaniteClicked;
            _resourcesHudContainer = null;
        }

        protected override void OnLevelLoaded()
        {
            base.OnLevelLoaded();

            _resourcesHudContainer = ContentManager.GetComponent<IResourcesHudContainer>();
            if (_resourcesHudContainer == null)
            {
                // Throwing here guarantees OnPop and OpenStore find a container.
                throw new Exception("IResourcesHudContainer is expected as view for this state");
            }

            _resourcesHudContainer.BuyHexaniteClicked += OnBuyHexaniteClicked;
        }

        #endregion UnityAppState methods

        #region callbacks

        private void OnBuyHexaniteClicked(object sender, EventArgs e)
        {
            OpenStore();
        }

        #endregion callbacks
    }
}
