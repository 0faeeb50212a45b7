/*
 * Loads a scene named after the service when it initializes, finds the notification holder in it,
 * and forwards notifications there while enabled. Initialize and ShowNotification use that holder,
 * so they rely on the scene load having succeeded first.
 */
using System;
using System.Collections;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
  public class GameNotificationService : UnityServiceManager, INotificationService
  {
    private GameNotificationManagersHolder _notificationManagers;
    private bool _enabled = true;

    public void Initialize(IGameAppTools gameAppTools)
    {
      _notificationManagers.Initialize(gameAppTools);
    }

    public override string Name { get { return "GameNotifications"; } }

    protected override void OnInitialize()
    {
      base.OnInitialize();
      // The holder reference is set only when this coroutine finishes loading. Until then it is
      // unassigned.
      StartCoroutine(LoadScene());
    }

    public bool Enabled 
    { 
      get 
      {
        return _enabled;
      }
      set 
      {
        // Only a change from enabled to disabled clears. Clear sets _enabled to true, so the
        // assignment below must come after it for the disable to take effect.
        if (!value && _enabled != value)
        {
          Clear();
        }
        _enabled = value;
      }
    }

    public void ShowNotification(NotificationArgs args, NotificationScreenPositionId position = NotificationScreenPositionId.None)
    {
      if (_enabled)
      {
        _notificationManagers.ShowNotification(args, position);
      }
    }

    public void ShowNotification(string text, NotificationScreenPositionId position = NotificationScreenPositionId.None)
    {
      ShowNotification(new NotificationArgs(text), position);
    }

    public void Clear()
    {
      _notificationManagers.Clear();
      // Calling Clear directly also turns notifications back on.
      _enabled = true;
    }

    private IEnumerator LoadScene()
    {
      IAsyncOperation<IUnityScene> loadSceneOp = AppTools.SceneManager.LoadScene(Name);
      yield return loadSceneOp.WaitHandle;

      if (loadSceneOp.IsCompletedSuccessfully)
      {
        // If several holders exist, the one GetComponentRecursive returns is used. On a failed
        // load the reference stays unset.
        _notificationManagers = loadSceneOp.Result.GetComponentRecursive<GameNotificationManagersHolder>(false);
      }
      else
      {
        Debug.LogError(String.Format("Cannot load {0} scene", Name));
      }
    }
  }
}
