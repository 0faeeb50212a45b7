namespace Garrolor.Game
{
	public enum RealmBuffId
	{
		Shield
	}
}
