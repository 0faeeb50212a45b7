/*
 * Pressing the element puts its localized text into the tooltip of the GameCanvasSharedUiData
 * found among its parents and anchors it to the element; release or disabling hides it again. The
 * holder is looked up in Awake and once more on a press if still missing. The shown tooltip is
 * remembered, so hiding touches only one this controller enabled.
 */
namespace Garrolor.Game
{
    using PrineFen.Foundation.Unity;
    using UnityEngine;
    using UnityEngine.EventSystems;

    /// <summary> Shows the shared tooltip of its canvas with a localized text while the element is pressed</summary>
    public class TooltipController : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField] private string _localizeTextId;

        private GameCanvasSharedUiData _tooltipHolder;
        /// <summary>
        /// Set only after this controller enabled the tooltip and cleared on hide, so a second hide
        /// does nothing.
        /// </summary>
        private IUiTooltip _shownTooltip;

        /// <summary> Text id of the tooltip</summary>
        public string LocalizeTextId
        {
            get { return _localizeTextId; }
            set { _localizeTextId = value; }
        }

        /// <summary> Awake of start of unity lifecycle</summary>
        protected virtual void Awake()
        {
            _tooltipHolder = this.GetComponentInParent<GameCanvasSharedUiData>(true, false);
        }

        /// <summary> Method is going to return proper string for localization</summary>
        protected virtual string GetLocalizationText()
        {
            // An empty id yields empty text, which OnPointerDown takes as nothing to show.
            return string.IsNullOrEmpty(_localizeTextId) ? string.Empty : _localizeTextId.Localized();
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (_tooltipHolder == null)
            {
                _tooltipHolder = this.GetComponentInParent<GameCanvasSharedUiData>(true, false);
            }

            var tooltip = _tooltipHolder != null ? _tooltipHolder.Tooltip : null;
            var text = GetLocalizationText();
            if (tooltip == null || string.IsNullOrEmpty(text))
            {
                return;
            }

            tooltip.Text = text;
            // The as cast leaves Anchor null when the transform is not a RectTransform.
            tooltip.Anchor = transform as RectTransform;
            tooltip.Enabled = true;
            _shownTooltip = tooltip;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            HideTooltip();
        }

        private void OnDisable()
        {
            HideTooltip();
        }

        private void HideTooltip()
        {
            if (_shownTooltip != null)
            {
                _shownTooltip.Enabled = false;
                _shownTooltip = null;
            }
        }
    }
}
