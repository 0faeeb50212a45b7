/*
 * Notification records from the server: the shared base carries creation time, subject, text, text
 * arguments, and sender and recipient ids, and stopped-route notices add the obstacle tile and the
 * stop reason.
 */
namespace Garrolor.Game
{
	public abstract class NotificationData : RemoteObjectData
	{
		public long CreateTime { get; set; }
		public string Subject { get; set; }
		public string Text { get; set; }
		public string[] TextArgs { get; set; }
		public int SenderUserId { get; set; }
		public int RecipientUserId { get; set; }
	}

	public sealed class StoppedRouteInfoData : NotificationData
	{
		public TileId ObstaclePosition { get; set; }
		public UnitRouteStopReasonId StopReason { get; set; }
	}
}
