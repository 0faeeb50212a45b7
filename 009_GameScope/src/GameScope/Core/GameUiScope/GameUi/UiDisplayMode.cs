namespace Garrolor.Game
{
    /// <summary>
    /// A UI display states.
    /// </summary>
    public enum UiDisplayMode
    {
        RealmNotCreated = 0,
        RealmCreated = 1,
        HideAll = 2,
        ShowAll = 3,
        NoHud = 4,
        Tutorial2 = 5,
        Tutorial3 = 6,
        Tutorial3Completed = 7,
    }
}
