/*
 * A hex tile coordinate stored as two shorts, with value equality, neighbour lookup and hex
 * distance. The neighbour step depends on row parity, so the two offset tables must keep the same
 * side order.
 */
using System;
using System.Collections.Generic;

namespace Garrolor.Game
{
	// A hex tile position in "odd-r" offset coordinates: odd rows are shifted half a tile to the right.
	// Neighbour sides run round the tile: 0 east, 1 north-east, 2 north-west, 3 west, 4 south-west, 5 south-east.
	public struct TileId : IEquatable<TileId>
	{
		public static readonly TileId Zero = new TileId(0, 0);
		/// <summary>
		/// Uses short.MinValue on both axes, a value no other tile id here takes by default.
		/// </summary>
		public static readonly TileId Invalid = new TileId(short.MinValue, short.MinValue);
		public static readonly IEqualityComparer<TileId> EqualityComparer = EqualityComparer<TileId>.Default;

		private static readonly int[,] _evenRowOffsets = { { 1, 0 }, { 0, -1 }, { -1, -1 }, { -1, 0 }, { -1, 1 }, { 0, 1 } };
		private static readonly int[,] _oddRowOffsets = { { 1, 0 }, { 1, -1 }, { 0, -1 }, { -1, 0 }, { 0, 1 }, { 1, 1 } };

		public short X;
		public short Y;

		public TileId(int x, int y)
		{
			X = (short)x;
			Y = (short)y;
		}

		public TileId GetNeighborId(int side)
		{
			var offsets = (Y & 1) == 0 ? _evenRowOffsets : _oddRowOffsets;
			// Folds any side number into 0..5, so -1 becomes 5 and 7 becomes 1.
			side = ((side % 6) + 6) % 6;
			return new TileId(X + offsets[side, 0], Y + offsets[side, 1]);
		}

		public int GetDistance(TileId other)
		{
			// Converts the offset column to an axial column by subtracting half the row rounded
			// down to an even number. For Y = 3 that is (3 - 1) >> 1 = 1.
			int x1 = X - ((Y - (Y & 1)) >> 1);
			int x2 = other.X - ((other.Y - (other.Y & 1)) >> 1);
			int dx = x2 - x1;
			int dy = other.Y - Y;
			// Cube distance from the axial deltas. Example: from (0,0) to (1,2), x1 = 0, x2 = 1 -
			// 1 = 0, dx = 0 and dy = 2, so the result is (0 + 2 + 2) / 2 = 2.
			return (Math.Abs(dx) + Math.Abs(dy) + Math.Abs(dx + dy)) / 2;
		}

		public bool Equals(TileId other)
		{
			return X == other.X && Y == other.Y;
		}

		public override bool Equals(object obj)
		{
			return obj is TileId && Equals((TileId)obj);
		}

		public override int GetHashCode()
		{
			// X fills the high 16 bits and Y the low 16 bits, so distinct tiles give distinct
			// hashes.
			return (X << 16) ^ (Y & 0xFFFF);
		}

		public override string ToString()
		{
			return string.Format("({0}, {1})", X, Y);
		}

		public static bool operator ==(TileId a, TileId b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(TileId a, TileId b)
		{
			return !a.Equals(b);
		}
	}
}
