/*
 * Serves as the client's single gateway to the game backend, over HTTP requests and two WebSocket
 * connections. Each public API method builds a JSON body in the shared scratch StringBuilder,
 * attaches the stored session token and hands both to a request object. That object later calls
 * back into CreateWww or SendSocketRequest to send, and into DeserializeResponse to parse.
 * ProcessResponse picks a parser by the request-name string, and a login response also rewrites
 * the session token, socket endpoints and game server URL that later calls use. Socket frames are
 * split into replies, matched by requestId, and pushed events, which ProcessEvent forwards to the
 * registered event handler.
 */
using UnityEngine;
using UnityEngine.Networking;
using WebSocketSharp;
using SimpleJSON;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using System;
using System.Text;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using Garrolor.Game.Serialization;

namespace Garrolor.Game
{
	/// <summary>
	/// Implements IServerApi as a Unity service, so construction, dependency lookup and teardown
	/// follow the UnityServiceManager lifecycle. OnInitialize must run before any request is made,
	/// and Login must run before most game calls, because it sets the server URLs and creates the
	/// background deserializer. All requests share one StringBuilder and one NoData instance, so
	/// the members are written for use from one thread at a time.
	/// </summary>
	internal class WwwServerApi : UnityServiceManager, IServerApi
	{
		#region IServerApi interface

		/// <summary>
		/// Sends the first login call to the main server. The JSON body carries the access token,
		/// device identity, device description, client-local time and build code. Its "LoginMain"
		/// name routes the reply to DeserializeLoginInfo, and DeserializeResponse then takes the
		/// new session token, socket endpoints and world URL from the LoginInfo.
		/// </summary>
		public IServerRequest<LoginInfo> LoginMain(string apiAccessToken, string deviceId, string deviceType, string deviceInfo, string localTime, int buildCode)
		{
			HttpServerRequest<LoginInfo> request = new HttpServerRequest<LoginInfo>(this, "LoginMain", _mainServerUrl, "/main/main/login", null);
			// Clearing Length reuses the shared buffer instead of allocating. Every body builder
			// in this class starts this way, and ToString is taken before Execute, so logging or
			// URL building that reuses the buffer cannot corrupt the body.
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			// The boolean is false for the first field and true for each later one. That matches
			// the comma needed between members, so the finished text is a single JSON object with
			// its fields in this order.
			JsonHelpers.Serialize(_tmpStringBuilder, "apiAccessToken", false, apiAccessToken);
			JsonHelpers.Serialize(_tmpStringBuilder, "deviceId", true, deviceId);
			JsonHelpers.Serialize(_tmpStringBuilder, "deviceType", true, deviceType);
			JsonHelpers.Serialize(_tmpStringBuilder, "deviceInfo", true, deviceInfo);
			JsonHelpers.Serialize(_tmpStringBuilder, "localTime", true, localTime);
			JsonHelpers.Serialize(_tmpStringBuilder, "buildCode", true, buildCode);
			_tmpStringBuilder.Append('}');
			// The token is sent as a separate form field next to jsonData, not inside the JSON.
			// LogRequest masks this key as "***" when logging.
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		/// <summary>
		/// Passes the shared _tmpNoData as the result object, as every request here that returns
		/// nothing does. The "InitializePushNotifications" case in ProcessResponse therefore only
		/// breaks and leaves that object alone. The one-argument overload further down fills
		/// deviceType from ServerApiHelper.
		/// </summary>
		public IServerRequest InitializePushNotifications(string deviceType, string pushNotificationToken)
		{
			HttpServerRequest<ServerApiData.NoData> request = new HttpServerRequest<ServerApiData.NoData>(this, "InitializePushNotifications", _mainServerUrl, "/main/main/save-push-notification-token", _tmpNoData);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "deviceType", false, deviceType);
			JsonHelpers.Serialize(_tmpStringBuilder, "pushNotificationToken", true, pushNotificationToken);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		/// <summary>
		/// Sends only the token, with no jsonData field. Its reply needs no parsing beyond the
		/// common envelope handled by JsonHelpers.DeserializeServerResponse.
		/// </summary>
		public IServerRequest ClearUserNotifications()
		{
			HttpServerRequest<ServerApiData.NoData> request = new HttpServerRequest<ServerApiData.NoData>(this, "ClearUserNotifications", _mainServerUrl, "/main/main/clear-user-notifications", _tmpNoData);
			request.AddParam("token", _sessionToken);
			request.Execute();
			return request;
		}

		/// <summary>
		/// The reply's "worlds" array is parsed into the DataArray result's Objects, as the
		/// GetWorlds case in ProcessResponse shows. Like all main-server calls, it targets
		/// _mainServerUrl rather than the world URL set at login.
		/// </summary>
		public IServerRequest<ServerApiData.DataArray<WorldInfo>> GetWorlds()
		{
			HttpServerRequest<ServerApiData.DataArray<WorldInfo>> request = new HttpServerRequest<ServerApiData.DataArray<WorldInfo>>(this, "GetWorlds", _mainServerUrl, "/main/world/get-worlds", null);
			request.AddParam("token", _sessionToken);
			request.Execute();
			return request;
		}

		/// <summary>
		/// Main-server read with no body, whose parser fills the GlobalGameRulesData result in
		/// place.
		/// </summary>
		public IServerRequest<GlobalGameRulesData> GetGlobalGameRules()
		{
			HttpServerRequest<GlobalGameRulesData> request = new HttpServerRequest<GlobalGameRulesData>(this, "GetGlobalGameRules", _mainServerUrl, "/main/main/get-global-game-rules", null);
			request.AddParam("token", _sessionToken);
			request.Execute();
			return request;
		}

		/// <summary>
		/// Fetches the user's bank from the main server's world section. The reply is parsed into
		/// UserBankInfo from the response root.
		/// </summary>
		public IServerRequest<UserBankInfo> GetUserBank()
		{
			HttpServerRequest<UserBankInfo> request = new HttpServerRequest<UserBankInfo>(this, "GetUserBank", _mainServerUrl, "/main/world/get-bank", null);
			request.AddParam("token", _sessionToken);
			request.Execute();
			return request;
		}

		/// <summary>
		/// The same reply shape also arrives unasked as the WorldFinished socket event, which
		/// carries it under "data".
		/// </summary>
		public IServerRequest<WorldFinishInfo> GetWorldFinishInfo()
		{
			HttpServerRequest<WorldFinishInfo> request = new HttpServerRequest<WorldFinishInfo>(this, "GetWorldFinishInfo", _mainServerUrl, "/main/world/get-finish-info", null);
			request.AddParam("token", _sessionToken);
			request.Execute();
			return request;
		}

		/// <summary>
		/// Pages through the global rating with startIndex and count. ProcessResponse parses the
		/// rank array from the response root itself, not from a named child key, unlike most array
		/// replies here.
		/// </summary>
		public IServerRequest<ServerApiData.DataArray<UserRankInfo>> GetGlobalRatingInfo(int startIndex, int count)
		{
			HttpServerRequest<ServerApiData.DataArray<UserRankInfo>> request = new HttpServerRequest<ServerApiData.DataArray<UserRankInfo>>(this, "GetGlobalRatingInfo", _mainServerUrl, "/main/main/get-global-rating-info", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "startIndex", false, startIndex);
			JsonHelpers.Serialize(_tmpStringBuilder, "count", true, count);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		/// <summary>
		/// Email registration against the main server. The password is serialized into jsonData as
		/// plain JSON text, and only the token key is masked when requests are logged.
		/// </summary>
		public IServerRequest<UserInfoData> RegisterEmailMain(string email, string password)
		{
			HttpServerRequest<UserInfoData> request = new HttpServerRequest<UserInfoData>(this, "RegisterEmailMain", _mainServerUrl, "/main/auth/auth-by-email", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "email", false, email);
			JsonHelpers.Serialize(_tmpStringBuilder, "password", true, password);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		/// <summary>
		/// Sends only the facebookId field. The reply fills a UserInfoData, the same as the email
		/// variant.
		/// </summary>
		public IServerRequest<UserInfoData> RegisterFacebookMain(string facebookId)
		{
			HttpServerRequest<UserInfoData> request = new HttpServerRequest<UserInfoData>(this, "RegisterFacebookMain", _mainServerUrl, "/main/auth/auth-by-fb", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "facebookId", false, facebookId);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		/// <summary>
		/// Second login step, sent to _gameServerUrl. The public four-argument overload points that
		/// field at the chosen world and swaps a null heroes array for an empty one before calling
		/// here. The LoginInfo reply goes through the same login handling in DeserializeResponse,
		/// so it can replace the session token and socket endpoints again.
		/// </summary>
		public IServerRequest<LoginInfo> LoginWorld(string deviceId, ResourceArray resources, int[] heroes)
		{
			HttpServerRequest<LoginInfo> request = new HttpServerRequest<LoginInfo>(this, "LoginWorld", _gameServerUrl, "/game/world/login", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "deviceId", false, deviceId);
			JsonHelpers.Serialize(_tmpStringBuilder, "resources", true, resources);
			JsonHelpers.Serialize(_tmpStringBuilder, "heroes", true, heroes);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		/// <summary>
		/// Leaving a world returns the user's data, parsed as UserInfoData. This call does not
		/// reset _gameServerUrl.
		/// </summary>
		public IServerRequest<UserInfoData> ExitWorld()
		{
			HttpServerRequest<UserInfoData> request = new HttpServerRequest<UserInfoData>(this, "ExitWorld", _gameServerUrl, "/game/world/exit", null);
			request.AddParam("token", _sessionToken);
			request.Execute();
			return request;
		}

		/// <summary>
		/// Reads the current world's description from the game server, with the same parser that
		/// handles WorldUpdated events.
		/// </summary>
		public IServerRequest<WorldInfo> GetWorldInfo()
		{
			HttpServerRequest<WorldInfo> request = new HttpServerRequest<WorldInfo>(this, "GetWorldInfo", _gameServerUrl, "/game/world/get-info", null);
			request.AddParam("token", _sessionToken);
			request.Execute();
			return request;
		}

		/// <summary>
		/// Email registration on the game server, with the same body as RegisterEmailMain but a
		/// different URL base and request name. Each name needs its own case in ProcessResponse.
		/// </summary>
		public IServerRequest<UserInfoData> RegisterEmail(string email, string password)
		{
			HttpServerRequest<UserInfoData> request = new HttpServerRequest<UserInfoData>(this, "RegisterEmail", _gameServerUrl, "/game/auth/auth-by-email", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "email", false, email);
			JsonHelpers.Serialize(_tmpStringBuilder, "password", true, password);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		public IServerRequest<UserInfoData> RegisterFacebook(string facebookId)
		{
			HttpServerRequest<UserInfoData> request = new HttpServerRequest<UserInfoData>(this, "RegisterFacebook", _gameServerUrl, "/game/auth/auth-by-fb", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "facebookId", false, facebookId);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		/// <summary>
		/// Game-server reset with no payload and no parsed result.
		/// </summary>
		public IServerRequest ResetGame()
		{
			HttpServerRequest<ServerApiData.NoData> request = new HttpServerRequest<ServerApiData.NoData>(this, "ResetGame", _gameServerUrl, "/game/user/game-reset", _tmpNoData);
			request.AddParam("token", _sessionToken);
			request.Execute();
			return request;
		}

		public IServerRequest<GameRulesData> GetGameRules()
		{
			HttpServerRequest<GameRulesData> request = new HttpServerRequest<GameRulesData>(this, "GetGameRules", _gameServerUrl, "/game/realm/get-game-rules", null);
			request.AddParam("token", _sessionToken);
			request.Execute();
			return request;
		}

		/// <summary>
		/// Full state pull from the game server, parsed into SyncData. SetViewRect below returns
		/// the same shape.
		/// </summary>
		public IServerRequest<SyncData> Sync()
		{
			HttpServerRequest<SyncData> request = new HttpServerRequest<SyncData>(this, "Sync", _gameServerUrl, "/game/realm/sync", null);
			request.AddParam("token", _sessionToken);
			request.Execute();
			return request;
		}

		/// <summary>
		/// Sends the visible tile rectangle and gets back SyncData, so moving the view doubles as a
		/// partial sync.
		/// </summary>
		public IServerRequest<SyncData> SetViewRect(TileIdRect viewRect)
		{
			HttpServerRequest<SyncData> request = new HttpServerRequest<SyncData>(this, "SetViewRect", _gameServerUrl, "/game/map/set-tile-view-rect", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "viewRect", false, viewRect);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		/// <summary>
		/// Creates the player's realm at a tile. TileId is handed to the JsonHelpers.Serialize
		/// overload for that type, so its JSON form is decided there.
		/// </summary>
		public IServerRequest<RealmStateInfo> CreateRealm(TileId position)
		{
			HttpServerRequest<RealmStateInfo> request = new HttpServerRequest<RealmStateInfo>(this, "CreateRealm", _gameServerUrl, "/game/realm/create", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "position", false, position);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		/// <summary>
		/// Moves a group straight to a target tile. The reply is parsed as UnitHeroState, the same
		/// shape SetGarrisonStatus returns.
		/// </summary>
		public IServerRequest<UnitHeroState> MoveGroupInstantly(int groupId, TileId targetPosition)
		{
			HttpServerRequest<UnitHeroState> request = new HttpServerRequest<UnitHeroState>(this, "MoveGroupInstantly", _gameServerUrl, "/game/realm/move-realm-creator-group", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "groupId", false, groupId);
			JsonHelpers.Serialize(_tmpStringBuilder, "targetPosition", true, targetPosition);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		/// <summary>
		/// Same paging body as GetGlobalRatingInfo, but sent to the game server, and its rank array
		/// is also read from the response root.
		/// </summary>
		public IServerRequest<ServerApiData.DataArray<UserRankInfo>> GetRealmRatingInfo(int startIndex, int count)
		{
			HttpServerRequest<ServerApiData.DataArray<UserRankInfo>> request = new HttpServerRequest<ServerApiData.DataArray<UserRankInfo>>(this, "GetRealmRatingInfo", _gameServerUrl, "/game/realm/get-rating-info", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "startIndex", false, startIndex);
			JsonHelpers.Serialize(_tmpStringBuilder, "count", true, count);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		public IServerRequest<RealmInfoData> GetRealmInfo()
		{
			HttpServerRequest<RealmInfoData> request = new HttpServerRequest<RealmInfoData>(this, "GetRealmInfo", _gameServerUrl, "/game/realm/get-info", null);
			request.AddParam("token", _sessionToken);
			request.Execute();
			return request;
		}

		public IServerRequest<RealmStatisticsData> GetRealmStatistics()
		{
			HttpServerRequest<RealmStatisticsData> request = new HttpServerRequest<RealmStatisticsData>(this, "GetRealmStatistics", _gameServerUrl, "/game/realm/get-statistics", null);
			request.AddParam("token", _sessionToken);
			request.Execute();
			return request;
		}

		/// <summary>
		/// Has no body. The updated user data comes back as UserInfoData.
		/// </summary>
		public IServerRequest<UserInfoData> CollectDailyBonus()
		{
			HttpServerRequest<UserInfoData> request = new HttpServerRequest<UserInfoData>(this, "CollectDailyBonus", _gameServerUrl, "/game/realm/collect-daily-bonus", null);
			request.AddParam("token", _sessionToken);
			request.Execute();
			return request;
		}

		/// <summary>
		/// Despite the route's wording, the reply is parsed as a full UserInfoData under the name
		/// "GetPlayerInfo".
		/// </summary>
		public IServerRequest<UserInfoData> GetPlayerInfo()
		{
			HttpServerRequest<UserInfoData> request = new HttpServerRequest<UserInfoData>(this, "GetPlayerInfo", _gameServerUrl, "/game/user/has-identity", null);
			request.AddParam("token", _sessionToken);
			request.Execute();
			return request;
		}

		/// <summary>
		/// Saves profile fields in the order name, language, avatarId, emblemId. The reply is not
		/// parsed beyond its envelope.
		/// </summary>
		public IServerRequest SavePlayerInfo(string name, string language, int avatarId, int emblemId)
		{
			HttpServerRequest<ServerApiData.NoData> request = new HttpServerRequest<ServerApiData.NoData>(this, "SavePlayerInfo", _gameServerUrl, "/game/user/save-user-info", _tmpNoData);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "name", false, name);
			JsonHelpers.Serialize(_tmpStringBuilder, "language", true, language);
			JsonHelpers.Serialize(_tmpStringBuilder, "avatarId", true, avatarId);
			JsonHelpers.Serialize(_tmpStringBuilder, "emblemId", true, emblemId);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		public IServerRequest<ServerApiData.DataArray<UserInfoData>> GetContacts()
		{
			HttpServerRequest<ServerApiData.DataArray<UserInfoData>> request = new HttpServerRequest<ServerApiData.DataArray<UserInfoData>>(this, "GetContacts", _gameServerUrl, "/game/user/contacts", null);
			request.AddParam("token", _sessionToken);
			request.Execute();
			return request;
		}

		/// <summary>
		/// Enums such as RealmUpgradeId are sent as their member name through ToString, not as the
		/// numeric value. Renaming an enum member therefore changes the wire text.
		/// </summary>
		public IServerRequest<RealmUpgradeData> StartRealmUpgrade(int buildingId, RealmUpgradeId type)
		{
			HttpServerRequest<RealmUpgradeData> request = new HttpServerRequest<RealmUpgradeData>(this, "StartRealmUpgrade", _gameServerUrl, "/game/realm/upgrade", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "buildingId", false, buildingId);
			JsonHelpers.Serialize(_tmpStringBuilder, "type", true, type.ToString());
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		/// <summary>
		/// Cancel, boost and start of a realm upgrade all parse into RealmUpgradeData. Only the
		/// taskId differs in the body.
		/// </summary>
		public IServerRequest<RealmUpgradeData> CancelRealmUpgrade(int taskId)
		{
			HttpServerRequest<RealmUpgradeData> request = new HttpServerRequest<RealmUpgradeData>(this, "CancelRealmUpgrade", _gameServerUrl, "/game/realm/cancel", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "taskId", false, taskId);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		public IServerRequest<RealmUpgradeData> BoostRealmUpgrade(int taskId)
		{
			HttpServerRequest<RealmUpgradeData> request = new HttpServerRequest<RealmUpgradeData>(this, "BoostRealmUpgrade", _gameServerUrl, "/game/realm/boost-upgrade", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "taskId", false, taskId);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		/// <summary>
		/// Unit upgrades mirror realm upgrades. The unit type is sent by enum name, and the reply
		/// is UnitUpgradeData.
		/// </summary>
		public IServerRequest<UnitUpgradeData> UpgradeUnit(int buildingId, UnitTypeId unitType)
		{
			HttpServerRequest<UnitUpgradeData> request = new HttpServerRequest<UnitUpgradeData>(this, "UpgradeUnit", _gameServerUrl, "/game/user-realm/upgrade-unit", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "buildingId", false, buildingId);
			JsonHelpers.Serialize(_tmpStringBuilder, "unitType", true, unitType.ToString());
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		public IServerRequest<UnitUpgradeData> CancelUnitUpgrade(int taskId)
		{
			HttpServerRequest<UnitUpgradeData> request = new HttpServerRequest<UnitUpgradeData>(this, "CancelUnitUpgrade", _gameServerUrl, "/game/user-realm/cancel-unit-upgrade", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "taskId", false, taskId);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		public IServerRequest<UnitUpgradeData> BoostUnitUpgrade(int taskId)
		{
			HttpServerRequest<UnitUpgradeData> request = new HttpServerRequest<UnitUpgradeData>(this, "BoostUnitUpgrade", _gameServerUrl, "/game/user-realm/boost-unit-upgrade", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "taskId", false, taskId);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		/// <summary>
		/// Travels over the chat WebSocket instead of HTTP. _gameServerUrl plus the path is passed
		/// as the url that SendSocketRequest embeds in the frame. The reply comes back as a socket
		/// message carrying the same requestId.
		/// </summary>
		public IServerRequest SendMessage(int userId, string text)
		{
			SocketServerRequest<ServerApiData.NoData> request = new SocketServerRequest<ServerApiData.NoData>(this, _chatSocket, "SendMessage", _gameServerUrl, "/game/chat/send", _tmpNoData);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "userId", false, userId);
			JsonHelpers.Serialize(_tmpStringBuilder, "text", true, text);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		/// <summary>
		/// Chat-socket request whose reply lists users under "users". The ChatOnlineStatusUpdated
		/// event later pushes the same array unasked.
		/// </summary>
		public IServerRequest<ServerApiData.DataArray<UserOnlineStatusInfo>> GetChatOnlineStatus()
		{
			SocketServerRequest<ServerApiData.DataArray<UserOnlineStatusInfo>> request = new SocketServerRequest<ServerApiData.DataArray<UserOnlineStatusInfo>>(this, _chatSocket, "GetChatOnlineStatus", _gameServerUrl, "/game/chat/online", null);
			request.AddParam("token", _sessionToken);
			request.Execute();
			return request;
		}

		/// <summary>
		/// Chat-socket call that sets one user's mute flag. It returns that user's
		/// UserOnlineStatusInfo.
		/// </summary>
		public IServerRequest<UserOnlineStatusInfo> MuteUsers(int userId, bool muteState)
		{
			SocketServerRequest<UserOnlineStatusInfo> request = new SocketServerRequest<UserOnlineStatusInfo>(this, _chatSocket, "MuteUsers", _gameServerUrl, "/game/chat/set-mute", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "userId", false, userId);
			JsonHelpers.Serialize(_tmpStringBuilder, "muteState", true, muteState);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		/// <summary>
		/// Mail-style message with a subject, sent over HTTP unlike chat. The created message comes
		/// back as MessageInfoData.
		/// </summary>
		public IServerRequest<MessageInfoData> CreateMessage(int userId, string subject, string text)
		{
			HttpServerRequest<MessageInfoData> request = new HttpServerRequest<MessageInfoData>(this, "CreateMessage", _gameServerUrl, "/game/message/send", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "userId", false, userId);
			JsonHelpers.Serialize(_tmpStringBuilder, "subject", true, subject);
			JsonHelpers.Serialize(_tmpStringBuilder, "text", true, text);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		/// <summary>
		/// Takes an array of message ids, serialized as a JSON array under "messages". The remove
		/// and cancel variants differ only in path and request name.
		/// </summary>
		public IServerRequest RemoveMessages(int[] messages)
		{
			HttpServerRequest<ServerApiData.NoData> request = new HttpServerRequest<ServerApiData.NoData>(this, "RemoveMessages", _gameServerUrl, "/game/message/remove", _tmpNoData);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "messages", false, messages);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		public IServerRequest CancelMessages(int[] messages)
		{
			HttpServerRequest<ServerApiData.NoData> request = new HttpServerRequest<ServerApiData.NoData>(this, "CancelMessages", _gameServerUrl, "/game/message/cancel", _tmpNoData);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "messages", false, messages);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		public IServerRequest<ServerApiData.DataArray<MessageInfoData>> GetMessages()
		{
			HttpServerRequest<ServerApiData.DataArray<MessageInfoData>> request = new HttpServerRequest<ServerApiData.DataArray<MessageInfoData>>(this, "GetMessages", _gameServerUrl, "/game/message/get", null);
			request.AddParam("token", _sessionToken);
			request.Execute();
			return request;
		}

		/// <summary>
		/// Reads battle reports, whose parser takes the "battles" array from the reply.
		/// </summary>
		public IServerRequest<ServerApiData.DataArray<BattleResultInfoData>> GetBattleResults()
		{
			HttpServerRequest<ServerApiData.DataArray<BattleResultInfoData>> request = new HttpServerRequest<ServerApiData.DataArray<BattleResultInfoData>>(this, "GetBattleResults", _gameServerUrl, "/game/battle-result/get", null);
			request.AddParam("token", _sessionToken);
			request.Execute();
			return request;
		}

		public IServerRequest RemoveBattleResults(int[] battles)
		{
			HttpServerRequest<ServerApiData.NoData> request = new HttpServerRequest<ServerApiData.NoData>(this, "RemoveBattleResults", _gameServerUrl, "/game/battle-result/remove", _tmpNoData);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "battles", false, battles);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		/// <summary>
		/// The relation type is sent by enum name. The reply is the created offer, which
		/// GetDiplomacyOffers and the DiplomacyOffersAddedOrUpdated event also carry.
		/// </summary>
		public IServerRequest<DiplomacyOfferData> CreateDiplomacyOffer(int userId, UserRelationTypeId status)
		{
			HttpServerRequest<DiplomacyOfferData> request = new HttpServerRequest<DiplomacyOfferData>(this, "CreateDiplomacyOffer", _gameServerUrl, "/game/war-peace/offer-diplomacy-status", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "userId", false, userId);
			JsonHelpers.Serialize(_tmpStringBuilder, "status", true, status.ToString());
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		public IServerRequest RemoveDiplomacyOffers(int[] offers)
		{
			HttpServerRequest<ServerApiData.NoData> request = new HttpServerRequest<ServerApiData.NoData>(this, "RemoveDiplomacyOffers", _gameServerUrl, "/game/war-peace/remove-diplomacy-offers", _tmpNoData);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "offers", false, offers);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		public IServerRequest CancelDiplomacyOffers(int[] offers)
		{
			HttpServerRequest<ServerApiData.NoData> request = new HttpServerRequest<ServerApiData.NoData>(this, "CancelDiplomacyOffers", _gameServerUrl, "/game/war-peace/cancel-diplomacy-offer", _tmpNoData);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "offers", false, offers);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		public IServerRequest<ServerApiData.DataArray<DiplomacyOfferData>> GetDiplomacyOffers()
		{
			HttpServerRequest<ServerApiData.DataArray<DiplomacyOfferData>> request = new HttpServerRequest<ServerApiData.DataArray<DiplomacyOfferData>>(this, "GetDiplomacyOffers", _gameServerUrl, "/game/war-peace/get-diplomacy-offers", null);
			request.AddParam("token", _sessionToken);
			request.Execute();
			return request;
		}

		/// <summary>
		/// Answers an offer by id with a boolean status. The reply is only checked through its
		/// envelope.
		/// </summary>
		public IServerRequest ConfirmDiplomacyStatus(int id, bool status)
		{
			HttpServerRequest<ServerApiData.NoData> request = new HttpServerRequest<ServerApiData.NoData>(this, "ConfirmDiplomacyStatus", _gameServerUrl, "/game/war-peace/confirm-diplomacy-status", _tmpNoData);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "id", false, id);
			JsonHelpers.Serialize(_tmpStringBuilder, "status", true, status);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		/// <summary>
		/// Both resource types go out as enum names with the amount between them. Nothing is parsed
		/// back, so callers learn the new balances through sync or events.
		/// </summary>
		public IServerRequest Trade(ResourceTypeId sellResource, int sellResourceAmount, ResourceTypeId purchaseResource)
		{
			HttpServerRequest<ServerApiData.NoData> request = new HttpServerRequest<ServerApiData.NoData>(this, "Trade", _gameServerUrl, "/game/market/trade", _tmpNoData);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "sellResource", false, sellResource.ToString());
			JsonHelpers.Serialize(_tmpStringBuilder, "sellResourceAmount", true, sellResourceAmount);
			JsonHelpers.Serialize(_tmpStringBuilder, "purchaseResource", true, purchaseResource.ToString());
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		/// <summary>
		/// Accepts one market offer by id and returns the updated offer.
		/// </summary>
		public IServerRequest<MarketOfferData> UseMarketOffer(int offerId)
		{
			HttpServerRequest<MarketOfferData> request = new HttpServerRequest<MarketOfferData>(this, "UseMarketOffer", _gameServerUrl, "/game/market/use-offer", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "offerId", false, offerId);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		public IServerRequest<ServerApiData.DataArray<MarketOfferData>> GetMarketOffers()
		{
			HttpServerRequest<ServerApiData.DataArray<MarketOfferData>> request = new HttpServerRequest<ServerApiData.DataArray<MarketOfferData>>(this, "GetMarketOffers", _gameServerUrl, "/game/market/offers", null);
			request.AddParam("token", _sessionToken);
			request.Execute();
			return request;
		}

		/// <summary>
		/// Reset returns the fresh offer list in the same "offers" array shape as GetMarketOffers.
		/// </summary>
		public IServerRequest<ServerApiData.DataArray<MarketOfferData>> ResetMarketOffers()
		{
			HttpServerRequest<ServerApiData.DataArray<MarketOfferData>> request = new HttpServerRequest<ServerApiData.DataArray<MarketOfferData>>(this, "ResetMarketOffers", _gameServerUrl, "/game/market/reset", null);
			request.AddParam("token", _sessionToken);
			request.Execute();
			return request;
		}

		/// <summary>
		/// Lists purchasable workers, parsed as WorkerStoreInfo. BuyWorker returns the same shape
		/// after a purchase.
		/// </summary>
		public IServerRequest<WorkerStoreInfo> GetWorkers()
		{
			HttpServerRequest<WorkerStoreInfo> request = new HttpServerRequest<WorkerStoreInfo>(this, "GetWorkers", _gameServerUrl, "/game/internal-store/products", null);
			request.AddParam("token", _sessionToken);
			request.Execute();
			return request;
		}

		public IServerRequest<WorkerStoreInfo> BuyWorker(int productId)
		{
			HttpServerRequest<WorkerStoreInfo> request = new HttpServerRequest<WorkerStoreInfo>(this, "BuyWorker", _gameServerUrl, "/game/internal-store/buy", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "productId", false, productId);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		/// <summary>
		/// Sends a free-form type string rather than an enum.
		/// </summary>
		public IServerRequest DisableSales(string type)
		{
			HttpServerRequest<ServerApiData.NoData> request = new HttpServerRequest<ServerApiData.NoData>(this, "DisableSales", _gameServerUrl, "/game/internal-store/sale-disable", _tmpNoData);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "type", false, type);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		public IServerRequest<StoreInfo> GetStoreItems()
		{
			HttpServerRequest<StoreInfo> request = new HttpServerRequest<StoreInfo>(this, "GetStoreItems", _gameServerUrl, "/game/store/get", null);
			request.AddParam("token", _sessionToken);
			request.Execute();
			return request;
		}

		/// <summary>
		/// The store enum is sent by name together with the product id. The reply supplies an order
		/// id that callers can use before ValidatePurchase.
		/// </summary>
		public IServerRequest<StoreOrderId> GetStoreOrderId(StoreId store, string productId)
		{
			HttpServerRequest<StoreOrderId> request = new HttpServerRequest<StoreOrderId>(this, "GetStoreOrderId", _gameServerUrl, "/game/store/get-order", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "store", false, store.ToString());
			JsonHelpers.Serialize(_tmpStringBuilder, "productId", true, productId);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		/// <summary>
		/// Forwards the store's transaction id and receipt text for checking by the server. The
		/// StoreResult parser decides the outcome.
		/// </summary>
		public IServerRequest<StoreResult> ValidatePurchase(StoreId store, string productId, string transactionId, string receipt)
		{
			HttpServerRequest<StoreResult> request = new HttpServerRequest<StoreResult>(this, "ValidatePurchase", _gameServerUrl, "/game/store/purchase", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "store", false, store.ToString());
			JsonHelpers.Serialize(_tmpStringBuilder, "productId", true, productId);
			JsonHelpers.Serialize(_tmpStringBuilder, "transactionId", true, transactionId);
			JsonHelpers.Serialize(_tmpStringBuilder, "receipt", true, receipt);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		/// <summary>
		/// Queues unit creation in a building. The spawn task comes back as UnitSpawnData, and
		/// CancelUnit and the boosts return UnitSpawnState.
		/// </summary>
		public IServerRequest<UnitSpawnData> CreateUnits(int buildingId, UnitTypeId type, int count)
		{
			HttpServerRequest<UnitSpawnData> request = new HttpServerRequest<UnitSpawnData>(this, "CreateUnits", _gameServerUrl, "/game/unit/create", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "buildingId", false, buildingId);
			JsonHelpers.Serialize(_tmpStringBuilder, "type", true, type.ToString());
			JsonHelpers.Serialize(_tmpStringBuilder, "count", true, count);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		public IServerRequest DismissUnits(int groupId)
		{
			HttpServerRequest<ServerApiData.NoData> request = new HttpServerRequest<ServerApiData.NoData>(this, "DismissUnits", _gameServerUrl, "/game/unit/remove", _tmpNoData);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "groupId", false, groupId);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		public IServerRequest<UnitSpawnState> CancelUnit(int id)
		{
			HttpServerRequest<UnitSpawnState> request = new HttpServerRequest<UnitSpawnState>(this, "CancelUnit", _gameServerUrl, "/game/unit/cancel", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "id", false, id);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		/// <summary>
		/// Sends both the field units and heroes and the garrison units and heroes for one tile,
		/// each list serialized by its JsonHelpers overload. The reply is a UnitHeroState.
		/// </summary>
		public IServerRequest<UnitHeroState> SetGarrisonStatus(int tileId, UnitArray unitTypes, int[] heroes, UnitArray garrisonUnitTypes, int[] garrisonHeroes)
		{
			HttpServerRequest<UnitHeroState> request = new HttpServerRequest<UnitHeroState>(this, "SetGarrisonStatus", _gameServerUrl, "/game/unit/set-garrison", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "tileId", false, tileId);
			JsonHelpers.Serialize(_tmpStringBuilder, "unitTypes", true, unitTypes);
			JsonHelpers.Serialize(_tmpStringBuilder, "heroes", true, heroes);
			JsonHelpers.Serialize(_tmpStringBuilder, "garrisonUnitTypes", true, garrisonUnitTypes);
			JsonHelpers.Serialize(_tmpStringBuilder, "garrisonHeroes", true, garrisonHeroes);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		public IServerRequest<UnitSpawnState> BoostCreateUnits(int taskId)
		{
			HttpServerRequest<UnitSpawnState> request = new HttpServerRequest<UnitSpawnState>(this, "BoostCreateUnits", _gameServerUrl, "/game/unit/boost", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "taskId", false, taskId);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		/// <summary>
		/// Batch form of BoostCreateUnits. An int array of task ids goes out under "taskIds".
		/// </summary>
		public IServerRequest<UnitSpawnState> BoostCreateUnitsEx(int[] taskIds)
		{
			HttpServerRequest<UnitSpawnState> request = new HttpServerRequest<UnitSpawnState>(this, "BoostCreateUnitsEx", _gameServerUrl, "/game/unit/boost-many", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "taskIds", false, taskIds);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		/// <summary>
		/// CreateHero and RespawnHero send the same id and buildingId body and share the
		/// HeroSpawnData parser.
		/// </summary>
		public IServerRequest<HeroSpawnData> CreateHero(int id, int buildingId)
		{
			HttpServerRequest<HeroSpawnData> request = new HttpServerRequest<HeroSpawnData>(this, "CreateHero", _gameServerUrl, "/game/hero/create", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "id", false, id);
			JsonHelpers.Serialize(_tmpStringBuilder, "buildingId", true, buildingId);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		public IServerRequest<HeroSpawnData> RespawnHero(int id, int buildingId)
		{
			HttpServerRequest<HeroSpawnData> request = new HttpServerRequest<HeroSpawnData>(this, "RespawnHero", _gameServerUrl, "/game/hero/respawn", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "id", false, id);
			JsonHelpers.Serialize(_tmpStringBuilder, "buildingId", true, buildingId);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		public IServerRequest DismissHeroes(int[] heroes)
		{
			HttpServerRequest<ServerApiData.NoData> request = new HttpServerRequest<ServerApiData.NoData>(this, "DismissHeroes", _gameServerUrl, "/game/hero/kill", _tmpNoData);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "heroes", false, heroes);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		public IServerRequest<HeroSpawnState> CancelHero(int id)
		{
			HttpServerRequest<HeroSpawnState> request = new HttpServerRequest<HeroSpawnState>(this, "CancelHero", _gameServerUrl, "/game/hero/task-cancel", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "id", false, id);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		public IServerRequest<HeroSpawnState> BoostHero(int taskId)
		{
			HttpServerRequest<HeroSpawnState> request = new HttpServerRequest<HeroSpawnState>(this, "BoostHero", _gameServerUrl, "/game/hero/boost", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "taskId", false, taskId);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		public IServerRequest<ServerApiData.DataArray<HeroStoreItemData>> GetAltarHeroes()
		{
			HttpServerRequest<ServerApiData.DataArray<HeroStoreItemData>> request = new HttpServerRequest<ServerApiData.DataArray<HeroStoreItemData>>(this, "GetAltarHeroes", _gameServerUrl, "/game/hero/list-available", null);
			request.AddParam("token", _sessionToken);
			request.Execute();
			return request;
		}

		/// <summary>
		/// Requests specific tiles by id list. The rectangle variant below sends TileIdRect entries
		/// under the same "tiles" key, and both parse into TileMapData.
		/// </summary>
		public IServerRequest<TileMapData> GetTiles(TileId[] tiles)
		{
			HttpServerRequest<TileMapData> request = new HttpServerRequest<TileMapData>(this, "GetTiles", _gameServerUrl, "/game/map/get-tile", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "tiles", false, tiles);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		public IServerRequest<TileMapData> GetTilesRect(TileIdRect[] tiles)
		{
			HttpServerRequest<TileMapData> request = new HttpServerRequest<TileMapData>(this, "GetTilesRect", _gameServerUrl, "/game/map/get-tile-rect", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "tiles", false, tiles);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		/// <summary>
		/// Every building action through SetBuildingIncomeSchema returns TileBuildingState. Create
		/// identifies the target by tileId, the others by buildingId or taskId.
		/// </summary>
		public IServerRequest<TileBuildingState> CreateBuilding(int tileId, TileBuildingId type)
		{
			HttpServerRequest<TileBuildingState> request = new HttpServerRequest<TileBuildingState>(this, "CreateBuilding", _gameServerUrl, "/game/building/create", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "tileId", false, tileId);
			JsonHelpers.Serialize(_tmpStringBuilder, "type", true, type.ToString());
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		public IServerRequest<TileBuildingState> UpgradeBuilding(int buildingId)
		{
			HttpServerRequest<TileBuildingState> request = new HttpServerRequest<TileBuildingState>(this, "UpgradeBuilding", _gameServerUrl, "/game/building/upgrade", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "buildingId", false, buildingId);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		public IServerRequest<TileBuildingState> CancelBuilding(int buildingId)
		{
			HttpServerRequest<TileBuildingState> request = new HttpServerRequest<TileBuildingState>(this, "CancelBuilding", _gameServerUrl, "/game/building/cancel", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "buildingId", false, buildingId);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		public IServerRequest<TileBuildingState> RemoveBuilding(int buildingId)
		{
			HttpServerRequest<TileBuildingState> request = new HttpServerRequest<TileBuildingState>(this, "RemoveBuilding", _gameServerUrl, "/game/building/remove", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "buildingId", false, buildingId);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		public IServerRequest<TileBuildingState> BoostBuilding(int taskId)
		{
			HttpServerRequest<TileBuildingState> request = new HttpServerRequest<TileBuildingState>(this, "BoostBuilding", _gameServerUrl, "/game/building/boost", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "taskId", false, taskId);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		/// <summary>
		/// schemaIndex selects one of the building's income schemas by position. The server's reply
		/// reflects the change.
		/// </summary>
		public IServerRequest<TileBuildingState> SetBuildingIncomeSchema(int buildingId, int schemaIndex)
		{
			HttpServerRequest<TileBuildingState> request = new HttpServerRequest<TileBuildingState>(this, "SetBuildingIncomeSchema", _gameServerUrl, "/game/building/set-income-schema", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "buildingId", false, buildingId);
			JsonHelpers.Serialize(_tmpStringBuilder, "schemaIndex", true, schemaIndex);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		/// <summary>
		/// Collects stored resources for buildings given by tile position. The reply's "storage"
		/// array is parsed, the same as for CollectResourcesEx, which sends per-building
		/// BuildingResources entries.
		/// </summary>
		public IServerRequest<ServerApiData.DataArray<TileBuildingStorageInfo>> CollectResources(TileId[] buildings)
		{
			HttpServerRequest<ServerApiData.DataArray<TileBuildingStorageInfo>> request = new HttpServerRequest<ServerApiData.DataArray<TileBuildingStorageInfo>>(this, "CollectResources", _gameServerUrl, "/game/user-balance/collect-resource-storage", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "buildings", false, buildings);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		public IServerRequest<ServerApiData.DataArray<TileBuildingStorageInfo>> CollectResourcesEx(BuildingResources[] buildings)
		{
			HttpServerRequest<ServerApiData.DataArray<TileBuildingStorageInfo>> request = new HttpServerRequest<ServerApiData.DataArray<TileBuildingStorageInfo>>(this, "CollectResourcesEx", _gameServerUrl, "/game/user-balance/collect-resources", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "buildings", false, buildings);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		/// <summary>
		/// The recipient group is sent by enum name, along with the sign text and tile position.
		/// </summary>
		public IServerRequest<MapSignData> CreateMapSign(TileId position, UserGroupId recipient, string text)
		{
			HttpServerRequest<MapSignData> request = new HttpServerRequest<MapSignData>(this, "CreateMapSign", _gameServerUrl, "/game/map-sign/create", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "position", false, position);
			JsonHelpers.Serialize(_tmpStringBuilder, "recipient", true, recipient.ToString());
			JsonHelpers.Serialize(_tmpStringBuilder, "text", true, text);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		public IServerRequest RemoveMapSign(int signId)
		{
			HttpServerRequest<ServerApiData.NoData> request = new HttpServerRequest<ServerApiData.NoData>(this, "RemoveMapSign", _gameServerUrl, "/game/map-sign/remove", _tmpNoData);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "signId", false, signId);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		/// <summary>
		/// Daily quest list, parsed as DailyQuestsInfo. The DailyQuestsAddedOrUpdated event
		/// delivers the same type under "quests".
		/// </summary>
		public IServerRequest<DailyQuestsInfo> GetDailyQuests()
		{
			HttpServerRequest<DailyQuestsInfo> request = new HttpServerRequest<DailyQuestsInfo>(this, "GetDailyQuests", _gameServerUrl, "/game/daily-quests/get", null);
			request.AddParam("token", _sessionToken);
			request.Execute();
			return request;
		}

		/// <summary>
		/// Claims one quest's reward and returns that quest's instance data. The global reward call
		/// below returns nothing.
		/// </summary>
		public IServerRequest<DailyQuestInstanceData> CollectDailyQuestReward(int questId)
		{
			HttpServerRequest<DailyQuestInstanceData> request = new HttpServerRequest<DailyQuestInstanceData>(this, "CollectDailyQuestReward", _gameServerUrl, "/game/daily-quests/collect-reward", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "questId", false, questId);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		public IServerRequest CollectDailyQuestGlobalReward()
		{
			HttpServerRequest<ServerApiData.NoData> request = new HttpServerRequest<ServerApiData.NoData>(this, "CollectDailyQuestGlobalReward", _gameServerUrl, "/game/daily-quests/collect-global-reward", _tmpNoData);
			request.AddParam("token", _sessionToken);
			request.Execute();
			return request;
		}

		/// <summary>
		/// Road construction on one tile. Create, upgrade and boost parse into
		/// TileRoadsConstructionData, while cancel and remove return nothing.
		/// </summary>
		public IServerRequest<TileRoadsConstructionData> CreateRoads(int tileId)
		{
			HttpServerRequest<TileRoadsConstructionData> request = new HttpServerRequest<TileRoadsConstructionData>(this, "CreateRoads", _gameServerUrl, "/game/road/create", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "tileId", false, tileId);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		public IServerRequest<TileRoadsConstructionData> UpgradeRoads(int tileId)
		{
			HttpServerRequest<TileRoadsConstructionData> request = new HttpServerRequest<TileRoadsConstructionData>(this, "UpgradeRoads", _gameServerUrl, "/game/road/upgrade", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "tileId", false, tileId);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		public IServerRequest CancelRoads(int tileId)
		{
			HttpServerRequest<ServerApiData.NoData> request = new HttpServerRequest<ServerApiData.NoData>(this, "CancelRoads", _gameServerUrl, "/game/road/cancel", _tmpNoData);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "tileId", false, tileId);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		public IServerRequest RemoveRoads(int tileId)
		{
			HttpServerRequest<ServerApiData.NoData> request = new HttpServerRequest<ServerApiData.NoData>(this, "RemoveRoads", _gameServerUrl, "/game/road/remove", _tmpNoData);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "tileId", false, tileId);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		public IServerRequest<TileRoadsConstructionData> BoostRoads(int taskId)
		{
			HttpServerRequest<TileRoadsConstructionData> request = new HttpServerRequest<TileRoadsConstructionData>(this, "BoostRoads", _gameServerUrl, "/game/road/boost", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "taskId", false, taskId);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		/// <summary>
		/// Sends the waypoint tiles and separate attack targets for a group. Both TileId arrays go
		/// through the same serializer overload.
		/// </summary>
		public IServerRequest<UnitRouteData> CreateRoute(int groupId, TileId[] route, TileId[] attackTargets)
		{
			HttpServerRequest<UnitRouteData> request = new HttpServerRequest<UnitRouteData>(this, "CreateRoute", _gameServerUrl, "/game/route/create", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "groupId", false, groupId);
			JsonHelpers.Serialize(_tmpStringBuilder, "route", true, route);
			JsonHelpers.Serialize(_tmpStringBuilder, "attackTargets", true, attackTargets);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		public IServerRequest DeleteRoutes(int[] ids)
		{
			HttpServerRequest<ServerApiData.NoData> request = new HttpServerRequest<ServerApiData.NoData>(this, "DeleteRoutes", _gameServerUrl, "/game/route/remove", _tmpNoData);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "ids", false, ids);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		/// <summary>
		/// Merges groupId into targetGroupId. DeleteMerges cancels pending merges by their ids.
		/// </summary>
		public IServerRequest<UnitMergeData> CreateMerge(int groupId, int targetGroupId)
		{
			HttpServerRequest<UnitMergeData> request = new HttpServerRequest<UnitMergeData>(this, "CreateMerge", _gameServerUrl, "/game/merge/create", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "groupId", false, groupId);
			JsonHelpers.Serialize(_tmpStringBuilder, "targetGroupId", true, targetGroupId);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		public IServerRequest DeleteMerges(int[] ids)
		{
			HttpServerRequest<ServerApiData.NoData> request = new HttpServerRequest<ServerApiData.NoData>(this, "DeleteMerges", _gameServerUrl, "/game/merge/remove", _tmpNoData);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "ids", false, ids);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		/// <summary>
		/// Splits the given units and heroes off a group onto targetTileId. The reply is
		/// UnitUnmergeData.
		/// </summary>
		public IServerRequest<UnitUnmergeData> CreateUnmerge(int groupId, UnitArray targetUnits, int[] targetHeroes, TileId targetTileId)
		{
			HttpServerRequest<UnitUnmergeData> request = new HttpServerRequest<UnitUnmergeData>(this, "CreateUnmerge", _gameServerUrl, "/game/unmerge/create", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "groupId", false, groupId);
			JsonHelpers.Serialize(_tmpStringBuilder, "targetUnits", true, targetUnits);
			JsonHelpers.Serialize(_tmpStringBuilder, "targetHeroes", true, targetHeroes);
			JsonHelpers.Serialize(_tmpStringBuilder, "targetTileId", true, targetTileId);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		public IServerRequest DeleteUnmerges(int[] ids)
		{
			HttpServerRequest<ServerApiData.NoData> request = new HttpServerRequest<ServerApiData.NoData>(this, "DeleteUnmerges", _gameServerUrl, "/game/unmerge/remove", _tmpNoData);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "ids", false, ids);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		/// <summary>
		/// Starts a tile capture with the group's current position implied, since only groupId is
		/// sent.
		/// </summary>
		public IServerRequest<UnitCaptureData> CreateCapture(int groupId)
		{
			HttpServerRequest<UnitCaptureData> request = new HttpServerRequest<UnitCaptureData>(this, "CreateCapture", _gameServerUrl, "/game/capture-tile/create", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "groupId", false, groupId);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		public IServerRequest DeleteCaptures(int[] ids)
		{
			HttpServerRequest<ServerApiData.NoData> request = new HttpServerRequest<ServerApiData.NoData>(this, "DeleteCaptures", _gameServerUrl, "/game/capture-tile/remove", _tmpNoData);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "ids", false, ids);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		/// <summary>
		/// Starts an attack from a group toward a tile. The tutorial variants below send the same
		/// body to tutorial routes and share the UnitBattleData parser.
		/// </summary>
		public IServerRequest<UnitBattleData> CreateBattle(int groupId, TileId targetPosition)
		{
			HttpServerRequest<UnitBattleData> request = new HttpServerRequest<UnitBattleData>(this, "CreateBattle", _gameServerUrl, "/game/battle/create", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "groupId", false, groupId);
			JsonHelpers.Serialize(_tmpStringBuilder, "targetPosition", true, targetPosition);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		public IServerRequest DeleteBattles(int[] ids)
		{
			HttpServerRequest<ServerApiData.NoData> request = new HttpServerRequest<ServerApiData.NoData>(this, "DeleteBattles", _gameServerUrl, "/game/battle/remove", _tmpNoData);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "ids", false, ids);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		public IServerRequest<UnitBattleData> TutorialCreateBattle(int groupId, TileId targetPosition)
		{
			HttpServerRequest<UnitBattleData> request = new HttpServerRequest<UnitBattleData>(this, "TutorialCreateBattle", _gameServerUrl, "/game/tutorial/create-battle", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "groupId", false, groupId);
			JsonHelpers.Serialize(_tmpStringBuilder, "targetPosition", true, targetPosition);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		/// <summary>
		/// Creates a battle that the server holds paused. TutorialResumePausedBattle restarts it by
		/// the taskId from this reply.
		/// </summary>
		public IServerRequest<UnitBattleData> TutorialCreatePausedBattle(int groupId, TileId targetPosition)
		{
			HttpServerRequest<UnitBattleData> request = new HttpServerRequest<UnitBattleData>(this, "TutorialCreatePausedBattle", _gameServerUrl, "/game/tutorial/create-paused-battle", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "groupId", false, groupId);
			JsonHelpers.Serialize(_tmpStringBuilder, "targetPosition", true, targetPosition);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		public IServerRequest<UnitBattleData> TutorialResumePausedBattle(int taskId)
		{
			HttpServerRequest<UnitBattleData> request = new HttpServerRequest<UnitBattleData>(this, "TutorialResumePausedBattle", _gameServerUrl, "/game/tutorial/resume-paused-battle", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "taskId", false, taskId);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		/// <summary>
		/// Tutorial-only helper that spawns a unit group for a given userId on a tile.
		/// </summary>
		public IServerRequest<UnitGroupData> TutorialCreateGroup(int userId, TileId tileId, UnitArray units)
		{
			HttpServerRequest<UnitGroupData> request = new HttpServerRequest<UnitGroupData>(this, "TutorialCreateGroup", _gameServerUrl, "/game/tutorial/create-units", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "userId", false, userId);
			JsonHelpers.Serialize(_tmpStringBuilder, "tileId", true, tileId);
			JsonHelpers.Serialize(_tmpStringBuilder, "units", true, units);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		/// <summary>
		/// Ends the tutorial world with an empty body and no parsed result.
		/// </summary>
		public IServerRequest TutorialFinishWorld()
		{
			HttpServerRequest<ServerApiData.NoData> request = new HttpServerRequest<ServerApiData.NoData>(this, "TutorialFinishWorld", _gameServerUrl, "/game/tutorial/finish", _tmpNoData);
			request.AddParam("token", _sessionToken);
			request.Execute();
			return request;
		}

		/// <summary>
		/// Like CreateRoute but with no attack targets, sent to the tutorial route.
		/// </summary>
		public IServerRequest<UnitRouteData> TutorialCreateRoute(int groupId, TileId[] route)
		{
			HttpServerRequest<UnitRouteData> request = new HttpServerRequest<UnitRouteData>(this, "TutorialCreateRoute", _gameServerUrl, "/game/tutorial/create-route", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			JsonHelpers.Serialize(_tmpStringBuilder, "groupId", false, groupId);
			JsonHelpers.Serialize(_tmpStringBuilder, "route", true, route);
			_tmpStringBuilder.Append('}');
			request.AddParam("token", _sessionToken);
			request.AddParam("jsonData", _tmpStringBuilder.ToString());
			request.Execute();
			return request;
		}

		#endregion // IServerApi interface

		#region UnityServiceManager implementation

		/// <summary>
		/// Parses one HTTP or socket reply by request name. The envelope is decoded first into
		/// dataContext, then the payload is written into the caller-supplied result object. Returns
		/// false only for an unknown name, which DeserializeResponse turns into an
		/// InvalidOperationException and then an error context. Adding an API method means adding
		/// its name here too.
		/// </summary>
		private bool ProcessResponse(string requestName, string data, object result, out ServerDataContext dataContext)
		{
			// Fills dataContext from the common envelope and returns the payload node. The node is
			// used only after the validity check below.
			var root = JsonHelpers.DeserializeServerResponse(data, out dataContext);
			// With no usable payload, the result is left untouched and true is returned. Success
			// or failure is then decided solely by the dataContext that the envelope decoder
			// produced.
			if (!JsonHelpers.IsValidNode(root))
				return true;

			// Labels must match the name strings passed to the request constructors above,
			// character for character, because that string is the only link between a request and
			// its parser.
			switch (requestName) {
			case "InitializePushNotifications":
			case "ClearUserNotifications":
			case "ResetGame":
			case "SavePlayerInfo":
			case "SendMessage":
			case "RemoveMessages":
			case "CancelMessages":
			case "RemoveBattleResults":
			case "RemoveDiplomacyOffers":
			case "CancelDiplomacyOffers":
			case "ConfirmDiplomacyStatus":
			case "Trade":
			case "DisableSales":
			case "DismissUnits":
			case "DismissHeroes":
			case "RemoveMapSign":
			case "CollectDailyQuestGlobalReward":
			case "CancelRoads":
			case "RemoveRoads":
			case "DeleteRoutes":
			case "DeleteMerges":
			case "DeleteUnmerges":
			case "DeleteCaptures":
			case "DeleteBattles":
			case "TutorialFinishWorld":
				// These requests return nothing beyond the envelope, so reaching their labels is
				// enough to count as recognized.
				break;
			case "LoginMain":
				JsonHelpers.DeserializeLoginInfo(result as LoginInfo, root);
				break;
			// Array replies replace the DataArray's Objects with a freshly parsed array taken from
			// the named key. For a missing key, the outcome depends on how the JsonHelpers array
			// parser treats that node.
			case "GetWorlds":
				(result as ServerApiData.DataArray<WorldInfo>).Objects = JsonHelpers.DeserializeWorldInfoArray(root["worlds"]);
				break;
			case "GetGlobalGameRules":
				JsonHelpers.DeserializeGlobalGameRulesData(result as GlobalGameRulesData, root);
				break;
			case "GetUserBank":
				JsonHelpers.DeserializeUserBankInfo(result as UserBankInfo, root);
				break;
			case "GetWorldFinishInfo":
				JsonHelpers.DeserializeWorldFinishInfo(result as WorldFinishInfo, root);
				break;
			case "GetGlobalRatingInfo":
				(result as ServerApiData.DataArray<UserRankInfo>).Objects = JsonHelpers.DeserializeUserRankInfoArray(root);
				break;
			case "RegisterEmailMain":
				JsonHelpers.DeserializeUserInfoData(result as UserInfoData, root);
				break;
			case "RegisterFacebookMain":
				JsonHelpers.DeserializeUserInfoData(result as UserInfoData, root);
				break;
			case "LoginWorld":
				JsonHelpers.DeserializeLoginInfo(result as LoginInfo, root);
				break;
			case "ExitWorld":
				JsonHelpers.DeserializeUserInfoData(result as UserInfoData, root);
				break;
			case "GetWorldInfo":
				JsonHelpers.DeserializeWorldInfo(result as WorldInfo, root);
				break;
			case "RegisterEmail":
				JsonHelpers.DeserializeUserInfoData(result as UserInfoData, root);
				break;
			case "RegisterFacebook":
				JsonHelpers.DeserializeUserInfoData(result as UserInfoData, root);
				break;
			case "GetGameRules":
				JsonHelpers.DeserializeGameRulesData(result as GameRulesData, root);
				break;
			case "Sync":
				JsonHelpers.DeserializeSyncData(result as SyncData, root);
				break;
			case "SetViewRect":
				JsonHelpers.DeserializeSyncData(result as SyncData, root);
				break;
			case "CreateRealm":
				JsonHelpers.DeserializeRealmStateInfo(result as RealmStateInfo, root);
				break;
			case "MoveGroupInstantly":
				JsonHelpers.DeserializeUnitHeroState(result as UnitHeroState, root);
				break;
			case "GetRealmRatingInfo":
				(result as ServerApiData.DataArray<UserRankInfo>).Objects = JsonHelpers.DeserializeUserRankInfoArray(root);
				break;
			case "GetRealmInfo":
				JsonHelpers.DeserializeRealmInfoData(result as RealmInfoData, root);
				break;
			case "GetRealmStatistics":
				JsonHelpers.DeserializeRealmStatisticsData(result as RealmStatisticsData, root);
				break;
			case "CollectDailyBonus":
				JsonHelpers.DeserializeUserInfoData(result as UserInfoData, root);
				break;
			case "GetPlayerInfo":
				JsonHelpers.DeserializeUserInfoData(result as UserInfoData, root);
				break;
			case "GetContacts":
				(result as ServerApiData.DataArray<UserInfoData>).Objects = JsonHelpers.DeserializeUserInfoDataArray(root["users"]);
				break;
			case "StartRealmUpgrade":
				JsonHelpers.DeserializeRealmUpgradeData(result as RealmUpgradeData, root);
				break;
			case "CancelRealmUpgrade":
				JsonHelpers.DeserializeRealmUpgradeData(result as RealmUpgradeData, root);
				break;
			case "BoostRealmUpgrade":
				JsonHelpers.DeserializeRealmUpgradeData(result as RealmUpgradeData, root);
				break;
			case "UpgradeUnit":
				JsonHelpers.DeserializeUnitUpgradeData(result as UnitUpgradeData, root);
				break;
			case "CancelUnitUpgrade":
				JsonHelpers.DeserializeUnitUpgradeData(result as UnitUpgradeData, root);
				break;
			case "BoostUnitUpgrade":
				JsonHelpers.DeserializeUnitUpgradeData(result as UnitUpgradeData, root);
				break;
			case "GetChatOnlineStatus":
				(result as ServerApiData.DataArray<UserOnlineStatusInfo>).Objects = JsonHelpers.DeserializeUserOnlineStatusInfoArray(root["users"]);
				break;
			case "MuteUsers":
				JsonHelpers.DeserializeUserOnlineStatusInfo(result as UserOnlineStatusInfo, root);
				break;
			case "CreateMessage":
				JsonHelpers.DeserializeMessageInfoData(result as MessageInfoData, root);
				break;
			case "GetMessages":
				(result as ServerApiData.DataArray<MessageInfoData>).Objects = JsonHelpers.DeserializeMessageInfoDataArray(root["messages"]);
				break;
			case "GetBattleResults":
				(result as ServerApiData.DataArray<BattleResultInfoData>).Objects = JsonHelpers.DeserializeBattleResultInfoDataArray(root["battles"]);
				break;
			case "CreateDiplomacyOffer":
				JsonHelpers.DeserializeDiplomacyOfferData(result as DiplomacyOfferData, root);
				break;
			case "GetDiplomacyOffers":
				(result as ServerApiData.DataArray<DiplomacyOfferData>).Objects = JsonHelpers.DeserializeDiplomacyOfferDataArray(root["diplomacyOffers"]);
				break;
			case "UseMarketOffer":
				JsonHelpers.DeserializeMarketOfferData(result as MarketOfferData, root);
				break;
			case "GetMarketOffers":
				(result as ServerApiData.DataArray<MarketOfferData>).Objects = JsonHelpers.DeserializeMarketOfferDataArray(root["offers"]);
				break;
			case "ResetMarketOffers":
				(result as ServerApiData.DataArray<MarketOfferData>).Objects = JsonHelpers.DeserializeMarketOfferDataArray(root["offers"]);
				break;
			case "GetWorkers":
				JsonHelpers.DeserializeWorkerStoreInfo(result as WorkerStoreInfo, root);
				break;
			case "BuyWorker":
				JsonHelpers.DeserializeWorkerStoreInfo(result as WorkerStoreInfo, root);
				break;
			case "GetStoreItems":
				JsonHelpers.DeserializeStoreInfo(result as StoreInfo, root);
				break;
			case "GetStoreOrderId":
				JsonHelpers.DeserializeStoreOrderId(result as StoreOrderId, root);
				break;
			case "ValidatePurchase":
				JsonHelpers.DeserializeStoreResult(result as StoreResult, root);
				break;
			case "CreateUnits":
				JsonHelpers.DeserializeUnitSpawnData(result as UnitSpawnData, root);
				break;
			case "CancelUnit":
				JsonHelpers.DeserializeUnitSpawnState(result as UnitSpawnState, root);
				break;
			case "SetGarrisonStatus":
				JsonHelpers.DeserializeUnitHeroState(result as UnitHeroState, root);
				break;
			case "BoostCreateUnits":
				JsonHelpers.DeserializeUnitSpawnState(result as UnitSpawnState, root);
				break;
			case "BoostCreateUnitsEx":
				JsonHelpers.DeserializeUnitSpawnState(result as UnitSpawnState, root);
				break;
			case "CreateHero":
				JsonHelpers.DeserializeHeroSpawnData(result as HeroSpawnData, root);
				break;
			case "RespawnHero":
				JsonHelpers.DeserializeHeroSpawnData(result as HeroSpawnData, root);
				break;
			case "CancelHero":
				JsonHelpers.DeserializeHeroSpawnState(result as HeroSpawnState, root);
				break;
			case "BoostHero":
				JsonHelpers.DeserializeHeroSpawnState(result as HeroSpawnState, root);
				break;
			case "GetAltarHeroes":
				(result as ServerApiData.DataArray<HeroStoreItemData>).Objects = JsonHelpers.DeserializeHeroStoreItemDataArray(root["heroes"]);
				break;
			case "GetTiles":
				JsonHelpers.DeserializeTileMapData(result as TileMapData, root);
				break;
			case "GetTilesRect":
				JsonHelpers.DeserializeTileMapData(result as TileMapData, root);
				break;
			case "CreateBuilding":
				JsonHelpers.DeserializeTileBuildingState(result as TileBuildingState, root);
				break;
			case "UpgradeBuilding":
				JsonHelpers.DeserializeTileBuildingState(result as TileBuildingState, root);
				break;
			case "CancelBuilding":
				JsonHelpers.DeserializeTileBuildingState(result as TileBuildingState, root);
				break;
			case "RemoveBuilding":
				JsonHelpers.DeserializeTileBuildingState(result as TileBuildingState, root);
				break;
			case "BoostBuilding":
				JsonHelpers.DeserializeTileBuildingState(result as TileBuildingState, root);
				break;
			case "SetBuildingIncomeSchema":
				JsonHelpers.DeserializeTileBuildingState(result as TileBuildingState, root);
				break;
			case "CollectResources":
				(result as ServerApiData.DataArray<TileBuildingStorageInfo>).Objects = JsonHelpers.DeserializeTileBuildingStorageInfoArray(root["storage"]);
				break;
			case "CollectResourcesEx":
				(result as ServerApiData.DataArray<TileBuildingStorageInfo>).Objects = JsonHelpers.DeserializeTileBuildingStorageInfoArray(root["storage"]);
				break;
			case "CreateMapSign":
				JsonHelpers.DeserializeMapSignData(result as MapSignData, root);
				break;
			case "GetDailyQuests":
				JsonHelpers.DeserializeDailyQuestsInfo(result as DailyQuestsInfo, root);
				break;
			case "CollectDailyQuestReward":
				JsonHelpers.DeserializeDailyQuestInstanceData(result as DailyQuestInstanceData, root);
				break;
			case "CreateRoads":
				JsonHelpers.DeserializeTileRoadsConstructionData(result as TileRoadsConstructionData, root);
				break;
			case "UpgradeRoads":
				JsonHelpers.DeserializeTileRoadsConstructionData(result as TileRoadsConstructionData, root);
				break;
			case "BoostRoads":
				JsonHelpers.DeserializeTileRoadsConstructionData(result as TileRoadsConstructionData, root);
				break;
			case "CreateRoute":
				JsonHelpers.DeserializeUnitRouteData(result as UnitRouteData, root);
				break;
			case "CreateMerge":
				JsonHelpers.DeserializeUnitMergeData(result as UnitMergeData, root);
				break;
			case "CreateUnmerge":
				JsonHelpers.DeserializeUnitUnmergeData(result as UnitUnmergeData, root);
				break;
			case "CreateCapture":
				JsonHelpers.DeserializeUnitCaptureData(result as UnitCaptureData, root);
				break;
			case "CreateBattle":
				JsonHelpers.DeserializeUnitBattleData(result as UnitBattleData, root);
				break;
			case "TutorialCreateBattle":
				JsonHelpers.DeserializeUnitBattleData(result as UnitBattleData, root);
				break;
			case "TutorialCreatePausedBattle":
				JsonHelpers.DeserializeUnitBattleData(result as UnitBattleData, root);
				break;
			case "TutorialResumePausedBattle":
				JsonHelpers.DeserializeUnitBattleData(result as UnitBattleData, root);
				break;
			case "TutorialCreateGroup":
				JsonHelpers.DeserializeUnitGroupData(result as UnitGroupData, root);
				break;
			case "TutorialCreateRoute":
				JsonHelpers.DeserializeUnitRouteData(result as UnitRouteData, root);
				break;
			// An unknown name returns false without touching result or throwing here.
			default:
				return false;
			}

			return true;
		}

		/// <summary>
		/// Decodes one pushed socket event and calls the matching IServerEventHandler method with
		/// the payload parts and the event's time. Returns true with no parsing when no handler is
		/// registered, and false for an unrecognized event name.
		/// </summary>
		private bool ProcessEvent(string data)
		{
			if (_eventHander == null)
				return true;

			long eventTime;
			string eventName;
			// Splits the frame into event name, event time and a payload root. Each case below
			// reads its own keys from that root.
			var root = JsonHelpers.DeserializeServerEvent(data, out eventName, out eventTime);
			switch (eventName) {
			// The reason string and event time go straight to the handler. This server-sent
			// disconnect is separate from the local Disconnected callback raised when the main
			// socket closes.
			case "Disconnect":
				_eventHander.Disconnect(JsonHelpers.DeserializeString(root["reason"]), eventTime);
				break;
			case "WorldUpdated":
				_eventHander.WorldUpdated(JsonHelpers.DeserializeWorldInfo(root["data"]), eventTime);
				break;
			case "WorldFinished":
				_eventHander.WorldFinished(JsonHelpers.DeserializeWorldFinishInfo(root["data"]), eventTime);
				break;
			case "RealmStatisticsUpdated":
				// Statistics are parsed from the payload root itself, while the world events above
				// read a "data" child.
				_eventHander.RealmStatisticsUpdated(JsonHelpers.DeserializeRealmStatisticsData(root), eventTime);
				break;
			case "UsersAddedOrUpdated":
				_eventHander.UsersAddedOrUpdated(JsonHelpers.DeserializeUserInfoDataArray(root["users"]), eventTime);
				break;
			case "UsersRemoved":
				_eventHander.UsersRemoved(JsonHelpers.DeserializeIntArray(root["users"]), eventTime);
				break;
			case "UsersRealmUpdated":
				_eventHander.UsersRealmUpdated(JsonHelpers.DeserializeUserRealmInfoArray(root["users"]), eventTime);
				break;
			case "ChatMessageReceived":
				// Chat messages are not wrapped in an object. Sender, recipient, creation time and
				// text are each pulled from their own keys.
				_eventHander.ChatMessageReceived(JsonHelpers.DeserializeInt(root["senderUserId"]), JsonHelpers.DeserializeInt(root["recipientUserId"]), JsonHelpers.DeserializeLong(root["createTime"]), JsonHelpers.DeserializeString(root["text"]), eventTime);
				break;
			case "ChatOnlineStatusUpdated":
				_eventHander.ChatOnlineStatusUpdated(JsonHelpers.DeserializeUserOnlineStatusInfoArray(root["users"]), eventTime);
				break;
			case "MessagesAddedOrUpdated":
				_eventHander.MessagesAddedOrUpdated(JsonHelpers.DeserializeMessageInfoDataArray(root["messages"]), eventTime);
				break;
			case "BattleResultsAddedOrUpdated":
				_eventHander.BattleResultsAddedOrUpdated(JsonHelpers.DeserializeBattleResultInfoDataArray(root["battles"]), eventTime);
				break;
			case "DiplomacyOffersAddedOrUpdated":
				_eventHander.DiplomacyOffersAddedOrUpdated(JsonHelpers.DeserializeDiplomacyOfferDataArray(root["diplomacyOffers"]), eventTime);
				break;
			case "UnitsAddedOrUpdated":
				// Several events carry related arrays together, such as groups plus spawn tasks
				// here, so the handler receives them in one call.
				_eventHander.UnitsAddedOrUpdated(JsonHelpers.DeserializeUnitGroupDataArray(root["groups"]), JsonHelpers.DeserializeUnitSpawnDataArray(root["tasks"]), eventTime);
				break;
			case "HeroesAddedOrUpdated":
				_eventHander.HeroesAddedOrUpdated(JsonHelpers.DeserializeHeroInfoDataArray(root["heroes"]), JsonHelpers.DeserializeUnitGroupDataArray(root["groups"]), JsonHelpers.DeserializeHeroSpawnDataArray(root["tasks"]), eventTime);
				break;
			case "TilesUpdated":
				_eventHander.TilesUpdated(JsonHelpers.DeserializeTileInfoDataArray(root["tiles"]), eventTime);
				break;
			case "TileBuildingsAddedOrUpdated":
				_eventHander.TileBuildingsAddedOrUpdated(JsonHelpers.DeserializeTileBuildingConstructionDataArray(root["tasks"]), JsonHelpers.DeserializeTileBuildingInfoDataArray(root["buildings"]), eventTime);
				break;
			case "TileBuildingsRemoved":
				_eventHander.TileBuildingsRemoved(JsonHelpers.DeserializeIntArray(root["buildings"]), eventTime);
				break;
			case "MapSignsAddedOrUpdated":
				_eventHander.MapSignsAddedOrUpdated(JsonHelpers.DeserializeMapSignDataArray(root["mapSigns"]), eventTime);
				break;
			case "BonusChestsAddedOrUpdated":
				_eventHander.BonusChestsAddedOrUpdated(JsonHelpers.DeserializeBonusChestDataArray(root["bonusChests"]), eventTime);
				break;
			case "BonusChestsCollected":
				_eventHander.BonusChestsCollected(JsonHelpers.DeserializeBonusChestDataArray(root["bonusChests"]), eventTime);
				break;
			case "DailyQuestsAddedOrUpdated":
				_eventHander.DailyQuestsAddedOrUpdated(JsonHelpers.DeserializeDailyQuestsInfo(root["quests"]), eventTime);
				break;
			case "TileRoadsAddedOrUpdated":
				_eventHander.TileRoadsAddedOrUpdated(JsonHelpers.DeserializeTileRoadsConstructionDataArray(root["roads"]), JsonHelpers.DeserializeTileInfoDataArray(root["tiles"]), eventTime);
				break;
			case "RoutesAddedOrUpdated":
				_eventHander.RoutesAddedOrUpdated(JsonHelpers.DeserializeUnitRouteDataArray(root["tasks"]), JsonHelpers.DeserializeUnitGroupDataArray(root["groups"]), eventTime);
				break;
			case "NpcRoutesAddedOrUpdated":
				_eventHander.NpcRoutesAddedOrUpdated(JsonHelpers.DeserializeUnitNpcRouteDataArray(root["tasks"]), JsonHelpers.DeserializeUnitGroupDataArray(root["groups"]), eventTime);
				break;
			case "MergesAddedOrUpdated":
				_eventHander.MergesAddedOrUpdated(JsonHelpers.DeserializeUnitMergeDataArray(root["tasks"]), JsonHelpers.DeserializeUnitGroupDataArray(root["groups"]), JsonHelpers.DeserializeHeroInfoDataArray(root["heroes"]), eventTime);
				break;
			case "UnmergesAddedOrUpdated":
				_eventHander.UnmergesAddedOrUpdated(JsonHelpers.DeserializeUnitUnmergeDataArray(root["tasks"]), JsonHelpers.DeserializeUnitGroupDataArray(root["groups"]), JsonHelpers.DeserializeHeroInfoDataArray(root["heroes"]), eventTime);
				break;
			case "CapturesAddedOrUpdated":
				_eventHander.CapturesAddedOrUpdated(JsonHelpers.DeserializeUnitCaptureDataArray(root["tasks"]), JsonHelpers.DeserializeUnitGroupDataArray(root["groups"]), JsonHelpers.DeserializeTileInfoDataArray(root["tiles"]), eventTime);
				break;
			case "BattlesAddedOrUpdated":
				// Battle updates carry the most parts: tasks, groups, heroes, tiles and buildings,
				// parsed in that order and passed positionally.
				_eventHander.BattlesAddedOrUpdated(JsonHelpers.DeserializeUnitBattleDataArray(root["tasks"]), JsonHelpers.DeserializeUnitGroupDataArray(root["groups"]), JsonHelpers.DeserializeHeroInfoDataArray(root["heroes"]), JsonHelpers.DeserializeTileInfoDataArray(root["tiles"]), JsonHelpers.DeserializeTileBuildingInfoDataArray(root["buildings"]), eventTime);
				break;
			default:
				return false;
			}

			return true;
		}

		/// <summary>
		/// Starts InitWww as a coroutine on this behaviour and hands back the Coroutine so callers
		/// can yield on it.
		/// </summary>
		internal Coroutine InitializeWww()
		{
			return StartCoroutine(InitWww());
		}

		/// <summary>
		/// Builds a GET request and logs it first. Calls that pass only a name and URL bind here
		/// rather than to the POST overload below, because C# prefers the overload that needs no
		/// default argument.
		/// </summary>
		internal UnityWebRequest CreateWww(string requestName, string url)
		{
			LogRequest(requestName, "GET", url, null);
			return UnityWebRequest.Get(url);
		}

		/// <summary>
		/// POST overload. The dictionary is sent as form fields, so token and jsonData reach the
		/// server as separate form fields. An explicit dictionary argument, even null, is needed to
		/// select this overload.
		/// </summary>
		internal UnityWebRequest CreateWww(string requestName, string url, Dictionary<string, string> wwwFormParams = null)
		{
			LogRequest(requestName, "POST", url, wwwFormParams);
			return UnityWebRequest.Post(url, wwwFormParams);
		}

		/// <summary>
		/// Asset-bundle download keyed by a version hash and a CRC. Both are logged as
		/// pseudo-parameters, even though the request itself passes them as the bundle version and
		/// CRC check rather than as query fields.
		/// </summary>
		internal UnityWebRequest CreateWww(string requestName, string url, string hash, uint crc)
		{
			var requestParams = new Dictionary<string, string>();
			requestParams.Add("hash", hash);
			requestParams.Add("crc", crc.ToString());
			LogRequest(requestName, "GET", url, requestParams);

			// Hash128.Parse turns the hex hash text into the version key used both for the cache
			// lookup and for the download.
			var hashValue = Hash128.Parse(hash);
			// The cache check here only writes a log line. GetAssetBundle below consults the cache
			// on its own for the same url and hash.
			if (Caching.IsVersionCached(url, hashValue)) {
				_console.Log("Asset bundle is in cache. Url='{0}', Hash='{1}'", url, hash);
			}
			return UnityWebRequest.GetAssetBundle(url, hashValue, crc);
		}

		private IEnumerator InitWww()
		{
			yield break;
		}

		private void ReleaseWww()
		{
		}

		/// <summary>
		/// Wraps one request in a socket frame and sends it. Returns false, sending nothing, when
		/// the socket is null. A positive requestId is embedded so OnSocketMessage can route the
		/// reply; zero or negative ids are left out of the frame.
		/// </summary>
		internal bool SendSocketRequest(SocketProxy socket, string requestName, string url, int requestId, Dictionary<string, string> requestParams)
		{
			if (socket != null) {
				// Logs before the shared builder is reset below. The log line names the socket
				// and, when present, the request id.
				if (requestId > 0)
					LogRequest(requestName, string.Format("SOCKET({0}:{1})", socket.Name, requestId), url, requestParams);
				else
					LogRequest(requestName, string.Format("SOCKET({0})", socket.Name), url, requestParams);

				// Frame layout: url first, then requestId, then each parameter as a top-level key.
				// For example, token "t" and jsonData "{\"id\":5}" with id 3 give
				// {"url":...,"requestId":3,"token":"t","jsonData":{"id":5}}.
				_tmpStringBuilder.Length = 0;
				_tmpStringBuilder.Append('{');
				JsonHelpers.Serialize(_tmpStringBuilder, "url", false, url);
				if (requestId > 0)
					JsonHelpers.Serialize(_tmpStringBuilder, "requestId", true, requestId);
				if (requestParams != null) {
					foreach (var p in requestParams) {
						_tmpStringBuilder.Append(",\"");
						_tmpStringBuilder.Append(p.Key);
						_tmpStringBuilder.Append("\":");
						// Values that already look like a JSON object or array are spliced in raw,
						// so jsonData arrives as nested JSON rather than a quoted string. Anything
						// else, including the token, is string-escaped. Keys are appended
						// unescaped.
						if (p.Value.StartsWith("{") || p.Value.StartsWith("["))
							_tmpStringBuilder.Append(p.Value);
						else
							JsonHelpers.SerializeString(_tmpStringBuilder, p.Value);
					}
				}
				_tmpStringBuilder.Append('}');
				// The text is built in full before Send, so another request that reuses
				// _tmpStringBuilder afterwards cannot change what was sent.
				socket.Send(_tmpStringBuilder.ToString());
				return true;
			}

			return false;
		}

		/// <summary>
		/// Runs InitSockets as a coroutine so both socket connections can be awaited through the
		/// returned handle.
		/// </summary>
		private Coroutine InitializeSockets()
		{
			return StartCoroutine(InitSockets());
		}

		/// <summary>
		/// Destroys each socket's whole GameObject immediately and clears the field. IsConnected
		/// then reports false, and later socket requests find no socket.
		/// </summary>
		private void ReleaseSockets()
		{
			if (_chatSocket != null) {
				DestroyImmediate(_chatSocket.gameObject);
				_chatSocket = null;
			}
			if (_mainSocket != null) {
				DestroyImmediate(_mainSocket.gameObject);
				_mainSocket = null;
			}
		}

		/// <summary>
		/// The InitSocket calls run on the first MoveNext, so both socket objects exist and both
		/// Connect calls have been made before either enumerator is stepped. The main socket's
		/// sequence is then driven to its end before the chat one is stepped.
		/// </summary>
		private IEnumerator InitSockets()
		{
			var mainIt = InitSocket(ref _mainSocket, "Main", _mainSocketInfo);
			var chatIt = InitSocket(ref _chatSocket, "WorldChat", _chatSocketInfo);
			// A null enumerator means that socket had no address and was skipped. The guard keeps
			// the chat socket's setup going in that case.
			if (mainIt != null)
				while (mainIt.MoveNext())
					yield return mainIt.Current;
			if (chatIt != null)
				while (chatIt.MoveNext())
					yield return chatIt.Current;
		}

		/// <summary>
		/// Replaces one socket. An existing one is closed first, then a child GameObject carrying a
		/// new SocketProxy is created under this service and given the session token and endpoint.
		/// Returns Connect's enumerator for the caller to drive. With an empty address nothing new
		/// is created, null is returned, and the field keeps whatever socket it held.
		/// </summary>
		private IEnumerator InitSocket(ref SocketProxy socket, string name, WsInfo wsInfo)
		{
			if (socket != null)
				socket.Close(true);

			if (!string.IsNullOrEmpty(wsInfo.WsAddress)) {
				var go = new GameObject(name);
				// Passing false keeps the child's local transform, parenting it under this
				// service.
				go.transform.SetParent(transform, false);

				socket = go.AddComponent<SocketProxy>();
				// The session token current at this moment is handed over, so sockets should be
				// created after login has updated _sessionToken.
				socket.Initialize(this, _sessionToken, wsInfo);
				// Handlers are attached before Connect so the open event cannot be missed. Both
				// sockets share the same handlers, which tell them apart by sender.
				socket.OnOpen += OnSocketOpen;
				socket.OnClose += OnSocketClose;
				socket.OnError += OnSocketError;
				socket.OnMessage += OnSocketMessage;
				return socket.Connect();
			}

			return null;
		}

		/// <summary>
		/// Only the main socket's opening counts as connected for the event handler. The chat
		/// socket opens silently.
		/// </summary>
		private void OnSocketOpen(object sender, EventArgs e)
		{
			if (sender == _mainSocket && _eventHander != null)
				_eventHander.Connected();
		}

		private void OnSocketClose(object sender, CloseEventArgs e)
		{
			// Close code 1000 is the WebSocket normal-closure code, so the handler learns whether
			// the main socket closed cleanly or dropped.
			if (sender == _mainSocket && _eventHander != null)
				_eventHander.Disconnected(e.Code == 1000);
		}

		private void OnSocketError(object sender, ErrorEventArgs e)
		{
		}

		/// <summary>
		/// Routes each incoming text frame. Frames with a requestId are replies and go to the
		/// SocketProxy that received them. Frames without one are server events for ProcessEvent.
		/// Non-text frames, empty frames and senders that are not a SocketProxy are logged as
		/// warnings and dropped.
		/// </summary>
		private void OnSocketMessage(object sender, WebSocketSharp.MessageEventArgs e)
		{
			var socket = sender as SocketProxy;
			if (e.Type != Opcode.TEXT) {
				_console.LogWarning(this, "Invalid socket message type: " + e.Type);
				return;
			}

			if (socket != null) {
				var data = e.Data;
				if (data.Length > 0) {
					// Uses a string scan for the key instead of a full JSON parse, so routing
					// stays cheap even for large event payloads.
					string requestIdStr = DeserializeValue(data, "requestId");
					if (string.IsNullOrEmpty(requestIdStr)) {
						if (_logEnabled) {
							if (Application.isEditor)
								_console.Log(this, "<b><color=navy>Event</color></b>: {0}", data);
							else
								_console.Log(this, "Event: {0}", data);
						}
						ProcessEvent(data);
					} else {
						int requestId;
						// The id is parsed with the invariant culture. Text that is not an
						// integer, such as a quoted non-number, is only logged, and no pending
						// request receives it.
						if (int.TryParse(requestIdStr, NumberStyles.Integer, CultureInfo.InvariantCulture, out requestId))
							socket.SetResponse(requestId, data);
						else
							_console.LogWarning(this, "Invalid request id: {0}", requestIdStr);
					}
				} else {
					_console.LogWarning(this, "Invalid socket message length");
				}
			} else {
				_console.LogWarning(this, "The socket is dead");
			}
		}

		/// <summary>
		/// Finds the value after the first occurrence of key by plain text search, up to the next
		/// ',' or '}'. For {"requestId":17,"x":1} it returns "17". A value starting with a quote
		/// has its first and last characters dropped, so "abc", yields abc. Returns null when the
		/// key, the colon or an end sign is not found.
		/// </summary>
		private static string DeserializeValue(string jsonStr, string key)
		{
			int p = jsonStr.IndexOf(key);
			if (p >= 0) {
				p = jsonStr.IndexOf(':', p);
				if (p >= 0) {
					++p;
					// The end position is searched from just after the colon. Whitespace after the
					// colon would therefore become part of the value, and the quote test below
					// would see a space.
					int len = jsonStr.IndexOfAny(_jsonValueEndSign, p);
					if (len >= 0) {
						if (jsonStr[p] == '"' || jsonStr[p] == '\'')
							return jsonStr.Substring(p + 1, len - p - 2);
						else
							return jsonStr.Substring(p, len - p);
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Reading returns the in-memory flag. Setting it also writes the value to user settings
		/// under _logEnabledValueName.
		/// </summary>
		internal bool LogEnabled {
			get { return _logEnabled; }
			set {
				_logEnabled = value;
				_userSettings.SetValue(_logEnabledValueName, _logEnabled);
			}
		}

		/// <summary>
		/// Must be called before Login and SendFeedback. Login reads the device id through
		/// GetDeviceUniqueId, and SendFeedback uses both the device id and the cryptographic
		/// service.
		/// </summary>
		internal void Initialize(string deviceUniqueId, ICryptographicService cryptographicService)
		{
			_cryptoService = cryptographicService;
			_deviceUniqueId = deviceUniqueId;
		}

		/// <summary>
		/// Level 0 logs normally, 1 logs a warning, and every other value, negative ones included,
		/// logs an error. Nothing is written while logging is off.
		/// </summary>
		internal void Log(int errorLevel, string format, params object[] args)
		{
			if (_logEnabled) {
				if (errorLevel == 0)
					_console.Log(this, format, args);
				else if (errorLevel == 1)
					_console.LogWarning(this, format, args);
				else
					_console.LogError(this, format, args);
			}
		}

		internal void LogResponse(string requestName, string response)
		{
			if (_logEnabled) {
				// A console limit of 0 means none is set, so the local cap applies. For example,
				// with no console limit a 5000-character response is cut to its first 3500
				// characters plus "...".
				int length = (_console.MaxMessageLength == 0) ? _maxLogLength : _console.MaxMessageLength;
				if (length < response.Length)
					response = string.Format("{0}...", response.Substring(0, length));
				// In the editor the line is wrapped in rich-text tags for colour. Device logs get
				// the plain form.
				if (Application.isEditor)
					_console.Log(this, "<b><color=#B36500FF>{0} response</color></b>: '{1}'", requestName, response);
				else
					_console.Log(this, "{0} response: '{1}'", requestName, response);
			}
		}

		/// <summary>
		/// Only requests that ended in the Error status are reported, using their status text as
		/// the warning.
		/// </summary>
		internal void LogRequestState(IServerRequest request)
		{
			if (_logEnabled && request.Status == AsyncOperationStatusId.Error)
				_console.LogWarning(this, request.StatusText);
		}

		/// <summary>
		/// Turns the first transport failure into one Disconnect event with a translation key and
		/// time 0. _connected stays false until Login sets it again, so repeated failures raise no
		/// further events.
		/// </summary>
		internal void OnTransportError()
		{
			if (_connected && _eventHander != null) {
				_connected = false;
				_eventHander.Disconnect("disconnect.no_internet_connection", 0);
			}
		}

		/// <summary>
		/// Login replies and the assets manifest are parsed inline on this coroutine, so the
		/// session token and server URLs are updated before it ends. Every other reply is parsed by
		/// the background deserializer, which exists only after Login.
		/// </summary>
		internal IEnumerator DeserializeResponseAsync(ThreadId threadId, BackgroundDeserializationArgs args)
		{
			if (args.RequestName == "GetAssetsManifest" || args.Result is LoginInfo) {
				DeserializeResponse(args);
			} else {
				yield return StartCoroutine(_backgroundDeserializator.DeserializeAsync(args));
			}
		}

		/// <summary>
		/// Copies the parsing outcome onto the args. A reply counts as successful only when parsing
		/// returned true and the envelope reported success.
		/// </summary>
		internal void DeserializeResponse(BackgroundDeserializationArgs args)
		{
			ServerDataContext dataContext;
			bool jsonResult = DeserializeResponse(args.RequestName, args.ResponceText, args.Result, out dataContext);
			args.IsSuccessful = jsonResult && dataContext.IsSuccess;
			args.DataContext = dataContext;
		}

		/// <summary>
		/// Parses a reply into result and reports an outcome in dataContext. It returns false on an
		/// envelope error, on a client-version mismatch in a login reply, or on any exception,
		/// which is turned into an error context with timestamp 0. A LoginInfo reply also updates
		/// session token, socket endpoints, world URL and resources URL.
		/// </summary>
		internal bool DeserializeResponse(string requestName, string responseText, object result, out ServerDataContext dataContext)
		{
			try {
				// The assets manifest has no server envelope, so its context is filled by hand as
				// a success stamped with the current Unix time.
				if (requestName == "GetAssetsManifest") {
					(result as ServerApiData.DataArray<IAssetBundleInfo>).Objects = JsonHelpers.DeserializeAssetsManifest(responseText);
					dataContext.Timestamp = DateTimeHelpers.UnixNow;
					dataContext.Error = string.Empty;
					dataContext.IsSuccess = true;
				} else if (!ProcessResponse(requestName, responseText, result, out dataContext)) {
					throw new InvalidOperationException(string.Format("Unrecognized request name '{0}'", requestName));
				}

				// An error string from the server wins even if the payload was parsed, and the
				// login side effects below are skipped.
				if (!string.IsNullOrEmpty(dataContext.Error))
					return false;

				var loginInfo = result as LoginInfo;
				if (loginInfo != null) {
					// A login reply naming a client version this build does not accept becomes the
					// "error.client_outdate" failure before any session state is touched.
					if (!ServerApiHelper.IsVersionCorrect(loginInfo.ClientVersion)) {
						dataContext.Error = "error.client_outdate";
						dataContext.Timestamp = 0;
						dataContext.IsSuccess = false;
						return false;
					}

					// An empty token keeps the previous session token, while socket info and URLs
					// are always replaced from the reply.
					if (!string.IsNullOrEmpty(loginInfo.Token))
						_sessionToken = loginInfo.Token;
					_mainSocketInfo = loginInfo.WsInfo;
					_chatSocketInfo = loginInfo.WsChatInfo;
					// After the main login, game calls go to the world URL from the user's realm
					// info, with its trailing slash removed. The four-argument LoginWorld can
					// still override it before the world login.
					_gameServerUrl = NormalizeServerUrl(loginInfo.User.RealmInfo.WorldUrl);
					// The token is persisted under _sessionTokenValueName, so InitSession reloads
					// it on the next start.
					_userSettings.SetValue(_sessionTokenValueName, _sessionToken);

					_resourcesServerUrl = NormalizeServerUrl(loginInfo.ResourcesUrl);

					_console.Log(this, "Login data updated: MainUrl='{0}', WorldUrl='{1}', MainSocket='{2}':'{3}', ChatSocket='{4}':'{5}'"
						, _mainServerUrl, _gameServerUrl
						, _mainSocketInfo.WsAddress, _mainSocketInfo.WsPort
						, _chatSocketInfo.WsAddress, _chatSocketInfo.WsPort
					);

				}

				return true;
			} catch (Exception e) {
				dataContext.Error = e.Message;
				dataContext.Timestamp = 0;
				dataContext.IsSuccess = false;
			}

			return false;
		}

		/// <summary>
		/// Joins server URL and method path in the shared builder. NormalizeServerUrl strips the
		/// server's trailing slash and the method paths start with '/', so exactly one slash
		/// separates them. For example, a base ending in "/api/v3" plus "/game/realm/sync".
		/// </summary>
		internal string GetWwwUrl(string serverUrl, string methodUrl)
		{
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append(serverUrl);
			_tmpStringBuilder.Append(methodUrl);
			return _tmpStringBuilder.ToString();
		}

		/// <summary>
		/// Removes at most one trailing slash, so "x//" becomes "x/". A null url throws when
		/// EndsWith is called.
		/// </summary>
		internal static string NormalizeServerUrl(string url)
		{
			if (url.EndsWith("/"))
				url = url.Substring(0, url.Length - 1);
			return url;
		}

		#endregion // UnityServiceManager implementation

		#region IService

		/// <summary>
		/// The service is registered under the constant name "ServerApi".
		/// </summary>
		public override string Name { get { return _serviceName; } }

		#endregion // IService

		#region UnityMonoBehaviour override

		/// <summary>
		/// The order matters. API version formatting comes first, then the console and
		/// user-settings dependencies, then session loading, which reads user settings.
		/// </summary>
		protected override void OnInitialize()
		{
			base.OnInitialize();

			InitApiVersions();
			InitDependencies();
			InitSession();
		}

		/// <summary>
		/// Both destruction and application quit release sockets and the background deserializer
		/// through Disconnect.
		/// </summary>
		private void OnDestroy()
		{
			Disconnect();
		}

		private void OnApplicationQuit()
		{
			Disconnect();
		}

		#endregion // UnityMonoBehaviour override

		#region Unity Inspector fields

		/// <summary>
		/// Serialized for the inspector, but InitSession later sets it to false during
		/// initialization.
		/// </summary>
		[SerializeField]
		private bool _logEnabled = true;

		/// <summary>
		/// Cleared by OnTransportError and set again by Login. IsConnected also needs a live main
		/// socket.
		/// </summary>
		[SerializeField, ReadOnlyField]
		private bool _connected = true;

		/// <summary>
		/// Sent as the "token" field of every game request and handed to sockets at creation. It is
		/// replaced by login replies that carry a non-empty token.
		/// </summary>
		[SerializeField, ReadOnlyField]
		private string _sessionToken = _defaultSessionToken;

		[SerializeField, ReadOnlyField]
		private ServerId _serverId;	// Current server

		/// <summary>
		/// Base for login, global and rating calls. It is set from GetServerUrl at Login and not
		/// changed by login replies.
		/// </summary>
		[SerializeField, ReadOnlyField]
		private string _mainServerUrl;

		/// <summary>
		/// Base for all /game calls. It starts equal to the main URL and is later replaced by the
		/// world URL from login or by LoginWorld.
		/// </summary>
		[SerializeField, ReadOnlyField]
		private string _gameServerUrl;

		[SerializeField, ReadOnlyField]
		private string _deviceUniqueId;

		/// <summary>
		/// Both sockets are child GameObjects created in InitSocket and destroyed in
		/// ReleaseSockets.
		/// </summary>
		[SerializeField, ReadOnlyField]
		private SocketProxy _mainSocket;
		[SerializeField, ReadOnlyField]
		private SocketProxy _chatSocket;

		#endregion // Unity Inspector fields

		#region Private fields

		private const string _serviceName = "ServerApi";
		/// <summary>
		/// User-settings keys under which the chosen server, a user URL override, the session token
		/// and the log flag are stored.
		/// </summary>
		private const string _serverIdValueName = "ServerApi.ServerId";
		private const string _sandboxUrlValueName = "ServerApi.ServerUrl";
		private const string _sessionTokenValueName = "ServerApi.SessionId";
		private const string _logEnabledValueName = "ServerApi.LogEnabled";
		private const string _defaultSessionToken = "YOUR_DEFAULT_SESSION_TOKEN";
		private const string _feedbackServerUrl = "http://feedback.game-portal.example/api/w1";
		/// <summary>
		/// Format of the client-local time sent in LoginMain: four-digit year, month and day, then
		/// 24-hour hours, minutes and seconds.
		/// </summary>
		private const string _localTimeFormat = "yyyy-MM-dd HH:mm:ss";
		private const string _deviceIdValueName = "ServerApi.DeviceId";
		private const string _assetsManifestName = "assets.json";
		/// <summary>
		/// Fallback cap on logged response length, used when the console reports no limit of its
		/// own.
		/// </summary>
		private const int _maxLogLength = 3500;

		private IConsole _console;
		private IUserSettings _userSettings;
		/// <summary>
		/// Server used by the parameterless Login. InitSession replaces it with the stored choice,
		/// and Login stores the latest choice.
		/// </summary>
		private ServerId _defaultServerId = ServerId.Development;
		/// <summary>
		/// Socket endpoints taken from the last login reply and read when InitSockets creates the
		/// sockets.
		/// </summary>
		private WsInfo _mainSocketInfo;
		private WsInfo _chatSocketInfo;
		/// <summary>
		/// May be null. ProcessEvent and the socket callbacks check for null before every use.
		/// </summary>
		private IServerEventHandler _eventHander;
		private ICryptographicService _cryptoService;
		/// <summary>
		/// Shared scratch buffer for request bodies, socket frames, URLs and log lines. Whoever
		/// uses it must take ToString before any other member reuses it.
		/// </summary>
		private StringBuilder _tmpStringBuilder = new StringBuilder(1024);
		/// <summary>
		/// Single result object shared by every request that returns nothing. It is never filled,
		/// so sharing it between calls is harmless.
		/// </summary>
		private ServerApiData.NoData _tmpNoData = new ServerApiData.NoData();
		/// <summary>
		/// The characters that end a scalar value for DeserializeValue's text scan.
		/// </summary>
		private static readonly char[] _jsonValueEndSign = new char[]{',', '}'};

		/// <summary>
		/// Static URL templates with a {0} slot for the API version. InitApiVersions fills the slot
		/// in place, and as statics they are shared by every instance.
		/// </summary>
		private static string _productionServerUrl  = "https://s1main.game-portal.example/api/v{0}";
		private static string _developmentServerUrl = "http://dev-main.studio-dev.example/api/v{0}";
		private static string _developmentServerUlrAlternative = "http://main.vps1.studio-dev.example/api/v{0}";
		private static string _sandboxServerUrl     = "https://stmain.game-portal.example/api/v{0}";
		/// <summary>
		/// Default base for asset downloads. Every login reply replaces it with its resources URL.
		/// </summary>
		private static string _resourcesServerUrl   = "http://cdndev.vps1.studio-dev.example";

		/// <summary>
		/// Created by Login and disposed by Disconnect. It is needed for every reply that is
		/// neither a login nor the manifest.
		/// </summary>
		private BackgroundDeserializator _backgroundDeserializator;

		#endregion // Private fields

		#region IServerApi implementation

		public ServerId ServerId { get { return _serverId; } }

		public string MainServerUrl { get { return _mainServerUrl; } }

		public string GameServerUrl { get { return _gameServerUrl; } }

		/// <summary>
		/// True only if no transport error has been seen since Login and the main socket exists and
		/// reports itself connected.
		/// </summary>
		public bool IsConnected { get { return _connected && _mainSocket != null && _mainSocket.IsConnected; } }

		public IServerSocket MainSocket { get { return _mainSocket; } }

		public IServerSocket ChatSocket { get { return _chatSocket; } }

		/// <summary>
		/// The handler receives socket events. It can be swapped at any time, and null silences
		/// them.
		/// </summary>
		public IServerEventHandler EventHandler { get { return _eventHander; } set { _eventHander = value; } }

		/// <summary>
		/// Maps a server id to its base URL. For Production and Custom, a URL stored in user
		/// settings under _sandboxUrlValueName takes precedence. An id with no match, or Custom
		/// with no stored URL, gives an empty string.
		/// </summary>
		public string GetServerUrl(ServerId serverId)
		{
			if (serverId == ServerId.Production && _userSettings.GetValue(_sandboxUrlValueName, out string userServerUrl))
				return userServerUrl;
			if (serverId == ServerId.Production)
				return _productionServerUrl;
			else if (serverId == ServerId.Development)
				return _developmentServerUrl;
			else if (serverId == ServerId.Development2)
				return _developmentServerUlrAlternative;
			else if (serverId == ServerId.Stage)
				return _sandboxServerUrl;
			else if (serverId == ServerId.GameResources)
				return _resourcesServerUrl;
			else if (serverId == ServerId.Custom && _userSettings.GetValue(_sandboxUrlValueName, out string customServerUrl))
				return customServerUrl;
			return string.Empty;
		}

		/// <summary>
		/// Logs in to the last chosen server, or the stored default.
		/// </summary>
		public IServerRequest<LoginInfo> Login()
		{
			return Login(_defaultServerId);
		}

		/// <summary>
		/// Starts a session. It records the server choice and points both URLs at the main server.
		/// It also creates a fresh background deserializer, marks the service connected, and sends
		/// LoginMain with the fixed default token as the access token. The "token" form field still
		/// carries the stored session token.
		/// </summary>
		public IServerRequest<LoginInfo> Login(ServerId serverId)
		{
			var localTimeStr = DateTime.Now.ToString(_localTimeFormat);
			var buildCode = ServerApiHelper.BuildCode;
			
			_serverId = serverId;
			_mainServerUrl = GetServerUrl(serverId);
			// Game calls go to the main server until the login reply supplies the world URL.
			_gameServerUrl = _mainServerUrl;
			_defaultServerId = serverId;

			_userSettings.SetValue(_serverIdValueName, serverId.ToString());

			// A new deserializer is made on each login; any previous one is not disposed here.
			_backgroundDeserializator = new BackgroundDeserializator(this);
			_connected = true;
			_console.Log(this, "Server='{0}:{1}', LogEnabled={2}", serverId, _mainServerUrl, _logEnabled);

			return LoginMain(_defaultSessionToken, GetDeviceUniqueId(), ServerApiHelper.GetDeviceType(),
				SystemInfo.deviceModel, localTimeStr, buildCode);
		}

		/// <summary>
		/// Points game calls at the chosen world before sending the world login. A null heroes list
		/// becomes an empty array, so the body carries an empty list rather than null.
		/// </summary>
		public IServerRequest<LoginInfo> LoginWorld(string deviceId, string worldUrl, ResourceArray resources, int[] heroes)
		{
			_gameServerUrl = NormalizeServerUrl(worldUrl);
			if (heroes == null)
				heroes = new int[]{};
			return LoginWorld(deviceId, resources, heroes);
		}

		/// <summary>
		/// Posts feedback to a separate feedback server, or to the user-set URL if one is stored.
		/// The session token is not sent. A "hash" field computed from the JSON text goes with it,
		/// so that field must be computed from exactly the string sent as jsonData.
		/// </summary>
		public IServerRequest SendFeedback(int userId, string userName, string email, string text)
		{
			var url = _userSettings.GetValue(_sandboxUrlValueName, out string userServerUrl) ? userServerUrl : _feedbackServerUrl;
			var request = new HttpServerRequest<ServerApiData.NoData>(this, "SendFeedback", url, "/web/feedback/send", null);
			_tmpStringBuilder.Length = 0;
			_tmpStringBuilder.Append('{');
			_tmpStringBuilder.Append("\"user\":");
			_tmpStringBuilder.Append('{');
			// Nested "user" object. It is opened by hand, so its first field passes false for the
			// comma flag.
			JsonHelpers.Serialize(_tmpStringBuilder, "id", false, userId);
			JsonHelpers.Serialize(_tmpStringBuilder, "name", true, userName);
			JsonHelpers.Serialize(_tmpStringBuilder, "email", true, email);
			JsonHelpers.Serialize(_tmpStringBuilder, "deviceId", true, GetDeviceUniqueId());
			JsonHelpers.Serialize(_tmpStringBuilder, "deviceType", true, ServerApiHelper.GetDeviceType());
			_tmpStringBuilder.Append('}');
			_tmpStringBuilder.Append(',');
			// The text is URL-escaped before being placed in JSON, so the server receives escaped
			// text inside the string.
			JsonHelpers.Serialize(_tmpStringBuilder, "text", false, WWW.EscapeURL(text));
			_tmpStringBuilder.Append('}');
			var jsonStr = _tmpStringBuilder.ToString();
			request.AddParam("hash", _cryptoService.GetFeedbackHashString(jsonStr));
			request.AddParam("jsonData", jsonStr);
			request.Execute();
			return request;
		}

		/// <summary>
		/// Public entry point for socket setup. It should run after login so the endpoints and
		/// session token are current.
		/// </summary>
		public Coroutine InitializeSocketConnections()
		{
			return InitializeSockets();
		}

		/// <summary>
		/// Fills in the device type, then uses the two-argument overload.
		/// </summary>
		public IServerRequest InitializePushNotifications(string pushNotificationToken)
		{
			return InitializePushNotifications(ServerApiHelper.GetDeviceType(), pushNotificationToken);
		}

		/// <summary>
		/// Builds the bundle URL from the resources base and bundle name. The request is created
		/// with the bundle's hash and CRC, which matches the cached asset-bundle overload of
		/// CreateWww.
		/// </summary>
		public IServerRequest<AssetBundle> LoadAssetBundle(IAssetBundleInfo bundleInfo)
		{
			string url = ServerApiHelper.GetAssetBundlePath(_resourcesServerUrl, bundleInfo.Name);
			var request = new HttpServerRequest<AssetBundle>(this, "GetBundle", url, string.Empty, bundleInfo.Hash, bundleInfo.CRC);
			request.Execute();
			return request;
		}

		/// <summary>
		/// Fetches the manifest from the resources server. Its name "GetAssetsManifest" makes
		/// DeserializeResponse parse it inline, without the server envelope, so it works before
		/// Login creates the background deserializer.
		/// </summary>
		public IServerRequest<ServerApiData.DataArray<IAssetBundleInfo>> LoadAssetsManifest()
		{
			var url = _resourcesServerUrl;
			var methodUrl = ServerApiHelper.GetResourcePath(_assetsManifestName);
			var request = new HttpServerRequest<ServerApiData.DataArray<IAssetBundleInfo>>(this, "GetAssetsManifest", url, methodUrl, null);
			request.Execute();
			return request;
		}

		/// <summary>
		/// Closes only the sockets. HTTP calls and the deserializer stay usable.
		/// </summary>
		public void DropSocketConnection()
		{
			ReleaseSockets();
		}

		/// <summary>
		/// Full teardown of sockets and the background deserializer. It is safe to repeat, because
		/// each release checks for null.
		/// </summary>
		public void Disconnect()
		{
			ReleaseWww();
			ReleaseSockets();
			ReleaseBackgroundDeserializator();
		}

		#endregion // IServerApi implementation

		#region UnityServiceManager override

		/// <summary>
		/// Fixes the build code, then puts the API version into each static URL template. Because
		/// the templates are static, the formatted URLs are shared by all instances. Production
		/// becomes the starting URL until Login picks a server.
		/// </summary>
		private void InitApiVersions()
		{
			ServerApiHelper.InitializeBuildCodeValue();

			_productionServerUrl = string.Format(_productionServerUrl, ServerApiHelper.VersionCode);
			_developmentServerUrl = string.Format(_developmentServerUrl, ServerApiHelper.VersionCode);
			_developmentServerUlrAlternative = string.Format(_developmentServerUlrAlternative, ServerApiHelper.VersionCode);
			_sandboxServerUrl = string.Format(_sandboxServerUrl, ServerApiHelper.VersionCode);

			_mainServerUrl = _productionServerUrl;
			_gameServerUrl = _productionServerUrl;
		}

		/// <summary>
		/// Looks up the console and user settings. Almost every other member needs them, so this
		/// must precede InitSession and any request.
		/// </summary>
		private void InitDependencies()
		{
			_console = ResolveDependency<IConsole>();
			_userSettings = ResolveDependency<IUserSettings>();
		}

		/// <summary>
		/// Restores the server choice and session token from user settings, or writes defaults when
		/// they are absent. A stored server id that is not a ServerId member name makes Enum.Parse
		/// throw.
		/// </summary>
		private void InitSession()
		{
			string serverIdStr;
			if (_userSettings.GetValue(_serverIdValueName, out serverIdStr)) {
				_defaultServerId = (ServerId)Enum.Parse(typeof(ServerId), serverIdStr);
			} else {
				_defaultServerId = ServerId.Development;
				_userSettings.SetValue(_serverIdValueName, _defaultServerId.ToString());
			}

			// Initialize session token
			if (!_userSettings.GetValue(_sessionTokenValueName, out _sessionToken)) {
				// With no stored token, the fixed default is used and stored, so later starts find
				// a value.
				_sessionToken = _defaultSessionToken;
				_userSettings.SetValue(_sessionTokenValueName, _sessionToken);
			}

			// Logging starts off whatever the inspector says. The LogEnabled setter switches it
			// back on.
			_logEnabled = false;
		}

		/// <summary>
		/// Disposes the deserializer once and clears the field. DeserializeResponseAsync then needs
		/// a new Login before it can parse background replies.
		/// </summary>
		private void ReleaseBackgroundDeserializator()
		{
			if (_backgroundDeserializator != null) {
				_backgroundDeserializator.Dispose();
				_backgroundDeserializator = null;
			}
		}

		#endregion // UnityServiceManager override

		#region Private methods

		/// <summary>
		/// Writes one log line per outgoing request: name, transport kind, URL and parameters.
		/// Token values are shown as "***", while other values, jsonData included, are printed in
		/// full.
		/// </summary>
		private void LogRequest(string requestName, string requestType, string url, Dictionary<string, string> requestParams)
		{
			if (_logEnabled) {
				_tmpStringBuilder.Length = 0;
				if (Application.isEditor)
					_tmpStringBuilder.AppendFormat("<b><color=#008000ff>{0} request ({1})</color></b>, URL='{2}'", requestName, requestType, url);
				else
					_tmpStringBuilder.AppendFormat("{0} request ({1}), URL='{2}'", requestName, requestType, url);
				if (requestParams != null) {
					foreach (var entry in requestParams)
						_tmpStringBuilder.AppendFormat(", {0}='{1}'", entry.Key, entry.Key == "token" ? "***" : entry.Value);
				}
				_console.Log(this, _tmpStringBuilder.ToString());
			}
		}

		/// <summary>
		/// Returns the id given to Initialize, or null if Initialize has not been called.
		/// </summary>
		private string GetDeviceUniqueId()
		{
			return _deviceUniqueId;
		}

		#endregion // Private methods
	}
}
