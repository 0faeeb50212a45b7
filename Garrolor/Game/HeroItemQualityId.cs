/*
 * The quality of a hero item; Unknown is its only value.
 */
namespace Garrolor.Game
{
	public enum HeroItemQualityId
	{
		Unknown,
	}
}
