/*
 * Drives the view of a building info or upgrade dialog. A controller fills it through setters that
 * write text, toggle panels and instantiate prefab rows under fixed roots. The view raises
 * ConfirmButtonClicked when the confirm button is pressed. Characteristic and price rows are only
 * removed by the matching Clear call, so a refresh should clear before adding. Some panels share
 * space: SetDescription hides the unlocked objects, and SetWarningMessage hides the price panel
 * until HideWarningMessage restores it. GetStatIcon maps stat and resource ids to the serialized
 * sprites for callers that build characteristic rows.
 */
using System;
using PrineFen.Foundation.ServerApi;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    public class BuildingInfoDialogBehaviour : GarrolorBehaviour<BuildingInfoDialog>
    {
        /// <summary>
        /// Explicit accessors store subscribers in _confirmButtonClicked, which
        /// OnConfirmButtonClicked invokes and OnDestroy resets to null, dropping every subscriber
        /// when the view is destroyed.
        /// </summary>
        public event EventHandler ConfirmButtonClicked
        {
            add { _confirmButtonClicked += value; }
            remove { _confirmButtonClicked -= value; }
        }

        /// <summary>
        /// Returns the serialized confirm button itself, so listeners added through it are also
        /// removed by the RemoveAllListeners call in OnDestroy.
        /// </summary>
        [TutorialAttribute]
        public Button ConfirmButton { get { return _confirmButton; } }

        [Header("Root")]
        [SerializeField]
        private RectTransform _dialogTransform;

        [Header("Caption")]
        [SerializeField]
        private UpgradeDialogHeaderBehaviour _caption;

        [Header("Description")]
        [SerializeField]
        private GameObject _descriptionPanel;

        [SerializeField]
        private Text _descriptionText;

        [Header("Characteristics")]
        [SerializeField]
        private CharacteristicView _characteristicViewPrefab;

        [SerializeField]
        private Transform _characteristicsRoot;

        [Header("Resources")]
        [SerializeField]
        private Transform _pricePanel;

        [SerializeField]
        private ResourceValueBehaviour _resourceViewPrefab;

        [SerializeField]
        private Text _upgradeTime;

        [Header("UnlockedObjects")]
        [SerializeField]
        private GameObject _unlockedObjectsRoot;

        [SerializeField]
        private Transform _unlockedObjectsContentRoot;

        [SerializeField]
        private CharacteristicView _unlockedObjectPrefab;

        [Header("WarningMessage")]
        [SerializeField]
        private GameObject _warningMessagePanel;

        [SerializeField]
        private Text _warningMessageText;

        [SerializeField]
        [Header("Preview")]
        private Image _previewImage;

        [Header("Buttons")]
        [SerializeField]
        private Button _confirmButton;

        [SerializeField]
        private Text _confirmButtonText;

        /// <summary>
        /// Sprites returned by GetStatIcon and GetIncomeIcon; any left unassigned in the inspector
        /// makes the matching lookup return null, the same result as an unknown id.
        /// </summary>
        [Header("Characteristic icons")]
        [SerializeField]
        private Sprite HexacoinsIncome;

        [SerializeField]
        private Sprite StoneIncome;

        [SerializeField]
        private Sprite WoodIncome;

        [SerializeField]
        private Sprite BoardIncome;

        [SerializeField]
        private Sprite FurIncome;

        [SerializeField]
        private Sprite BreadIncome;

        [SerializeField]
        private Sprite MeatIncome;

        [SerializeField]
        private Sprite AleIncome;

        [SerializeField]
        private Sprite IronIncome;

        [SerializeField]
        private Sprite OreIncome;

        [SerializeField]
        private Sprite Limit;

        [SerializeField]
        private Sprite Health;

        [SerializeField]
        private Sprite StorageCapacity;

        [SerializeField]
        private Sprite UnitCapacity;

        [SerializeField]
        private Sprite Damage;

        [SerializeField]
        private Sprite DamageRadius;

        [SerializeField]
        private Sprite RealmSize;

        private EventHandler _confirmButtonClicked;

        /// <summary>
        /// Passes the raw text to the header, which shows its upgrade root and hides its name/level
        /// root.
        /// </summary>
        public void SetCaption(String captionText)
        {
            _caption.Initialize(captionText);
        }

        /// <summary>
        /// Shows the header's upgrade root with the localized upgrade caption formatted with this
        /// level.
        /// </summary>
        public void SetCaption(int upgradeLevel)
        {
            _caption.Initialize(upgradeLevel);
        }

        /// <summary>
        /// Shows the header's name and level root instead of the upgrade root.
        /// </summary>
        public void SetCaption(String name, int level)
        {
            _caption.Initialize(name, level);
        }

        /// <summary>
        /// This also hides the unlocked objects panel, so call ShowUnlockedObjects after this
        /// method for both to appear; calling them in the reverse order leaves the unlocked objects
        /// hidden.
        /// </summary>
        public void SetDescription(String descriptionText)
        {
            _descriptionPanel.SetActive(true);
            _unlockedObjectsRoot.gameObject.SetActive(false);
            _descriptionText.text = descriptionText;
        }

        public void HideDescription()
        {
            _descriptionPanel.SetActive(false);
        }

        /// <summary>
        /// Destroys every row added by AddCharachteristic; call it before re-adding rows, since
        /// adding never removes old ones.
        /// </summary>
        public void ClearCharacteristics()
        {
            UnityUiHelper.DestroyAllChildren(_characteristicsRoot);
        }

        /// <summary>
        /// Each call instantiates one more row from the prefab; nextLevelValue is 0 when the caller
        /// does not pass it.
        /// </summary>
        public void AddCharachteristic(String name, Sprite icon, int value, int nextLevelValue = 0)
        {
            var charachteristic = Instantiate(_characteristicViewPrefab);

            charachteristic.Initialize(name, icon, value, nextLevelValue);

            // With worldPositionStays false, the copy takes its layout from the parent instead of
            // keeping its world placement.
            charachteristic.transform.SetParent(_characteristicsRoot, false);
            // Activated explicitly so the copy is visible even when the prefab is saved inactive.
            charachteristic.gameObject.SetActive(true);
        }

        public void ClearResources()
        {
            UnityUiHelper.DestroyAllChildren(_pricePanel);
        }

        /// <summary>
        /// isEnough is passed to the resource view's SetValue together with the amount; rows stay
        /// until ClearResources.
        /// </summary>
        public void AddPriceResource(Sprite icon, int value, bool isEnough)
        {
            var charachteristic = Instantiate(_resourceViewPrefab);
            charachteristic.SetValue(value, isEnough);
            charachteristic.Icon.sprite = icon;

            charachteristic.transform.SetParent(_pricePanel, false);
            charachteristic.gameObject.SetActive(true);
        }

        public void SetUpgradeTime(String timeString)
        {
            _upgradeTime.text = timeString;
        }

        public void SetPreviewImage(Sprite previewImage)
        {
            _previewImage.sprite = previewImage;
        }

        /// <summary>
        /// Shows or hides the whole button object, while EnableConfirmButton keeps it visible and
        /// only toggles whether it accepts clicks.
        /// </summary>
        public void SetConfirmButtonActive (bool isActive)
        {
            _confirmButton.gameObject.SetActive (isActive);
        }

        public void EnableConfirmButton(bool isEnabled)
        {
            _confirmButton.interactable = isEnabled;
        }

        public void SetConfirmButtonText(String text)
        {
            _confirmButtonText.text = text;
        }

        /// <summary>
        /// The warning and the price panel exclude each other: showing the warning hides the price
        /// panel, and HideWarningMessage restores it.
        /// </summary>
        public void SetWarningMessage(String messageText)
        {
            _pricePanel.gameObject.SetActive(false);
            _warningMessagePanel.SetActive(true);
            _warningMessageText.text = messageText;
        }

        public void HideWarningMessage()
        {
            _warningMessagePanel.SetActive(false);
            _pricePanel.gameObject.SetActive(true);
        }

        /// <summary>
        /// Writes sizeDelta directly, so the resulting on-screen size also depends on the root's
        /// anchors.
        /// </summary>
        public void SetSize(Vector2 size)
        {
            _dialogTransform.sizeDelta = size;
        }

        public void ShowUnlockedObjects()
        {
            _unlockedObjectsRoot.gameObject.SetActive(true);
        }

        /// <summary>
        /// Reuses the characteristic view for an unlocked object, with an empty name, value 0 and
        /// the amount placed in the next-level slot. The row is visible only while the unlocked
        /// objects panel is active.
        /// </summary>
        public void AddUnlockedObject(Sprite image, int amount)
        {
            var fakeUnlockObjectCharachteristecPrefab = Instantiate(_unlockedObjectPrefab);

            fakeUnlockObjectCharachteristecPrefab.Initialize(String.Empty, image, 0, amount);

            fakeUnlockObjectCharachteristecPrefab.transform.SetParent(_unlockedObjectsContentRoot, false);
            fakeUnlockObjectCharachteristecPrefab.gameObject.SetActive(true);
        }

        /// <summary>
        /// Reads the child count, so call it after all AddUnlockedObject calls. With fewer than
        /// seven rows (for example three), the content root is anchored to a vertical strip at the
        /// horizontal center with a centered pivot. With seven or more rows, the anchors and pivot
        /// set in the scene stay unchanged.
        /// </summary>
        public void NormalizeUnlockedObjectsRect()
        {
            if(_unlockedObjectsContentRoot.childCount < 7)
            {
                RectTransform r = _unlockedObjectsContentRoot as RectTransform;

                r.anchorMin = new Vector2(0.5f, 0f);
                r.anchorMax = new Vector2(0.5f, 1f);

                r.pivot = new Vector2(0.5f, 0.5f);
            }
        }

        /// <summary>
        /// resourceType matters only for Income, which picks a per-resource icon; every other
        /// listed stat has one sprite, and unlisted ids return null. For example, (Income, Wood)
        /// yields WoodIncome and (Health, any type) yields Health.
        /// </summary>
        public Sprite GetStatIcon(TileBuildingStatId statId, ResourceTypeId resourceType)
        {
            switch (statId)
            {
                case TileBuildingStatId.Income:
                    return GetIncomeIcon(resourceType);

                case TileBuildingStatId.StorageCapacity:
                    return StorageCapacity;

                case TileBuildingStatId.Limit:
                    return Limit;

                case TileBuildingStatId.UnitsCapacity:
                    return UnitCapacity;

                case TileBuildingStatId.Damage:
                    return Damage;

                case TileBuildingStatId.Health:
                    return Health;

                case TileBuildingStatId.DamageRadius:
                    return DamageRadius;

                case TileBuildingStatId.RealmSize:
                    return RealmSize;

                default: return null;
            }
        }

        /// <summary>
        /// Two listeners are attached to the button: OnButtonClick first, then
        /// OnConfirmButtonClicked, which raises ConfirmButtonClicked.
        /// </summary>
        private void Start()
        {
            _confirmButton.onClick.AddListener(OnButtonClick);
            _confirmButton.onClick.AddListener(OnConfirmButtonClicked);
        }

        private void OnDestroy()
        {
            // RemoveAllListeners drops every runtime listener on the button, including ones added
            // through ConfirmButton by other code; the event's subscribers are cleared after that.
            _confirmButton.onClick.RemoveAllListeners();
            _confirmButtonClicked = null;
        }

        /// <summary>
        /// Subscribers receive the confirm button as sender and EventArgs.Empty as arguments; with
        /// no subscribers nothing happens.
        /// </summary>
        private void OnConfirmButtonClicked()
        {
            if (_confirmButtonClicked != null)
            {
                _confirmButtonClicked(_confirmButton, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Covers the ten resource types that have an income sprite; any other type returns null.
        /// </summary>
        private Sprite GetIncomeIcon(ResourceTypeId resourcetype)
        {
            switch (resourcetype)
            {
                case ResourceTypeId.Hexacoins:
                    return HexacoinsIncome;

                case ResourceTypeId.Stone:
                    return StoneIncome;

                case ResourceTypeId.Wood:
                    return WoodIncome;

                case ResourceTypeId.Board:
                    return BoardIncome;

                case ResourceTypeId.Fur:
                    return FurIncome;

                case ResourceTypeId.Bread:
                    return BreadIncome;

                case ResourceTypeId.Meat:
                    return MeatIncome;

                case ResourceTypeId.Ale:
                    return AleIncome;

                case ResourceTypeId.Iron:
                    return IronIncome;

                case ResourceTypeId.Ore:
                    return OreIncome;

                default: return null; 
            }
        }
    }
}
