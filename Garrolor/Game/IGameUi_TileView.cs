using System;

namespace Garrolor.Game
{
    /// <summary>
    /// Interface of the tile view part of the game's UI.
    /// </summary>
    public interface IGameUi_TileView
    {
        /// <summary>
        /// Plain EventHandler, so handlers get no tile data from the arguments.
        /// </summary>
        event EventHandler TileInfoClicked;

        event EventHandler MapSignsClicked;

        bool Enabled { get; set; }

        bool MapSignsEnabled { get; set; }
    }
}
