using System.Collections;

namespace Garrolor.Game
{
    /// <summary>
    /// Units standing on the tiles of the zoomed map.
    /// </summary>
    public interface IUnitTileViewManager : IMvcView<UnitManager>, IMvcView, IEnumerable
    {
    }
}
