namespace Garrolor.Game
{
	public enum TileBuildingId
	{
		None,
		NeutralCamp,
		Palace,
		Market,
		Barracks,
		Altar,
		Academy,
		Blacksmith,
		Farm,
		Mine,
		Sawmill,
		Storage,
		Embassy,
		Garrison,
		Watchtower,
		NeutralPalace,
	}
}
