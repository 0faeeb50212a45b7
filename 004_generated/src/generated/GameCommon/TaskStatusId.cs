namespace Garrolor.Game
{
	public enum TaskStatusId
	{
		Inactive,
		Suspended,
		Paused,
		InProgress,
		Complete,
		Stopped,
		Active,
		Canceled,
		Cancelled,
		Completed,
		Executed,
		Finished,
		None,
		NotStarted,
		Progress,
	}
}
