/*
 * Server data shared by units, naming the group that holds them.
 */
namespace Garrolor.Game
{
	public abstract class UnitBaseData : RemoteObjectData
	{
		public int GroupId { get; set; }
	}
}
