/*
 * Shows one market offer as a row and keeps it current every frame. Initialize stores the owning
 * dropdown, the realm balance and the offer, and fills the icons, amounts and caption once. Update
 * then re-reads that same balance object each frame, works out whether the offer can be bought,
 * and sets the button, sold marker, tooltip and storage lock from the result. A click goes to the
 * dropdown, which opens the confirmation. Initialize must run before the first Update, because
 * Update reads the offer and balance that Initialize stores.
 */
using System;
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    public class MarketDialogContentBehaviour : MonoBehaviour
    {

        [SerializeField] private Sprite _disableSprite;
        [SerializeField] private Sprite _enabledSprite;
        [SerializeField] private Image _purchaseResourceIcon;
        [SerializeField] private Text _purchaseResourceAmount;
        [SerializeField] private GameObject _soldIcon;
        [SerializeField] private Button _button;
        [SerializeField] private ResourceValueBehaviour _sellResource;
        [SerializeField] private GameObject _lockStoragePanel;
        [SerializeField] private TooltipController _tooltip;


        [Header("Localization")]
        [SerializeField] private Text _caption;
        [SerializeField] private Text _buyForText;
        [SerializeField] private Text _warningMessage;



        private RealmStatistics _userBalance;
        private MarketOffer _marketOffer;
        private MarketDialogDropdownBehaviour _parent;

        public void Initialize(MarketDialogDropdownBehaviour parent, RealmStatistics userBalance, MarketOffer marketOffer, IGameResources gameResources)
        {
            _parent = parent;
            _marketOffer = marketOffer;
            _userBalance = userBalance;


            // The second argument tells whether the balance covers the price; for example, a price
            // of 30 with 20 held gives false.
            _sellResource.SetValue(marketOffer.SellResourceAmount, marketOffer.SellResourceAmount <= userBalance.Resources[marketOffer.SellResourceType]);
            _sellResource.Icon.sprite = gameResources.GetResourceIcon(marketOffer.SellResourceType);
            _purchaseResourceAmount.text = marketOffer.PurchaseResourceAmount.ToString();
            _purchaseResourceIcon.sprite = gameResources.GetResourceIcon(marketOffer.PurchaseResourceType);
            _caption.text = MessageHelpers.GetLocalizedResourceTypeName(marketOffer.PurchaseResourceType);

        }

        public void OnButtonClicked()
        {
            _parent.OnOfferClicked(_marketOffer);
        }

        private void Start()
        {
            LocalizaStaticText();
        }

        private void Update()
        {

            bool isEnoughResource = _marketOffer.SellResourceAmount <= _userBalance.Resources[_marketOffer.SellResourceType];
            // Gold purchases skip the storage check. Other purchases must fit the free room; for
            // example, buying 50 with 900 of 1000 filled gives 950, which fits.
            bool isEnoughStorage = (_marketOffer.PurchaseResourceType == ResourceTypeId.Gold) || (_marketOffer.PurchaseResourceAmount + _userBalance.StorageFilling <= _userBalance.TotalStorageCapacity);
            // The offer is buyable only while it is unused, affordable and fits in storage. If any
            // one of these fails, the button is disabled and shows the disabled sprite.
            bool isAvailable = !_marketOffer.IsUsed && isEnoughResource && isEnoughStorage;
            _sellResource.SetValue(_marketOffer.SellResourceAmount, isEnoughResource);
            _soldIcon.SetActive(_marketOffer.IsUsed);

            if (isEnoughResource == false)
            {
                // The text id is not reset once the resource becomes enough, but in that case the
                // tooltip is disabled below, so the text only shows while the price is not
                // covered.
                _tooltip.LocalizeTextId = "upgrades.upgrade_resource_message";
            }

            if (isAvailable == false)
            {
                _button.interactable = false;
                _button.image.sprite = _disableSprite;
            }
            else
            {
                _button.interactable = true;
                _button.image.sprite = _enabledSprite;
            }


            _tooltip.enabled = isEnoughResource == false;

            // Once the offer is used, the storage lock and the buy-for label keep whatever state
            // they last had.
            if (!_marketOffer.IsUsed)
            {
                _lockStoragePanel.SetActive(!isEnoughStorage);
                _buyForText.gameObject.SetActive(isEnoughStorage);
            }
        }


        /// <summary>
        /// Runs once from Start; the buy-for label is upper-cased after localization.
        /// </summary>
        private void LocalizaStaticText()
        {
            _buyForText.text = "market_state.buy_for".Localized().ToUpper();
            _warningMessage.text = "market_state.storage_warning".Localized();
        }
    }
}
