namespace Garrolor.Game
{
    using PrineFen.Foundation.Unity;

    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>The tooltip shared by a canvas: a text shown beside its anchor.</summary>
    public class GameUiTooltipBehaviour : UnityGameViewBehaviour, IUiTooltip
    {
        [SerializeField]
        private Text _text;

        [SerializeField]
        private Vector3 _offset;

        private RectTransform _anchor;

        public string Text
        {
            get { return _text.text; }
            set { _text.text = value; }
        }

        /// <summary>
        /// Setting an anchor moves the tooltip once, to the anchor plus offset; it does not follow
        /// the anchor afterwards. Null keeps the current position.
        /// </summary>
        public RectTransform Anchor
        {
            get { return _anchor; }
            set
            {
                _anchor = value;
                if (_anchor != null)
                {
                    transform.position = _anchor.position + _offset;
                }
            }
        }

        // The tooltip is shared: disposing it only hides it.
        protected override void Dispose(bool disposing)
        {
            Enabled = false;
            _anchor = null;
            // Clears the disposed state so the same instance can be shown and disposed again.
            ResetDisposed();
        }
    }
}
