/*
 * Fills one row of the choose-resource dialog for a single resource type: its localized name,
 * icon, income, stored amount and background, plus which buttons show and accept clicks. The
 * parent dialog calls Initialize for each row on every refresh, and the row keeps the parent,
 * income schema and resource type so its click handlers can report back. Collecting forwards the
 * resource type to the parent and then zeroes the row locally until the next Initialize.
 */
using Garrolor.Server;
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    public class ChooseResourceContentBehaviour : MonoBehaviour
    {
        #region Variables Declaration

        [Header("Static Text")]
        [SerializeField]
        private Text _captionText;
        [SerializeField]
        private Text _incomeText;
        [SerializeField]
        private Text _collectButtonText;
        [SerializeField]
        private Text _chooseButtonSmallText;
        [SerializeField]
        private Text _lockText;

        [Header("Resource")]
        [SerializeField]
        private Text _incomeValue;
        [SerializeField]
        private Image _resourceIcon;
        [SerializeField]
        private Text _resourceCount;

        [Header("Buttons")]
        [SerializeField]
        private Button _collectButton;
        [SerializeField]
        private Button _chooseButton;
        [SerializeField]
        private Button _chooseButtonSmall;
        [SerializeField]
        private ButtonTooltipController _collectButtonTooltip;

        [Header("Lock Attributes")]
        [SerializeField]
        private GameObject _lockMessage;
        [SerializeField]
        private Sprite _disabledSprite;
        [SerializeField]
        private Sprite _enabledSprite;
        [SerializeField]
        private Image _background;

        /// <summary>
        /// Set by Initialize; both click handlers dereference it, so they rely on Initialize having
        /// run first.
        /// </summary>
        private ChooseResourceDialogBehaviour _parent;
        private int _incomeSchema;
        private ResourceTypeId _resourceType;

        #endregion Variables Declaration

        #region Properties

        [Tutorial]
        public Button ChooseButton
        {
            get { return _chooseButton; }
        }

        #endregion Properties

        #region Public Methods

        public void Initialize(ChooseResourceDialogBehaviour parent, IGameResources gameResources,
            ResourceValue resource, int incomeSchema, int incomeValue, bool isEnabled, bool isLocked,
            bool canCollectResources, int unlockLevel)
        {
            _parent = parent;

            _incomeSchema = incomeSchema;
            _resourceType = resource.Type;

            _captionText.text = MessageHelpers.GetLocalizedResourceTypeName(_resourceType);
            _resourceIcon.sprite = gameResources.GetResourceIcon(_resourceType);

            _incomeValue.text = incomeValue.ToString();
            _resourceCount.text = resource.Value.ToString();
            _background.sprite = isEnabled ? _enabledSprite : _disabledSprite;

            // Example: with 5 stored and collecting allowed the button is clickable; with 0 stored
            // it is not, whatever canCollectResources says.
            _collectButton.interactable = resource.Value > 0 && canCollectResources;
            // Choosing is only offered for a schema that is not already active and is unlocked.
            _chooseButton.interactable = !isEnabled && !isLocked;

            _lockText.text = string.Format("choose_resource_state.lock_message".Localized(), unlockLevel);

            _lockMessage.SetActive(isLocked);
            // With 0 stored on an unlocked, not enabled row, this small button shows and the
            // collect button below is hidden, so the two take turns in that case.
            _chooseButtonSmall.gameObject.SetActive(!isEnabled && !isLocked && resource.Value <= 0);
            _resourceCount.gameObject.SetActive(!isLocked);
            // Shown when there is stock, or for the active unlocked schema at zero, so an empty
            // but active row still shows a disabled collect button; a row with nothing stored that
            // is locked or not enabled hides it.
            _collectButton.gameObject.SetActive(resource.Value > 0 || (!isLocked && isEnabled && resource.Value == 0));

            // The disabled tooltip explains why collecting is off: with stock it can only be
            // blocked by canCollectResources, otherwise there is nothing to collect.
            if (resource.Value > 0)
            {
                _collectButtonTooltip.DisableLocalizedTextId = "market_state.storage_warning";
            }
            else
            {
                _collectButtonTooltip.DisableLocalizedTextId = "choose_resource_state.nothing_to_collect";
            }
        }

        public void OnCollectButtonClicked()
        {
            _parent.OnCollectButtonClicked(_resourceType);
            // The count and button change without checking the parent's result; the next
            // Initialize overwrites them.
            _resourceCount.text = "0";
            _collectButton.interactable = false;
            _collectButtonTooltip.DisableLocalizedTextId = "choose_resource_state.nothing_to_collect";
        }

        public void OnChooseButtonClicked()
        {
            _parent.OnChooseButtonClicked(_incomeSchema);
        }

        #endregion Public Methods

        #region Private Methods

        private void Awake()
        {
            InitializeStaticText();
        }

        private void InitializeStaticText()
        {
            _incomeText.text = "choose_resource_state.income".Localized();
            _collectButtonText.text = "buttons.collect".Localized().ToUpper();
            _chooseButtonSmallText.text = "buttons.choose".Localized().ToUpper();
        }

        #endregion Private Methods
    }
}
