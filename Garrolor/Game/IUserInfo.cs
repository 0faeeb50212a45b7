/*
 * Describes one user as the client sees them: identity, ratings, level, avatar and emblem,
 * relation to the local player, state, daily bonus, chat status and realm data. Only Name, Email,
 * AvatarId, EmblemId and Relation can be set. It is also a remote object instance and is
 * disposable.
 */
namespace Garrolor.Game
{
	public interface IUserInfo : IRemoteObjectInstance, IRemoteObject, System.IDisposable
	{
		// properties
		LevelInfo Level { get; }
		string Name { get; set; }
		string Email { get; set; }
		string FacebookId { get; }
		int GlobalRank { get; }
		int GlobalRating { get; }
		int PvpRating { get; }
		int AvatarId { get; set; }
		int EmblemId { get; set; }
		UserRelationTypeId Relation { get; set; }
		UserStateId State { get; }
		int TestGoupId { get; }
		int TutorialProgress { get; }

		bool IsPlayer { get; }
		bool IsEnemy { get; }
		bool IsAlly { get; }
		bool IsNeutralPalace { get; }


		IDailyBonusInfo DailyBonus { get; }
		IUserChatStatusInfo ChatStatus { get; }

		IUserRealmInfo Realm { get; }
	}
}
