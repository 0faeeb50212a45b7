/*
 * Data for a hero item: catalog id, user id, stats, price, slot and quality.
 */
namespace Garrolor.Game
{
	public sealed class HeroItemData : RemoteObjectData
	{
		public int CatalogId { get; set; }
		public int UserId { get; set; }
		public int[] Stats { get; set; }
		public ResourceArray Price { get; set; }
		public HeroItemSlotId Slot { get; set; }
		public HeroItemQualityId Quality { get; set; }
	}
}
