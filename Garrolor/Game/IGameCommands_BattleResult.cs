/*
 * Lists commands for removing battle results, singly or by id, and for syncing them.
 */
#region Using Directives

using UnityEngine;

using PrineFen.Foundation;


#endregion

namespace Garrolor.Game
{
    //////////////////////////////////////////////////////////////////////////
    public interface IGameCommands_BattleResult
    {
        void DeleteBattleResult(IBattleResultInfo offer);
        void DeleteBattleResults(int[] ids);
        void Sync();
    }
}
