/*
 * Store error codes; None is 0, so unassigned fields read None.
 */
namespace Garrolor.Game
{
	public enum StoreErrorId
	{
		None,
		DuplicateTransaction,
		ValidationFailed,
		CheckFailed,
	}
}
