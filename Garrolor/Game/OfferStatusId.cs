/*
 * Offer states; the default is Pending (0), not None (6).
 */
namespace Garrolor.Game
{
	public enum OfferStatusId
	{
		Pending,
		Accepted,
		Rejected,
		TimedOut,
		Confirmed,
		New,
		None,
	}
}
