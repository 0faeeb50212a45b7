/*
 * Sends diplomacy requests to the server as Unity coroutines and mirrors the results into local
 * user relations and the notification manager's offer list. Initialize must run first, because
 * every coroutine uses the server API and notification manager it resolves. Declaring war and
 * dissolving an alliance change the relation at once and restore it if the request fails. Peace
 * and alliance offers leave the relation alone and, on success, add the returned offer to the
 * notifications. A separate timed operation, created by RegisterTimedOperations and disposed on
 * unregister or destroy, reloads the whole offer list every nine minutes.
 */
using System;
using System.Collections;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
	#region DiplomacyCommands
	
	internal class DiplomacyCommands : UnityMonoBehaviour, IGameCommands_Diplomacy, ITimedOperationsHolder
	{
		private IConsole _console;
		private IServerApi _serverApi;
		private IThreadManager _threadManager;
		private GameInfo _gameInfo;
		private NotificationManager _notificationManager;
		/// <summary>
		/// Handle returned by TimedOperations.Add; it is null before RegisterTimedOperations and
		/// after UnregisterTimedOperations, and Sync does nothing while it is null.
		/// </summary>
		private ITimedOperation _syncOp;

		#region Startup / Shutdown

		/// <summary>
		/// The notification manager is read from gameInfo here and cached, so the coroutines below
		/// keep using this instance.
		/// </summary>
		public void Initialize(GameInfo gameInfo)
		{
			_console = ResolveDependency<IConsole>();
			_serverApi = ResolveDependency<IServerApi>();
			_threadManager = ResolveDependency<IThreadManager>();
			_gameInfo = gameInfo;
			_notificationManager = _gameInfo.NotificationManager;
		}

		/// <summary>
		/// Only accepted offers change anything. The other party is whichever of sender and
		/// recipient is not the current player: with player 7, sender 7 and recipient 12 both
		/// resolve to user 12, and so do sender 12 and recipient 7. User 12 then gets the offer's
		/// Type. Unknown users are skipped. The player comes from GameInfo.Instance, so this static
		/// method works without an initialized component.
		/// </summary>
		public static void UpdateRelation(DiplomacyOfferData data, IUserInfoCollection users)
		{
			if (data.Status == OfferStatusId.Accepted)
			{
				int currentUserId = GameInfo.Instance.Player.Id;
				int userId = data.SenderUserId;
				if (userId == currentUserId)
				{
					userId = data.RecipientUserId;
				}
				IUserInfo user = users.GetValue(userId);
				if (user != null)
				{
					user.Relation = data.Type;
				}
			}
		}

		/// <summary>
		/// The operation runs every 540 seconds with a 30-second expiration, and its delegate is
		/// also handed back to the caller.
		/// </summary>
		public ITimedOperationDelegate[] RegisterTimedOperations()
		{
			SyncOperation operationDelegate = new SyncOperation(_serverApi, _gameInfo);
			const int intervalSec = 540;//9 min
			const int expirationIntervalSec = 30;
			_syncOp = _threadManager.TimedOperations.Add(intervalSec, expirationIntervalSec, operationDelegate);

			return new ITimedOperationDelegate[] { operationDelegate };
		}

		/// <summary>
		/// Nulling the handle after disposal means a second call, such as the one from OnDestroy,
		/// does nothing.
		/// </summary>
		public void UnregisterTimedOperations()
		{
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

		#endregion
		
		#region IGameCommands_Diplomacy impl

		/// <summary>
		/// War may be declared from any relation except War itself. Passing true changes the
		/// relation immediately, without waiting for the other side.
		/// </summary>
		public void DeclareWar(IUserInfo userInfo)
		{
			if (userInfo == null)
			{
				throw new ArgumentNullException("userInfo");
			}
			if (userInfo.Relation == UserRelationTypeId.War)
			{
				throw new ArgumentException(string.Format("User {0} has relation {1} already", userInfo.Id, UserRelationTypeId.War));
			}
			StartCoroutine(CreateDiplomacyOfferInternal(userInfo, UserRelationTypeId.War, true));
		}

		/// <summary>
		/// Peace can only be offered from War. The relation stays as it is, because the offer waits
		/// in the notifications until the other side answers.
		/// </summary>
		public void OfferPeace(IUserInfo userInfo)
		{
			if (userInfo == null)
			{
				throw new ArgumentNullException("userInfo");
			}
			if (userInfo.Relation == UserRelationTypeId.Neutral)
			{
				throw new ArgumentException(string.Format("User {0} has relation {1} already", userInfo.Id, UserRelationTypeId.Neutral));
			}
			if (userInfo.Relation != UserRelationTypeId.War)
			{
				throw new ArgumentException(string.Format("User {0} has invalid relation {1} to complete {2}", userInfo.Id, userInfo.Relation, "OfferPeace"));
			}
			StartCoroutine(CreateDiplomacyOfferInternal(userInfo, UserRelationTypeId.Neutral, false));
		}

		/// <summary>
		/// An alliance can only be offered from Neutral. As with peace, no local relation changes
		/// until acceptance.
		/// </summary>
		public void OfferAlliance(IUserInfo userInfo)
		{
			if (userInfo == null)
			{
				throw new ArgumentNullException("userInfo");
			}
			if (userInfo.Relation == UserRelationTypeId.Friends)
			{
				throw new ArgumentException(string.Format("User {0} has relation {1} already", userInfo.Id, UserRelationTypeId.Friends));
			}
			if (userInfo.Relation != UserRelationTypeId.Neutral)
			{
				throw new ArgumentException(string.Format("User {0} has invalid relation {1} to complete {2}", userInfo.Id, userInfo.Relation, "OfferAlliance"));
			}
			StartCoroutine(CreateDiplomacyOfferInternal(userInfo, UserRelationTypeId.Friends, false));
		}

		/// <summary>
		/// Dissolving works only from Friends and takes effect at once, setting Neutral locally
		/// before the server answers.
		/// </summary>
		public void DissolveAlliance(IUserInfo userInfo)
		{
			if (userInfo == null)
			{
				throw new ArgumentNullException("userInfo");
			}
			if (userInfo.Relation == UserRelationTypeId.Neutral)
			{
				throw new ArgumentException(string.Format("User {0} has relation {1} already", userInfo.Id, UserRelationTypeId.Neutral));
			}
			if (userInfo.Relation != UserRelationTypeId.Friends)
			{
				throw new ArgumentException(string.Format("User {0} has invalid relation {1} to complete {2}", userInfo.Id, userInfo.Relation, "DissolveAlliance"));
			}
			StartCoroutine(CreateDiplomacyOfferInternal(userInfo, UserRelationTypeId.Neutral, true));
		}

		/// <summary>
		/// Confirm and reject share one coroutine; the flag decides whether the relation is updated
		/// on success.
		/// </summary>
		public void ConfirmDiplomacyOffer(IDiplomacyOffer offer)
		{
			StartCoroutine(ConfirmDiplomacyOfferInternal(offer, true));
		}

		public void RejectDiplomacyOffer(IDiplomacyOffer offer)
		{
			StartCoroutine(ConfirmDiplomacyOfferInternal(offer, false));
		}

		/// <summary>
		/// Cancelling is handled as deleting the single offer by its id.
		/// </summary>
		public void CancelDiplomacyOffer(IDiplomacyOffer offer)
		{
			DeleteOffer(offer);
		}

		public void DeleteOffer(IDiplomacyOffer offer)
		{
			if (offer == null)
			{
				throw new ArgumentNullException("offer");
			}
			StartCoroutine(DeleteDiplomacyOfferInternal(new int[] { offer.Id }));
		}

		public void DeleteOffers(int[] offerIds)
		{
			if (offerIds == null)
			{
				throw new ArgumentNullException("offerIds");
			}
			// An empty array returns without any server request.
			if (offerIds.Length > 0)
			{
				StartCoroutine(DeleteDiplomacyOfferInternal(offerIds));
			}
		}

		/// <summary>
		/// Runs the periodic offer reload immediately instead of waiting for the next interval.
		/// </summary>
		public void Sync()
		{
			if (_syncOp != null)
			{
				_syncOp.Run();
			}
		}

		#endregion

		#region Async server api wrappers

		/// <summary>
		/// The old relation is captured before the change, so a failed request can restore it. On
		/// success with changeUserStatus false, the server's offer is added to the notifications
		/// with the server timestamp. With true, nothing is added.
		/// </summary>
		private IEnumerator CreateDiplomacyOfferInternal(IUserInfo userInfo, UserRelationTypeId status, bool changeUserStatus)
		{
			UserRelationTypeId oldStatus = userInfo.Relation;
			IServerRequest<DiplomacyOfferData> request = _serverApi.CreateDiplomacyOffer(userInfo.Id, status);
			if (changeUserStatus)
			{
				userInfo.Relation = status;
			}
			yield return request.WaitHandle;
			if (request.IsCompletedSuccessfully)
			{
				if (!changeUserStatus)
				{
					_notificationManager.DiplomacyOffers.Add(request.Result, request.Timestamp);
				}
			}
			else
			{
				userInfo.Relation = oldStatus;
			}
		}

		/// <summary>
		/// On success only the sender's relation is set, and only when confirmed. The offer is
		/// removed from the notifications in both cases. On failure, nothing local changes.
		/// </summary>
		private IEnumerator ConfirmDiplomacyOfferInternal(IDiplomacyOffer offer, bool isConfirmed)
		{
			IServerRequest request = _serverApi.ConfirmDiplomacyStatus(offer.Id, isConfirmed);
			yield return request.WaitHandle;
			if (request.IsCompletedSuccessfully)
			{
				IUserInfo user = _gameInfo.Users.GetValue(offer.SenderUserId);
				if (user != null && isConfirmed)
				{
					user.Relation = offer.OfferRelation;
				}
				_notificationManager.DiplomacyOffers.Remove(offer.Id);
			}
		}

		/// <summary>
		/// Offers leave the notification list only after the server confirms removal; if the
		/// request fails, they stay listed.
		/// </summary>
		private IEnumerator DeleteDiplomacyOfferInternal(int[] ids)
		{
			IServerRequest request = _serverApi.RemoveDiplomacyOffers(ids);
			yield return request.WaitHandle;
			if (request.IsCompletedSuccessfully)
			{
				_notificationManager.DiplomacyOffers.Remove(ids);
			}
		}

		#endregion

		#region SyncOperation

		/// <summary>
		/// Timed delegate: the start callback returns the server request as the wait object, and
		/// the completion callback receives that object back to read the result.
		/// </summary>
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
				return _serverApi.GetDiplomacyOffers();
			}

			/// <summary>
			/// A successful reply replaces the local offer list through Sync with the server
			/// timestamp, and a null Objects array leaves it untouched. The method returns true
			/// whether or not the request succeeded.
			/// </summary>
			public bool OnOperationCompleted(object asyncWaithandle)
			{
				IServerRequest<ServerApiData.DataArray<DiplomacyOfferData>> request = asyncWaithandle as IServerRequest<ServerApiData.DataArray<DiplomacyOfferData>>;
				if (request.IsCompletedSuccessfully)
				{
					DiplomacyOfferData[] data = request.Result.Objects;
					if (data != null)
					{
						_gameInfo.NotificationManager.DiplomacyOffers.Sync(data, request.Timestamp);
					}
				}
				return true;
			}
		}

		#endregion
	}

	#endregion
}
