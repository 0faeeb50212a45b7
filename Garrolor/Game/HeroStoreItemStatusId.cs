/*
 * The state of a hero offered in the store, as HeroStoreItem.Status reports it.
 */
namespace Garrolor.Game
{
	public enum HeroStoreItemStatusId
	{
		Unknown,
		Dead,
		Hired,
	}
}
