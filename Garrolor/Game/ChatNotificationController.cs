/*
 * Turns chat and contact events into on-screen notifications while its owning panel is visible.
 * Initialize subscribes to new messages and new users and replays existing chat messages once;
 * OnDestroy removes the subscriptions. Incoming messages are shown one by one, skipping the
 * player's own. New users are collected and shown as a single notification when the collect window
 * in Update runs out.
 */
using System.Collections.Generic;

using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

using UnityEngine;

namespace Garrolor.Game
{
	public class ChatNotificationController : UnityMonoBehaviour
	{
		[SerializeField]
		private float _collectTime = 1.0f;

		[ReadOnlyField]
		private float _accumulator;

		private readonly List<IUserInfo> _addUsers = new List<IUserInfo>(32);

		private IHideablePanel _owner;

		private INotificationService _notifications;

		private GameInfo _gameInfo;

		private int _playerId;

		public void Initialize(IHideablePanel owner)
		{
			_owner = owner;
			_notifications = ResolveDependency<INotificationService>();
			_gameInfo = GameInfo.Instance;
			_playerId = _gameInfo.Player.Id;
			_gameInfo.Chat.MessageAdded += OnMessageAdded;
			_gameInfo.Users.ObjectAdded += OnUsersObjectAdded;
			ShowOfflineMessages();
		}

		/// <summary>
		/// Static, so the replay happens once for all instances until ClearNotifications resets it;
		/// the flag is set even when the panel was hidden and nothing was shown.
		/// </summary>
		private static bool _isOfflineMessagesShown;

		public void ClearNotifications()
		{
			_isOfflineMessagesShown = false;
		}

		private void OnDestroy()
		{
			if (_gameInfo != null)
			{
				_gameInfo.Chat.MessageAdded -= OnMessageAdded;
				_gameInfo.Users.ObjectAdded -= OnUsersObjectAdded;
				_gameInfo = null;
			}
			
			_notifications = null;
			_owner = null;
		}

		private void Update()
		{
			// The accumulator stops at _collectTime, and only the first user of a new batch
			// restarts it. With 1.0 seconds, users added 0.2 and 0.7 seconds after the first are
			// shown together. The list is cleared even if the panel was hidden.
			if (_accumulator < _collectTime)
			{
				_accumulator += Time.deltaTime;
				if (_accumulator >= _collectTime)
				{
					ShoweUsersAdded();
					_addUsers.Clear();
				}
			}
		}

		private void ShowOfflineMessages()
		{
			if (!_isOfflineMessagesShown)
			{
				foreach (IChatMessage message in _gameInfo.Chat)
				{
					OnMessageAddedInternal(message);
				}
				_isOfflineMessagesShown = true;
			}
		}

		private void OnUsersObjectAdded(object sender, RemoteObjectEventArgs<IUserInfo> e)
		{
			if (_addUsers.Count == 0)
			{
				_accumulator = 0.0f;
			}
			_addUsers.Add(e.Object);
		}

		private void ShoweUsersAdded()
		{
			if (isActiveAndEnabled && _owner != null && _owner.Stat == HideablePanelStat.Visible)
			{
				int count = _addUsers.Count;
				// One user gets a notification with name and id; several get a single notification
				// carrying only their ids.
				if (count == 1)
				{
					IUserInfo newUser = _addUsers[0];
					NewContactNotificationArgs args = new NewContactNotificationArgs(newUser.Name, newUser.Id);
					_notifications.ShowNotification(args, NotificationScreenPositionId.Default);
				}
				else if (count > 1)
				{
					int[] userIds = new int[count];
					for (int i = 0; i < count; ++i)
					{
						userIds[i] = _addUsers[i].Id;
					}
					NewContactNotificationArgs args = new NewContactNotificationArgs(userIds);
					_notifications.ShowNotification(args, NotificationScreenPositionId.Default);
				}
			}
		}

		private void OnMessageAdded(object sender, MessageEventArgs e)
		{
			OnMessageAddedInternal(e.Message);
		}

		private void OnMessageAddedInternal(ITextMessage message)
		{
			if (message != null && isActiveAndEnabled && _owner != null && 
				_owner.Stat == HideablePanelStat.Visible && message.SenderUserId != _playerId)
			{
				IUserInfo sender = _gameInfo.Users.GetValue(message.SenderUserId);
				string name = sender != null ? sender.Name : UnityExtensions.Localized("users.none_name");
				ChatMessageNotificationArgs args = new ChatMessageNotificationArgs(name, message.Text, message.SenderUserId);
				_notifications.ShowNotification(args, NotificationScreenPositionId.Default);
			}
		}
	}
}
