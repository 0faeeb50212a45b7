namespace Garrolor.Game
{
    /// <summary>
    /// Identifiers for group frame actions.
    /// </summary>
    public enum UnitGroupFrameActionId
    {
        /// <summary>
        /// The aliases below share these values, so a switch cannot list both an alias and its
        /// target as cases.
        /// </summary>
        Merge = 0,
        Attack = 1,
        CaptureTile = 2,
        ChoosingRealmLocation = 3,
        Chat = 4,

        // Other versions' names.
        Capture = CaptureTile,
        ChooseTileLocation = ChoosingRealmLocation,
        CreateGroupChat = Chat,
    }
}
