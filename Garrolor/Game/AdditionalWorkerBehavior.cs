/*
 * Shows one discounted worker offer. Initialize fills the buy button with the sale price, the
 * discount badge and the active time text from the given rules item. Awake wires the buy button
 * and sets the localized caption. A click raises BuySpecialWorkerItem carrying the item stored by
 * Initialize, so Initialize has to run before the first click or the event carries null.
 */
using System;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    public class AdditionalWorkerBehavior : GarrolorBehaviour<GarrolorState>
    {
        private const string _discountTextPattern = "-{0}%";

        [SerializeField]
        private Button _buyButton;
        [SerializeField]
        private Text _captionText;
        [SerializeField]
        private Text _itemActiveTimeText;
        [SerializeField]
        private Text _buyButtonText;

        [SerializeField]
        private Text _discountText;

        /// <summary>
        /// Set by Initialize and sent unchanged with every BuySpecialWorkerItem event.
        /// </summary>
        private InternalStoreWorkerInfo _currentRulesWorkerItem;

        private EventHandler<DataEventArgs<InternalStoreWorkerInfo>> _buySpecialWorkerItem;

        public event EventHandler<DataEventArgs<InternalStoreWorkerInfo>> BuySpecialWorkerItem
        {
            add { _buySpecialWorkerItem += value; }
            remove { _buySpecialWorkerItem -= value; }
        }
        internal void Initialize(IInternalWorkerStoreInfo internalStore, InternalStoreWorkerInfo rulesWorkerItem)
        {
            _currentRulesWorkerItem = rulesWorkerItem;

            int price = rulesWorkerItem.Price.Boosters;
            int salePrice = rulesWorkerItem.SalePrice.Boosters;
            _buyButtonText.text = String.Format(UnityExtensions.Localized("store_internal.buy_text_pattern").ToUpper(), salePrice);

            // Integer percent saved, rounded down by integer division. For example, price 200 and
            // sale price 150 gives 100 - 15000 / 200 = 25, shown as "-25%". A price of 0 throws
            // DivideByZeroException here.
            int discount = 100 - ((salePrice * 100) / price);
            _discountText.text = String.Format(_discountTextPattern, discount);

            _itemActiveTimeText.text =
                String.Format(
                    UnityExtensions.Localized("store_internal.worker_active_time_pattern"),
                    rulesWorkerItem.Time);
        }

        private void Awake()
        {
            _buyButton.onClick.AddListener(BuyButtonClicked);

            _captionText.text = UnityExtensions.Localized("store_internal.special_price_text").ToUpper();
        }

        private void OnDestroy()
        {
            // Clears every listener on the button, including any not added by Awake.
            _buyButton.onClick.RemoveAllListeners();
            _buyButton = null;
        }

        private void BuyButtonClicked()
        {
            if (_buySpecialWorkerItem != null)
            {
                _buySpecialWorkerItem(this, new DataEventArgs<InternalStoreWorkerInfo>(_currentRulesWorkerItem));
            }
        }
    }
}
