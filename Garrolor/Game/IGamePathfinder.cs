/*
 * Computes a tile path for a unit group to a target.
 */
#region Using Directives

#endregion

namespace Garrolor.Game
{
    public interface IGamePathfinder
    {
        TileId[] GetPath(UnitGroup group, TileId target, PathfinderFlags flags = PathfinderFlags.None);
    }

    [System.Flags]
    public enum PathfinderFlags
    {
        /// <summary>
        /// The only flag defined; it is the default argument of GetPath.
        /// </summary>
        None = 0,
    }
}
