/*
 * Scrolls notification text from right to left across a masked panel, one message at a time.
 * Queued system messages go first, even while paused, and make the object active. Update moves the
 * text and fetches the next message once the text has fully left the panel. State manager events,
 * subscribed in Initialize, pause ordinary messages on fullscreen and rating dialog states and
 * hide the ticker unless a system message is scrolling.
 */
using System.Collections.Generic;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
  [RequireComponent(typeof(RectTransform), typeof(Mask))]
  public class GameNotificationTicker : UnityMonoBehaviour, INotificationService
  {
    private const int _maxQueueLength = 10;

    [SerializeField]
    private RectTransform _panel;
    [SerializeField]
    private Text _text;
    [SerializeField]
    private float _scrollSpeed = 5f;

    private Queue<NotificationArgs> _notificationQueue = new Queue<NotificationArgs>(_maxQueueLength);
    private Queue<NotificationArgs> _systemNotificationsQueue = new Queue<NotificationArgs>(_maxQueueLength);

    private bool _isSystemMessageShowing;
    private bool _isPaused;
    /// <summary>
    /// True while text is scrolling. ShowNotification starts a message at once only when this is
    /// false.
    /// </summary>
    private bool _needUpdate;
    private bool _isInitialized;

    internal void Initialize()
    {
      if (!_isInitialized)
      {
        AppTools.StateManager.StatePushed += OnStatePushed;
        AppTools.StateManager.StatePopped += OnStatePopped;
        _isInitialized = true;
      }
    }

    public bool Enabled { get; set; }

    public void ShowNotification(string text, NotificationScreenPositionId position = NotificationScreenPositionId.None)
    {
      ShowNotification(new NotificationArgs(text), NotificationScreenPositionId.None);
    }

    public void ShowNotification(NotificationArgs args, NotificationScreenPositionId position = NotificationScreenPositionId.None)
    {
      // A new message starts at once only when nothing is scrolling. Otherwise it waits in its
      // queue until Update runs out the current text.
      bool needUpdate = !_needUpdate;
      if (args is SystemMessageNotificationArgs)
      {
        _systemNotificationsQueue.Enqueue(args);
        if (_isPaused)
        {
          gameObject.SetActive(true);
          // While paused, a system message restarts the ticker even if ordinary text is scrolling,
          // but does not cut off a system message already showing.
          needUpdate = !_isSystemMessageShowing;
        }
      }
      else
      {
        _notificationQueue.Enqueue(args);
      }
      if (needUpdate)
      {
        PeekNextMessage();
        ResetTextToStartPosition();
      }
    }

    public void Clear()
    {
      _systemNotificationsQueue.Clear();
      _notificationQueue.Clear();
      _needUpdate = false;
      ResetTextToStartPosition();
    }

    /// <summary>
    /// Unity calls Reset in the editor when the component is added or reset. It fills the
    /// references and pins the text to the right-middle point that ResetTextToStartPosition
    /// measures from.
    /// </summary>
    private void Reset()
    {
      _panel = GetComponent<RectTransform>();
      _text = GetComponentInChildren<Text>();
      AlignTextToRight();
    }

    private void Update()
    {
      if (_needUpdate)
      {
        RectTransform textTransform = _text.rectTransform;

        textTransform.anchoredPosition += Vector2.left * _scrollSpeed * Time.deltaTime;
        // With speed 5, a panel 300 wide and text 200 wide, the text starts at x = 200 and reaches
        // -300 after 100 seconds, when the next message is fetched.
        if (textTransform.anchoredPosition.x <= -_panel.rect.width)
        {
          PeekNextMessage();
          ResetTextToStartPosition();
        }
      }
    }

    private void Awake()
    {
      ResetTextToStartPosition();
    }
    private void OnDestroy()
    {
      if ((AppTools != null) && (AppTools.StateManager != null))
      {
        AppTools.StateManager.StatePushed -= OnStatePushed;
        AppTools.StateManager.StatePopped -= OnStatePopped;
      }
    }

    private void ResetTextToStartPosition()
    {
      RectTransform textTransform = _text.rectTransform;
      // The rect is sized to the text's preferred width and shifted right by that width, so with
      // the right-middle pivot the text starts just outside the panel's right edge.
      textTransform.sizeDelta = new Vector2(_text.preferredWidth, textTransform.sizeDelta.y);
      textTransform.anchoredPosition = new Vector2(textTransform.sizeDelta.x, textTransform.anchoredPosition.y);
    }

    private void PeekNextMessage()
    {
      string message = string.Empty;
      if (_systemNotificationsQueue.Count > 0)
      {
        message = _systemNotificationsQueue.Dequeue().Text;
        _isSystemMessageShowing = true;
      }
      else if (!_isPaused && _notificationQueue.Count > 0)
      {
        message = _notificationQueue.Dequeue().Text;
        _isSystemMessageShowing = false;
      }

      // An empty message, including one from an empty notification, stops scrolling and clears the
      // system flag, so the next ShowNotification starts straight away.
      if (string.IsNullOrEmpty(message))
      {
        _needUpdate = false;
        _isSystemMessageShowing = false;
      }
      else
      {
        _text.text = message.ToUpper();
        _needUpdate = true;
      }
    }

    private void AlignTextToRight()
    {
      Vector2 pivot = new Vector2(1f, 0.5f);
      var textTransform = _text.rectTransform;
      textTransform.pivot = pivot;
      textTransform.anchorMin = pivot;
      textTransform.anchorMax = pivot;
    }

    private void OnStatePushed(object sender, StateManagerEventArgs e)
    {
      IAppState state = e.State;
      bool isMapStatePushed = state is MapBaseState;
      // Once paused, only a map state push re-evaluates. Other pushes leave the pause as it is.
      if (!_isPaused || isMapStatePushed)
      {
        bool isGarrolorFullscreenState = state is GarrolorFullscreenState;
        bool isRatingDialogState = state is RatingDialogState;
        _isPaused = isRatingDialogState || (isGarrolorFullscreenState && !isMapStatePushed);
        // The ticker stays visible while paused only if a system message is scrolling.
        gameObject.SetActive(!_isPaused || _isSystemMessageShowing);
      }
    }

    private void OnStatePopped(object sender, StateManagerEventArgs e)
    {
      bool wasPaused = _isPaused;
      IAppState state = AppTools.StateManager.ActiveState;
      bool isMapState = state is MapBaseState;
      bool isGarrolorFullscreenState = state is GarrolorFullscreenState;
      bool isRatingDialogState = state is RatingDialogState;
      _isPaused = isRatingDialogState || (isGarrolorFullscreenState && !isMapState);
      gameObject.SetActive(!_isPaused || _isSystemMessageShowing);
      // When the pause ends and nothing is scrolling, the next message is fetched.
      if (wasPaused && !_needUpdate)
      {
        PeekNextMessage();
        ResetTextToStartPosition();
      }
    }
  }
}
