/*
 * Daily quest commands; each returns a handle the caller can wait on.
 */
#region Using Directives

using PrineFen.Foundation;

#endregion

namespace Garrolor.Game
{
    public interface IGameCommands_DailyQuests
    {
        IAsyncWaitHandle CollectDailyQuestReward(IDailyQuestInstance quest);
        IAsyncWaitHandle CollectDailyQuestGlobalReward();
        IAsyncWaitHandle Sync();
    }
}
