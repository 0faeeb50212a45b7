/*
 * World kinds, valued 0 to 18 in order; Game is 0 and so the default.
 */
namespace Garrolor.Game
{
	public enum WorldTypeId
	{
		Game,
		Debug,
		Tutorial1,
		Tutorial2,
		Tutorial3,
		Arena,
		Campaign,
		Collaboration,
		Gvg,
		MainWorld,
		Normal,
		Release,
		Solo,
		Tavern,
		TimeLimited,
		Tutorial,
		TutorialCooperation,
		TutorialPvp,
		TutorialQuests,
	}
}
