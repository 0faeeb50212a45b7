namespace Garrolor.Game
{
    // A scenario during which the whole HUD stays usable.
    public interface IAllowAllHudTutorialScenario : ITutorialScenario
    {
    }
}
