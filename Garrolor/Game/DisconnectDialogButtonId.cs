/*
 * Bit flags for dialog buttons, so they combine; for example, Ok | Menu is 3.
 */
using System;
using PrineFen.Foundation;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    [Flags]
    public enum DisconnectDialogButtonId
    {
        None = 0x00,
        Ok  = 0x01,
        Menu = 0x02,
        Reset = 0x04,
        Reload = 0x08,
    }
}
