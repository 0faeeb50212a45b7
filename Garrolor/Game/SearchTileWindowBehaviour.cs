/*
 * Drives the coordinate search window on the world map. Two input fields take X and Y, and each
 * edit is clamped into the map's bounds. Search checks both fields before publishing the chosen
 * tile: on success it stores the coordinates in SearchTileId and then raises SearchEvent, so
 * handlers can read the property during the event; on failure it shows a localized error.
 * Selecting a field opens the on-screen number keyboard and lifts the window, and Update polls the
 * keyboard each frame to recenter the window once it closes.
 */
using System;
using System.Collections;
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    public class SearchTileWindowBehaviour : GarrolorSubstateBehaviour
    {
        /// <summary>
        /// Explicit accessors over a private delegate let Search check whether anyone is subscribed
        /// before raising the event.
        /// </summary>
        public event Action SearchEvent
        {
            add { _searchEvent += value; }
            remove { _searchEvent -= value; }
        }
        private Action _searchEvent;

        /// <summary>
        /// Written only in Search, right before SearchEvent fires and only when there is a
        /// subscriber, so it holds the last accepted coordinates.
        /// </summary>
        public TileId SearchTileId { get; private set; }

        [SerializeField]
        private RectTransform _windowCanvas;

        [SerializeField]
        private Text _errorText;
        [SerializeField]
        private Text _searchButtonText;
        [SerializeField]
        private Text _labelText;

        [SerializeField]
        private InputField _xInput;
        [SerializeField]
        private InputField _yInput;

        /// <summary>
        /// Null means no keyboard is being tracked; Update and CloseKeyboard rely on that.
        /// </summary>
        private TouchScreenKeyboard _keyboard;

        /// <summary>
        /// The error label is hidden first so the window does not reappear with a stale message.
        /// </summary>
        public override IEnumerator Hide()
        {
            _errorText.gameObject.SetActive(false);
            return base.Hide();
        }

        public void OnXTextChanged()
        {
            // The upper limit passed is Max.X - 1, so Max is treated as exclusive: with Min.X 0
            // and Max.X 100, typing 150 is rewritten to 99 and typing -5 to 0.
            CheckValue(_xInput, GameInfo.Instance.Map.MaxRect.Min.X, GameInfo.Instance.Map.MaxRect.Max.X - 1);
        }

        public void OnYTextChanged()
        {
            CheckValue(_yInput, GameInfo.Instance.Map.MaxRect.Min.Y, GameInfo.Instance.Map.MaxRect.Max.Y - 1);
        }

        public void Search()
        {
            // Both fields must be non-empty to search; an empty field gets the plain error text
            // rather than the invalid-value text.
            bool needSearch = !string.IsNullOrEmpty(_xInput.text) && !string.IsNullOrEmpty(_yInput.text);
            int x = 0;
            int y = 0;
            // Text containing a dot is rejected before parsing, and parsing runs only when both
            // fields are filled, so two empty fields give needSearch false but correctValue true.
            // Example: X "12" and Y "abc" give needSearch true and correctValue false.
            bool correctValue = !_xInput.text.Contains(".") && !_yInput.text.Contains(".")
                && (!needSearch || (int.TryParse(_xInput.text, out x) && int.TryParse(_yInput.text, out y)));

            if (needSearch && correctValue)
            {
                if (_searchEvent != null)
                {
                    SearchTileId = new TileId(x, y);
                    _searchEvent.Invoke();
                }
            }
            else
            {
                // Both checks can fail at once, for example X empty and Y "1.5"; the second
                // message then overwrites the first.
                if (!needSearch)
                {
                    _errorText.text = "world_map.search_coordinates_window.error_text".Localized();
                    _errorText.gameObject.SetActive(true);
                }
                if (!correctValue)
                {
                    _errorText.text = "world_map.search_coordinates_window.error_uncorrect_text".Localized();
                    _errorText.gameObject.SetActive(true);
                }
            }
        }

        public void SetPlaceholder(TileId tileId)
        {
            // Only the placeholder hints show the tile; the fields' real text stays as it was, so
            // Search still treats untouched fields as empty.
            _xInput.placeholder.GetComponent<Text>().text = tileId.X.ToString();
            _yInput.placeholder.GetComponent<Text>().text = tileId.Y.ToString();
        }

        #region Unity
        private void Start()
        {
            _labelText.text = "world_map.search_coordinates_window.enter_coordinates_text".Localized();
            _searchButtonText.text = "world_map.search_coordinates_window.search_button_text".Localized();
        }

        private void Update()
        {
            // Closing is detected by polling: once the user dismisses the keyboard its active flag
            // turns false, and the window is recentered.
            if (_keyboard != null && !_keyboard.active)
            {
                CloseKeyboard();
            }
        }
        #endregion

        #region keyboard
        public void OnInputFieldSelect()
        {
            OpenKeyboard();
        }

        private void OpenKeyboard()
        {
            _keyboard = TouchScreenKeyboard.Open(string.Empty, TouchScreenKeyboardType.NumbersAndPunctuation, true, false, false, false, string.Empty);
            SetWriteStateRootToTopOfScreen();
        }

        private void SetWriteStateRootToTopOfScreen()
        {
            Vector2 canvasPos = _windowCanvas.anchoredPosition;
            // The window moves up by half its own height; for example, a 400-unit-tall canvas
            // moves to Y 200. SetWriteStateRootToCenterOfScreen moves it back to 0, and X is kept
            // in both cases.
            canvasPos.y = _windowCanvas.sizeDelta.y / 2;
            _windowCanvas.anchoredPosition = canvasPos;
        }

        private void SetWriteStateRootToCenterOfScreen()
        {
            Vector2 canvasPos = _windowCanvas.anchoredPosition;
            canvasPos.y = 0;
            _windowCanvas.anchoredPosition = canvasPos;
        }

        private void CloseKeyboard()
        {
            SetWriteStateRootToCenterOfScreen();

            if (_keyboard != null)
            {
                _keyboard.active = false;
                _keyboard = null;
            }
        }
        #endregion

        private void CheckValue(InputField inputField, int minValue, int maxValue)
        {
            int value;
            // Text that does not parse, such as an empty field or "-", is left as typed. Text is
            // reassigned only when clamping changed the value, so an in-range entry like "07"
            // keeps its form.
            if (int.TryParse(inputField.text, out value))
            {
                int limitedValue = Mathf.Clamp(value, minValue, maxValue);
                if (value != limitedValue)
                {
                    inputField.text = limitedValue.ToString();
                }
            }
        }
    }
}
