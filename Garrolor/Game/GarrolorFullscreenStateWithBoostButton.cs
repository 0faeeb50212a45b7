/*
 * Adds a boost button to full-screen states with a resources HUD: after the level loads it finds
 * the IBoostButtonHolder view and, on each click, calls the subclass's Boost when CanBoost is true
 * or opens the store otherwise.
 */
using System;

using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

using UnityEngine;

namespace Garrolor.Game
{
    public abstract class GarrolorFullscreenStateWithBoostButton : GarrolorFullscreenStateWithResourcesHud
    {
        #region variables

        private IBoostButtonHolder _viewWithBoostButton;

        #endregion variables

        #region hooks

        protected abstract bool CanBoost { get; }

        protected abstract void Boost();

        #endregion hooks

        #region UnityAppState methods

        protected override void OnPop()
        {
            base.OnPop();

            _viewWithBoostButton.BoostClicked -= OnBoostClicked;
            _viewWithBoostButton = null;
        }

        protected override void OnLevelLoaded()
        {
            // base.OnLevelLoaded runs first so the HUD container used by OpenStore is already
            // resolved when a boost click falls through to the store.
            base.OnLevelLoaded();

            _viewWithBoostButton = ContentManager.GetComponent<IBoostButtonHolder>();
            if (_viewWithBoostButton == null)
            {
                // Throws instead of continuing, so OnPop can assume _viewWithBoostButton is set.
                throw new Exception("IBoostButtonHolder is expected as view for this state");
            }

            _viewWithBoostButton.BoostClicked += OnBoostClicked;
        }

        #endregion UnityAppState methods

        #region callbacks

        private void OnBoostClicked(object sender, EventArgs e)
        {
            if (CanBoost)
            {
                Boost();
            }
            else
            {
                OpenStore();
            }
        }

        #endregion callbacks
        
    }
}
