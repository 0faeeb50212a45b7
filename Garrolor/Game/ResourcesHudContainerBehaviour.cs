/*
 * Exposes a HUD's canvas, hexanite pivot and buy buttons as events: Start adds listeners that turn
 * button clicks into BuyHexaniteClicked and BuyBuildersClicked, and OnDestroy drops every
 * subscriber. States such as GarrolorFullscreenStateWithResourcesHud find it through
 * IResourcesHudContainer and open the store from the hexanite event.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    public class ResourcesHudContainerBehaviour : MonoBehaviour, IResourcesHudContainer
    {
        #region variables

        [Header("IResourcesHudContainer")]
        [SerializeField]
        private Canvas _hudCanvas;

        [SerializeField]
        private Transform _hexanitePivot;

        [SerializeField]
        private Button _buyHexanitesButton;

        /// <summary>
        /// Optional: Start only wires it when assigned, unlike the hexanite button.
        /// </summary>
        [SerializeField]
        private Button _buyBuildersButton;

        [SerializeField]
        private UiHudeAnimation _resourcesHud;

        private EventHandler _buyHexaniteClicked;
        private EventHandler _buyBuildersClicked;

        #endregion variables

        #region properties

        public event EventHandler BuyHexaniteClicked
        {
            add { _buyHexaniteClicked += value; }
            remove { _buyHexaniteClicked -= value; }
        }

        public event EventHandler BuyBuildersClicked
        {
            add { _buyBuildersClicked += value; }
            remove { _buyBuildersClicked -= value; }
        }

        internal UiHudeAnimation Hud
        {
            get { return _resourcesHud; }
        }

        public Canvas HudCanvas
        {
            get { return _hudCanvas; }
        }

        public Transform HexanitesPivot
        {
            get { return _hexanitePivot; }
        }

        /// <summary>
        /// Virtual so subclasses can add their own button wiring; they call base.Start to keep
        /// these listeners.
        /// </summary>
        protected virtual void Start()
        {
            _buyHexanitesButton.onClick.AddListener(OnBuyHexaniteClicked);
            if (_buyBuildersButton != null)
            {
                _buyBuildersButton.onClick.AddListener(OnBuyBuildersClicked);
            }
        }

        /// <summary>
        /// Clears both subscriber lists, so handlers their owners did not remove are released with
        /// this object.
        /// </summary>
        protected virtual void OnDestroy()
        {
            _buyHexaniteClicked = null;
            _buyBuildersClicked = null;
        }

        #endregion properties

        #region callbacks

        private void OnBuyHexaniteClicked()
        {
            if (_buyHexaniteClicked != null)
            {
                // The container passes itself as sender with empty event args.
                _buyHexaniteClicked(this, EventArgs.Empty);
            }
        }

        private void OnBuyBuildersClicked()
        {
            if (_buyBuildersClicked != null)
            {
                _buyBuildersClicked(this, EventArgs.Empty);
            }
        }

        #endregion callbacks
    }
}
