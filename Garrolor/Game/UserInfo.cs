/*
 * Holds a user's profile as the last synced data object and reads most properties straight from
 * it, so each sync swaps them all at once. Realm details sync into a separate object kept across
 * syncs. Chat status is set apart from the profile by its own call. Daily bonus and chat status
 * are exposed as interfaces that the user implements itself.
 */
using System;

namespace Garrolor.Game
{
	public interface IDailyBonusInfo
	{
		bool IsAvaliable { get; }
	}

	public interface IUserChatStatusInfo
	{
		UserOnlineStatusId OnlineStatus { get; }
		bool MuteState { get; }
	}

	public sealed class UserInfo : RemoteObject, IUserInfo, IDailyBonusInfo, IUserChatStatusInfo
	{
		/// <summary>
		/// Starts as an empty data object, so a user built with no data does not hit a null on
		/// property reads.
		/// </summary>
		private UserInfoData _data = new UserInfoData();
		private readonly UserRealm _realm = new UserRealm();

		public LevelInfo Level { get { return _data.Level; } }
		/// <summary>
		/// Setters write into the current data object, so the next sync replaces these changes with
		/// the server's values.
		/// </summary>
		public string Name { get { return _data.Name; } set { _data.Name = value; } }
		public string Email { get { return _data.Email; } set { _data.Email = value; } }
		public string FacebookId { get { return _data.FacebookId; } }
		public int GlobalRank { get { return _data.Rank; } }
		public int GlobalRating { get { return _data.Rating; } }
		public int PvpRating { get { return _data.PvpRating; } }
		public int AvatarId { get { return _data.AvatarId; } set { _data.AvatarId = value; } }
		public int EmblemId { get { return _data.EmblemId; } set { _data.EmblemId = value; } }
		public UserRelationTypeId Relation { get { return _data.Relation; } set { _data.Relation = value; } }
		public UserStateId State { get { return _data.State; } }
		public int TestGoupId { get { return _data.TestGroupId; } }
		public int TutorialProgress { get { return _data.TutorialProgress; } }
		public UserNotificationId[] Notifications { get { return _data.Notifications; } }

		public bool IsPlayer { get { return Relation == UserRelationTypeId.Player || Relation == UserRelationTypeId.Self; } }
		public bool IsEnemy { get { return Relation == UserRelationTypeId.Enemy || Relation == UserRelationTypeId.War; } }
		public bool IsAlly { get { return Relation == UserRelationTypeId.Ally || Relation == UserRelationTypeId.Allies; } }
		/// <summary>
		/// Users with a negative id count as neutral palaces.
		/// </summary>
		public bool IsNeutralPalace { get { return Id < 0; } }

		public IDailyBonusInfo DailyBonus { get { return this; } }
		public IUserChatStatusInfo ChatStatus { get { return this; } }
		public IUserRealmInfo Realm { get { return _realm; } }

		bool IDailyBonusInfo.IsAvaliable { get { return _data.RealmInfo != null && _data.RealmInfo.DailyBonusAvailable; } }

		private UserOnlineStatusId _onlineStatus;
		public UserOnlineStatusId OnlineStatus { get { return _onlineStatus; } }

		private bool _muteState;
		public bool MuteState { get { return _muteState; } }

		internal UserInfo()
		{
		}

		internal UserInfo(UserInfoData data, long timestamp)
			: base(data, timestamp)
		{
			SyncUser(data, timestamp);
		}

		internal void SyncChatStatus(UserOnlineStatusInfo status)
		{
			_onlineStatus = status.Status;
			_muteState = status.MuteState;
		}

		protected override void SyncState(IRemoteObjectProxy data)
		{
			// The realm timestamp here is the object's current Version rather than a value from
			// the data.
			SyncUser((UserInfoData)data, Version);
		}

		private void SyncUser(UserInfoData data, long timestamp)
		{
			_data = data;
			// With no realm info in the data, the realm keeps its earlier values.
			if (data.RealmInfo != null)
			{
				_realm.Sync(data.RealmInfo, timestamp);
			}
		}
	}
}
