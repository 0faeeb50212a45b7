/*
 * Serves as the altar dialog's HUD view. It forwards its two click events and its canvas and pivot
 * lookups to the boost button holder, and it shows realm resources plus a used/limit counter
 * whenever the dialog passes RealmStatistics each frame.
 */
using System;
using UnityEngine;

namespace Garrolor.Game
{
    public class AltarDialogBehaviour : GarrolorBehaviour<AltarDialog>, IBoostButtonHolder, IResourcesHudContainer
    {
        [SerializeField]
        private BoostButtonHolderBehaviour _hudContainer = null;

        [SerializeField]
        private ResourceValueBehaviour _limitHud = null;

        private RealmStatistics _playerStats;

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

        public void UpdateResources(RealmStatistics stats)
        {
            _hudContainer.Hud.SetResource(stats.Resources);
            // The text is "count/limit"; the flag is true when count is zero or below limit, so
            // 3/5 and 0/0 give true and 5/5 gives false.
            _limitHud.SetValue(string.Format("{0}/{1}", stats.Count, stats.Limit), stats.Count == 0 || stats.Count < stats.Limit);
        }

        #region IResourcesHudContainer implementation

        public Canvas HudCanvas
        {
            get { return _hudContainer.HudCanvas; }
        }

        public Transform HexanitesPivot
        {
            get { return _hudContainer.HexanitesPivot; }
        }

        #endregion
    }
}
