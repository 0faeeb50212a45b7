/*
 * Subtile menu contract: UpdateMenu refreshes the menu from a tile and the isPlayerTile flag, and
 * clicks come back through MenuButtonClicked as SubtileButtonId.
 */
using System;
using UnityEngine.UI;

namespace Garrolor.Game
{
    /// <summary>
    /// Interface of the subtile menu.
    /// </summary>
    public interface IGameUi_Subtile
    {
        event Action<SubtileButtonId> MenuButtonClicked;

        bool Visible { get; set; }

        void UpdateMenu(TileInfo tile, bool isPlayerTile);

        void UpdateBoostPrice(int boostPrice, bool isEnabled);

        Button GetButton(SubtileButtonId buttonId);
    }
}
