/*
 * A collection that builds each hero item from its data record and passes 256 to the base
 * constructor.
 */
namespace Garrolor.Game
{
	public sealed class HeroItemCollection
		: RemoteObjectCollection<HeroItem, HeroItemData>
	{
		internal HeroItemCollection()
			: base(256)
		{
		}

		protected override HeroItem CreateObject(HeroItemData data, long timestamp)
		{
			return new HeroItem(data, timestamp);
		}
	}
}
