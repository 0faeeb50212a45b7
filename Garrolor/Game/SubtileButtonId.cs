/*
 * Ids of subtile menu buttons. Values 0 to 16 name distinct buttons, and every later name is an
 * alias sharing one of those values.
 */
namespace Garrolor.Game
{
    /// <summary>
    /// All id's of subtile buttons.
    /// </summary>
    public enum SubtileButtonId
    {
        Build = 0,
        Upgrade = 1,
        Boost = 2,
        Cancel = 3,
        Info = 4,
        SwitchIncome = 5,
        Destroy = 6,
        TrainUnit = 7,
        TrainHero = 8,
        UpgradeRoads = 9,
        RealmUpgrade = 10,
        Market = 11,
        Garrison = 12,
        Storage = 13,
        Blacksmith = 14,
        PalaceRealmUpgrade = 15,
        Embassy = 16,
        /// <summary>
        /// Aliases compare equal to their targets, so BuildMenuSwitch == Build, and a switch cannot
        /// list both as separate cases.
        /// </summary>
        BuildMenuSwitch = Build,
        UpgradeRoadsMenuSwitch = UpgradeRoads,

        // Other versions' names.
        Construct = Build,
        Primary = Build,
        Choose = SwitchIncome,
        Income = SwitchIncome,
        DestroyBuilding = Destroy,
        DevelopRealm = TrainUnit,
        HeroTrain = TrainHero,
        RoadsUpgrade = UpgradeRoads,
        RealmStatsUpgrade = PalaceRealmUpgrade,
        Diplomacy = Embassy,
        Stora = Storage,
        /// <summary>
        /// ClaimResource maps to Upgrade and AddResource to PalaceRealmUpgrade, so ToString on such
        /// a value may return either name.
        /// </summary>
        ClaimResource = Upgrade,
        AddResource = PalaceRealmUpgrade,
    }
}
