/*
 * Internal pair of longs: an object's timestamp and its removal time.
 */
namespace Garrolor.Game
{
	internal struct RemovedObjectData
	{
		public long ObjectTimestamp;
		public long RemoveTime;
	}
}
