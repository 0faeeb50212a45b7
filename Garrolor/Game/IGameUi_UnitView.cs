/*
 * Unit view contract: the stop, army and garrison buttons are exposed as Unity Buttons, user
 * actions are raised through events, and bool properties set visibility and enabling.
 */
using System;
using UnityEngine.UI;

namespace Garrolor.Game
{
    /// <summary>
    /// Interface of the unit view part of the game's UI.
    /// </summary>
    public interface IGameUi_UnitView
    {
        event EventHandler Stoped;

        event EventHandler ShowArmyManagement;

        event EventHandler ShowGarrisonDialog;

        /// <summary>
        /// Carries the group id and the chosen UnitGroupFrameActionId in GroupFrameEventArgs.
        /// </summary>
        event EventHandler<GroupFrameEventArgs> GroupFrameAction;

        Button StopButton { get; }

        Button ArmyButton { get; }

        Button GarrisonButton { get; }

        bool Visible { get; set; }

        bool EnableStopButton { get; set; }

        bool ShowStopButton { get; set; }

        bool ShowGarrisonButton { get; set; }

        string ArmyName { get; set; }

        bool ShoweArmyName { get; set; }

        bool ShowArmyManagementButton { get; set; }
    }
}
