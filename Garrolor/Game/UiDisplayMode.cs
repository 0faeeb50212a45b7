/*
 * Display modes passed to SetDisplayMode. Values 0 to 22 are distinct modes, Frames and Buttons
 * sit on separate bits 256 and 512, and the last names are aliases of earlier modes.
 */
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
        Free = 8,
        World = 9,
        FullHide = 10,
        WorldTutorial = 11,
        WorldTutorialBattleWin = 12,
        WorldDefault = 13,
        RealmNamed = 14,
        RealmNotNamed = 15,
        RealmDefault = 16,
        RealmTutorial1 = 17,
        RealmTutorial2 = 18,
        Tutorial = 19,
        Manage = 20,
        Enable = 21,
        Disable = 22,
        // Combined by the tutorial: bits of their own.
        Frames = 1 << 8,
        /// <summary>
        /// Both bits lie above every plain value, so Frames | Buttons gives 768, which matches no
        /// value from 0 to 22.
        /// </summary>
        Buttons = 1 << 9,

        // Other versions' names.
        Full = RealmCreated,
        Menu = RealmNotCreated,
        Hidden = HideAll,
        All = ShowAll,
        TutorialTribus = Tutorial2,
    }
}
