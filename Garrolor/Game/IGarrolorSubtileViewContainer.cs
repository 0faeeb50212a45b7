/*
 * Enumerable set of subtile views that can also be indexed by subtile index.
 */
namespace Garrolor.Game
{
    using System.Collections.Generic;

    public interface IGarrolorSubtileViewContainer : IEnumerable<IGarrolorSubtileView>
    {
        IGarrolorSubtileView this[int subtileIndex] { get; }
    }
}
