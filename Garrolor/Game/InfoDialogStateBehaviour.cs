/*
 * Generic view for info dialogs, holding fixed text fields for a unit's name, level, description
 * and preview image, plus two lists of rows built from prefabs. States rebuild a list by calling
 * the matching Clear method and then Add once per row, filling each returned row. Awake wires the
 * close button. Start calls the LocalizeStaticText hook so that subclasses can set fixed labels.
 */
using UnityEngine;
using UnityEngine.UI;
using PrineFen.Foundation.Audio;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    public class InfoDialogStateBehaviour<TState> : GarrolorBehaviour<TState> where TState : UnityAppState
    {
        #region Protected Fields

        [Space(10)]
        [SerializeField]
        private Button _closeButton;

        [Header("Unit main info")]
        [SerializeField]
        private Text _unitNameText;

        [SerializeField]
        private Text _unitLevelText;

        [SerializeField]
        private Text _unitgDescriptionText;

        [SerializeField]
        private Image _unitPreviewImage;

        [Space(10)]
        [SerializeField]
        private InfoDialogCharacteristic _characteristicPrefab;

        [SerializeField]
        private Transform _characteristicParentTransform;

        [Space(10)]
        [SerializeField]
        private InfoDialogResource _resourcePrefab;

        [SerializeField]
        private Transform _resourceParentTransform;

        #endregion

        #region MonoBehaviour

        public InfoDialogStateBehaviour()
        {
        }

        protected virtual void Awake()
        {
            // Listeners run in the order they were added, so OnButtonClick fires before the dialog
            // closes.
            _closeButton.onClick.AddListener(OnButtonClick);
            _closeButton.onClick.AddListener(OnClose);
        }

        private void Start()
        {
            LocalizeStaticText();
        }

        #endregion

        #region Public

        public void SetUnitName(string value)
        {
            _unitNameText.text = value;
        }

        /// <summary>
        /// The level's parent object is shown only for positive values. For example, 3 shows "3",
        /// while 0 writes "0" but hides it.
        /// </summary>
        public void SetUnitLevel(int value)
        {
            _unitLevelText.text = value.ToString();
            _unitLevelText.transform.parent.gameObject.SetActive(value > 0);
        }

        public void SetUnitDescription(string value)
        {
            _unitgDescriptionText.text = value;
        }

        public void SetUnitPreviewSprite(Sprite value)
        {
            _unitPreviewImage.sprite = value;
        }

        public void ClearResource()
        {
            UnityUiHelper.DestroyAllChildren(_resourceParentTransform);
        }

        public InfoDialogResource AddResource()
        {
            // SetParent with one argument keeps world transforms, so the scale and local position
            // are reset afterwards to make the row sit like a prefab child under the layout
            // parent.
            var characteristic = Instantiate(_resourcePrefab);

            characteristic.transform.SetParent(_resourceParentTransform);
            characteristic.transform.localScale = Vector3.one;
            characteristic.transform.localPosition = Vector3.zero;

            return characteristic;
        }

        public void ClearCharacteristic()
        {
            UnityUiHelper.DestroyAllChildren(_characteristicParentTransform);
        }

        public InfoDialogCharacteristic AddCharacteristic()
        {
            var characteristic = Instantiate(_characteristicPrefab);

            characteristic.transform.SetParent(_characteristicParentTransform);
            characteristic.transform.localScale = Vector3.one;
            characteristic.transform.localPosition = Vector3.zero;

            return characteristic;
        }
        #endregion

        #region Protected

        /// <summary>
        /// Empty hook called from Start, which subclasses override to set localized fixed labels.
        /// </summary>
        protected virtual void LocalizeStaticText()
        {
        }

        #endregion
    } 
}
