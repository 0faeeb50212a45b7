/*
 * Runs the mailbox window as a state. It requires a PushParams argument, builds the
 * MailboxBehaviour's views from the notification manager once the level is loaded, and keeps them
 * in step with the manager's add events until popped. Existing notifications of all four kinds are
 * gathered into one list, sorted oldest first and added in that order; because each view is placed
 * at the top, the newest ends up first. Clicks on views become server commands through
 * IGameCommands plus matching view removals, or camera moves that close the window. OnPop removes
 * the subscriptions and drops the references gathered in OnInitDependencies, OnPush and
 * OnLevelLoaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using PrineFen.Foundation.Unity.Dependency;

namespace Garrolor.Game
{
	public class MailboxState : GarrolorState
	{
		/// <summary>
		/// Argument for OnPush. TabToOpen is the tab index selected on first activation and
		/// defaults to 0.
		/// </summary>
		public class PushParams
		{
			public readonly IGameAppTools GameAppTools;
			public readonly int TabToOpen;

			public PushParams( IGameAppTools gameAppTools, int tabToOpen = 0 )
			{
				GameAppTools = gameAppTools;
				TabToOpen = tabToOpen;
			}
		}

		public override StatePresentationModeId PresentationMode
		{
			get { return StatePresentationModeId.Window; }
		}

		protected override void OnInitDependencies()
		{
			base.OnInitDependencies();

			_gameCommands = ResolveDependency<IGameCommands>();
			_gameInfo = GameInfo.Instance;
		}

		/// <summary>
		/// Accepts exactly one argument of type PushParams; anything else, including no arguments,
		/// throws. The screen is logged to analytics before this check runs.
		/// </summary>
		protected override void OnPush( params object[] args )
		{
			_analyticsGameEvents.LogScreenToGoogleAnalytics("Mailbox_window");

			base.OnPush( args );

			if( args.Length == 1 && args[0] is PushParams )
			{
				_pushParams = args[0] as PushParams;
				_gameAppTools = _pushParams.GameAppTools;
			}
			else
			{
				throw new Exception( "MailboxState.PushParams is expected as state argument" );
			}
		}

		/// <summary>
		/// The initial tab is selected only on the first activation, so later activations keep
		/// whatever tab is currently shown.
		/// </summary>
		protected override void OnActivate( bool firstActivate )
		{
			base.OnActivate( firstActivate );

			if( firstActivate )
			{
				_stateBehaviour.OnClickChangeMenu( _pushParams.TabToOpen );
			}
		}

		/// <summary>
		/// Unsubscribes with new delegates built from the same methods. Delegate equality makes
		/// these remove the handlers that OnLevelLoaded added.
		/// </summary>
		protected override void OnPop()
		{
			base.OnPop();

			NotificationManager notificationManager = _gameInfo.NotificationManager;
			notificationManager.DiplomacyOffers.ObjectAdded 
				-= new System.EventHandler<RemoteObjectEventArgs<IDiplomacyOffer>>( OnDiplomacyOfferAdded );
			notificationManager.Messages.ObjectAdded 
				-= new System.EventHandler<RemoteObjectEventArgs<ITextNotification>>( OnMessageNotificationAdded );
			notificationManager.BattleResults.ObjectAdded
				-= new System.EventHandler<RemoteObjectEventArgs<IBattleResultInfo>>( OnBattleResultAdded );
			notificationManager.StoppedRoutes.ObjectAdded
				-= new System.EventHandler<RemoteObjectEventArgs<IStoppedRouteInfo>>( OnStoppedRouteAdded );

			_stateBehaviour.DeleteAllNotificationsClicked -= OnDeleteAllNotificationsClicked;

			_gameAppTools = null;
			_gameCommands = null;
			_gameInfo = null;
			_stateBehaviour = null;
			_notificationsToSort = null;
		}

		/// <summary>
		/// _stateBehaviour must be set before the Add helpers run, because each of them does
		/// nothing while it is null.
		/// </summary>
		protected override void OnLevelLoaded()
		{
			base.OnLevelLoaded();

			NotificationManager notificationManager = _gameInfo.NotificationManager;
			_stateBehaviour = ContentManager.GetComponent<MailboxBehaviour>();

			foreach( IDiplomacyOffer diplomacyOffer in notificationManager.DiplomacyOffers )
			{
				_notificationsToSort.Add( diplomacyOffer );
			}

			foreach( ITextNotification message in notificationManager.Messages )
			{
				if( !message.IsSystem )
				{
					_notificationsToSort.Add( message );
				}
			}

			foreach( IStoppedRouteInfo stoppedRouteInfo in notificationManager.StoppedRoutes )
			{
				_notificationsToSort.Add( stoppedRouteInfo );
			}

			foreach( IBattleResultInfo battleResultInfo in notificationManager.BattleResults )
			{
				_notificationsToSort.Add( battleResultInfo );
			}

			// Sort notifications by time.
			_notificationsToSort.Sort( (ITextNotification a, ITextNotification b) => { return a.CreateTimestamp.CompareTo( b.CreateTimestamp ); } );

			// The list is sorted ascending by CreateTimestamp and added in that order, while each
			// view moves to first sibling, so the last one added is on top. For example,
			// timestamps 10, 20, 30 display as 30, 20, 10 within a tab. The type checks run in
			// this order and the first match wins; anything that is none of the three specific
			// kinds is treated as a plain message.
			foreach( ITextNotification notification in _notificationsToSort )
			{
				if( notification is IStoppedRouteInfo )
				{
					AddStoppedRouteNotification( notification as IStoppedRouteInfo );
				}
				else if( notification is IDiplomacyOffer )
				{
					AddDiplomacyOffer( notification as IDiplomacyOffer );
				}
				else if( notification is IBattleResultInfo )
				{
					AddBattleResultNotification( notification as IBattleResultInfo );
				}
				else
				{
					AddMessageNotification( notification );
				}
			}

			// Manager events are hooked only after the initial build. A changed diplomacy offer
			// goes to the same add handler, which gets null back for an offer that already has a
			// view and leaves that view as it is.
			notificationManager.DiplomacyOffers.ObjectAdded 
				+= new System.EventHandler<RemoteObjectEventArgs<IDiplomacyOffer>>( OnDiplomacyOfferAdded );
			notificationManager.DiplomacyOffers.ObjectChanged 
				+= new System.EventHandler<RemoteObjectEventArgs<IDiplomacyOffer>>( OnDiplomacyOfferAdded );
			notificationManager.Messages.ObjectAdded 
				+= new System.EventHandler<RemoteObjectEventArgs<ITextNotification>>( OnMessageNotificationAdded );
			notificationManager.BattleResults.ObjectAdded
				+= new System.EventHandler<RemoteObjectEventArgs<IBattleResultInfo>>( OnBattleResultAdded );
			notificationManager.StoppedRoutes.ObjectAdded 
				+= new System.EventHandler<RemoteObjectEventArgs<IStoppedRouteInfo>>( OnStoppedRouteAdded );
			// The list serves only this build, and clearing it releases the notification
			// references.
			_notificationsToSort.Clear();

			_stateBehaviour.DeleteAllNotificationsClicked += OnDeleteAllNotificationsClicked;
		}

		/// <summary>
		/// Only offers for which GameHelpers.IsOfferToPlayer holds get a view. Handlers are
		/// attached only when the mailbox creates a new view, so a repeated offer id never
		/// subscribes twice.
		/// </summary>
		private void AddDiplomacyOffer( IDiplomacyOffer offer )
		{
			if( _stateBehaviour != null && GameHelpers.IsOfferToPlayer( offer ) )
			{
				IUserInfo userInfo = GameHelpers.GetDisplayedUserForOffer( offer );
				DiplomacyOfferBehaviour offerView = _stateBehaviour.AddDiplomacyOffer( GameResources, userInfo, offer );
				if( offerView != null )
				{
					offerView.UserInfoClicked += OnUserInfoClicked;
					offerView.ConfirmClicked += OnOfferViewConfirmClicked;
					offerView.RejectClicked += OnOfferViewRejectClicked;
				}
			}
		}

		/// <summary>
		/// A message is shown only when the current player is the recipient and the id is positive.
		/// The sender is looked up in _gameInfo.Users and passed as the displayed user.
		/// </summary>
		private void AddMessageNotification( ITextNotification notification )
		{
			IUserInfo player = _gameInfo.Player;
			if( _stateBehaviour != null && notification.RecipientUserId == player.Id && notification.Id > 0 )
			{
				IUserInfo userinfo = _gameInfo.Users.GetValue( notification.SenderUserId );
				MessageNotificationBehaviour messageView = _stateBehaviour.AddMessageNotification( notification, GameResources
					, userinfo );
				if( messageView != null )
				{
					messageView.DeleteClicked += OnNotificationViewDeleteClicked;
					messageView.VisitCapitalClicked += OnVisitCapitalClicked;
				}
			}
		}

		private void AddStoppedRouteNotification( IStoppedRouteInfo stoppedRouteInfo )
		{
			IUserInfo player = _gameInfo.Player;
			if( _stateBehaviour != null && stoppedRouteInfo.RecipientUserId == player.Id )
			{
				StoppedRouteNotificationBehaviour stoppedRouteView = _stateBehaviour.AddStoppedRouteNotification( stoppedRouteInfo );
				if( stoppedRouteView != null )
				{
					stoppedRouteView.DeleteClicked += OnStoppedRouteDeleteClicked;
					stoppedRouteView.ViewClicked += OnStoppedRouteViewClicked;
				}
			}
		}

		/// <summary>
		/// enemyId is whichever side of the battle is not the player, and the displayed name comes
		/// from that same side. For example, if player 7 attacked defender -1, enemyId is -1, the
		/// name becomes the localized bandits text and isBandits is passed as true. An empty name
		/// is replaced by the localized none-name text.
		/// </summary>
		private void AddBattleResultNotification( IBattleResultInfo notification )
		{
			if( _stateBehaviour != null )
			{
				IUserInfo player = _gameInfo.Player;
				bool isPlayerAttacker = player.Id == notification.AttackerUserId;
				int enemyId = isPlayerAttacker
					? notification.DefenderUserId
					: notification.AttackerUserId;
				IUserInfo userInfo = _gameInfo.Users.GetValue( enemyId );

				string notificationUserName = notification.AttackerUserName;
				if( isPlayerAttacker )
				{
					notificationUserName = notification.DefenderUserName;
				}

				// Check if notification is about bandits.
				if( enemyId == -1 )
				{
					notificationUserName = "users.bandits".Localized();
				}
				// If user name is missing then use none name string.
				if( string.IsNullOrEmpty( notificationUserName ) )
				{
					notificationUserName = "users.none_name".Localized();
				}

				BattleResultNotificationBehaviour battleResultView = _stateBehaviour.AddBattleResultNotification( 
					GameResources, _gameInfo, player, userInfo, notification, notificationUserName, enemyId == -1 );
				if( battleResultView != null )
				{
					battleResultView.UserInfoClicked += OnUserInfoClicked;
					battleResultView.DeleteClciked += OnBattleResultDeleteClciked;
				}
			}
		}

		private void OnBattleResultDeleteClciked( IBattleResultInfo notification )
		{
			_stateBehaviour.RemoveBattleNotification( notification );
			_gameCommands.BattleResult.DeleteBattleResult( notification );
		}

		private void OnNotificationViewDeleteClicked( ITextNotification message )
		{
			_gameCommands.Messages.RemoveMessage( message );
			_stateBehaviour.RemoveMessageNotification( message );
		}

		private void OnDiplomacyOfferAdded( object sender, RemoteObjectEventArgs<IDiplomacyOffer> e )
		{
			AddDiplomacyOffer( e.Object );
		}

		private void OnBattleResultAdded( object sender, RemoteObjectEventArgs<IBattleResultInfo> e )
		{
			AddBattleResultNotification( e.Object );
		}

		private void OnMessageNotificationAdded( object sender, RemoteObjectEventArgs<ITextNotification> e )
		{
			AddMessageNotification( e.Object );
		}

		private void OnStoppedRouteAdded( object sender, RemoteObjectEventArgs<IStoppedRouteInfo> e )
		{
			AddStoppedRouteNotification( e.Object );
		}

		/// <summary>
		/// Opens the user profile over this state, passing this state and the world name in its
		/// PushParams.
		/// </summary>
		private void OnUserInfoClicked( IUserInfo userInfo )
		{
			UserProfileState.PushParams pushParams = new UserProfileState.PushParams( userInfo, _gameAppTools, _gameInfo.World.Name, this, null, null );
			StateManager.PushState<UserProfileState>( pushParams );
		}

		/// <summary>
		/// The Pending check chooses between answering the offer and deleting it as a finished
		/// record. Both paths remove the view.
		/// </summary>
		private void OnOfferViewRejectClicked( IDiplomacyOffer offer )
		{
			// Check if notification is log or is it offer to current user.
			if( offer.OfferStatus == OfferStatusId.Pending )
			{
				_gameCommands.Diplomacy.RejectDiplomacyOffer( offer );
			}
			else
			{
				_gameCommands.Diplomacy.DeleteOffer( offer );
			}

			_stateBehaviour.RemoveDiplomacyOffer( offer );
		}

		private void OnOfferViewConfirmClicked( IDiplomacyOffer offer )
		{
			_gameCommands.Diplomacy.ConfirmDiplomacyOffer( offer );
			_stateBehaviour.RemoveDiplomacyOffer( offer );
		}

		/// <summary>
		/// Moves the camera to the obstacle that stopped the route, then closes the mailbox.
		/// </summary>
		private void OnStoppedRouteViewClicked( IStoppedRouteInfo stoppedRouteInfo )
		{
			_gameAppTools.MapNavigationTools.MoveCameraOnTile( stoppedRouteInfo.ObstaclePosition, 0.5f );
			Exit();
		}

		private void OnStoppedRouteDeleteClicked( IStoppedRouteInfo stoppedRouteInfo )
		{
			_gameCommands.Messages.RemoveMessage( stoppedRouteInfo );
			_stateBehaviour.RemoveStoppedRouteNotification( stoppedRouteInfo );
		}

		/// <summary>
		/// A null user, for example when the sender id was not found in Users, does nothing and
		/// leaves the window open.
		/// </summary>
		private void OnVisitCapitalClicked( IUserInfo userInfo )
		{
			if( userInfo != null )
			{
				_gameAppTools.MapNavigationTools.MoveCameraOnTile( userInfo.Realm.CapitalPosition, 0.5f );
				Exit();
			}
		}

		/// <summary>
		/// Only the Battles and Personal tab indices are handled; any other value does nothing.
		/// Views are removed locally and ids are sent in one batch per kind, with notificationsList
		/// reused between batches through Clear. Every item in the manager's collections is sent,
		/// including items that never got a view, because the Remove methods ignore unknown ids.
		/// </summary>
		private void OnDeleteAllNotificationsClicked( object sender, PrineFen.Foundation.DataEventArgs<int> e )
		{
			int tabIndex = e.Value;
			List<int> notificationsList = new List<int>();
			if( tabIndex == (int)MailboxTabId.Battles )
			{
				// Battle notifications.
				foreach( IBattleResultInfo notification in _gameInfo.NotificationManager.BattleResults )
				{
					notificationsList.Add( notification.Id );
					_stateBehaviour.RemoveBattleNotification( notification );
				}

				// Update server about this action.
				_gameCommands.BattleResult.DeleteBattleResults( notificationsList.ToArray() );
				notificationsList.Clear();
			}
			else if( tabIndex == (int)MailboxTabId.Personal )
			{
				NotificationManager notificationManager = _gameInfo.NotificationManager;

				// Diplomacy offers.
				IDiplomacyOfferCollection offers = notificationManager.DiplomacyOffers;
				foreach( IDiplomacyOffer offer in offers )
				{
					notificationsList.Add( offer.Id );
					_stateBehaviour.RemoveDiplomacyOffer( offer );
				}

				// Update server about these offers.
				_gameCommands.Diplomacy.DeleteOffers( notificationsList.ToArray() );
				notificationsList.Clear();

				// Other message notifications.
				foreach( ITextNotification mes in notificationManager.Messages )
				{
					if( !mes.IsSystem )
					{
						notificationsList.Add( mes.Id );
						_stateBehaviour.RemoveMessageNotification( mes );
					}
				}

				// Update server about these notifcations.
				_gameCommands.Messages.RemoveMessages( notificationsList.ToArray() );
				notificationsList.Clear();

				// Remove stoped route messages.
				foreach( IStoppedRouteInfo notification in notificationManager.StoppedRoutes )
				{
					// Stopped routes are not batched: each one gets its own RemoveMessage command
					// after its view is removed.
					_stateBehaviour.RemoveStoppedRouteNotification( notification );
					_gameCommands.Messages.RemoveMessage( notification );
				}
			}
		}

		/// <summary>
		/// Comes from PushParams and is used for camera moves and the profile push.
		/// </summary>
		private IGameAppTools _gameAppTools;
		private IGameCommands _gameCommands;

		// Data retrived from server and used in game.
		private GameInfo _gameInfo;

		private PushParams _pushParams;
		private MailboxBehaviour _stateBehaviour;
		/// <summary>
		/// Holds notifications only while OnLevelLoaded builds the views. 128 is just the initial
		/// capacity.
		/// </summary>
		private List<ITextNotification> _notificationsToSort = new List<ITextNotification>( 128 );
	}
}
