/*
 * Holds the immutable parameters for the unit info dialog: the unit type, its current level,
 * whether to preview the next-level upgrade, and the tile whose task and building the dialog
 * reads.
 */
using PrineFen.Foundation;

namespace Garrolor.Game
{
    public class UnitInfoDialogStateParams : InfoDialogStateParams
    {
        public readonly UnitTypeId UnitTypeId;
        public readonly int UnitLevel;
        public readonly bool ShowNextLevelInfo;
        public readonly TileInfo TileInfo;

        public UnitInfoDialogStateParams(UnitTypeId unitTypeId, int level, bool showNextLevelInfo, TileInfo tileInfo)
        {
            UnitTypeId = unitTypeId;
            ShowNextLevelInfo = showNextLevelInfo;
            TileInfo = tileInfo;
            UnitLevel = level;
        }
    }
}
