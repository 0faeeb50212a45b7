/*
 * Store item tags; None is 0, so an unassigned tag reads None.
 */
namespace Garrolor.Game
{
	public enum StoreItemTagId
	{
		None,
		BestPrice,
		MostPopular,
		Advertising,
		Special,
		Ads,
		ForAdvertesing,
		Purchase,
		Value,
	}
}
