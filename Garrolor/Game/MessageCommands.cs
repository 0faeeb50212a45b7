/*
 * Sends message and chat requests to the server as Unity coroutines and, where a request succeeds,
 * applies its result to the notification manager or user list held in GameInfo. Initialize must
 * run before any command because it resolves the server API and stores the GameInfo.
 * RegisterTimedOperations then adds a recurring sync whose nested delegate fetches messages and
 * merges them into the notification manager. Sync forces that operation to run at once and does
 * nothing before registration or after unregistering, which OnDestroy also triggers. Sending a
 * message or chat line changes nothing locally when the request completes.
 */
using System;
using System.Collections.Generic;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
	internal class MessageCommands : UnityMonoBehaviour, IGameCommands_Messages
	{
		private IConsole _console;
		private IServerApi _serverApi;
		private IThreadManager _threadManager;
		private GameInfo _gameInfo;
		/// <summary>
		/// Handle for the recurring message sync; it is null until RegisterTimedOperations runs and
		/// null again after UnregisterTimedOperations, and Sync checks for that.
		/// </summary>
		private ITimedOperation _syncOp;

		public void Initialize(GameInfo gameInfo)
		{
			_console = ResolveDependency<IConsole>();
			_serverApi = ResolveDependency<IServerApi>();
			_threadManager = ResolveDependency<IThreadManager>();
			_gameInfo = gameInfo;
		}

		public ITimedOperationDelegate[] RegisterTimedOperations() 
		{
			SyncOperation syncDelegate = new SyncOperation(_serverApi, _gameInfo);
			_syncOp = _threadManager.TimedOperations.Add(300, 30, syncDelegate);
			
			// The returned delegate is the same instance that the thread manager runs.
			return new ITimedOperationDelegate[] { syncDelegate };
		}

		public void UnregisterTimedOperations()
		{
			// The null check makes repeated calls harmless, such as an explicit unregister
			// followed by OnDestroy.
			if (_syncOp != null)
			{
				_syncOp.Dispose();
				_syncOp = null;
			}
		}

		private void OnDestroy()
		{
			UnregisterTimedOperations();
		}

		public void SendMessage(int userId, string subject, string text)
		{
			StartCoroutine(SendMessageRequest(userId, subject, text));
		}

		public void RemoveMessage(ITextNotification message)
		{
			if (message == null) throw new ArgumentException("message");

			// Stopped-route notifications are dropped from StoppedRoutes directly with no server
			// request; every other notification goes through the server removal.
			if (message is IStoppedRouteInfo)
			{
				_gameInfo.NotificationManager.StoppedRoutes.Remove(message.Id);
			}
			else
			{
				RemoveMessages(new [] { message.Id });
			}
		}

		public void RemoveMessages(int[] messageIds)
		{
			// An empty array starts no coroutine and sends no request.
			if (messageIds.Length > 0)
			{
				StartCoroutine(RemoveMessageRequest(messageIds));
			}
		}

		public void CancelMessage(ITextNotification message)
		{
			StartCoroutine(CancelMessageRequest(message));
		}

		public void Sync()
		{
			if (_syncOp != null)
			{
				_syncOp.Run();
			}
		}

		public void SendChatMessage(int recipientId, string message)
		{
			StartCoroutine(SendChatMessageRequest(recipientId, message));
		}

		public void SetMuteFlag(int userId, bool value)
		{
			StartCoroutine(SetMuteFlagRequest(userId, value));
		}

		private class SyncOperation : ITimedOperationDelegate
		{
			private readonly IServerApi _serverApi;
			private readonly GameInfo _gameInfo;

			public SyncOperation(IServerApi serverApi, GameInfo gameInfo)
			{
				_serverApi = serverApi;
				_gameInfo = gameInfo;
			}

			public object OnOperationStarted(float timeSinceLastExecution)
			{
				// The pending GetMessages request is the wait handle that the thread manager later
				// hands to OnOperationCompleted.
				return _serverApi.GetMessages();
			}

			public bool OnOperationCompleted(object asyncWaithandle)
			{
				var objectOp = asyncWaithandle as IServerRequest<ServerApiData.DataArray<MessageInfoData>>;

				// A failed request leaves the local messages untouched, and the method returns
				// true either way.
				if (objectOp.IsCompletedSuccessfully)
				{
					var objects = objectOp.Result.Objects;
					if (objects != null)
					{
						_gameInfo.NotificationManager.Messages.Sync(objects, objectOp.Timestamp);
					}
				}

				return true;
			}

		}

		private System.Collections.IEnumerator SendMessageRequest(int userId, string subject, string text)
		{
			var request = _serverApi.CreateMessage(userId, subject, text);
			yield return request.WaitHandle;
		}

		private System.Collections.IEnumerator RemoveMessageRequest(int[] ids)
		{
			var request = _serverApi.RemoveMessages(ids);
			yield return request.WaitHandle;

			if (request.IsCompletedSuccessfully)
			{
				// Local messages are removed only after the server confirms, so a failed request
				// leaves the list as it was.
				_gameInfo.NotificationManager.Messages.Remove(ids);
			}
		}

		private System.Collections.IEnumerator CancelMessageRequest(ITextNotification message)
		{
			var request = _serverApi.CancelMessages(new [] {message.Id});
			yield return request.WaitHandle;

			if (request.IsCompletedSuccessfully)
			{
				_gameInfo.NotificationManager.Messages.Remove(message, request.Timestamp);
			}
		}

		private System.Collections.IEnumerator SendChatMessageRequest(int userId, string text)
		{
			var request = _serverApi.SendMessage(userId, text);
			yield return request.WaitHandle;
		}

		private System.Collections.IEnumerator SetMuteFlagRequest(int userId, bool value)
		{
			var request = _serverApi.MuteUsers(userId, value);
			yield return request.WaitHandle;

			if (request.IsCompletedSuccessfully)
			{
				// The mute response and its server timestamp refresh the users' chat status.
				_gameInfo.Users.UpdateChatOnlineStatus(request.Result, request.Timestamp);
			}
		}
	}
}
