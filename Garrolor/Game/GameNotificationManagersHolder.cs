/*
 * Routes notifications to one of three displays by screen position: None goes to the right-side
 * manager, Bottom to the bottom manager and Top to the ticker. Clear empties all three.
 */
using UnityEngine;

namespace Garrolor.Game
{
  internal class GameNotificationManagersHolder : MonoBehaviour, INotificationService
  {
    [SerializeField]
    private GameNotificationManager _middleRightNotificationManager;

    [SerializeField]
    private GameNotificationManager _middleBottomNotificationManager;

    [SerializeField]
    private GameNotificationTicker _middleTopNotificationManager;

    /// <summary>
    /// The managers subscribe to state manager events here, so this must run before they can react
    /// to state changes.
    /// </summary>
    internal void Initialize(IGameAppTools gameAppTools)
    {
      _middleBottomNotificationManager.Initialize(gameAppTools);
      _middleRightNotificationManager.Initialize(gameAppTools);
      _middleTopNotificationManager.Initialize();
    }

    public bool Enabled { get; set; }

    public void ShowNotification(string text, NotificationScreenPositionId position = NotificationScreenPositionId.None)
    {
      ShowNotification(new NotificationArgs(text), position);
    }

    public void ShowNotification(NotificationArgs args, NotificationScreenPositionId position = NotificationScreenPositionId.None)
    {
      // Any position value other than these three is not shown anywhere.
      if (position == NotificationScreenPositionId.None)
      {
        _middleRightNotificationManager.ShowNotification(args, position);
      }
      else if(position == NotificationScreenPositionId.Bottom)
      {
        _middleBottomNotificationManager.ShowNotification(args, position);
      }
      else if (position == NotificationScreenPositionId.Top)
      {
        _middleTopNotificationManager.ShowNotification(args, position);
      }
    }

    public void Clear()
    {
      _middleRightNotificationManager.Clear();
      _middleBottomNotificationManager.Clear();
      _middleTopNotificationManager.Clear();
    }
  }
}
