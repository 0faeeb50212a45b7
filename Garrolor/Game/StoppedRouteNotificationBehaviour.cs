/*
 * A mailbox item for a stopped route: Initialize runs the base setup, keeps the route info and
 * shows the localized stop reason as its text. The view and delete buttons report that same info
 * through ViewClicked and DeleteClicked. The buttons are wired in Start and cleared in OnDestroy.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
	/// <summary>Mailbox item of a stopped route: why it stopped, view-the-obstacle and delete buttons.</summary>
	public class StoppedRouteNotificationBehaviour : NotificationBehaviour
	{
		[SerializeField, Header("Buttons")]
		Button _viewButton;
		[SerializeField]
		Button _deleteButton;

		public event Action<IStoppedRouteInfo> ViewClicked
		{
			add { _viewClicked += value; }
			remove { _viewClicked -= value; }
		}

		public event Action<IStoppedRouteInfo> DeleteClicked
		{
			add { _deleteClicked += value; }
			remove { _deleteClicked -= value; }
		}

		public void Initialize( IStoppedRouteInfo stoppedRouteInfo )
		{
			Initialize( stoppedRouteInfo, null, null, false );
			// Stored after the base call and read later by both button handlers.
			_stoppedRouteInfo = stoppedRouteInfo;
			// Replaces the message text with the localized stop reason.
			SetMessageText( MessageHelpers.GetLocalizedUnitRouteStopReason( stoppedRouteInfo.StopReason ), DefaultMessageColor );
		}

		void Start()
		{
			_viewButton.onClick.AddListener( OnViewClicked );
			_deleteButton.onClick.AddListener( OnDeleteClicked );
		}

		void OnDestroy()
		{
			_viewButton.onClick.RemoveAllListeners();
			_deleteButton.onClick.RemoveAllListeners();
			// Dropping the handlers keeps the destroyed item from holding its subscribers.
			_viewClicked = null;
			_deleteClicked = null;
		}

		private void OnViewClicked()
		{
			if( _viewClicked != null )
			{
				_viewClicked( _stoppedRouteInfo );
			}
		}

		private void OnDeleteClicked()
		{
			if( _deleteClicked != null )
			{
				_deleteClicked( _stoppedRouteInfo );
			}
		}

		IStoppedRouteInfo _stoppedRouteInfo;
		Action<IStoppedRouteInfo> _viewClicked;
		Action<IStoppedRouteInfo> _deleteClicked;
	}
}
