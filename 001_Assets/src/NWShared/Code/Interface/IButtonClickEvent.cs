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
    WindowWarClose
}

public enum GameNotificationId
{
    Default,
    BattleWin,
    BattleLose
}
