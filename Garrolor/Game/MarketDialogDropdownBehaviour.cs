/*
 * Lists the market offers as rows and opens the confirmation dialog for the one the player picks.
 * RefreshContent copies and sorts the offers and keeps the realm statistics. Rows are built in
 * OnEnable and destroyed in OnDisable, so the list is rebuilt each time the panel is shown. When
 * the panel is already visible, RefreshContent calls OnEnable itself. Each row calls back
 * OnOfferClicked, which hands the parent market state, the realm statistics and the offer to the
 * confirmation dialog.
 */
using System;
using System.Collections.Generic;
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    public class MarketDialogDropdownBehaviour : MonoBehaviour
    {

        [SerializeField][Header("Market")]
        private MarketStateBehaviour _parent;
        [SerializeField]
        private Transform _offerssContentRoot;
        [SerializeField]
        private MarketDialogContentBehaviour _offerPrefab;
        [SerializeField]
        private MarketConfirmDialogBehaviour _confirmDialog;
        [SerializeField]
        private Button _resetButton;
        [Header("Animation")]
        [SerializeField]
        private FallDownDialogAnimation _appearAnimation;


        private RealmStatistics _realmStats;
        /// <summary>
        /// Holds the sorted offers that become rows; it is cleared and refilled on each refresh.
        /// </summary>
        private readonly List<MarketOffer> _tabContent = new List<MarketOffer>();

        public void RefreshContent(GameInfo gameInfo)
        {

            _realmStats = gameInfo.RealmStats;
            var allOffers = gameInfo.Market.ToArray();
            Array.Sort(allOffers, OfferSortComparer);

            _tabContent.Clear();
            _tabContent.AddRange(allOffers);

            // Unity calls OnEnable only when the object becomes enabled, so a refresh while the
            // panel is visible rebuilds the rows by calling it directly.
            if (this.isActiveAndEnabled)
                OnEnable();
        }

        /// <summary>
        /// Offers that sell Gold come first. Other offers are ordered by the numeric value of the
        /// sold type, then of the purchased type. Two Gold-selling offers fall through to the
        /// purchase comparison, and equal sell and purchase types give zero.
        /// </summary>
        private static int OfferSortComparer(MarketOffer a, MarketOffer b)
        {

            if (a.SellResourceType != b.SellResourceType)
            {
                if (a.SellResourceType == ResourceTypeId.Gold)
                {
                    return -1;
                }
                if (b.SellResourceType == ResourceTypeId.Gold)
                {
                    return 1;
                }

                return (int) a.SellResourceType - (int) b.SellResourceType;
            }
            return (int) a.PurchaseResourceType - (int) b.PurchaseResourceType;
        }

        public void OnOfferClicked(MarketOffer offer)
        {
            _confirmDialog.Initialize(_parent, _realmStats, offer);
            _confirmDialog.Show();
        }

        void OnEnable()
        {
            // Before the first RefreshContent there is no data, so nothing is built.
            if (_realmStats != null)
            {
                var childCount = _offerssContentRoot.childCount;
                var gridLayoutGroup = _offerssContentRoot.GetComponent<GridLayoutGroup>();
                var contentSizeFitter = _offerssContentRoot.GetComponent<ContentSizeFitter>();

                for (var i = 0; i < childCount; i++)
                {
                    // DestroyImmediate removes the child at once, so index 0 holds the next child
                    // on each pass. A deferred Destroy would leave child 0 in place for the whole
                    // loop.
                    DestroyImmediate(_offerssContentRoot.GetChild(0).gameObject);
                }

                foreach (var offer in _tabContent)
                {
                    var instns = Instantiate(_offerPrefab);
                    instns.Initialize(this, _realmStats, offer, _parent.ParentState.GameResources);
                    // Passing false keeps the prefab's local layout values under the grid instead
                    // of preserving its world position.
                    instns.transform.SetParent(_offerssContentRoot, false);
                    instns.gameObject.SetActive(true);
                }


                gridLayoutGroup.enabled = true;
                contentSizeFitter.enabled = true;
                _appearAnimation.Play();
                _resetButton.gameObject.SetActive(true);
            }
        }

        void OnDisable()
        {

            // Uses the same immediate removal as OnEnable; the reset button is visible only while
            // rows are shown.
            var childCount = _offerssContentRoot.childCount;

            for (var i = 0; i < childCount; i++)
            {
                DestroyImmediate(_offerssContentRoot.GetChild(0).gameObject);
            }
            _resetButton.gameObject.SetActive(false);


        }
    }
}
