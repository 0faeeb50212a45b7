using System;

namespace Garrolor.Game
{
    /// <summary>
    /// Interface of the map view part of the game's UI.
    /// </summary>
    public interface IGameUi_MapView
    {
        /// <summary>
        /// Each map view event passes a single int to its handlers.
        /// </summary>
        event Action<int> CapitalTileButtonClicked;

        event Action<int> AutoBattleButtonClicked;

        event Action<int> CapitalChatButtonClicked;

        bool Enabled { get; set; }
    }
}
