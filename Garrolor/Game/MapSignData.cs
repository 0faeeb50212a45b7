/*
 * Server records for a map sign and a bonus chest; both place their object by tile id, which
 * MapSign and BonusChest turn into a map position.
 */
namespace Garrolor.Game
{
	public sealed class MapSignData : RemoteObjectData
	{
		public long CreateTimestamp { get; set; }
		public string Text { get; set; }
		public int OwnerUserId { get; set; }
		public UserGroupId Recipient { get; set; }
		public int TileId { get; set; }
	}

	public sealed class BonusChestData : RemoteObjectData
	{
		public int TileId { get; set; }
		public RewardInfo Reward { get; set; }
	}
}
