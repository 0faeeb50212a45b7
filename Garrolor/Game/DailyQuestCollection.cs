/*
 * Daily quest objects built from data records, together with the reward for the whole set. Each
 * DailyQuestInstance wraps its record and maps the record's generic fields onto quest meanings.
 * The collection's CreateObject makes an instance from a record, Sync refreshes the quests and the
 * shared reward, and the two counters are computed from the current quest data each time they are
 * read.
 */
namespace Garrolor.Game
{
	public interface IDailyQuestInstance : IRemoteObjectInstance
	{
		DailyQuestTypeId Type { get; }
		string Name { get; }
		int CurrentProgress { get; }
		int TargetProgress { get; }
		string QuestArgument { get; }
		bool IsCompleted { get; }
		ResourceArray Rewards { get; }
	}

	public sealed class DailyQuestInstance : RemoteObject, IDailyQuestInstance
	{
		private DailyQuestInstanceData _data;

		public DailyQuestTypeId Type { get { return _data.Type; } }
		public string Name { get { return _data.Name; } }
		/// <summary>
		/// Progress comes from the record's ProgressArg1 field and the target from its Arg1 field.
		/// </summary>
		public int CurrentProgress { get { return _data.ProgressArg1; } }
		public int TargetProgress { get { return _data.Arg1; } }
		public string QuestArgument { get { return _data.Arg2; } }
		public bool IsCompleted { get { return _data.Completed; } }
		public ResourceArray Rewards { get { return _data.Reward; } }

		internal DailyQuestInstance(DailyQuestInstanceData data, long timestamp)
			: base(data, timestamp)
		{
			_data = data;
		}

		protected override void SyncState(IRemoteObjectProxy data)
		{
			// A sync replaces the whole record, so every property reads the new values at the same
			// time.
			_data = (DailyQuestInstanceData)data;
		}
	}

	public sealed class DailyQuestCollection : RemoteObjectCollection<IDailyQuestInstance, DailyQuestInstanceData>, IDailyQuestCollection
	{
		// The reward for completing all the quests.
		public ResourceArray Rewards { get; set; }

		// The quests whose reward is taken.
		public int CompletedQuests
		{
			get
			{
				int count = 0;
				foreach (var quest in this)
				{
					if (quest.IsCompleted)
					{
						++count;
					}
				}
				return count;
			}
		}

		// The quests done whose reward is not taken yet.
		public int ReadyToCollectCount
		{
			get
			{
				int count = 0;
				foreach (var quest in this)
				{
					// A target of 0 never counts; for example, a quest with target 5 and progress
					// 7 that is not yet completed counts, while progress 4 does not.
					if (!quest.IsCompleted && quest.TargetProgress > 0 && quest.CurrentProgress >= quest.TargetProgress)
					{
						++count;
					}
				}
				return count;
			}
		}

		internal DailyQuestCollection()
			: base(16)
		{
		}

		public void Sync(DailyQuestsInfo info, long timestamp)
		{
			// The quests are synced before the all-quests reward is replaced.
			Sync(info.Quests, timestamp);
			Rewards = info.Reward;
		}

		protected override IDailyQuestInstance CreateObject(DailyQuestInstanceData data, long timestamp)
		{
			return new DailyQuestInstance(data, timestamp);
		}
	}
}
