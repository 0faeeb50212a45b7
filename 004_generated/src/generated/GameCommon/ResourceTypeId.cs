namespace Garrolor.Game
{
	public enum ResourceTypeId
	{
		Hexacoins,
		Hexanite,
		Stone,
		Wood,
		Bread,
		Board,
		Meat,
		Ale,
		Fur,
		Ore,
		Iron
	}
}
