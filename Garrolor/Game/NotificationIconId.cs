/*
 * Icon kinds for notifications: info, chat and battle.
 */
using UnityEngine;

namespace Garrolor.Game
{
    public enum NotificationIconId
    {
        Info,
        Chat,
        Battle
    }
}
