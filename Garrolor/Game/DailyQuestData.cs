/*
 * Plain data for daily quests. A quest template holds a name, a type, two arguments and a reward.
 * An instance adds progress for both arguments and a completion flag. A set of instances carries a
 * reward of its own.
 */
namespace Garrolor.Game
{
	public sealed class DailyQuestData : RemoteObjectData
	{
		public string Name { get; set; }
		public DailyQuestTypeId Type { get; set; }
		public string Description { get; set; }
		public int Arg1 { get; set; }
		public string Arg2 { get; set; }
		public ResourceArray Reward { get; set; }
	}

	public sealed class DailyQuestInstanceData : RemoteObjectData
	{
		public string Name { get; set; }
		public DailyQuestTypeId Type { get; set; }
		public string Description { get; set; }
		public int Arg1 { get; set; }
		public string Arg2 { get; set; }
		public ResourceArray Reward { get; set; }
		public int ProgressArg1 { get; set; }
		public string ProgressArg2 { get; set; }
		public bool Completed { get; set; }
	}

	public sealed class DailyQuestsInfo
	{
		public DailyQuestInstanceData[] Quests { get; set; }
		public ResourceArray Reward { get; set; }
	}
}
