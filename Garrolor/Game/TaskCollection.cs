/*
 * Keeps the live tasks of one kind, creates them from server data through a factory passed in, and
 * advances their timers each frame. Update first collects every task whose time has just run out,
 * then raises the suspended notification for each one. The two sealed subclasses add lookups over
 * battles by tile, by user pair and by building.
 */
using System;
using System.Collections.Generic;

namespace Garrolor.Game
{
	public class TaskCollection<T, TData> : RemoteObjectCollection<T, TData>
		where T : Task
		where TData : TaskData
	{
		private readonly Func<TData, long, T> _factory;

		public TaskCollection(Func<TData, long, T> factory)
			: base(64)
		{
			_factory = factory;
		}

		protected override T CreateObject(TData data, long timestamp)
		{
			return _factory(data, timestamp);
		}

		internal void Update(float deltaTime)
		{
			// Tasks are collected into a list first, so the notifications are raised only after
			// the enumeration of this collection has finished.
			var suspended = new List<T>();
			foreach (var task in this)
			{
				if (task.Update(deltaTime))
				{
					suspended.Add(task);
				}
			}
			foreach (var task in suspended)
			{
				OnObjectSuspended(task);
			}
		}
	}

	public sealed class UnitRouteTaskCollection : TaskCollection<UnitRoute, UnitRouteData>
	{
		public UnitRouteTaskCollection(Func<UnitRouteData, long, UnitRoute> factory)
			: base(factory)
		{
		}
	}

	public sealed class UnitBattleTaskCollection : TaskCollection<UnitBattle, UnitBattleData>
	{
		private readonly TileMap _map;

		public UnitBattleTaskCollection(TileMap map, Func<UnitBattleData, long, UnitBattle> factory)
			: base(factory)
		{
			_map = map;
		}

		// A battle is fought on the tile: attacking from it or onto it.
		public bool ContainsTile(TileId position)
		{
			foreach (var battle in this)
			{
				if (battle.InitialPosition == position || battle.TargetPosition == position)
				{
					return true;
				}
			}
			return false;
		}

		// A battle between the two users, whichever attacks.
		public bool ContainsBattleBetweenUsers(int userId, int otherUserId)
		{
			foreach (var battle in this)
			{
				// The check runs both ways round, so users (5, 9) and (9, 5) match the same
				// battle.
				if ((battle.UserId == userId && battle.TargetUserId == otherUserId)
					|| (battle.UserId == otherUserId && battle.TargetUserId == userId))
				{
					return true;
				}
			}
			return false;
		}

		public bool ContainsBuildingInBattle(int buildingId)
		{
			// A building id the map does not hold gives false, as does a building whose tile has
			// no battle.
			var building = _map.Buildings.GetValue(buildingId);
			return building != null && ContainsTile(building.Position);
		}
	}
}
