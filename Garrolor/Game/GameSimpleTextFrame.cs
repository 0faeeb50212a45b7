/*
 * A UI text frame that follows its anchor at a fixed offset. Initialize stores the offset and
 * places the frame at once. Each later frame update puts it at the anchor's current position plus
 * that offset. Text and color are written straight to the Text component.
 */
using UnityEngine;
using UnityEngine.UI;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    /// <summary>A text on the map UI that follows its anchor.</summary>
    class GameSimpleTextFrame : UnityUiFrameBase, IUiSimpleTextFrame
    {
        [SerializeField]
        private Text _text;

        private Vector3 _offset;

        public void Initialize(GameUiController uiManager, Transform parent, Transform anchor, Vector3 offset)
        {
            Initialize(uiManager, parent, anchor);
            _offset = offset;
            // Runs after _offset is stored, because OnUpdateFrame reads it.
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
            SetAnchorPosition(anchorTransform.position + _offset);
        }
    }
}
