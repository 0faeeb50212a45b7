using System;
using System.Collections;
using System.Collections.Generic;

namespace Garrolor.Game
{
	// A rectangle of tiles: Min is inside it, Max just outside (default is empty, as the readers of a missing rect expect).
	public struct TileIdRect : IEquatable<TileIdRect>, IEnumerable<TileId>
	{
		public static readonly TileIdRect Empty = default(TileIdRect);
		public static readonly IEqualityComparer<TileIdRect> EqualityComparer = EqualityComparer<TileIdRect>.Default;

		public TileId Min;
		public TileId Max;

		public TileIdRect(int minX, int minY, int maxX, int maxY)
		{
			Min = new TileId(minX, minY);
			Max = new TileId(maxX, maxY);
		}

		public TileIdRect(TileId min, TileId max)
			: this(min.X, min.Y, max.X, max.Y)
		{
		}

		// A width x height rect centred on a tile.
		public TileIdRect(TileId center, int width, int height)
			: this(center.X - width / 2, center.Y - height / 2, center.X - width / 2 + width, center.Y - height / 2 + height)
		{
		}

		// The smallest rect holding all the tiles.
		public TileIdRect(TileId[] tiles)
		{
			this = Empty;
			if (tiles != null && tiles.Length > 0)
			{
				// Starts as the first tile's 1 x 1 rect, so Max stays one past the largest tile.
				this = new TileIdRect(tiles[0].X, tiles[0].Y, tiles[0].X + 1, tiles[0].Y + 1);
				foreach (var tile in tiles)
				{
					Min = new TileId(Math.Min(Min.X, tile.X), Math.Min(Min.Y, tile.Y));
					Max = new TileId(Math.Max(Max.X, tile.X + 1), Math.Max(Max.Y, tile.Y + 1));
				}
			}
		}

		/// <summary>
		/// Reversed corners give 0, not a negative size.
		/// </summary>
		public int Width { get { return Math.Max(0, Max.X - Min.X); } }
		public int Height { get { return Math.Max(0, Max.Y - Min.Y); } }
		public int TileCount { get { return Width * Height; } }
		public bool IsEmpty { get { return TileCount == 0; } }

		public bool Contains(TileId tile)
		{
			return tile.X >= Min.X && tile.X < Max.X && tile.Y >= Min.Y && tile.Y < Max.Y;
		}

		public bool Contains(TileIdRect rect)
		{
			// An empty rect counts as inside every rect, even an empty one.
			return rect.IsEmpty || (rect.Min.X >= Min.X && rect.Min.Y >= Min.Y && rect.Max.X <= Max.X && rect.Max.Y <= Max.Y);
		}

		// Grows the rect in place (its callers use it as a mutator); returns it too.
		public TileIdRect Inflate(int dx, int dy)
		{
			// Negative amounts shrink the rect.
			this = new TileIdRect(Min.X - dx, Min.Y - dy, Max.X + dx, Max.Y + dy);
			return this;
		}

		// Orders the corners in place (its callers use it as a mutator); returns the rect too.
		public TileIdRect Normalize()
		{
			this = new TileIdRect(Math.Min(Min.X, Max.X), Math.Min(Min.Y, Max.Y), Math.Max(Min.X, Max.X), Math.Max(Min.Y, Max.Y));
			return this;
		}

		// The rect grown to corners on multiples of the step.
		public TileIdRect Aligned(int step)
		{
			// Max is rounded up: (3,3)-(7,7) with step 4 becomes (0,0)-(8,8).
			return new TileIdRect(FloorTo(Min.X, step), FloorTo(Min.Y, step), FloorTo(Max.X + step - 1, step), FloorTo(Max.Y + step - 1, step));
		}

		public bool Equals(TileIdRect other)
		{
			return Min == other.Min && Max == other.Max;
		}

		public override bool Equals(object obj)
		{
			return obj is TileIdRect && Equals((TileIdRect)obj);
		}

		public override int GetHashCode()
		{
			return Min.GetHashCode() * 31 + Max.GetHashCode();
		}

		public override string ToString()
		{
			return string.Format("[{0} - {1}]", Min, Max);
		}

		public IEnumerator<TileId> GetEnumerator()
		{
			// Row by row, west to east. A reversed rect yields nothing.
			for (int y = Min.Y; y < Max.Y; ++y)
			{
				for (int x = Min.X; x < Max.X; ++x)
				{
					yield return new TileId(x, y);
				}
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		private static int FloorTo(int value, int step)
		{
			// Floors rather than truncating towards zero: -1 with step 4 gives -4, not 0.
			return (int)Math.Floor((double)value / step) * step;
		}
	}
}
