namespace Garrolor.Game
{
    /// <summary>
    /// The army panel: the player's unit groups in the UI.
    /// </summary>
    public interface IUiUnitViewManager : IUnitViewManager
    {
    }
}
