/*
 * Data shapes for user information as it arrives. UserInfoData carries one user's profile, which
 * UserInfoCollection turns into UserInfo objects. UserOnlineStatusInfo feeds
 * UpdateChatOnlineStatus, while UserRankInfo and UserBankInfo carry ranking rows and banked
 * resources and heroes.
 */
namespace Garrolor.Game
{
	public sealed class UserInfoData : RemoteObjectData
	{
		public string Name { get; set; }
		public string Email { get; set; }
		public string Language { get; set; }
		public string FacebookId { get; set; }
		public int TestGroupId { get; set; }
		/// <summary>
		/// GetRelation reads this for every user other than the player.
		/// </summary>
		public UserRelationTypeId Relation { get; set; }
		public LevelInfo Level { get; set; }
		public int AvatarId { get; set; }
		public int EmblemId { get; set; }
		public UserStateId State { get; set; }
		public int Rating { get; set; }
		public int Rank { get; set; }
		public int PvpRating { get; set; }
		public UserNotificationId[] Notifications { get; set; }
		/// <summary>
		/// Realm details of this user, in the same shape that UpdateRealmInfo passes to a realm's
		/// Sync.
		/// </summary>
		public UserRealmInfo RealmInfo { get; set; }
		public int TutorialProgress { get; set; }
	}

	/// <summary>
	/// A struct, so reading Level from a user gives a copy. UserInfoCollection compares its Level
	/// field to detect level-ups.
	/// </summary>
	public struct LevelInfo
	{
		public int Level { get; set; }
		public int Xp { get; set; }
		public int LevelXp { get; set; }
	}

	public sealed class UserOnlineStatusInfo
	{
		public int UserId { get; set; }
		public UserOnlineStatusId Status { get; set; }
		public bool MuteState { get; set; }
	}

	public sealed class UserRankInfo
	{
		public int UserId { get; set; }
		public string Name { get; set; }
		public int Level { get; set; }
		public int AvatarId { get; set; }
		public int Rating { get; set; }
		public int PvpRating { get; set; }
		public int Rank { get; set; }
	}

	public sealed class UserBankInfo
	{
		public ResourceArray Resources { get; set; }
		public HeroInfoData[] Heroes { get; set; }
	}
}
