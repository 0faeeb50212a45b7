/*
 * Mailbox item for a plain message. It fills the shared sender and time fields, builds the
 * localized text, and raises delete or visit-capital events when its buttons are pressed. The
 * handlers live in private delegates behind custom events and are dropped on destroy together with
 * the button listeners.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
	/// <summary>Mailbox item of a message: its text, delete and visit-the-sender's-capital buttons.</summary>
	public class MessageNotificationBehaviour : NotificationBehaviour
	{
		[SerializeField, Header("Buttons")]
		Button _deleteButton;
		[SerializeField]
		Button _visitCapitalButton;

		public event Action<ITextNotification> DeleteClicked
		{
			add { _deleteClicked += value; }
			remove { _deleteClicked -= value; }
		}

		public event Action<IUserInfo> VisitCapitalClicked
		{
			add { _visitCapitalClicked += value; }
			remove { _visitCapitalClicked -= value; }
		}

		/// <summary>
		/// The visit button is shown only when the sender is known; the delete event passes on the
		/// message given here.
		/// </summary>
		public void Initialize( ITextNotification message, IGameResources gameResources, IUserInfo userInfo )
		{
			Initialize( message, gameResources, userInfo, false );
			_message = message;

			if( _visitCapitalButton != null )
			{
				_visitCapitalButton.gameObject.SetActive( userInfo != null );
			}

			// The text is a text id under the notifications path, formatted like the toast of GameMapState.
			string text = ( "notifications_state.xml_path".Localized() + message.Text ).Localized();
			if( message.IsSystem )
			{
				if( message.TextArguments != null )
				{
					text = string.Format( text, message.TextArguments );
				}
			}
			else
			{
				text = string.Format( text, userInfo != null ? userInfo.Name : "users.none_name".Localized() );
			}
			SetMessageText( text, DefaultMessageColor );
		}

		void Start()
		{
			// Listeners are added here and removed in OnDestroy; the visit button is optional,
			// while the delete button is required.
			_deleteButton.onClick.AddListener( OnDeleteClicked );
			if( _visitCapitalButton != null )
			{
				_visitCapitalButton.onClick.AddListener( OnVisitCapitalClicked );
			}
		}

		void OnDestroy()
		{
			_deleteButton.onClick.RemoveAllListeners();
			if( _visitCapitalButton != null )
			{
				_visitCapitalButton.onClick.RemoveAllListeners();
			}
			_deleteClicked = null;
			_visitCapitalClicked = null;
		}

		private void OnDeleteClicked()
		{
			if( _deleteClicked != null )
			{
				_deleteClicked( _message );
			}
		}

		private void OnVisitCapitalClicked()
		{
			if( _visitCapitalClicked != null )
			{
				_visitCapitalClicked( UserInfo );
			}
		}

		ITextNotification _message;
		Action<ITextNotification> _deleteClicked;
		Action<IUserInfo> _visitCapitalClicked;
	}
}
