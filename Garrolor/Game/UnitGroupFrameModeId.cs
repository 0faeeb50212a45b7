namespace Garrolor.Game
{
    /// <summary>
    /// All UI modes for unit group frame.
    /// </summary>
    public enum UnitGroupFrameModeId
    {
        /// <summary>
        /// Aliases below share values; Enum.ToString on a shared value may return either name, and
        /// Assault and Attacked both equal Attack.
        /// </summary>
        Default = 0,
        Merge = 1,
        Attack = 2,
        CaptureTile = 3,
        ChoosingRealmLocation = 4,
        UnderShieldProtection = 5,
        Chat = 6,

        // Other versions' names.
        None = Default,
        Transfer = Merge,
        Assault = Attack,
        Attacked = Attack,
        PlaceHero = ChoosingRealmLocation,
        Untouchable = UnderShieldProtection,
        Shield = UnderShieldProtection,
        ReadChat = Chat,
    }
}
