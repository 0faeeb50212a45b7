/*
 * Sends the player's name, avatar, emblem and chosen localization to the server; Initialize must
 * run first so that the server API is resolved.
 */
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
	internal class ProfileCommands : UnityMonoBehaviour, IGameCommands_Profile
	{
		private IServerApi _serverApi;

		private GameInfo _gameInfo;

		public void Initialize(GameInfo gameInfo)
		{
			_serverApi = ResolveDependency<IServerApi>();
			_gameInfo = gameInfo;
		}

		public void SaveUserInfo(IUserInfo user, string localization)
		{
			_serverApi.SavePlayerInfo(user.Name, localization, user.AvatarId, user.EmblemId);
		}
	}
}
