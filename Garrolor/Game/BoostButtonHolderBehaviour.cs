/*
 * Wraps a UI button as the BoostClicked event on top of the resources HUD container, so one
 * component can answer lookups for both IResourcesHudContainer and IBoostButtonHolder. Start wires
 * the button after base.Start, and OnDestroy drops the button's listeners and every event
 * subscriber.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    public class BoostButtonHolderBehaviour : ResourcesHudContainerBehaviour, IBoostButtonHolder
    {
        #region variables

        [Header("IBoostButtonHolder")]
        [SerializeField]
        private Button _boostButton;

        private EventHandler _boostClicked;
        #endregion variables

        #region properties

        public event EventHandler BoostClicked
        {
            add { _boostClicked += value; }
            remove { _boostClicked -= value; }
        }

        #endregion properties

        #region MonoBehaviour methods

        protected override void Start()
        {
            base.Start();
            _boostButton.onClick.AddListener(OnBoostClicked);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // RemoveAllListeners clears every onClick listener on this button, including any added
            // elsewhere, not just OnBoostClicked.
            _boostButton.onClick.RemoveAllListeners();
            _boostClicked = null;
        }

        #endregion MonoBehaviour methods

        #region callbacks

        private void OnBoostClicked()
        {
            if (_boostClicked != null)
            {
                _boostClicked(this, EventArgs.Empty);
            }
        }

        #endregion callbacks
    }
}
