/*
 * Store item kinds; Resource is 0 and thus the default.
 */
namespace Garrolor.Game
{
	public enum StoreItemId
	{
		Resource,
		AutoChest,
	}
}
