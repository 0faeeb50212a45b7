namespace Garrolor.Game
{
	public enum TaskStatusId
	{
		/// <summary>
		/// Aliases share values, so a switch may list only one name of each state.
		/// </summary>
		Inactive,
		Suspended,
		Paused,
		InProgress,
		Complete,
		Stopped,
		// other versions' names of the same states
		None = Inactive,
		NotStarted = Inactive,
		Active = InProgress,
		Progress = InProgress,
		Completed = Complete,
		Executed = Complete,
		Finished = Complete,
		Canceled = Stopped,
		Cancelled = Stopped,
	}
}
