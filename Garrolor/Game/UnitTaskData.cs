/*
 * Server data for each task kind: a route carries its stop reason and its waypoints with times,
 * while the other kinds add nothing to the base task data.
 */
namespace Garrolor.Game
{
	public sealed class UnitRouteData : UnitTaskData
	{
		public UnitRouteStopReasonId StopReason { get; set; }
		public UnitRouteWaypoint[] Route { get; set; }
	}

	public struct UnitRouteWaypoint
	{
		public TileId Position { get; set; }
		public int TimeToNextTile { get; set; }
		public int EstimateTime { get; set; }
	}

	public sealed class UnitNpcRouteData : UnitTaskData
	{
	}

	public sealed class UnitMergeData : UnitTaskData
	{
	}

	public sealed class UnitUnmergeData : UnitTaskData
	{
	}

	public sealed class UnitCaptureData : UnitTaskData
	{
	}
}
