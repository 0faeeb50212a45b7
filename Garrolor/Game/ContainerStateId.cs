// Another version names the panel states HideablePanelStat; an open panel is Visible there.
global using HideablePanelStat = Garrolor.Game.ContainerStateId;

namespace Garrolor.Game
{
    public enum ContainerStateId
    {
        Closed,
        Closing,
        Opened,
        Opening,
        /// <summary>
        /// Visible has the same value as Opened, so the two compare equal.
        /// </summary>
        Visible = Opened
    }
}
