namespace Garrolor.Game
{
	public enum TaskStatusId
	{
		Inactive,
		Suspended,
		Paused,
		InProgress,
		Complete,
		Stopped
	}
}
