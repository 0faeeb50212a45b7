/*
 * An event source raising a ButtonClickId on clicks, plus ids for button clicks and game
 * notifications; the alias members share values with WindowOpen, WindowClose, BattleWin and
 * BattleLose.
 */
using System;
using UnityEngine;

public interface IButtonClickEvent
{
    event Action<ButtonClickId> ButtonClickEvent;
}

public enum ButtonClickId
{
    Default,
    Trade,
    CollectAllResources,
    WindowOpen,
    WindowClose,
    WindowWarOpen,
    WindowWarClose,

    // Other versions' names.
    BoxOpen = WindowOpen,
    BoxClose = WindowClose
}

public enum GameNotificationId
{
    Default,
    BattleWin,
    BattleLose,

    // Other versions' names.
    BattleWon = BattleWin,
    BattleLost = BattleLose
}
