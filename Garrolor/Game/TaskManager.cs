/*
 * Owns one task collection per task kind and drives them all together. Sync hands each collection
 * the values of the matching server dictionary under one timestamp, Update advances every timer by
 * the frame time, and Dispose releases them all. Each collection gets a factory lambda that
 * captures the unit group manager or the tile map, so every task is created with the context it
 * needs. The suspended event of every collection is forwarded as one parameterless ObjectSuspended
 * event, so listeners learn that some task ran out but not which one.
 */
using System;
using System.Linq;

namespace Garrolor.Game
{
	public sealed class TaskManager : IDisposable
	{
		public UnitRouteTaskCollection Routes { get; }
		public TaskCollection<UnitNpcRoute, UnitNpcRouteData> NpcRoutes { get; }
		public TaskCollection<UnitMerge, UnitMergeData> Merges { get; }
		public TaskCollection<UnitCapture, UnitCaptureData> Captures { get; }
		public UnitBattleTaskCollection Battles { get; }
		public TaskCollection<UnitSpawn, UnitSpawnData> UnitSpawns { get; }
		public TaskCollection<HeroSpawn, HeroSpawnData> HeroSpawns { get; }
		public TaskCollection<UnitUpgrade, UnitUpgradeData> UnitUpgrades { get; }
		public TaskCollection<RealmUpgrade, RealmUpgradeData> RealmUpgrades { get; }
		public TaskCollection<TileBuildingConstruction, TileBuildingConstructionData> TileBuildingTasks { get; }
		public TaskCollection<TileRoadsConstruction, TileRoadsConstructionData> TileRoadTasks { get; }

		// Raised when a task's time has run out and the client should ask the server for its state.
		public event Action ObjectSuspended;
		public event EventHandler CollectionSynced;

		internal TaskManager(TileMap map, UnitGroupManager groups)
		{
			// Routes and Battles are kept as their own subclass types for their extra lookups.
			// They are therefore assigned first and passed through Add separately, because Add
			// returns the generic base type.
			Routes = new UnitRouteTaskCollection((d, t) => new UnitRoute(groups, d, t));
			Add(Routes);
			NpcRoutes = Add(new TaskCollection<UnitNpcRoute, UnitNpcRouteData>((d, t) => new UnitNpcRoute(groups, d, t)));
			Merges = Add(new TaskCollection<UnitMerge, UnitMergeData>((d, t) => new UnitMerge(groups, d, t)));
			Captures = Add(new TaskCollection<UnitCapture, UnitCaptureData>((d, t) => new UnitCapture(groups, d, t)));
			Battles = new UnitBattleTaskCollection(map, (d, t) => new UnitBattle(groups, d, t));
			Add(Battles);
			UnitSpawns = Add(new TaskCollection<UnitSpawn, UnitSpawnData>((d, t) => new UnitSpawn(map, d, t)));
			HeroSpawns = Add(new TaskCollection<HeroSpawn, HeroSpawnData>((d, t) => new HeroSpawn(map, d, t)));
			UnitUpgrades = Add(new TaskCollection<UnitUpgrade, UnitUpgradeData>((d, t) => new UnitUpgrade(map, d, t)));
			RealmUpgrades = Add(new TaskCollection<RealmUpgrade, RealmUpgradeData>((d, t) => new RealmUpgrade(map, d, t)));
			TileBuildingTasks = Add(new TaskCollection<TileBuildingConstruction, TileBuildingConstructionData>((d, t) => new TileBuildingConstruction(map, d, t)));
			TileRoadTasks = Add(new TaskCollection<TileRoadsConstruction, TileRoadsConstructionData>((d, t) => new TileRoadsConstruction(map, d, t)));
		}

		/// <summary>
		/// Every dictionary in data must be non-null, since Values is read from each one. Each
		/// collection receives only the values, copied into an array.
		/// </summary>
		public void Sync(TaskManagerData data, long timestamp)
		{
			Routes.Sync(data.Routes.Values.ToArray(), timestamp);
			NpcRoutes.Sync(data.RoutesNpc.Values.ToArray(), timestamp);
			Merges.Sync(data.Merges.Values.ToArray(), timestamp);
			Captures.Sync(data.Captures.Values.ToArray(), timestamp);
			Battles.Sync(data.Battles.Values.ToArray(), timestamp);
			UnitSpawns.Sync(data.UnitSpawns.Values.ToArray(), timestamp);
			HeroSpawns.Sync(data.HeroSpawns.Values.ToArray(), timestamp);
			UnitUpgrades.Sync(data.UnitUpgrades.Values.ToArray(), timestamp);
			RealmUpgrades.Sync(data.RealmUpgrades.Values.ToArray(), timestamp);
			// The building and road task collections read from the Buildings and Roads
			// dictionaries of the data.
			TileBuildingTasks.Sync(data.Buildings.Values.ToArray(), timestamp);
			TileRoadTasks.Sync(data.Roads.Values.ToArray(), timestamp);
			// Raised once, after all eleven collections have been handed their data.
			CollectionSynced?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// A task whose time reaches zero during this call raises ObjectSuspended before the call
		/// returns.
		/// </summary>
		public void Update(float deltaTime)
		{
			Routes.Update(deltaTime);
			NpcRoutes.Update(deltaTime);
			Merges.Update(deltaTime);
			Captures.Update(deltaTime);
			Battles.Update(deltaTime);
			UnitSpawns.Update(deltaTime);
			HeroSpawns.Update(deltaTime);
			UnitUpgrades.Update(deltaTime);
			RealmUpgrades.Update(deltaTime);
			TileBuildingTasks.Update(deltaTime);
			TileRoadTasks.Update(deltaTime);
		}

		/// <summary>
		/// Disposes the collections in the order they were built.
		/// </summary>
		public void Dispose()
		{
			Routes.Dispose();
			NpcRoutes.Dispose();
			Merges.Dispose();
			Captures.Dispose();
			Battles.Dispose();
			UnitSpawns.Dispose();
			HeroSpawns.Dispose();
			UnitUpgrades.Dispose();
			RealmUpgrades.Dispose();
			TileBuildingTasks.Dispose();
			TileRoadTasks.Dispose();
		}

		/// <summary>
		/// Subscribes the forwarder and returns the same collection, so the constructor can assign
		/// and register it in one expression.
		/// </summary>
		private TaskCollection<T, TData> Add<T, TData>(TaskCollection<T, TData> tasks) where T : Task where TData : TaskData
		{
			// The sender and the arguments are dropped, so ObjectSuspended says nothing about
			// which task ran out.
			tasks.ObjectSuspended += (sender, e) => ObjectSuspended?.Invoke();
			return tasks;
		}
	}
}
