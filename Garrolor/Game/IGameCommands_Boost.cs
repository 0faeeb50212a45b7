/*
 * Single command that speeds up a task on a tile.
 */
#region Using Directives
#endregion

namespace Garrolor.Game
{
    //////////////////////////////////////////////////////////////////////////
    public interface IGameCommands_Boost
    {
        void BoostTask(TileInfo tile, Task task);
    }
}
