/*
 * Drives a confirmation popup for one market offer. Initialize fills both resource rows from the
 * offer, and Show and Hide play the scale animation in and out. The buy button hands the stored
 * offer to the parent market state before hiding. Labels are localized once in Start.
 */
using System.Collections;

using PrineFen.Foundation.Unity;

using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
	public class MarketConfirmDialogBehaviour : MonoBehaviour
	{
		[SerializeField]
		private GameObject _root;

		[SerializeField]
		private ResourceValueBehaviour _sellResource;

		[SerializeField]
		private ResourceValueBehaviour _purchaseResource;

		[SerializeField]
		private ScaleUiAnimation _scaleAnimation;

		[SerializeField]
		[Header("Localization")]
		private Text _offerText;

		[SerializeField]
		private Text _priceText;

		[SerializeField]
		private Text _caption;

		[SerializeField]
		private Text _buyButtonText;

		private MarketOffer _offer;

		private MarketStateBehaviour _parent;

		public void Initialize(MarketStateBehaviour parent, RealmStatistics userbalance, MarketOffer offer)
		{
			IGameResources gameResources = parent.ParentState.GameResources;
			_parent = parent;
			_offer = offer;
			// The second argument tells the row whether the player's balance of the sold resource
			// covers the amount; the purchased row always passes true.
			_sellResource.SetValue(offer.SellResourceAmount, offer.SellResourceAmount <= userbalance.Resources[offer.SellResourceType]);
			_sellResource.Icon.sprite = gameResources.GetResourceIcon(offer.SellResourceType);
			_purchaseResource.SetValue(offer.PurchaseResourceAmount, true);
			_purchaseResource.Icon.sprite = gameResources.GetResourceIcon(offer.PurchaseResourceType);
		}

		public void Show()
		{
			_scaleAnimation.Initialize(0f, 1f);
			_scaleAnimation.Play();
			_root.SetActive(true);
		}

		public void Hide()
		{
			// Runs as a coroutine on this component, so its GameObject must be active; the root is
			// deactivated only after the animation's duration has passed.
			StartCoroutine(HideAnimation());
		}

		public void OnBuyButtonClicked()
		{
			// Needs Initialize to have run, since both the parent and the offer come from it.
			_parent.ParentState.UseMarketOffer(_offer);
			Hide();
		}

		private void Start()
		{
			LocalizeStaticText();
		}

		private void LocalizeStaticText()
		{
			_caption.text = UnityExtensions.Localized("market_state.confirm_caption");
			_offerText.text = UnityExtensions.Localized("market_state.for");
			_priceText.text = UnityExtensions.Localized("market_state.trade");
			_buyButtonText.text = UnityExtensions.Localized("buttons.trade").ToUpper();
		}

		private IEnumerator HideAnimation()
		{
			_scaleAnimation.Initialize(1f, 0f);
			_scaleAnimation.Play();
			yield return new WaitForSeconds(_scaleAnimation.Duration);
			_root.SetActive(false);
		}
	}
}
