/*
 * Two-tab store view whose item views are preplaced in the scene. Initialize fills them in order
 * from the real store and the internal worker store, wires purchase clicks and timer expiry, then
 * selects the tab for the requested StoreType. Item clicks are re-raised through
 * RealStorePurchaseClicked and InternalStorePurchaseClicked. An internal click with too few
 * boosters switches to tab 0 instead. ApplyUiAfterInternalPurchase and the expiry handler flip
 * every internal tile between purchased mode, with buy buttons hidden and listening for expiry,
 * and buyable mode, listening for clicks.
 */
using System;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
	public class StoreBehaviour : TabControlBehaviour<StoreState>
	{
		#region Nested Types

		public class TabChangedEventArgs : EventArgs
		{
			public StoreState.StoreType Tab { get; set; }
		}

		#endregion
		[SerializeField]
		private Text _captionInternalStoreText;
		[SerializeField]
		private Text _footerInternalStoreText1;
		[SerializeField]
		private Text _footerInternalStoreText2;

		#region Store Items Behaviour

		[Header("Prefab")]
		[SerializeField]
		private StoreItemBehaviour _realStoreItemPrefab;

		[SerializeField]
		private InternalStoreItemBehaviour _internalStoreItemPrefab;
		
		[Header("Root")]
		[SerializeField]
		private Transform _realStoreItemsRoot;
		
		[SerializeField]
		private StoreItemBehaviour[] _realStoreItems;
		
		[SerializeField]
		private Transform _internalStoreItemsRoot;

		[SerializeField]
		private InternalStoreItemBehaviour[] _internalStoreItems;
		#endregion

		private EventHandler<DataEventArgs<IStoreItem>> _realStorePurchaseClicked;
		private EventHandler<DataEventArgs<IInternalWorkerStoreItem>> _internalStorePurchaseClicked;
		private EventHandler<TabChangedEventArgs> _tabChanged;
		#region Events
		public event EventHandler<TabChangedEventArgs> TabChanged
		{
			add { _tabChanged += value; }
			remove { _tabChanged -= value; }
		}
		public event EventHandler<DataEventArgs<IStoreItem>> RealStorePurchaseClicked
		{
			add { _realStorePurchaseClicked += value; }
			remove { _realStorePurchaseClicked -= value; }
		}
		public event EventHandler<DataEventArgs<IInternalWorkerStoreItem>> InternalStorePurchaseClicked
		{
			add { _internalStorePurchaseClicked += value; }
			remove { _internalStorePurchaseClicked -= value; }
		}
		#endregion
		internal void Initialize(IStoreInfo realSore, IInternalWorkerStoreInfo internalStore, StoreState.StoreType storeType)
		{
			int realStoreElementsMaxCount = _realStoreItems.Length;
			int realStoreElementsCounter = 0;

			foreach (IStoreItem i in realSore)
			{
				// Only AutoChest items not tagged Purchase are shown, up to the number of
				// preplaced views. For example, with 3 views and 5 matching items, only the first
				// 3 appear.
				if (i.PurchaseItem == StoreItemId.AutoChest && i.Tag != StoreItemTagId.Purchase && realStoreElementsCounter < realStoreElementsMaxCount)
				{
					StoreItemBehaviour itemBehaviour = _realStoreItems[realStoreElementsCounter];
					itemBehaviour.gameObject.SetActive(true);
					itemBehaviour.Initialize(i);
					itemBehaviour.PurchaseClicked += OnRealStoreItemPurchaseClicked;

					realStoreElementsCounter++;
				}
			}

			int internalStoreElementsMaxCount = _internalStoreItems.Length;
			int internalStoreElementsCounter = 0;

			foreach (IInternalWorkerStoreItem i in internalStore)
			{
				InternalStoreWorkerInfo rulesItem = GameInfo.Instance.Rules.GetInternalWorkerStoreItem(i.Id);

				// The counter advances only for shown items, so an item with no rules entry does
				// not use up a view.
				if (internalStoreElementsCounter >= internalStoreElementsMaxCount || rulesItem == null)
				{
					continue;
				}

				InternalStoreItemBehaviour itemBehaviour = _internalStoreItems[internalStoreElementsCounter];
				itemBehaviour.gameObject.SetActive(true);
				itemBehaviour.Initialize(i, rulesItem);

				// When a worker is already owned, no tile gets a click handler. Every tile hides
				// its small buy button and waits for expiry, and the owned one gets the check mark
				// and timer.
				if(!internalStore.ContainsPurchasedWorker())
				{
					itemBehaviour.PurchaseClicked += OnInternalStoreItemPurchaseClicked;
				}
				else
				{
					itemBehaviour.SetActiveBuyButton(false);

					if(internalStore.GetPurchasedWorkerId() == itemBehaviour.StoreItemId)
					{
						itemBehaviour.ApplyUiForPurchasedItem(true);
					}

					itemBehaviour.TimerExpired += OnInternalStoreItemActiveTimeoutExpired;
				}
				internalStoreElementsCounter++;
			}

			// StoreType values are used directly as tab indices.
			int tabIndex = (int)storeType;
			if (tabIndex == ActiveTabIndex)
			{
				//OnTabIndexChanged can not be invoked before the behavior was awake. Invoke it manually here
				OnTabIndexChanged((int)storeType);
			}
			OnClickChangeMenu(tabIndex);
		}

		/// <summary>
		/// Activates every preplaced view and wires its handlers without giving it any store data.
		/// </summary>
		internal void InitDummy()
		{
			foreach (StoreItemBehaviour i in _realStoreItems)
			{
				i.gameObject.SetActive(true);
				i.PurchaseClicked += OnRealStoreItemPurchaseClicked;
			}

			foreach (InternalStoreItemBehaviour i in _internalStoreItems)
			{
				i.gameObject.SetActive(true);
				i.TimerExpired += OnInternalStoreItemActiveTimeoutExpired;
				i.PurchaseClicked += OnInternalStoreItemPurchaseClicked;
			}
		}

		internal void ApplyUiAfterInternalPurchase(string id)
		{
			// Every tile leaves buyable mode, because only one worker purchase is shown at a time.
			// Only the tile with the matching id is marked purchased.
			foreach (InternalStoreItemBehaviour items in _internalStoreItems)
			{
				items.TimerExpired+= OnInternalStoreItemActiveTimeoutExpired;
				items.PurchaseClicked -= OnInternalStoreItemPurchaseClicked;
				items.SetActiveBuyButton(false);
				if (items.StoreItemId == id)
				{
					items.ApplyUiForPurchasedItem(true);
				}
			}
		}

		/// <summary>
		/// Left empty, so the base Start does not run. The tab is selected by Initialize instead.
		/// </summary>
		protected override void Start()
		{
		}
		protected override void OnTabIndexChanged(int tabIndex)
		{
			var args = new TabChangedEventArgs { Tab = (StoreState.StoreType)tabIndex };

			if (_tabChanged != null)
			{
				_tabChanged(this, args);
			}
		}

		private void Awake()
		{
			// Expects at least two menus: index 0 gets the purchase store caption and index 1 gets
			// the internal store caption.
			_menus[0].Caption.text = PrineFen.Foundation.Unity.UnityExtensions.Localized("purchase.store_tab_name");
			_menus[1].Caption.text = PrineFen.Foundation.Unity.UnityExtensions.Localized("store_internal.internal_store_tab_name");
			_captionInternalStoreText.text = PrineFen.Foundation.Unity.UnityExtensions.Localized("store_internal.fast_construction_text");
			_footerInternalStoreText1.text = PrineFen.Foundation.Unity.UnityExtensions.Localized("store_internal.footer_internal_store_text_part1");
			_footerInternalStoreText2.text = PrineFen.Foundation.Unity.UnityExtensions.Localized("store_internal.footer_internal_store_text_part2");
		}

		private void OnRealStoreItemPurchaseClicked(object sender, DataEventArgs<IStoreItem> e)
		{
			if (_realStorePurchaseClicked != null)
			{
				_realStorePurchaseClicked(sender, e);
			}
		}

		private void OnInternalStoreItemPurchaseClicked(object sender, DataEventArgs<IInternalWorkerStoreItem> e)
		{
			// Cost stays 0 when the rules have no entry, so the check passes and the click is
			// forwarded.
			int itemCost = 0;
			InternalStoreWorkerInfo rule = GameInfo.Instance.Rules.GetInternalWorkerStoreItem(e.Value.Id);
			if (rule != null)
			{
				itemCost = rule.Price.Boosters;
			}

			if (GameInfo.Instance.RealmStats.Resources.Boosters >= itemCost)
			{
				if (_internalStorePurchaseClicked != null)
				{
					_internalStorePurchaseClicked(sender, e);
				}
			}
			else
			{
				// Too few boosters switches to tab 0 instead of forwarding the purchase.
				OnClickChangeMenu(0);
			}
		}
		private void OnInternalStoreItemActiveTimeoutExpired(object sender, DataEventArgs<IInternalWorkerStoreItem> e)
		{
			// Expiry returns every tile to buyable mode. Only the expired tile loses its check
			// mark and countdown.
			foreach (InternalStoreItemBehaviour items in _internalStoreItems)
			{
				items.TimerExpired-= OnInternalStoreItemActiveTimeoutExpired;
				items.PurchaseClicked += OnInternalStoreItemPurchaseClicked;
				items.SetActiveBuyButton(true);
				if (items.StoreItemId == e.Value.Id)
				{
					items.ApplyUiForPurchasedItem(false);
				}
			}
		}
	}
}
