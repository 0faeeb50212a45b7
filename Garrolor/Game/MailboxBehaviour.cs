/*
 * Builds and removes the notification views of a tabbed mailbox window, keeping one view per
 * notification id in a dictionary for each kind. Diplomacy offers, text messages and stopped-route
 * notices go into the Personal tab's content transform and battle results into the Battles tab's,
 * each new view becoming the first child so it shows at the top. Removal drops the dictionary
 * entry at once and destroys the view only after its remove animation, run as a coroutine. Each
 * frame, Update reads child counts from the content transforms to drive per-tab counters and the
 * delete-all button, which reports the active tab through DeleteAllNotificationsClicked. Expanding
 * a battle result freezes scrolling and layout for the Battles tab until it is collapsed again.
 */
using PrineFen.Foundation.Unity;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
	public class MailboxBehaviour : TabControlBehaviour<MailboxState>
	{
		/// <summary>
		/// Counter widgets for one tab. Update pairs entry i of _unreadMesaagesCounter with content
		/// transform i, so both arrays must follow the same tab order and the counter array must be
		/// at least as long.
		/// </summary>
		[Serializable]
		public class NotificationCounterUiData
		{
			public GameObject Root;
			public Text CountText;
		}

		/// <summary>
		/// Raised with the active tab index when the delete-all button is clicked. The listener
		/// decides what to delete, and this component removes views only when asked to.
		/// </summary>
		public event System.EventHandler<PrineFen.Foundation.DataEventArgs<int>> DeleteAllNotificationsClicked
		{
			add { _deleteAllClicked += value; }
			remove { _deleteAllClicked -= value; }
		}

		/// <summary>
		/// Returns null when a view for this offer id already exists, so callers can attach their
		/// handlers only to newly created views. The clone is parented with worldPositionStays
		/// false, so it keeps the prefab's local layout inside the list.
		/// </summary>
		public DiplomacyOfferBehaviour AddDiplomacyOffer( IGameResources gameResources, IUserInfo userInfo, IDiplomacyOffer diplomacyOffer )
		{
			if( !_diplomacyOffers.ContainsKey( diplomacyOffer.Id ) )
			{
				DiplomacyOfferBehaviour diplomacyOfferBehaviour = Instantiate( _diplomacyOfferPrefab );
				diplomacyOfferBehaviour.Initialize( gameResources, userInfo, diplomacyOffer );
				diplomacyOfferBehaviour.transform.SetParent( _notificationContents[(int)MailboxTabId.Personal], false );
				diplomacyOfferBehaviour.gameObject.SetActive( true );
				diplomacyOfferBehaviour.transform.SetAsFirstSibling();
				_diplomacyOffers.Add( diplomacyOffer.Id, diplomacyOfferBehaviour );
				return diplomacyOfferBehaviour;
			}
			return null;
		}

		/// <summary>
		/// Unknown ids are ignored, so a bulk delete may pass offers that never got a view. The
		/// entry is removed before the animation starts, so adding the same id during the animation
		/// creates a second view while the old one is still playing out.
		/// </summary>
		public void RemoveDiplomacyOffer( IDiplomacyOffer diplomacyOffer )
		{
			int diplomacyOfferId = diplomacyOffer.Id;
			if( _diplomacyOffers.ContainsKey( diplomacyOfferId ) )
			{
				DiplomacyOfferBehaviour diplomacyOfferBehaviour = _diplomacyOffers[diplomacyOfferId];
				_diplomacyOffers.Remove( diplomacyOfferId );
				StartCoroutine( RemoveNotification( diplomacyOfferBehaviour ) );
			}
		}

		public MessageNotificationBehaviour AddMessageNotification( ITextNotification message, IGameResources gameResources
			, IUserInfo userInfo )
		{
			if( !_messageNotifications.ContainsKey( message.Id ) )
			{
				MessageNotificationBehaviour notificationBehaviour = Instantiate( _messageNitificationPrefab );
				notificationBehaviour.Initialize( message, gameResources, userInfo );
				notificationBehaviour.transform.SetParent( _notificationContents[(int)MailboxTabId.Personal], false );
				notificationBehaviour.gameObject.SetActive( true );
				// Place new notifications at the top of list view.
				notificationBehaviour.transform.SetAsFirstSibling();
				_messageNotifications.Add( message.Id, notificationBehaviour );
				return notificationBehaviour;
			}

			return null;
		}

		public void RemoveMessageNotification( ITextNotification message )
		{
			int messageId = message.Id;
			if( _messageNotifications.ContainsKey( messageId ) )
			{
				MessageNotificationBehaviour notificationBehaviour = _messageNotifications[messageId];
				_messageNotifications.Remove( messageId );
				StartCoroutine( RemoveNotification( notificationBehaviour ) );
			}
		}

		/// <summary>
		/// Battle results go to the Battles tab. They are the only views whose DetailsClicked is
		/// handled here, where it toggles the expanded result.
		/// </summary>
		public BattleResultNotificationBehaviour AddBattleResultNotification( IGameResources gameResources
			, GameInfo gameInfo
			, IUserInfo player
			, IUserInfo userInfo
			, IBattleResultInfo notification
			, string enemyName
			, bool isBandits )
		{
			if( !_battleResults.ContainsKey( notification.Id ) )
			{
				BattleResultNotificationBehaviour battleResultNotification = Instantiate( _battleResultNotificationPrefab );
				battleResultNotification.Initialize( gameResources, gameInfo, player, userInfo, notification, enemyName, isBandits );
				battleResultNotification.transform.SetParent( _notificationContents[(int)MailboxTabId.Battles], false );
				battleResultNotification.gameObject.SetActive( true );
				// Place new notifications at the top of list view.
				battleResultNotification.transform.SetAsFirstSibling();
				// Subscribed only when the view is created, so each view has the handler once. The
				// handler looks the view up again by id in _battleResults.
				battleResultNotification.DetailsClicked += OnBattleResultDetailsClicked;
				_battleResults.Add( notification.Id, battleResultNotification );
				return battleResultNotification;
			}

			return null;
		}

		public void RemoveBattleNotification( IBattleResultInfo notification )
		{
			var notificationId = notification.Id;
			if( _battleResults.ContainsKey( notificationId ) )
			{
				var view = _battleResults[notificationId];

				_battleResults.Remove( notificationId );
				StartCoroutine( RemoveNotification( view ) );
			}
		}

		public StoppedRouteNotificationBehaviour AddStoppedRouteNotification( IStoppedRouteInfo stoppedRouteInfo )
		{
			if( !_stoppedRoutes.ContainsKey( stoppedRouteInfo.Id ) )
			{
				StoppedRouteNotificationBehaviour notificationBehaviour = Instantiate( _stoppedRouteNotificationPrefab );
				notificationBehaviour.Initialize( stoppedRouteInfo );
				notificationBehaviour.transform.SetParent( _notificationContents[(int)MailboxTabId.Personal], false );
				notificationBehaviour.gameObject.SetActive( true );
				// Place new notifications at the top of list view.
				notificationBehaviour.transform.SetAsFirstSibling();
				_stoppedRoutes.Add( stoppedRouteInfo.Id, notificationBehaviour );
				return notificationBehaviour;
			}
			return null;
		}

		public void RemoveStoppedRouteNotification( IStoppedRouteInfo stoppedRouteInfo )
		{
			int notificationId = stoppedRouteInfo.Id;
			if( _stoppedRoutes.ContainsKey( notificationId ) )
			{
				StoppedRouteNotificationBehaviour view = _stoppedRoutes[notificationId];
				_stoppedRoutes.Remove( notificationId );
				StartCoroutine( RemoveNotification( view ) );
			}
		}

		/// <summary>
		/// _menus and _noContentHolder are indexed by MailboxTabId values, so their order must
		/// match that enum. OnButtonClick is registered before OnDeleteAllButtonClicked, and
		/// UnityEvent listeners run in registration order.
		/// </summary>
		protected override void Start()
		{
			base.Start();

			_menus[(int)MailboxTabId.Battles].Caption.text = "notifications_state.battle_header".Localized();
			_menus[(int)MailboxTabId.Personal].Caption.text = "notifications_state.message_header".Localized();

			_noContentHolder[(int)MailboxTabId.Battles].text = "notifications_state.battles_help".Localized();
			_noContentHolder[(int)MailboxTabId.Personal].text = "notifications_state.messages_help".Localized();

			_deleteAllButtonText.text = "buttons.delete_all".Localized().ToUpper();
			_deleteAllButton.onClick.AddListener( OnButtonClick );
			_deleteAllButton.onClick.AddListener( OnDeleteAllButtonClicked );
		}

		/// <summary>
		/// Clears the button listeners and the delete-all subscribers, so a destroyed window no
		/// longer calls back into the state's handlers.
		/// </summary>
		void OnDestroy()
		{
			_deleteAllButton.onClick.RemoveAllListeners();
			_deleteAllClicked = null;
		}

		/// <summary>
		/// Child counts include views still playing their remove animation, because they stay
		/// parented until Destroy. A counter therefore drops only when that animation ends.
		/// </summary>
		void Update()
		{
			for( int i = 0; i < _notificationContents.Length; i++ )
			{
				int notificationsCount = _notificationContents[i].childCount;
				_unreadMesaagesCounter[i].Root.SetActive( notificationsCount > 0 );

				_unreadMesaagesCounter[i].CountText.text = MessageHelpers.NotificationsCountToString( notificationsCount );
			}

			// The delete-all button needs more than one child in the active tab and no expanded
			// battle result there. For example, a tab with 1 child hides it, and a tab with 2
			// children and nothing expanded shows it.
			bool showExitangeResultTab = _tabsWithOpenedNotifications.Contains( ActiveTabIndex );
			bool showDeleteButton = _notificationContents[ActiveTabIndex].childCount > 1;
			_deleteAllButton.gameObject.SetActive( showDeleteButton && !showExitangeResultTab );
		}

		private IEnumerator RemoveNotification( NotificationBehaviour notificationView )
		{
			yield return notificationView.PlayRemoveAnimation();
			Destroy( notificationView.gameObject );
		}

		/// <summary>
		/// Opened collapses the view, Closed expands it, and any other state is ignored. The
		/// dictionary indexer throws if the id has no view.
		/// </summary>
		private void OnBattleResultDetailsClicked( IBattleResultInfo notification )
		{
			BattleResultNotificationBehaviour battleResultNotification = _battleResults[notification.Id];
			if( battleResultNotification.ContainerState == ContainerStateId.Opened)
			{
				StartCoroutine( HideBattleResult( battleResultNotification ) );
			}
			else if( battleResultNotification.ContainerState == ContainerStateId.Closed )
			{
				StartCoroutine( ShowBattleResult( battleResultNotification ) );
			}
		}

		/// <summary>
		/// Disables the Battles tab's ScrollRect and VerticalLayoutGroup before the show animation,
		/// so neither repositions the expanding view. It records the active tab so Update hides the
		/// delete-all button.
		/// </summary>
		private IEnumerator ShowBattleResult( BattleResultNotificationBehaviour notificationView )
		{
			var battleNotificationsroot = _notificationContents[(int)MailboxTabId.Battles];
			var scrollRect = _menus[(int)MailboxTabId.Battles].MenuContent.GetComponent<ScrollRect>();
			var layout = battleNotificationsroot.gameObject.GetComponent<VerticalLayoutGroup>();

			scrollRect.enabled = false;
			layout.enabled = false;

			_tabsWithOpenedNotifications.Add( ActiveTabIndex );

			yield return notificationView.PlayShowResultAnimation();
		}

		/// <summary>
		/// Undoes ShowBattleResult in a fixed order: the hide animation finishes, one fixed-update
		/// step passes, the layout group is re-enabled, another step passes, and only then is the
		/// tab cleared from the open set and scrolling restored.
		/// </summary>
		private IEnumerator HideBattleResult( BattleResultNotificationBehaviour notificationView )
		{
			var battleNotificationsroot = _notificationContents[(int)MailboxTabId.Battles];
			var scrollRect = _menus[(int)MailboxTabId.Battles].MenuContent.GetComponent<ScrollRect>();
			var layout = battleNotificationsroot.gameObject.GetComponent<VerticalLayoutGroup>();

			yield return notificationView.PlayHideResultAnimation();
			yield return new WaitForFixedUpdate();

			layout.enabled = true;
			yield return new WaitForFixedUpdate();

			_tabsWithOpenedNotifications.Remove( ActiveTabIndex );
			scrollRect.enabled = true;
		}

		/// <summary>
		/// Sends ActiveTabIndex, so the listener deletes the notifications of whichever tab is
		/// showing.
		/// </summary>
		private void OnDeleteAllButtonClicked()
		{
			if( _deleteAllClicked != null )
			{
				_deleteAllClicked( this, new PrineFen.Foundation.DataEventArgs<int>( ActiveTabIndex ) );
			}
		}

		const int _invalidTab = -1;

		[Header("Counters")]
		[SerializeField]
		NotificationCounterUiData[] _unreadMesaagesCounter;

		[SerializeField]
		Transform[] _notificationContents;

		[SerializeField]
		Text[] _noContentHolder;

		[Header("Prefabs")]
		[SerializeField]
		DiplomacyOfferBehaviour _diplomacyOfferPrefab;

		[SerializeField]
		MessageNotificationBehaviour _messageNitificationPrefab;

		[SerializeField]
		BattleResultNotificationBehaviour _battleResultNotificationPrefab;

		[SerializeField]
		StoppedRouteNotificationBehaviour _stoppedRouteNotificationPrefab;

		[Header("Buttons")]
		[SerializeField]
		Button _deleteAllButton;

		[SerializeField]
		Text _deleteAllButtonText;

		/// <summary>
		/// Keyed by notification id. A key that is present means a view exists and is not being
		/// removed. 64 is only the initial capacity.
		/// </summary>
		Dictionary<int, DiplomacyOfferBehaviour> _diplomacyOffers = new Dictionary<int, DiplomacyOfferBehaviour>( 64 );
		Dictionary<int, MessageNotificationBehaviour> _messageNotifications = new Dictionary<int, MessageNotificationBehaviour>( 64 );
		Dictionary<int, BattleResultNotificationBehaviour> _battleResults = new Dictionary<int, BattleResultNotificationBehaviour>( 64 );
		Dictionary<int, StoppedRouteNotificationBehaviour> _stoppedRoutes = new Dictionary<int, StoppedRouteNotificationBehaviour>( 64 );

		/// <summary>
		/// Tab indices that have an expanded battle result. It is filled and cleared from
		/// ActiveTabIndex in the show and hide coroutines.
		/// </summary>
		HashSet<int> _tabsWithOpenedNotifications = new HashSet<int>();

		EventHandler<PrineFen.Foundation.DataEventArgs<int>> _deleteAllClicked;
	}
}
