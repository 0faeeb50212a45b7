/*
 * Shows one real store item. Initialize fills the price tag, the amount and a signed bonus, turns
 * on the most-popular or best-price tag object, and hides the bonus unless it is positive. Both
 * buttons raise PurchaseClicked with the stored item. InitAnimation and PlayPurchaseAnimtion pass
 * through to StorePurchaseAnimation; the latter can be yielded on from a coroutine.
 */
using System;
using System.Collections;
using PrineFen.Foundation;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
	public class StoreItemBehaviour : MonoBehaviour
	{
		[Header("Buttons")]
		[SerializeField]
		private Button _purchaseButtonBig;
		
		[SerializeField]
		private Button _purchaseButtonSmall;

		[Header("Text")]
		[SerializeField]
		private Text _amount;
		
		[SerializeField]
		private Text _bonusAmount;

		[SerializeField]
		private Text _priceText;

		[Header("Tag")]
		[SerializeField]
		private GameObject _mostPopularTagObject;
		
		[SerializeField]
		private GameObject _bestPriceTagObject;

		[Header("Animation")]
		[SerializeField]
		private StorePurchaseAnimation _animation;

		private EventHandler<DataEventArgs<IStoreItem>> _purchaseClicked;

		private IStoreItem _storeItem;

		#region Events
		public event EventHandler<DataEventArgs<IStoreItem>> PurchaseClicked
		{
			add { _purchaseClicked += value; }
			remove { _purchaseClicked -= value; }
		}
		#endregion

		internal void Initialize(IStoreItem storeItem)
		{
			_storeItem = storeItem;

			_priceText.text = storeItem.PriceTag;
			_amount.text = storeItem.ResourceAmount.ToString();
			// The format shows positives with a plus and negatives with a minus. For example, 50
			// gives "+50", -5 gives "-5" and 0 gives "0".
			_bonusAmount.text = storeItem.BonusAmount.ToString("+#;-#;0");
			
			if (storeItem.Tag == StoreItemTagId.Value)
			{
				_amount.text = storeItem.ResourceAmount.ToString();
			}

			_mostPopularTagObject.SetActive(storeItem.Tag == StoreItemTagId.MostPopular);
			_bestPriceTagObject.SetActive(storeItem.Tag == StoreItemTagId.BestPrice);
			// A bonus of zero or below is hidden even though its text was set above.
			_bonusAmount.gameObject.SetActive(storeItem.BonusAmount > 0);
		}

		internal void InitAnimation(Transform animationPivot, Canvas hudCanvas)
		{
			_animation.Initialize(animationPivot, hudCanvas);
		}

		internal IEnumerator PlayPurchaseAnimtion()
		{
			// Yielding the nested enumerator inside a Unity coroutine waits until the whole
			// animation has finished.
			yield return _animation.Play();
		}

		private void Awake()
		{
            _purchaseButtonBig.onClick.AddListener(OnPurchaseClicked);
			_purchaseButtonSmall.onClick.AddListener(OnPurchaseClicked);
		}

		private void OnDestroy()
		{
			_purchaseButtonSmall.onClick.RemoveAllListeners();
			_purchaseButtonBig.onClick.RemoveAllListeners();

			_purchaseClicked = null;
		}
		
		private void OnPurchaseClicked()
		{
			if (_purchaseClicked != null)
			{
				_purchaseClicked(this, new DataEventArgs<IStoreItem>((_storeItem)));
			}
		}
	}
}
