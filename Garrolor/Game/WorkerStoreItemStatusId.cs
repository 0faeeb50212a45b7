/*
 * Worker store item status; None is 0 and Sold is 1.
 */
namespace Garrolor.Game
{
	public enum WorkerStoreItemStatusId
	{
		None,
		Sold,
	}
}
