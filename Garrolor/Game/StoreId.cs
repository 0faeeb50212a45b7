/*
 * Store kinds, valued 0 to 2; AppleAppStore is the default.
 */
namespace Garrolor.Game
{
	public enum StoreId
	{
		AppleAppStore,
		GooglePlay,
		AppStore,
	}
}
