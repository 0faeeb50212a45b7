/*
 * Receives push events from the server, after Initialize registers this object as the server API's
 * event handler. Each payload goes into the matching GameInfo collection along with the event
 * timestamp, and null arrays are skipped. When a handler receives several kinds of data, it
 * applies them in a fixed order: groups before tasks, and tiles before the road tasks that look
 * them up. Disconnect, world-finished and bonus-chest-collected notifications are re-raised to
 * subscribers through explicit event accessors. OnDestroy clears those subscribers.
 */
using System;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using PrineFen.Foundation.Serialization;

namespace Garrolor.Game
{
	internal partial class ServerEventHandlers : UnityMonoBehaviour, IServerEventHandler, IServerEvents
	{
		private IConsole _console;
		private IServerApi _serverApi;
		private GameInfo _gameInfo;
		private EventHandler<WorldFinishedEventArgs> _worldFinishedReceived;
		private EventHandler<DisconnectFromServerEventArgs> _disconnectReceived;
		private EventHandler<BonusChestCollectedEventArgs> _bonusChestCollected;
		/// <summary>
		/// Next local id for system messages that arrive without one. It starts at -1 and counts
		/// down across calls.
		/// </summary>
		private int _nextSystemMessageId = -1;

		/// <summary>
		/// No server events reach this object until this assignment runs.
		/// </summary>
		public void Initialize(GameInfo gameInfo)
		{
			_console = ResolveDependency<IConsole>();
			_serverApi = ResolveDependency<IServerApi>();
			_gameInfo = gameInfo;
			_serverApi.EventHandler = this;
		}

		#region IServerEventHandler impl

		public void Connected()
		{
		}

		public void Disconnected(bool disconnectCalled)
		{

		}
		/// <summary>
		/// Only the reason is forwarded; the timestamp is not used.
		/// </summary>
		public void Disconnect(string reason, long timestamp)
		{
			if (_disconnectReceived != null)
			{
				_disconnectReceived(this, new DisconnectFromServerEventArgs(reason));
			}
		}

		/// <summary>
		/// The player record is updated before rewards are handled. The rewards event fires only
		/// when Rewards is present, after the server notifications are cleared, and it receives
		/// null as its first argument.
		/// </summary>
		public void WorldFinished(WorldFinishInfo data, long timestamp)
		{
			if (data != null)
			{
				if (data.Player != null)
				{
					_gameInfo.Users.AddOrUpdate(data.Player, timestamp);
				}
				if (data.Rewards != null)
				{
					_serverApi.ClearUserNotifications();
					if (_worldFinishedReceived != null)
					{
						_worldFinishedReceived(this, new WorldFinishedEventArgs(null, _gameInfo.Player, data.Rewards));
					}
				}
			}
		}

		public void UsersAddedOrUpdated(UserInfoData[] userData, long timestamp)
		{
			if (userData != null)
			{
				_gameInfo.Users.AddOrUpdate(userData, timestamp);
			}
		}

		public void UsersRemoved(int[] userIds, long timestamp)
		{
			if (userIds != null)
			{
				_gameInfo.Users.Remove(userIds, timestamp);
			}
		}

		public void TilesUpdated(TileInfoData[] tiles, long timestamp)
		{
			if (tiles != null)
			{
				_gameInfo.Map.AddOrUpdate(tiles, timestamp);
			}
		}

		public void TileBuildingsAddedOrUpdated(TileBuildingConstructionData[] tasks, TileBuildingInfoData[] buildings, long timestamp)
		{
			if (buildings != null)
			{
				_gameInfo.Map.Buildings.AddOrUpdate(buildings, timestamp);
			}
			if (tasks != null)
			{
				_gameInfo.TaskManager.TileBuildingTasks.AddOrUpdate(tasks, timestamp);
			}
		}

		/// <summary>
		/// Tiles are stored first so the lookup below can find them. Every road entry then notifies
		/// the tile at its position, and positions missing from the map are skipped.
		/// </summary>
		public void TileRoadsAddedOrUpdated(TileRoadsConstructionData[] roads, TileInfoData[] tiles, long timestamp)
		{
			if (tiles != null)
			{
				_gameInfo.Map.AddOrUpdate(tiles, timestamp);
			}
			if (roads != null)
			{
				_gameInfo.TaskManager.TileRoadTasks.AddOrUpdate(roads, timestamp);
				foreach (TileRoadsConstructionData data in roads)
				{
					TileInfo tile = _gameInfo.Map.GetValue(data.Position);
					if (tile != null)
					{
						tile.NotifyRoadsChanged();
					}
				}
			}
		}

		public void TileBuildingsRemoved(int[] buildingIds, long timestamp)
		{
			if (buildingIds != null)
			{
				_gameInfo.Map.Buildings.Remove(buildingIds, timestamp);
			}
		}

		/// <summary>
		/// Only messages with sender 0 and id 0 get a local id and version 1. With the counter at
		/// -1, a batch of two such messages gets ids -1 and -2 and leaves the counter at -3 for the
		/// next batch.
		/// </summary>
		public void MessagesAddedOrUpdated(MessageInfoData[] messages, long timestamp)
		{
			if (messages != null)
			{
				int id = _nextSystemMessageId;
				foreach (MessageInfoData data in messages)
				{
					if (data.SenderUserId == 0 && data.Id == 0)
					{
						data.Id = id--;
						data.Version = 1;
					}
				}
				_nextSystemMessageId = id;
				_gameInfo.NotificationManager.Messages.AddOrUpdate(messages, timestamp);
			}
		}

		/// <summary>
		/// Each offer updates the relation of the user it concerns before the offers are stored, so
		/// accepted offers change relations here as well.
		/// </summary>
		public void DiplomacyOffersAddedOrUpdated(DiplomacyOfferData[] offers, long timestamp)
		{
			if (offers != null)
			{
				for (int i = 0; i < offers.Length; i++)
				{
					DiplomacyCommands.UpdateRelation(offers[i], _gameInfo.Users);
				}
				_gameInfo.NotificationManager.DiplomacyOffers.AddOrUpdate(offers, timestamp);
			}
		}

		public void BattleResultsAddedOrUpdated(BattleResultInfoData[] battleResults, long timestamp)
		{
			if (battleResults != null)
			{
				_gameInfo.NotificationManager.BattleResults.AddOrUpdate(battleResults, timestamp);
			}
		}

		public void RoutesAddedOrUpdated(UnitRouteData[] tasks, UnitGroupData[] groups, long timestamp)
		{
			if (groups != null)
			{
				_gameInfo.UnitManager.Groups.AddOrUpdate(groups, timestamp);
			}
			if (tasks != null)
			{
				_gameInfo.TaskManager.Routes.AddOrUpdate(tasks, timestamp);
			}
		}

		public void NpcRoutesAddedOrUpdated(UnitNpcRouteData[] tasks, UnitGroupData[] groups, long timestamp)
		{
			if (groups != null)
			{
				_gameInfo.UnitManager.Groups.AddOrUpdate(groups, timestamp);
			}
			if (tasks != null)
			{
				_gameInfo.TaskManager.NpcRoutes.AddOrUpdate(tasks, timestamp);
			}
		}

		public void MergesAddedOrUpdated(UnitMergeData[] tasks, UnitGroupData[] groups, HeroInfoData[] heroes, long timestamp)
		{
			if (groups != null)
			{
				_gameInfo.UnitManager.Groups.AddOrUpdate(groups, timestamp);
			}
			if (heroes != null)
			{
				_gameInfo.UnitManager.Heroes.AddOrUpdate(heroes, timestamp);
			}
			if (tasks != null)
			{
				_gameInfo.TaskManager.Merges.AddOrUpdate(tasks, timestamp);
			}
		}

		public void CapturesAddedOrUpdated(UnitCaptureData[] tasks, UnitGroupData[] groups, TileInfoData[] tiles, long timestamp)
		{
			if (tiles != null)
			{
				_gameInfo.Map.AddOrUpdate(tiles, timestamp);
			}
			if (groups != null)
			{
				_gameInfo.UnitManager.Groups.AddOrUpdate(groups, timestamp);
			}
			if (tasks != null)
			{
				_gameInfo.TaskManager.Captures.AddOrUpdate(tasks, timestamp);
			}
		}

		/// <summary>
		/// Groups and heroes are stored before battle tasks, and tiles and buildings are stored
		/// last.
		/// </summary>
		public void BattlesAddedOrUpdated(UnitBattleData[] tasks, UnitGroupData[] groups, HeroInfoData[] heroes, TileInfoData[] tiles, TileBuildingInfoData[] buildings, long timestamp)
		{
			if (groups != null)
			{
				_gameInfo.UnitManager.Groups.AddOrUpdate(groups, timestamp);
			}
			if (heroes != null)
			{
				_gameInfo.UnitManager.Heroes.AddOrUpdate(heroes, timestamp);
			}
			if (tasks != null)
			{
				_gameInfo.TaskManager.Battles.AddOrUpdate(tasks, timestamp);
			}
			if (tiles != null)
			{
				_gameInfo.Map.AddOrUpdate(tiles, timestamp);
			}
			if (buildings != null)
			{
				_gameInfo.Map.Buildings.AddOrUpdate(buildings, timestamp);
			}
		}

		/// <summary>
		/// Statistics are ignored once the world is finished.
		/// </summary>
		public void RealmStatisticsUpdated(RealmStatisticsData data, long timestamp)
		{
			if (!_gameInfo.World.IsFinished)
			{
				_gameInfo.RealmStats.Sync(data);
			}
		}

		/// <summary>
		/// The send time is derived from the event timestamp, and both the raw timestamp and that
		/// DateTime are passed to the chat.
		/// </summary>
		public void ChatMessageReceived(int senderUserId, int recipientUserId, long createTime, string text, long timestamp)
		{
			DateTime sendTime = DateTimeHelpers.GetDateTime(timestamp);
			_gameInfo.Chat.AddMessage(senderUserId, recipientUserId, timestamp, text, sendTime, null);
		}
		
		public void ChatOnlineStatusUpdated(UserOnlineStatusInfo[] users, long timestamp)
		{
			if (users != null)
			{
				_gameInfo.Users.UpdateChatOnlineStatuses(users, timestamp);
			}
		}

		public void UsersRealmUpdated(UserRealmInfo[] users, long timestamp)
		{
			if (users != null)
			{
				_gameInfo.Users.UpdateRealmInfo(users, timestamp);
			}
		}

		public void MapSignsAddedOrUpdated(MapSignData[] mapSigns, long timestamp)
		{
			if (mapSigns != null)
			{
				_gameInfo.Map.MapSigns.AddOrUpdate(mapSigns, timestamp);
			}
		}

		public void BonusChestsAddedOrUpdated(BonusChestData[] bonusChests, long timestamp)
		{
			if (bonusChests != null)
			{
				_gameInfo.Map.BonusChests.AddOrUpdate(bonusChests, timestamp);
			}
		}

		/// <summary>
		/// Chests not known locally are skipped. The event is raised before removal, so subscribers
		/// can still find the chest in the collection.
		/// </summary>
		public void BonusChestsCollected(BonusChestData[] bonusChests, long timestamp)
		{
			if (bonusChests != null)
			{
				var coll = _gameInfo.Map.BonusChests;
				foreach (BonusChestData data in bonusChests)
				{
					IBonusChest chest = coll.GetValue(data.Id);
					if (chest != null)
					{
						if (_bonusChestCollected != null)
						{
							_bonusChestCollected(this, new BonusChestCollectedEventArgs(chest, data.Reward));
						}
						coll.Remove(chest.Id);
					}
				}
			}
		}

		public void DailyQuestsAddedOrUpdated(DailyQuestsInfo dailyQuests, long timestamp)
		{
			if (dailyQuests != null)
			{
				_gameInfo.DailyQuests.Sync(dailyQuests, timestamp);
			}
		}
		
		public void UnitsAddedOrUpdated(UnitGroupData[] groups, UnitSpawnData[] tasks, long timestamp)
		{
			if (groups != null)
			{
				_gameInfo.UnitManager.Groups.AddOrUpdate(groups, timestamp);
			}
			if (tasks != null)
			{
				_gameInfo.TaskManager.UnitSpawns.AddOrUpdate(tasks, timestamp);
			}
		}

		public void HeroesAddedOrUpdated(HeroInfoData[] heroes, UnitGroupData[] groups, HeroSpawnData[] tasks, long timestamp)
		{
			if (groups != null)
			{
				_gameInfo.UnitManager.Groups.AddOrUpdate(groups, timestamp);
			}
			if (heroes != null)
			{
				_gameInfo.UnitManager.Heroes.AddOrUpdate(heroes, timestamp);
			}
			if (tasks != null)
			{
				_gameInfo.TaskManager.HeroSpawns.AddOrUpdate(tasks, timestamp);
			}
		}

		/// <summary>
		/// World info is synced with 0 rather than the event timestamp.
		/// </summary>
		public void WorldUpdated(WorldInfo data, long timestamp)
		{
			if (data != null)
			{
				_gameInfo.SyncWorldInfo(data, 0);
			}
		}
		#endregion

		/// <summary>
		/// Explicit accessors keep the delegate in a private field, so OnDestroy can drop all
		/// subscribers at once.
		/// </summary>
		public event EventHandler<WorldFinishedEventArgs> WorldFinishedReceived
		{
			add
			{
				_worldFinishedReceived += value;
			}
			remove
			{
				_worldFinishedReceived -= value;
			}
		}

		public event EventHandler<DisconnectFromServerEventArgs> DisconnectReceived
		{
			add
			{
				_disconnectReceived += value;
			}
			remove
			{
				_disconnectReceived -= value;
			}
		}

		public event EventHandler<BonusChestCollectedEventArgs> BonusChestCollected
		{
			add
			{
				_bonusChestCollected += value;
			}
			remove
			{
				_bonusChestCollected -= value;
			}
		}

		/// <summary>
		/// Clearing the delegates stops subscribers from being called or held by this destroyed
		/// component.
		/// </summary>
		private void OnDestroy()
		{
			_disconnectReceived = null;
			_worldFinishedReceived = null;
			_bonusChestCollected = null;
		}
	}
}
