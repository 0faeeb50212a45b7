namespace Garrolor.Game
{
	public enum StoreItemTagId
	{
		None,
		BestPrice,
		MostPopular,
		Advertising,
		Special,
	}
}
