/*
 * Server shapes of tasks: the shared timing fields, plus extra ids for tasks on a building and for
 * tasks that move unit groups between tiles.
 */
namespace Garrolor.Game
{
	public abstract class TaskData : RemoteObjectData
	{
		public TileId Position { get; set; }
		public TaskStatusId Status { get; set; }
		public int TotalTime { get; set; }
		/// <summary>
		/// Sent as an int; Task copies it into a float that it counts down.
		/// </summary>
		public int TimeLeft { get; set; }
	}

	public abstract class TileBuildingTaskData : TaskData
	{
		public int BuildingId { get; set; }
	}

	public abstract class UnitTaskData : TaskData
	{
		public TileId InitialPosition { get; set; }
		public TileId TargetPosition { get; set; }
		public int GroupId { get; set; }
		public int TargetGroupId { get; set; }
	}
}
