/*
 * Unity view for the altar screen: it holds the serialized UI references, fills in hero info,
 * price and task progress on request, and turns button clicks into the HireButtonClicked,
 * BackButtonClicked and CancelButtonClicked events that the substate subscribes to. Button
 * listeners are attached in OnEnable and removed in OnDisable, so a hidden view raises nothing.
 * All visibility and enablement decisions come from the caller; SetPrice is the one method that
 * also reads the button's current state, and it can only disable hire further.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    public abstract class AltarSubstateBehaviourBase : GarrolorSubstateBehaviour 
    {
        #region Editor properties
        [SerializeField, Header("Hero Info")]
        private Text _heroName;

        [SerializeField]
        private Text _heroLevel;

        [SerializeField]
        private Image _previewImage;

        [SerializeField, Header("Price")]
        private ResourceValueBehaviour _hexacoins;

        [SerializeField]
        private ResourceValueBehaviour _limit;

        [SerializeField]
        private ResourceValueBehaviour _time;

        [SerializeField]
        private ResourceValueBehaviour _boostPrice;

        [SerializeField]
        private GameObject _pricePanel;

        [SerializeField, Header("Task")]
        private Slider _taskProgress;

        [SerializeField]
        private Text _timeLeftText;
        
        [SerializeField, Header("Buttons")]
        private Button _hireButton;

        [SerializeField]
        private Text _hireButtonText;

        [SerializeField]
        private ButtonTooltipController _hireButtonTooltip;

        [SerializeField]
        private Button _backButton;

        [SerializeField]
        private Text _backButtonText;
        
        [SerializeField]
        private Button _cancelButton;

        [SerializeField]
        private Text _cancelButtonText;

        [SerializeField]
        private Button _boostButton;

        [SerializeField, Header("Constraint")]
        private GameObject _constraintMessagePanel;

        [SerializeField]
        private Text _constraintMessageText;
        #endregion

        #region Notifications

        /// <summary>
        /// Explicit add and remove over private delegates let OnDestroy clear every subscriber at
        /// once.
        /// </summary>
        public event Action HireButtonClicked
        {
            add
            {
                _hireButtonClicked += value;
            }
            remove
            {
                _hireButtonClicked -= value;
            }
        }

        public event Action BackButtonClicked
        {
            add
            {
                _backButtonClicked += value;
            }
            remove
            {
                _backButtonClicked -= value;
            }
        }

        public event Action CancelButtonClicked
        {
            add
            {
                _cancelButtonClicked += value;
            }
            remove
            {
                _cancelButtonClicked -= value;
            }
        }
        #endregion

        #region Public methods
        public void SetHeroInfo(string name, int level)
        {
            _heroName.text = name;
            _heroLevel.text = level.ToString();
        }

        public void SetPreviewImage(Sprite previewImage)
        {
            _previewImage.sprite = previewImage;
        }

        /// <summary>
        /// hexanite receives the boost price and is always shown as affordable; time is a duration
        /// in seconds, formatted as a localized span.
        /// </summary>
        public void SetPrice(int hexacoins, bool isHexacoinsEnough, int limit, bool isLimitEnough, int hexanite, int time)
        {
            _hexacoins.SetValue(hexacoins, isHexacoinsEnough);
            _limit.SetValue(limit, isLimitEnough);
            _boostPrice.SetValue(hexanite, true);
            _time.SetValue(MessageHelpers.GetLocalizedTimeSpan(TimeSpan.FromSeconds(time)), true);
            // ANDs with the current state rather than overwriting it, so a hire button already
            // disabled by the caller stays disabled. Example: enabled, with enough coins but not
            // enough limit, gives false.
            _hireButton.interactable = _hireButton.interactable && (isHexacoinsEnough && isLimitEnough);
            // Limit takes precedence over coins when both are short; the tooltip id set here
            // replaces any set earlier in the same update.
            if (!isLimitEnough)
            {
                SetHireDisabledTooltip("upgrades.upgrade_food_limit_message");
            }
            else if (!isHexacoinsEnough)
            {
                SetHireDisabledTooltip("upgrades.upgrade_resource_message");
            }
        }

        public void SetTaskProgress(float progress, string timeLeftText)
        {
            _taskProgress.value = progress;
            _timeLeftText.text = timeLeftText;
        }

        public void ShowTaskProgress(bool visible)
        {
            _taskProgress.gameObject.SetActive(visible);
        }

        public void SetHireButtonText(string text)
        {
            _hireButtonText.text = text;
        }
        
        /// <summary>
        /// The price panel is tied to the hire button, so price details appear only while hiring is
        /// possible.
        /// </summary>
        public void ShowHireButton(bool isVisible)
        {
            _hireButton.gameObject.SetActive(isVisible);
            _pricePanel.SetActive(isVisible);
        }
        
        public void EnableHireButton(bool isEnabled)
        {
            _hireButton.interactable = isEnabled;
        }
        
        public void ShowCancelButton(bool isVisible)
        {
            _cancelButton.gameObject.SetActive(isVisible);
        }
        
        public void EnableCancelButton(bool isEnabled)
        {
            _cancelButton.interactable = isEnabled;
        }
        
        public void ShowBoostButton(bool isVisible)
        {
            _boostButton.gameObject.SetActive(isVisible);
        }
        
        public void EnableBoostButton(bool isEnabled)
        {
            _boostButton.interactable = isEnabled;
        }

        public void ShowConstraintMessage(bool isVisible, string message = "")
        {
            _constraintMessagePanel.SetActive(isVisible);
            _constraintMessageText.text = message;
        }

        /// <summary>
        /// Stores a localization id, not display text; the tooltip is shown while the button is not
        /// interactable.
        /// </summary>
        public void SetHireDisabledTooltip(string tooltipText)
        {
            _hireButtonTooltip.DisableLocalizedTextId = tooltipText;
        }
        #endregion

        #region Protected methods
        /// <summary>
        /// Runs once from Start, so text written here is not updated if the language changes later.
        /// </summary>
        protected virtual void LocalizeStaticText()
        {
            _backButtonText.text = "buttons.back".Localized().ToUpper();
            _cancelButtonText.text = "buttons.cancel".Localized().ToUpper();
        }

        protected virtual void SubscribeButtons()
        {
            _hireButton.onClick.AddListener(OnHireButtonClicked);
            _backButton.onClick.AddListener(OnBackButtonClicked);
            _cancelButton.onClick.AddListener(OnCancelButtonClicked);
        }

        protected virtual void UnSubscribeButtons()
        {
            _hireButton.onClick.RemoveListener(OnHireButtonClicked);
            _backButton.onClick.RemoveListener(OnBackButtonClicked);
            _cancelButton.onClick.RemoveListener(OnCancelButtonClicked);
        }
        #endregion

        #region MonoBehaviour implementation
        private void Start()
        {
            LocalizeStaticText();
        }

        /// <summary>
        /// Pairing AddListener in OnEnable with RemoveListener in OnDisable keeps one listener per
        /// button across repeated enable cycles.
        /// </summary>
        private void OnEnable()
        {
            SubscribeButtons();
        }

        private void OnDisable()
        {
            UnSubscribeButtons();
        }

        /// <summary>
        /// Dropping the delegates releases the substate's handlers when the view is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            _hireButtonClicked = null;
            _backButtonClicked = null;
            _cancelButtonClicked = null;
        }
        #endregion

        #region Private fields
        private Action _hireButtonClicked;
        
        private Action _backButtonClicked;
        
        private Action _cancelButtonClicked;
        #endregion

        #region Private handlers
        /// <summary>
        /// Raises the event only when someone is subscribed, so clicks with no listener are
        /// ignored.
        /// </summary>
        private void OnHireButtonClicked()
        {
            if (_hireButtonClicked != null)
            {
                _hireButtonClicked();
            }
        }

        private void OnBackButtonClicked()
        {
            if (_backButtonClicked != null)
            {
                _backButtonClicked();
            }
        }

        private void OnCancelButtonClicked()
        {
            if (_cancelButtonClicked != null)
            {
                _cancelButtonClicked();
            }
        }
        #endregion
    }
}
