using System.Collections.Generic;

namespace Garrolor.Game
{
	// The player's daily quests, as the HUD and the daily-quest dialog read them.
	public interface IDailyQuestCollection : IEnumerable<IDailyQuestInstance>
	{
		/// <summary>
		/// Expected to equal the number of quests the enumeration yields.
		/// </summary>
		int Count { get; }

		// The reward for completing all the quests.
		ResourceArray Rewards { get; }

		// The quests whose reward is taken.
		int CompletedQuests { get; }

		// The quests done whose reward is not taken yet.
		int ReadyToCollectCount { get; }
	}
}
