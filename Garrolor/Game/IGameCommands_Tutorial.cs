/*
 * Tutorial commands for scripted battles, unit groups, routes and finishing the world.
 */
#region Using Directives


using PrineFen.Foundation;

#endregion

namespace Garrolor.Game
{
    //////////////////////////////////////////////////////////////////////////
    public interface IGameCommands_Tutorial
    {
        void CreateBattle(int groupId, TileId targetPosition);
        /// <summary>
        /// Returns a handle, unlike CreateBattle; the battle is resumed later by id through
        /// ResumePausedBattle.
        /// </summary>
        IAsyncWaitHandle CreatePausedBattle(int groupId, TileId targetPosition);
        void ResumePausedBattle(int battleId);
        IAsyncWaitHandle CreateUnitGroup(int userId, UnitArray units, TileId position);
        IAsyncWaitHandle CreateRoute(UnitGroup group, TileId[] path);
        IAsyncWaitHandle FinishWorld();
    }
}
