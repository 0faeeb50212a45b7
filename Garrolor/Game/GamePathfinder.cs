using System;
using System.Collections.Generic;
using System.Linq;
using PrineFen.Foundation.Unity;
using Debug = UnityEngine.Debug;

namespace Garrolor.Game
{
	/// <summary>
	/// Implementation of pathfinding logic for game.
	/// </summary>
	/// <seealso cref="Garrolor.Game.IGamePathfinder" />
	internal class GamePathfinder : UnityMonoBehaviour, IGamePathfinder
	{
		/// <summary>
		/// Multiplies the passing time of hostile tiles, barbarian camps and tiles holding a bonus
		/// chest, so the search routes around them when another way exists.
		/// </summary>
		private const Int32 _notFriendlyTileTimePenalty = 100;

		// game info
		private GameInfo _gameInfo;

		// cache
		private Dictionary<TileId, Int32> _visitedTiles = new Dictionary<TileId, Int32>(TileId.EqualityComparer);
		/// <summary>
		/// These collections are reused across calls and cleared at the start of each search, so
		/// GetPath must not run reentrantly.
		/// </summary>
		private Dictionary<TileId, TileId> _parentsMap = new Dictionary<TileId, TileId>(TileId.EqualityComparer);
		private List<TileId> _path = new List<TileId>();
		private PriorityQueue<Int32, TileId> _notVisitedTiles = new PriorityQueue<Int32, TileId>();
		private ITileBuilding _playerAlthar;

		/// <summary>
		/// Initialize pathfinder for current game.
		/// </summary>
		/// <param name="gameInfo">The game information.</param>
		public void Initialize(GameInfo gameInfo)
		{
			_gameInfo = gameInfo;
		}

		/// <summary>
		/// Try to find path to target tile.
		/// </summary>
		/// <param name="group">Current unit group.</param>
		/// <param name="target">Target tile Id.</param>
		/// <param name="flags">The flags.</param>
		/// <returns>
		/// Array of Tile Ids (path to target) or null if path not found.
		/// </returns>
		public TileId[] GetPath(UnitGroup group, TileId target, PathfinderFlags flags = PathfinderFlags.None)
		{
			// fetch data from game info

			var map = _gameInfo.Map;
			TileId startPos = group.Position;
			GameRules rules = _gameInfo.Rules;
			// IsTilePassableByGroup reads this, so it must be set before the first passability
			// check below.
			_playerAlthar = _gameInfo.Map.Buildings.GetBuilding(TileBuildingId.Althar, group.UserId);

			// Quick Exit: trying to enter forbidden tile
			if (!IsTilePassableByGroup(map[target], group))
			{
				return null;
			}

			// Quick Exit: trying to break in source tile
			if (startPos == target)
			{
				// An empty array means the group is already on the target, and null means there is
				// no path. The passability check runs first, so an impassable start tile that is
				// also the target yields null.
				return new TileId[] { };
			}

			// Quick Exit: try to find path to neighbor tile
			if (TileHelpers.GetTileDistance(startPos, target) == 1)
			{
				// Adjacent targets skip the search and return just the start and the target.
				return new[] { startPos, target };
			}

			UnitTypeId unit = rules.GetSlowestUnitInGroup(group);

			var pathFound = false;		// Flag is true if algorithm found path
			var currPos = startPos; 	// Current position

			// reset cache
			_visitedTiles.Clear();
			_parentsMap.Clear();
			_path.Clear();
			_notVisitedTiles.Clear();

			// The start gets cost 0 and never gets a parent entry, which is what stops the path
			// walk below.
			_visitedTiles.Add(startPos, 0);
			_notVisitedTiles.Enqueue(0, startPos);

			// The search ends as soon as the target is discovered as a neighbor, or when the queue
			// runs out.
			while (!pathFound && !_notVisitedTiles.IsEmpty)
			{
				// Get from queue tile with minimal heuristic value
				currPos = _notVisitedTiles.Dequeue();
				Int32 currTileHeuristicValue = _visitedTiles[currPos];

				// Go through all neighbors of current position
				for (var i = 0; i < 6; i++)
				{
					// There are six neighbor directions, and GetNeighbor yields null off the map.
					TileInfo tile = map.GetNeighbor(currPos, i);

					// Skip processing neighbor if it already was processed or tile does not exists (is null)
					// or is forbidden path tile for current group
					if (tile == null || _visitedTiles.ContainsKey(tile.Position) || !IsTilePassableByGroup(tile, group))
					{
						continue;
					}

					TileId pos = tile.Position;

					// Check if target is reached
					// Terminate cycle of tiles processing
					// Alghoritm finds the way, so exit from internal cycle
					if (pos == target)
					{
						pathFound = true;
						// The target gets a parent but no cost and no queue entry.
						_parentsMap.Add(pos, currPos);
						break;
					}

					// Costs accumulate along the route: a tile costing 5 next to a tile reached at
					// 120 gets 125. A tile's cost and parent are fixed when it is first
					// discovered, and a cheaper route found later does not change them.
					Int32 heuristicValue = currTileHeuristicValue + GetHeuristic(unit, group.Hero, tile);

					// Otherwise add tile to the list tile to process
					// Remeber current tile as parent for neighbor to re-construct path later
					_visitedTiles.Add(pos, heuristicValue);
					_parentsMap.Add(pos, currPos);
					_notVisitedTiles.Enqueue(heuristicValue, pos);
				}
			}

			if (pathFound)
			{
				// restore path
				currPos = target;

				while (currPos != startPos)
				{
					_path.Add(currPos);
					currPos = _parentsMap[currPos];
				}

				// add starting position
				_path.Add(startPos);
				// Parents lead from the target back to the start, so reversing gives start-first
				// order, e.g. start, a, b, target.
				_path.Reverse();

				// ToArray copies, so the returned array outlives the Clear on the next call.
				return _path.ToArray();
			}

			return null;
		}

		private Int32 GetHeuristic(UnitTypeId unit, HeroInfo hero, TileInfo currentTile)
		{
			GameRules rules = _gameInfo.Rules;
			// Passing time is looked up for the local player's realm, whichever group is moving.
			IUserRealmInfo mainRealm = _gameInfo.Player.Realm;

			Int32 timeToPassTile = rules.GetTimeToPassTile(mainRealm, unit, hero, currentTile);

			var timePenalty = 1;
			// If tile is not friendly then implicitly increment passing time
			if ((_gameInfo.Users.CanAttack(currentTile.UserId) && !currentTile.IsNetural) ||
				(currentTile.IsNetural && currentTile.BuildingType == TileBuildingId.BarbarianCamp) ||
				currentTile.BonusChest != null)
			{
				timePenalty = _notFriendlyTileTimePenalty;
			}

			// The result is at least the penalty even when the rules report zero time. Time 0
			// gives 1 on a friendly tile and 100 on a hostile one, and time 3 on a hostile tile
			// gives 300.
			return Math.Max(timeToPassTile * timePenalty, timePenalty);
		}

		private Boolean IsTilePassableByGroup(TileInfo tile, UnitGroup group)
		{
			if (tile == null)
			{
				throw new ArgumentException(String.Format("Invalid null object passed {0}", "tile"));
			}

			if (group == null)
			{
				throw new ArgumentException(String.Format("Invalid null object passed {0}", "group"));
			}
			var withHero = group.Hero != null;
			Boolean result = _gameInfo.Rules.IsTilePassable(_gameInfo, tile);

			if (withHero)
			{
				// This check revert isTilePassable result for Althar, see bug #5248
				// Click on map outside Althar gets into infinite processing of event OnTileClicked.

				// checking if group is with hero to not broke methodology when check if group is on the way
				// addition checking that hero althar is currentcitally constructing to not check much
				var herospawn = _playerAlthar != null && _playerAlthar.Position == tile.Position &&
								_playerAlthar.IsTaskAssigned && _playerAlthar.Task is HeroSpawn;
				return result && !herospawn;
			}
			return result;
		}

		/// <summary>
		/// Simple priority queue that automatically keeps values sorted by priority.
		/// </summary>
		/// <typeparam name="P">Priority type.</typeparam>
		/// <typeparam name="V">Value type.</typeparam>
		private class PriorityQueue<P, V>
		{
			public Boolean IsEmpty { get { return _queue.Count == 0; } }

			/// <summary>
			/// Enqueues the value with specified priority.
			/// </summary>
			/// <param name="priority">The priority.</param>
			/// <param name="value">The value.</param>
			public void Enqueue(P priority, V value)
			{
				Queue<V> valuesQueue;
				if (!_queue.TryGetValue(priority, out valuesQueue))
				{
					// create new queue with priority and value
					valuesQueue = new Queue<V>();
					_queue.Add(priority, valuesQueue);
				}

				valuesQueue.Enqueue(value);
			}

			/// <summary>
			/// Dequeues item with assigned minimal priority value.
			/// </summary>
			/// <returns>Tile position to process next.</returns>
			public V Dequeue()
			{
				// SortedDictionary keeps keys ascending, so First is the lowest priority, and
				// equal priorities come out in insertion order. Empty buckets are removed, so
				// First never holds an empty queue. Calling this on an empty queue throws
				// InvalidOperationException.
				KeyValuePair<P, Queue<V>> first = _queue.First();
				V result = first.Value.Dequeue();

				if (first.Value.Count == 0)
				{
					_queue.Remove(first.Key);
				}

				return result;
			}

			/// <summary>
			/// Removes the queue values
			/// </summary>
			public void Clear()
			{
				_queue.Clear();
			}

			private SortedDictionary<P, Queue<V>> _queue = new SortedDictionary<P, Queue<V>>();
		}
	}
}
