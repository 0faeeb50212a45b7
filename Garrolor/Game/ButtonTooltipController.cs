namespace Garrolor.Game
{
    using PrineFen.Foundation.Unity;
    using UnityEngine;
    using UnityEngine.UI;
    using WebSocketSharp;

    /// <summary> Tooltip that shows a separate text while its button is not interactable</summary>
    public class ButtonTooltipController : TooltipController
    {
        [SerializeField] private Button _targetButton;
        [SerializeField] private string _disableLocalizedTextId;

        /// <summary> Awake of start of unity lifecycle</summary>
        protected override void Awake()
        {
            base.Awake();

            // Falls back to a Button on the same GameObject when none is assigned in the
            // inspector.
            if (_targetButton == null)
            {
                _targetButton = GetComponent<Button>();
            }
        }

        /// <summary> Method is going to return proper string for localization</summary>
        protected override string GetLocalizationText()
        {
            // The base text is shown while the button is interactable, or when no disabled text id
            // is set; only a disabled button with an id switches text.
            if (_targetButton.interactable || _disableLocalizedTextId.IsNullOrEmpty())
            {
                return base.GetLocalizationText();
            }
            return _disableLocalizedTextId.Localized();
        }

        public string DisableLocalizedTextId
        {
            get { return _disableLocalizedTextId; }
            set { _disableLocalizedTextId = value; }
        }
    }
}
