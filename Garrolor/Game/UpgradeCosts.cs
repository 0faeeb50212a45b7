/*
 * Level, price and upgrade time shared by level and upgrade entries.
 */
namespace Garrolor.Game
{
	public abstract class UpgradeCosts
	{
		public int Level { get; set; }
		public PriceInfo Price { get; set; }
		public int UpgradeTime { get; set; }
	}
}
