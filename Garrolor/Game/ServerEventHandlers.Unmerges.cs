namespace Garrolor.Game
{
	internal partial class ServerEventHandlers
	{
		// The game keeps no unmerge tasks: the groups and heroes they change are applied.
		public void UnmergesAddedOrUpdated(UnitUnmergeData[] tasks, UnitGroupData[] groups, HeroInfoData[] heroes, long timestamp)
		{
			// The tasks array is never read. Groups are applied before heroes, in the same order
			// as merges.
			if (groups != null)
			{
				_gameInfo.UnitManager.Groups.AddOrUpdate(groups, timestamp);
			}
			if (heroes != null)
			{
				_gameInfo.UnitManager.Heroes.AddOrUpdate(heroes, timestamp);
			}
		}
	}
}
