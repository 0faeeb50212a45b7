/*
 * Holds IUserInfo entries built from UserInfoData and exposes the local Player. Batch and single
 * updates for chat online status and realm data each take a long timestamp. Lookups such as
 * IsAlly, CanAttack, GetRelation and GetAvatarId take an int user id. Events cover player level,
 * chat status and realm changes.
 */
using PrineFen.Foundation;
using System;

namespace Garrolor.Game
{
	public interface IUserInfoCollection : IRemoteObjectCollection<IUserInfo, UserInfoData>, IRemoteObjectEvents<IUserInfo>, IReadOnlyCollection<int, IUserInfo>
	{
		event Action PlayerLevelChanged;
		event EventHandler<UserEventArgs> UserChatOnlineStatusChanged;
		event EventHandler<UserEventArgs> UserRealmChanged;

		IUserInfo Player { get; }

		void UpdateChatOnlineStatuses(UserOnlineStatusInfo[] users, long timestamp);
		void UpdateChatOnlineStatus(UserOnlineStatusInfo user, long timestamp);
		void UpdateRealmInfo(UserRealmInfo[] users, long timestamp);
		bool IsAlly(int userId);
		bool IsEnemy(int userId);
		bool IsNeutral(int userId);
		bool CanAttack(int userId);
		UserRelationTypeId GetRelation(int userId);
		int GetEmblemId(int userId);
		int GetAvatarId(int userId);
	}
}
