/*
 * Shows a UI text over an anchor that rises by _riseHeight and fades out over _duration seconds,
 * then disposes itself. A static set records the anchors that currently have such a text. Callers
 * check CanShowFrame first; Initialize adds the anchor to the set and Dispose removes it. Update
 * does nothing until Initialize has run. After that it adds frame time, and OnUpdateFrame turns
 * the elapsed time into height and alpha.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    /// <summary>A text over its anchor that rises and fades away, then is disposed; one at a time per anchor.</summary>
    class GameDissapearTextFrame : UnityUiFrameBase, IUiSimpleTextFrame
    {
        /// <summary>
        /// Shared by all instances. An anchor stays in the set from Initialize until Dispose, so no
        /// second text can show on it in between.
        /// </summary>
        private static readonly HashSet<Transform> _anchorsWithText = new HashSet<Transform>();

        [SerializeField]
        private Text _text;

        [SerializeField]
        private float _duration = 1.5f;

        [SerializeField]
        private float _riseHeight = 1f;

        private Transform _anchor;
        private float _time;
        private bool _isInitialized;

        public static bool CanShowFrame(Transform anchor)
        {
            return anchor != null && !_anchorsWithText.Contains(anchor);
        }

        public void Initialize(GameUiController uiManager, Transform parent, Transform anchor, string text, Color color)
        {
            // The base setup runs first, before the anchor is registered and the text is
            // positioned.
            Initialize(uiManager, parent, anchor);
            _anchor = anchor;
            _anchorsWithText.Add(anchor);
            SetText(text);
            SetColor(color);
            _time = 0f;
            _isInitialized = true;
            UpdateFrame();
        }

        public void SetText(string text)
        {
            _text.text = text;
        }

        public void SetColor(Color color)
        {
            _text.color = color;
        }

        protected override void OnUpdateFrame(Transform anchorTransform)
        {
            // With a duration of 1.5 and 0.75 s elapsed, progress is 0.5: the text sits half of
            // _riseHeight above the anchor at alpha 0.5. A zero or negative duration jumps
            // straight to progress 1.
            float progress = _duration > 0f ? Mathf.Clamp01(_time / _duration) : 1f;
            SetAnchorPosition(anchorTransform.position + Vector3.up * (_riseHeight * progress));

            var color = _text.color;
            // Alpha is recomputed every update, so any alpha given through SetColor is replaced
            // here.
            color.a = 1f - progress;
            _text.color = color;
        }

        protected override void Dispose(bool disposing)
        {
            if (_anchor != null)
            {
                _anchorsWithText.Remove(_anchor);
                _anchor = null;
            }
            base.Dispose(disposing);
        }

        private void Update()
        {
            if (!_isInitialized)
            {
                return;
            }

            _time += Time.deltaTime;
            // Once time reaches the duration the frame disposes instead of drawing a last update.
            if (_time >= _duration)
            {
                Dispose();
                return;
            }
            UpdateFrame();
        }
    }
}
