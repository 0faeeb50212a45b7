/*
 * Market worker kinds; Worker, value 0, is the only member.
 */
namespace Garrolor.Game
{
	public enum MarketWorkerTypeId
	{
		Worker
	}
}
