namespace Garrolor.Game
{
	public enum WorldTypeId
	{
		Game,
		Debug,
		Tutorial1,
		Tutorial2,
		Tutorial3,
	}
}
