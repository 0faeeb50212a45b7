/*
 * Names the characters that present hints and the four sides an arrow anchors to.
 */
namespace Garrolor.Game
{
	public enum HintCharacterId
	{
		Molly,
		King,
        DiplomacyGuy
	}

    public enum HintArrowAnchorId
    {
        Top,
        Bottom,
        Left,
        Right
    }
}
