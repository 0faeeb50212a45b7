/*
 * Holds what a login returns: the user and a token, the client and resources versions with the
 * resources address, the world map as a remote resource with its hash, and two web socket
 * endpoints, one for the game and one for chat.
 */
namespace Garrolor.Game
{
	public sealed class LoginInfo
	{
		public UserInfoData User { get; set; }
		public string Token { get; set; }
		public VersionInfo ClientVersion { get; set; }
		public int ResourcesVersion { get; set; }
		public string ResourcesUrl { get; set; }
		public RemoteResourceInfo WorldMap { get; set; }
		public WsInfo WsInfo { get; set; }
		public WsInfo WsChatInfo { get; set; }
	}

	public struct VersionInfo
	{
		public int Major { get; set; }
		public int Minor { get; set; }
		public int BuildNumber { get; set; }
	}

	public sealed class RemoteResourceInfo
	{
		public string Url { get; set; }
		public string Hash { get; set; }
	}

	public struct WsInfo
	{
		public string WsAddress { get; set; }
		public int WsPort { get; set; }
		public int WsDisconnectTimeout { get; set; }
	}
}
