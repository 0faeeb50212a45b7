/*
 * Shows notifications one at a time in a view, from two queues. Queued system messages go first
 * and ignore the pause flag. Other notifications are held to ten, and chat or empty-feedback
 * entries are dropped if one of the same type is showing or queued. Showing sets up the view's
 * buttons and icon, plays the show animation and arms a timeout. FixedUpdate closes on timeout,
 * and the close coroutine hides the view, then dequeues the next notification. State manager
 * events, subscribed in Initialize, pause display in the main menu and close or resume
 * notifications whose buttons only make sense on the map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
  public sealed class GameNotificationManager : UnityMonoBehaviour, INotificationService
  {
    private const int _maxQueueLength = 10;

    [SerializeField]
    private GameNotificationView _view;
    [SerializeField]
    private float _closeTimeoutSeconds = 10f;
    private Queue<NotificationArgs> _notificationQueue = new Queue<NotificationArgs>(_maxQueueLength);
    private Queue<NotificationArgs> _systemNotifications = new Queue<NotificationArgs>(_maxQueueLength);

    private IGameAppTools _gameAppTools;
    /// <summary>
    /// The notification currently shown. It is cleared only after the hide animation ends, so it
    /// also blocks a duplicate chat or feedback entry during the closing animation.
    /// </summary>
    private NotificationArgs _lastNotificationArgs;
    /// <summary>
    /// Set while a notification is on screen and its timeout is armed. DequeueNotification treats
    /// it as "busy" and shows nothing new while it is true.
    /// </summary>
    private bool _needCloseNotificationAfterNTime;
    private bool _isPaused;
    private bool _isInitialized;
    /// <summary>
    /// True when the shown notification offers map actions (open chat, go to battle or position).
    /// State changes then close it, or dequeue the next one.
    /// </summary>
    private bool _isCurrentNotificationDependsOnState;
    private bool _isSystemMessage;
    /// <summary>
    /// Set from CloseNotification until the hide animation finishes, so DequeueNotification cannot
    /// start a new notification over the one being hidden.
    /// </summary>
    private bool _isClosing;
    private float _closeNotificationStartTime;
    private float _closeNotificationAfterNTime;

    public static event Action<ButtonClickId> ButtonClickEvent;
    public static event Action<GameNotificationId> ShowNotificationEvent;

    /// <summary>
    /// Must run before state changes are to be tracked. The flag keeps repeated calls from
    /// subscribing twice, while the tools reference is replaced each time.
    /// </summary>
    internal void Initialize(IGameAppTools gameAppTools)
    {
      _gameAppTools = gameAppTools;
      if (!_isInitialized)
      {
        AppTools.StateManager.StatePushed += OnStatePushed;
        AppTools.StateManager.StatePopped += OnStatePopped;
        _isInitialized = true;
      }
    }

    private void Awake()
    {
      // The close button is wired once here. ResetButtons starts at SecondButtonIndex, so the
      // buttons below that index are not rewired for each notification.
      _view.AddListenerToButton(GameNotificationView.CloseButtonIndex, CloseNotification);
      _view.ButtonClickEvent += ViewButtonClickCallback;
    }

    private void FixedUpdate()
    {
      if (_needCloseNotificationAfterNTime)
      {
        // Time.time is scaled game time. A notification shown at 12.0 with a 10-second timeout
        // closes on the first fixed step at or after 22.0.
        float timeStamp = Time.time - _closeNotificationStartTime;
        if (timeStamp >= _closeNotificationAfterNTime)
        {
          CloseNotification();
        }
      }
    }

    private void OnDestroy()
    {
      if ((AppTools != null) && (AppTools.StateManager != null))
      {
        AppTools.StateManager.StatePushed -= OnStatePushed;
        AppTools.StateManager.StatePopped -= OnStatePopped;
      }
      _view.ButtonClickEvent -= ViewButtonClickCallback;
      _view = null;
    }

    public bool Enabled { get; set; }
    /// <summary>
    /// The position argument is not read here; this instance handles whatever it is given. System
    /// messages have no count limit.
    /// </summary>
    public void ShowNotification(NotificationArgs args, NotificationScreenPositionId position = NotificationScreenPositionId.None)
    {
      if (args is SystemMessageNotificationArgs)
      {
        _systemNotifications.Enqueue(args);
        DequeueNotification();
      }
      else
      {
        bool needEnqueue = _notificationQueue.Count < _maxQueueLength;
        if (needEnqueue)
        {
          if (args is EmptyFeedbackTextNotificationArgs || args is ChatMessageNotificationArgs)
          {
            // The last-shown check is skipped when nothing is showing. A second chat message is
            // dropped while one is displayed or still queued.
            needEnqueue = _lastNotificationArgs == null || _lastNotificationArgs.GetType() != args.GetType();
            if (needEnqueue)
            {
              for (IEnumerator<NotificationArgs> it = _notificationQueue.GetEnumerator(); it.MoveNext(); )
              {
                if (it.Current.GetType() == args.GetType())
                {
                  needEnqueue = false;
                  break;
                }
              }
            }
          }
        }
        if (needEnqueue)
        {
          _notificationQueue.Enqueue(args);
          DequeueNotification();
        }
      }
    }

    public void ShowNotification(string text, NotificationScreenPositionId position = NotificationScreenPositionId.None)
    {
      ShowNotification(new NotificationArgs(text), position);
    }

    public void Clear()
    {
      _notificationQueue.Clear();
      _systemNotifications.Clear();
      _view.Close();
    }

    /// <summary>
    /// Order matters: SetupView resets buttons before the new ones are enabled, and the timeout is
    /// armed here, which also marks the manager busy.
    /// </summary>
    private void ShowNotificationInternal(NotificationArgs notificationArgs)
    {
      _lastNotificationArgs = notificationArgs;
      SetupView(notificationArgs);
      PlayShowAnimation();

      CloseNotificationAfterNSeconds(_closeTimeoutSeconds);

      if (ShowNotificationEvent != null)
      {
        GameNotificationId gameNotificationId = GetGameNotificationId(notificationArgs);
        ShowNotificationEvent(gameNotificationId);
      }
    }

    private GameNotificationId GetGameNotificationId(NotificationArgs notificationArgs)
    {
      GameNotificationId gameNotificationId;
      if (notificationArgs is BattleResultNotificationArgs)
      {
        BattleResultNotificationArgs battleResultNotificationArgs = (BattleResultNotificationArgs) notificationArgs;
        gameNotificationId = battleResultNotificationArgs.HasPlayerWon ? GameNotificationId.BattleWon : GameNotificationId.BattleLost;
      }
      else
      {
        gameNotificationId = GameNotificationId.Default;
      }
      return gameNotificationId;
    }

    private void SetupView(NotificationArgs notificationArgs)
    {
      ResetButtons();
      ResetIcons();
      SetText(notificationArgs.Text);
      EnableButtonsAndIcon(notificationArgs);
    }

    private void ResetButtons()
    {
      // Clearing a slot re-adds CloseNotification as its listener, so every button below closes
      // the notification on top of any action EnableButton adds.
      for (int i = GameNotificationView.SecondButtonIndex; i != GameNotificationView.MaxButtonsCount; ++i)
      {
        ResetButton(i);
      }
    }

    private void ResetIcons()
    {
      _view.EnableIcon(NotificationIconId.Info, false);
      _view.EnableIcon(NotificationIconId.Chat, false);
      _view.EnableIcon(NotificationIconId.Battle, false);
    }

    private void SetText(string text)
    {
      _view.SetText(text);
    }

    private void EnableButtonsAndIcon(NotificationArgs notificationArgs)
    {
      if (notificationArgs is ChatNotificationArgs)
      {
        SetupChatNotificationView(notificationArgs as ChatNotificationArgs);
      }
      else if (notificationArgs is PositionableNotificationArgs)
      {
        SetupPositionableNotificationView(notificationArgs as PositionableNotificationArgs);
      }
      else if (notificationArgs is DiplomacyOfferNotificationArgs)
      {
        SetupDiplomacyOfferNotificationView(notificationArgs as DiplomacyOfferNotificationArgs);
      }
      else if (notificationArgs is SystemMessageNotificationArgs)
      {
        SetupSystemSnotificationView(notificationArgs as SystemMessageNotificationArgs);
      }
      else
      {
        SetupCommonNotificationView(notificationArgs);
      }
    }

    private void SetupChatNotificationView(ChatNotificationArgs chatArgs)
    {
      // On the map, the notification gets Open and Ignore buttons and is flagged as
      // state-dependent. Elsewhere it gets only OK, because opening a chat needs the map.
      bool state = IsMapStateActive();
      if (state)
      {
        _isCurrentNotificationDependsOnState = true;
        EnableButton(GameNotificationView.SecondButtonIndex, UnityExtensions.Localized("buttons.open"), delegate()
        {
          OpenChatForUser(chatArgs.UserId);
        });
        EnableButton(GameNotificationView.ThirdButtonIndex, UnityExtensions.Localized("buttons.ignore"), null);
      }
      else
      {
        _isCurrentNotificationDependsOnState = false;
        EnableButton(GameNotificationView.SecondButtonIndex, UnityExtensions.Localized("buttons.ok"), null);
      }
      _view.EnableIcon(NotificationIconId.Chat);
    }

    private void SetupPositionableNotificationView(PositionableNotificationArgs positionableArgs)
    {
      // Battle notifications get a Battle button and the battle icon. Other positionable ones get
      // View and the info icon. Both offer camera navigation only on the map.
      if (positionableArgs is BattleBeganNotificationArgs || positionableArgs is BattleResultNotificationArgs)
      {
        bool state = IsMapStateActive();
        if (state)
        {
          _isCurrentNotificationDependsOnState = true;
          EnableButton(GameNotificationView.SecondButtonIndex, UnityExtensions.Localized("buttons.battle"), delegate()
          {
            NavigateToPosition(positionableArgs.Position);
          });
          EnableButton(GameNotificationView.ThirdButtonIndex, UnityExtensions.Localized("buttons.ignore"), null);
        }
        else
        {
          _isCurrentNotificationDependsOnState = false;
          EnableButton(GameNotificationView.SecondButtonIndex, UnityExtensions.Localized("buttons.ok"), null);
        }
        _view.EnableIcon(NotificationIconId.Battle);
      }
      else
      {
        bool state = IsMapStateActive();
        if (state)
        {
          _isCurrentNotificationDependsOnState = true;
          EnableButton(GameNotificationView.SecondButtonIndex, UnityExtensions.Localized("buttons.view"), delegate()
          {
            NavigateToPosition(positionableArgs.Position);
          });
          EnableButton(GameNotificationView.ThirdButtonIndex, UnityExtensions.Localized("buttons.ignore"), null);
        }
        else
        {
          _isCurrentNotificationDependsOnState = false;
          EnableButton(GameNotificationView.SecondButtonIndex, UnityExtensions.Localized("buttons.ok"), null);
        }
        _view.EnableIcon(NotificationIconId.Info);
      }
    }

    private void SetupDiplomacyOfferNotificationView(DiplomacyOfferNotificationArgs notificationArgs)
    {
      _view.EnableIcon(NotificationIconId.Info);
      EnableButton(GameNotificationView.SecondButtonIndex, UnityExtensions.Localized("buttons.view"), OpenMailbox);
      EnableButton(GameNotificationView.ThirdButtonIndex, UnityExtensions.Localized("buttons.ignore"), null);
      _isCurrentNotificationDependsOnState = false;
    }

    private void SetupSystemSnotificationView(SystemMessageNotificationArgs notificationArgs)
    {
      _view.EnableIcon(NotificationIconId.Info);
      // The root button is turned off and the first button gets no text or action. ResetButton
      // turns the root button back on for the next notification.
      _view.EnableRootButton(false);
      EnableButton(GameNotificationView.FirstButtonIndex, null, null);
      _isCurrentNotificationDependsOnState = false;
    }

    private void SetupCommonNotificationView(NotificationArgs notificationArgs)
    {
      _view.EnableIcon(NotificationIconId.Info);
      EnableButton(GameNotificationView.SecondButtonIndex, UnityExtensions.Localized("buttons.ok"), null);
      _isCurrentNotificationDependsOnState = false;
    }

    private void ResetButton(int index)
    {
      _view.RemoveAllListenersFromButton(index);
      _view.AddListenerToButton(index, CloseNotification);
      _view.EnableButton(index, false);
      // Undoes the root-button disable done for system messages, so each setup starts from the
      // same baseline.
      _view.EnableRootButton(true);
    }

    private void EnableButton(int index, String text, UnityEngine.Events.UnityAction action)
    {
      _view.SetTextToButton(index, text);
      _view.AddListenerToButton(index, action);
      _view.EnableButton(index);
    }

    private void CloseNotificationAfterNSeconds(float seconds)
    {
      _needCloseNotificationAfterNTime = true;
      _closeNotificationStartTime = Time.time;
      _closeNotificationAfterNTime = seconds;
    }

    private void DequeueNotification()
    {
      if (_isClosing)
      {
        return;
      }
      // System messages wait only for the current notification, never for the pause. Ordinary ones
      // also wait while paused.
      if (!_needCloseNotificationAfterNTime && _systemNotifications.Count > 0)
      {
        _isSystemMessage = true;
        ShowNotificationInternal(_systemNotifications.Dequeue());
      }
      else if (!_needCloseNotificationAfterNTime && _notificationQueue.Count > 0 && !_isPaused)
      {
        _isSystemMessage = false;
        ShowNotificationInternal(_notificationQueue.Dequeue());
      }
    }

    private void CloseNotification()
    {
      _needCloseNotificationAfterNTime = false;
      _isClosing = true;
      // The timeout flag is cleared first so FixedUpdate does not call this again while the hide
      // animation runs.
      StartCoroutine(CloseNotificationAnimation());
    }

    private void PlayShowAnimation()
    {
      StartCoroutine(ShowNotificationAnimation());
    }

    private IEnumerator CloseNotificationAnimation()
    {
      yield return _view.HideAnimation();
      _isClosing = false;
      // Clearing the last args lets a chat or feedback notification of the same type be accepted
      // again.
      _lastNotificationArgs = null;
      DequeueNotification();
    }

    private IEnumerator ShowNotificationAnimation()
    {
      yield return _view.ShowAnimation();
    }

    private void ViewButtonClickCallback(ButtonClickId id)
    {
      if (ButtonClickEvent != null)
      {
        ButtonClickEvent(id);
      }
    }

    private bool IsMapStateActive()
    {
      IAppStateManager stateManager = AppTools.StateManager;
      return stateManager != null && stateManager.ActiveState is MapBaseState;
    }

    private void OnStatePushed(object sender, StateManagerEventArgs e)
    {
      // Entering the main menu hides an ordinary notification and pauses unless this manager is
      // the bottom-anchored one. Pushing the mailbox changes nothing.
      if (e.State is MainMenuState)
      {
        if (!_isSystemMessage)
        {
          _view.Close();
        }
        _isPaused = _view.PositionAnchor != NotificationScreenPositionId.Bottom;
      }
      else if (!(e.State is MailboxState))
      {
        if (_isCurrentNotificationDependsOnState)
        {
          // A state-dependent notification still showing is closed, unless it is a system message.
          // If nothing is showing, the queue is tried.
          if (_needCloseNotificationAfterNTime)
          {
            if (!_isSystemMessage)
            {
              CloseNotification();
            }
          }
          else
          {
            DequeueNotification();
          }
        }
      }
    }

    private void OnStatePopped(object sender, StateManagerEventArgs e)
    {
      bool wasPaused = _isPaused;
      // Pause is recomputed from the state now active: paused only in the main menu, and never for
      // the bottom-anchored manager.
      _isPaused = AppTools.StateManager.ActiveState is MainMenuState && !(_view.PositionAnchor == NotificationScreenPositionId.Bottom);
      if(wasPaused && !_isSystemMessage)
      {
        // Leaving the pause clears the busy flag so the queued notification can show straight
        // away.
        _needCloseNotificationAfterNTime = false;
        DequeueNotification();
      }
      else if (_isCurrentNotificationDependsOnState)
      {
        if (_needCloseNotificationAfterNTime)
        {
          CloseNotification();
        }
        else
        {
          DequeueNotification();
        }
      }
    }

    private void NavigateToPosition(TileId position)
    {
      // Checked again at click time, since the state may have left the map after the buttons were
      // set up.
      if (_gameAppTools != null && IsMapStateActive())
      {
        _gameAppTools.MapNavigationTools.MoveCameraOnTile(position, 0.5f);
      }
    }

    private void OpenChatForUser(int userId)
    {
      if (_gameAppTools != null && IsMapStateActive())
      {
        _gameAppTools.OpenPrivateChat(userId);
      }
    }

    private void OpenMailbox()
    {
      if (_gameAppTools != null)
      {
        _gameAppTools.OpenMailbox((int)MailboxTabId.Personal);
      }
    }
  }
}
