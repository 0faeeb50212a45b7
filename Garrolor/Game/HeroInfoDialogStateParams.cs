/*
 * Carries the hero type, level and battle stats for a hero info dialog; these are set once by the
 * constructor and read-only afterwards.
 */
namespace Garrolor.Game {

    public class HeroInfoDialogStateParams : InfoDialogStateParams {

        public readonly HeroTypeId HeroTypeId;
        public readonly int HeroLevel;
        public readonly BattleStats Stats;

        public HeroInfoDialogStateParams(HeroTypeId heroTypeId, int heroLevel, BattleStats stats)
        {
            HeroTypeId = heroTypeId;
            HeroLevel = heroLevel;
            Stats = stats;
        }
    }
}
