/*
 * Keeps the client's copies of users keyed by id, with the player as a fixed member. The
 * constructor records the player's id and level and adds the player's entry before any sync.
 * Chat-status and realm updates look each user up by id, skip ids that have no entry, and raise
 * one event for each user they change. The relation queries treat the player's id specially and
 * fall back to false, Undefined or 0 for ids that have no entry. OnObjectChanged compares the
 * player's level with the cached one, so PlayerLevelChanged fires only on a real change.
 */
using System;

namespace Garrolor.Game
{
	public sealed class UserInfoCollection : RemoteObjectCollection<IUserInfo, UserInfoData>, IUserInfoCollection
	{
		/// <summary>
		/// Set once at construction; Player, IsAlly, CanAttack, GetRelation and OnObjectChanged all
		/// compare against it.
		/// </summary>
		private readonly int _playerId;
		/// <summary>
		/// Last level seen for the player. OnObjectChanged compares against it, so an update that
		/// leaves the level unchanged raises no PlayerLevelChanged.
		/// </summary>
		private int _playerLevel;

		public event Action PlayerLevelChanged;
		public event EventHandler<UserEventArgs> UserChatOnlineStatusChanged;
		public event EventHandler<UserEventArgs> UserRealmChanged;

		public IUserInfo Player { get { return GetValue(_playerId); } }

		internal UserInfoCollection(UserInfoData player, long timestamp)
			: base(256)
		{
			_playerId = player.Id;
			_playerLevel = player.Level.Level;
			// The player goes in at construction, so Player resolves before the first Sync
			// arrives.
			AddOrUpdate(player, timestamp);
		}

		// The contacts don't list the player: a sync keeps him.
		public override void Sync(UserInfoData[] data, long timestamp)
		{
			// The predicate is false only for the player's id.
			Sync(data, timestamp, user => user.Id != _playerId);
		}

		public void UpdateChatOnlineStatuses(UserOnlineStatusInfo[] users, long timestamp)
		{
			if (users != null)
			{
				foreach (var user in users)
				{
					UpdateChatOnlineStatus(user, timestamp);
				}
			}
		}

		public void UpdateChatOnlineStatus(UserOnlineStatusInfo user, long timestamp)
		{
			// The cast drops entries that are not UserInfo as well as unknown ids; in both cases
			// nothing is updated and no event is raised.
			var info = GetValue(user.UserId) as UserInfo;
			if (info != null)
			{
				info.SyncChatStatus(user);
				UserChatOnlineStatusChanged?.Invoke(this, new UserEventArgs(info));
			}
		}

		public void UpdateRealmInfo(UserRealmInfo[] users, long timestamp)
		{
			if (users != null)
			{
				foreach (var realm in users)
				{
					var info = GetValue(realm.UserId);
					// The event is raised only when the realm's Sync returns true. Ids that have
					// no entry are skipped.
					if (info != null && info.Realm.Sync(realm, timestamp))
					{
						UserRealmChanged?.Invoke(this, new UserEventArgs(info));
					}
				}
			}
		}

		public bool IsAlly(int userId)
		{
			// The player counts as his own ally. An id with no entry is never an ally.
			return userId == _playerId || (GetValue(userId)?.IsAlly ?? false);
		}

		public bool IsEnemy(int userId)
		{
			return GetValue(userId)?.IsEnemy ?? false;
		}

		public bool IsNeutral(int userId)
		{
			// An id with no entry is neither ally nor enemy, so it is neutral.
			return !IsAlly(userId) && !IsEnemy(userId);
		}

		public bool CanAttack(int userId)
		{
			// Enemies and neutral users can be attacked; the player and allies cannot.
			return userId != _playerId && !IsAlly(userId);
		}

		public UserRelationTypeId GetRelation(int userId)
		{
			return userId == _playerId ? UserRelationTypeId.Player : GetValue(userId)?.Relation ?? UserRelationTypeId.Undefined;
		}

		public int GetEmblemId(int userId)
		{
			return GetValue(userId)?.EmblemId ?? 0;
		}

		public int GetAvatarId(int userId)
		{
			return GetValue(userId)?.AvatarId ?? 0;
		}

		protected override void OnObjectChanged(IUserInfo obj)
		{
			// Level changes of other users are ignored here. Only the player's level is tracked.
			if (obj.Id == _playerId && obj.Level.Level != _playerLevel)
			{
				_playerLevel = obj.Level.Level;
				PlayerLevelChanged?.Invoke();
			}
			base.OnObjectChanged(obj);
		}

		protected override IUserInfo CreateObject(UserInfoData data, long timestamp)
		{
			return new UserInfo(data, timestamp);
		}
	}
}
