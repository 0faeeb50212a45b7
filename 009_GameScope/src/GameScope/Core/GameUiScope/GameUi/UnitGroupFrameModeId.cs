namespace Garrolor.Game
{
    /// <summary>
    /// All UI modes for unit group frame.
    /// </summary>
    public enum UnitGroupFrameModeId
    {
        Default = 0,
        Merge = 1,
        Attack = 2,
        CaptureTile = 3,
        ChoosingRealmLocation = 4,
        UnderShieldProtection = 5,
        Chat = 6,
    }
}
