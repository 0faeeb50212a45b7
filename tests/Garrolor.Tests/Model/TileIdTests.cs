/*
 * Checks hex tile arithmetic: neighbours by side, distance in steps, and a rectangle of tiles with
 * its corners, membership, tile count, alignment and the bounds of a set of points.
 */
using System.Linq;
using Garrolor.Game;
using Xunit;

namespace Garrolor.Tests.Model
{
    public class TileIdTests
    {
        /// <summary>
        /// The test runs at (2, 2) and (3, 3), one even and one odd pair, so both parities of a
        /// coordinate are covered.
        /// </summary>
        [Theory]
        [InlineData(2, 2)]
        [InlineData(3, 3)]
        public void NeighboursAreOneStepAwayAndDistinct(int x, int y)
        {
            var tile = new TileId(x, y);
            var neighbours = Enumerable.Range(0, 6).Select(tile.GetNeighborId).ToArray();

            Assert.All(neighbours, n => Assert.Equal(1, tile.GetDistance(n)));
            Assert.Equal(6, neighbours.Distinct().Count());
            // Here side + 3 runs from 3 to 8. The test therefore expects GetNeighborId to take
            // sides past 5 back around the six, and to treat side + 3 as the side opposite side.
            Assert.All(Enumerable.Range(0, 6), side => Assert.Equal(tile, neighbours[side].GetNeighborId(side + 3)));
        }

        [Fact]
        public void DistanceCountsHexSteps()
        {
            Assert.Equal(0, new TileId(4, 4).GetDistance(new TileId(4, 4)));
            Assert.Equal(3, new TileId(0, 0).GetDistance(new TileId(3, 0)));
            Assert.Equal(2, new TileId(0, 0).GetDistance(new TileId(1, 2)));
            Assert.Equal(4, TileHelpers.GetTileDistance(new TileId(1, 1), new TileId(3, 5)));
        }

        [Fact]
        public void RectHoldsItsMinCornerNotItsMaxAndCountsItsTiles()
        {
            // From (10, 10) with size 4 by 4, the rect spans 8 to 12 on each axis, and 4 x 4 gives
            // 16 tiles.
            var rect = new TileIdRect(new TileId(10, 10), 4, 4);

            Assert.True(default(TileIdRect).IsEmpty);
            Assert.Equal(new TileId(8, 8), rect.Min);
            Assert.Equal(new TileId(12, 12), rect.Max);
            Assert.Equal(16, rect.TileCount);
            Assert.Equal(16, rect.Count());
            Assert.True(rect.Contains(new TileId(11, 8)));
            // (11, 8) is inside and (12, 8) is outside, so Max is exclusive: x runs from 8 to 11.
            Assert.False(rect.Contains(new TileId(12, 8)));
            // Aligned(10) widens the corners to multiples of 10, so 8 goes down to 0 and 12 goes
            // up to 20.
            Assert.Equal(new TileIdRect(0, 0, 20, 20), rect.Aligned(10));
            // The points span x from 1 to 5 and y from 2 to 7, and the exclusive max one past
            // those gives (6, 8).
            Assert.Equal(new TileIdRect(1, 2, 6, 8), new TileIdRect(new[] { new TileId(5, 2), new TileId(1, 7), new TileId(3, 3) }));
        }
    }
}
