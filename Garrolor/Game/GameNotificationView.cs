/*
 * A notification panel that slides on and off screen. It shows truncated text, one of three icons,
 * up to three labelled buttons and a root button. Awake records the panel's anchored position as
 * the closed position. ShowAnimation and HideAnimation move the panel away from that position and
 * back to it, depending on the anchor, and Close snaps it straight back. Each action added through
 * AddListenerToButton also hooks OnButtonClick, so any click raises ButtonClickEvent. The root
 * button can only be clicked once a show animation has finished and EnableRootButton has allowed
 * it.
 */
using System;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Garrolor.Game
{
    public class GameNotificationView : MonoBehaviour
    {
        /// <summary>
        /// Text shorter than this is shown as is. Longer text, or text of exactly this length, is
        /// cut so that text plus suffix is exactly this many characters.
        /// </summary>
        private const int _maxMessageText = 127;
        private const string _messageSufix = " ...";    

        public const int FirstButtonIndex = 0;
        public const int SecondButtonIndex = 1;
        public const int ThirdButtonIndex = 2;
        public const int CloseButtonIndex = 3;
        public const int MaxButtonsCount = 3;
    
        [SerializeField]
        [Header("Root")]
        private RectTransform _notifactionGoTransform;
        
        [Header("Position")]
        [SerializeField]
        private NotificationScreenPositionId _positionAnchor;
        
        [Header("Text")]
        [SerializeField]
        private Text _notificationText;

        [Header("Icons")]
        [SerializeField]
        private GameObject _infoIcon;

        [SerializeField]
        private GameObject _chatIcon;

        [SerializeField]
        private GameObject _battleIcon;
        
        [SerializeField]
        [Header("Buttons")]
        private Button _button1;
        
        [SerializeField]
        private Button _button2;
        
        [SerializeField]
        private Button _button3;
        
        [SerializeField]
        private Button _rootButton;

        /// <summary>
        /// Captured in Awake and never changed afterwards. It is the closed position: both slide
        /// directions interpolate from it, and Close restores it.
        /// </summary>
        private Vector2 _notificationGoStartPosition;
        /// <summary>
        /// Written only by EnableRootButton and read only at the end of SlideAnimation, so a change
        /// takes effect when the next slide finishes.
        /// </summary>
        private bool _isRootButtonEnabled = true;

        /// <summary>
        /// Always raised with ButtonClickId.Default, so a handler cannot tell which button was
        /// clicked.
        /// </summary>
        public event Action<ButtonClickId> ButtonClickEvent;

        public NotificationScreenPositionId PositionAnchor { get { return _positionAnchor; } }

        public void SetText(string text)
        {
            // Example: a 200-character text keeps its first 123 characters plus " ..." for 127 in
            // total, and a 50-character text is unchanged. A null text throws, because Length is
            // read first.
            string textFinal = (text.Length < _maxMessageText) ? text : text.Substring(0, _maxMessageText - _messageSufix.Length) + _messageSufix;
            _notificationText.text = textFinal;
        }

        /// <summary>
        /// Index 0 is the root button and 1 to 3 are _button1 to _button3. A null action registers
        /// nothing. Each call adds a further OnButtonClick, so registering twice on one button
        /// raises ButtonClickEvent twice per click.
        /// </summary>
        public void AddListenerToButton(int index, UnityAction action)
        {
            if (action == null)
            {
                return;
            } 

            if (index == 0)
            {
                _rootButton.onClick.AddListener(action);
                _rootButton.onClick.AddListener(OnButtonClick);
            }
            else if (index == 1)
            {
                _button1.onClick.AddListener(action);
                _button1.onClick.AddListener(OnButtonClick);
            }
            else if (index == 2)
            {
                _button2.onClick.AddListener(action);
                _button2.onClick.AddListener(OnButtonClick);
            }
            else if (index == 3)
            {
                _button3.onClick.AddListener(action);
                _button3.onClick.AddListener(OnButtonClick);
            }
            else
            {
                throw new ArgumentException("Index doesn't match range [0..3]", "index");
            }            
        }

        /// <summary>
        /// Clears every listener on the chosen button, including the OnButtonClick hooks that
        /// AddListenerToButton added. Uses the same index mapping and throws outside 0 to 3.
        /// </summary>
        public void RemoveAllListenersFromButton(int index)
        {
            if (index == 0)
            {
                _rootButton.onClick.RemoveAllListeners();
            }
            else if (index == 1)
            {
                _button1.onClick.RemoveAllListeners();
            }
            else if (index == 2)
            {
                _button2.onClick.RemoveAllListeners();
            }
            else if (index == 3)
            {
                _button3.onClick.RemoveAllListeners();
            }
            else
            {
                throw new ArgumentException("Index doesn't match range [0..3]", "index");
            }  
        }

        /// <summary>
        /// Activates or deactivates the whole GameObject of the button, with the same index mapping
        /// as AddListenerToButton.
        /// </summary>
        public void EnableButton(int index, bool enabled = true)
        {
            if (index == 0)
            {
                _rootButton.gameObject.SetActive(enabled);
            }
            else if (index == 1)
            {
                _button1.gameObject.SetActive(enabled);
            }
            else if (index == 2)
            {
                _button2.gameObject.SetActive(enabled);
            }
            else if (index == 3)
            {
                _button3.gameObject.SetActive(enabled);
            }
            else
            {
                throw new ArgumentException("Index doesn't match range [0..3]", "index");
            }
        }

        /// <summary>
        /// Index 0 returns without doing anything. Other indexes write to the first Text found
        /// among the button's children, and do nothing if there is none.
        /// </summary>
        public void SetTextToButton(int index, string text)
        {
            Button button = null;

            if (index == 0) {
                return;
            }

            if (index == 1)
            {
                button = _button1;
            }
            else if (index == 2)
            {
                button = _button2;
            }
            else if (index == 3)
            {
                button = _button3;
            }
            else
            {
                throw new ArgumentException("Index doesn't match range [0..3]", "index");
            }

            if (button != null)
            {
                Text buttonText = button.GetComponentInChildren<Text>();

                if (buttonText != null)
                {
                    buttonText.text = text;
                }
            }
        }

        /// <summary>
        /// Only stores the flag; the root button's interactable state is updated at the end of the
        /// next slide.
        /// </summary>
        public void EnableRootButton(bool isEnabled)
        {
            _isRootButtonEnabled = isEnabled;
        }

        /// <summary>
        /// Changes only the named icon and leaves the others as they are, so switching icons needs
        /// the old one disabled too. Any other enum value throws.
        /// </summary>
        public void EnableIcon(NotificationIconId iconId, bool enabled = true)
        {
            switch (iconId)
            {
                case NotificationIconId.Info:
                    _infoIcon.SetActive(enabled);
                    break;
                case NotificationIconId.Chat:
                    _chatIcon.SetActive(enabled);
                    break;
                case NotificationIconId.Battle:
                    _battleIcon.SetActive(enabled);
                    break;
                default:
                    throw new ArgumentException("Invalid iconId", "iconId");
            }
        }

        /// <summary>
        /// Returns a coroutine that does nothing until the caller runs it, for example with
        /// StartCoroutine. It completes when the slide ends.
        /// </summary>
        public IEnumerator ShowAnimation()
        {
            yield return SlideAnimation(true);
        }

        public IEnumerator HideAnimation()
        {
            yield return SlideAnimation(false);
        }

        /// <summary>
        /// Jumps back to the closed position without animating and leaves the root button's
        /// interactable state as it is.
        /// </summary>
        public void Close()
        {
            _notifactionGoTransform.anchoredPosition = _notificationGoStartPosition;
        }

        /// <summary>
        /// Must run before any slide, because the slide targets are offsets from this position.
        /// </summary>
        private void Awake()
        {
            _notificationGoStartPosition = _notifactionGoTransform.anchoredPosition;
        }

        private void OnButtonClick()
        {
            if (ButtonClickEvent != null)
            {
                ButtonClickEvent(ButtonClickId.Default);
            }
        }

        private IEnumerator SlideAnimation(bool open)
        {
            const float slideDuration = 0.3f;

            // Kept off for the whole slide so that clicks during the motion are ignored.
            _rootButton.interactable = false;

            var wait = new WaitForEndOfFrame();
            var startTime = Time.time;
            
            float width = _notifactionGoTransform.sizeDelta.x;
            float height = _notifactionGoTransform.sizeDelta.y;

            while (true)
            {
                float elapsedTime = Time.time - startTime;
                // Example: 0.15 s after the start, completed is 0.5. With the Top anchor, a start
                // y of 0 and a height of 100, opening puts y at 50, and closing puts it at 50 as
                // well, since it interpolates with 1 - 0.5.
                float completed = Mathf.Clamp(elapsedTime / slideDuration, 0.0f, 1.0f);

                Vector2 newPos = _notifactionGoTransform.anchoredPosition;

                if (_positionAnchor == NotificationScreenPositionId.Left)
                {
                    // With the Left anchor, opening moves x from the start position to start minus
                    // the panel width, and closing moves it back. Anchors other than Left and Top
                    // leave the position unchanged but still wait out the duration.
                    newPos.x = Mathf.Lerp(_notificationGoStartPosition.x, _notificationGoStartPosition.x - width, open ? completed : 1.0f - completed);    
                }
                else if (_positionAnchor == NotificationScreenPositionId.Top)
                {
                    newPos.y = Mathf.Lerp(_notificationGoStartPosition.y, _notificationGoStartPosition.y + height, open ? completed : 1.0f - completed);    
                }

                _notifactionGoTransform.anchoredPosition = newPos;

                // Checked after the position is written, so the last step places the panel exactly
                // at the clamped end value before the loop exits.
                if (elapsedTime >= slideDuration)
                {
                    break;
                }

                yield return wait;
            }

            // The root button becomes clickable only after a show, and only if EnableRootButton
            // allowed it. After a hide it stays disabled.
            _rootButton.interactable = _isRootButtonEnabled && open;
        }
    }
}
