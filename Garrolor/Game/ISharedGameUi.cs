namespace Garrolor.Game
{
    /// <summary>
    /// UI service shared between world and base states.
    /// </summary>
    public interface ISharedGameUi
    {
        INotificationService Notifications { get; }

        IChatService Chat { get; }

        IUiUnitViewManager ArmyManager { get; }

        IUiTooltip Tooltip { get; }

        /// <summary>
        /// Applies in both world and base states, since this interface is shared.
        /// </summary>
        void SetDisplayMode(UiDisplayMode displayMode);
    }
}
