/*
 * Holds the client model of the current world: the map, units, tasks, and the world's stores and
 * collections. All of them are built together in the constructor, which also publishes the object
 * through the static Instance. Sync applies tile, unit and task data in that order, each only when
 * present, and SyncWorldInfo replaces the world info. Update advances the tasks. Dispose tears the
 * parts down and clears Instance only if it still points to this object. GlobalPlayer is static
 * and outlives any one GameInfo.
 */
using System;

namespace Garrolor.Game
{
	// The state of the world the player is in, as the server last described it.
	public sealed class GameInfo : IDisposable
	{
		public static GameInfo Instance { get; private set; }

		// The player as the main server knows him, also outside any world.
		public static IUserInfo GlobalPlayer { get; } = new UserInfo();

		public WorldInfo World { get; private set; }
		public IUserInfoCollection Users { get; }
		public IUserInfo Player { get { return Users.Player; } }
		public TileMap Map { get; }
		public UnitManager UnitManager { get; }
		public TaskManager TaskManager { get; }
		public NotificationManager NotificationManager { get; }
		public RealmStatistics RealmStats { get; }
		public GameRules Rules { get; }
		public ChatMessageCollection Chat { get; }
		public DailyQuestCollection DailyQuests { get; }
		public MarketOfferCollection Market { get; }
		public StoreInfo Store { get; set; }
		public HeroStoreItemCollection HeroStore { get; }
		public InternalWorkerStore InternalWorkerStore { get; }

		// An empty world, for the map shown without a server.
		public GameInfo()
			: this(new UserInfoData(), new WorldInfo(), 0)
		{
		}

		public GameInfo(UserInfoData player, WorldInfo world, long timestamp)
		{
			World = world;
			Users = new UserInfoCollection(player, timestamp);
			// The map gets this GameInfo itself and must exist before TaskManager, which is built
			// from the map and the unit groups.
			Map = new TileMap(this, world.Size);
			UnitManager = new UnitManager();
			TaskManager = new TaskManager(Map, UnitManager.Groups);
			NotificationManager = new NotificationManager();
			RealmStats = new RealmStatistics(this);
			Rules = new GameRules();
			Chat = new ChatMessageCollection();
			DailyQuests = new DailyQuestCollection();
			Market = new MarketOfferCollection();
			Store = new StoreInfo();
			HeroStore = new HeroStoreItemCollection();
			InternalWorkerStore = new InternalWorkerStore();
			// Assigned last, after every member exists. A new GameInfo replaces the previous
			// Instance without disposing it.
			Instance = this;
		}

		public static void SyncGlobalPlayer(UserInfoData data, long timestamp)
		{
			GlobalPlayer.Sync(data, timestamp);
		}

		// Tiles first, then the units on them, then the tasks of both.
		public void Sync(SyncData data, long timestamp)
		{
			if (data.TileData != null)
			{
				Map.Sync(data.TileData, data.ViewRect, timestamp);
			}
			if (data.UnitData != null)
			{
				UnitManager.Sync(data.UnitData, timestamp);
			}
			if (data.TaskData != null)
			{
				TaskManager.Sync(data.TaskData, timestamp);
			}
		}

		public void SyncWorldInfo(WorldInfo world, long timestamp)
		{
			// A null world keeps the current one. The timestamp is not used here.
			if (world != null)
			{
				World = world;
			}
		}

		public void Update(float deltaTime)
		{
			TaskManager.Update(deltaTime);
		}

		public void Dispose()
		{
			// The task manager goes first, before the units and the map it was built from.
			TaskManager.Dispose();
			UnitManager.Dispose();
			Map.Dispose();
			NotificationManager.Dispose();
			DailyQuests.Dispose();
			Market.Dispose();
			HeroStore.Dispose();
			((IDisposable)Users).Dispose();
			// Disposing an older GameInfo leaves a newer Instance in place.
			if (Instance == this)
			{
				Instance = null;
			}
		}
	}
}
