/*
 * Extends the info-dialog view with a warning panel, an upgrade panel holding a label, a cost text
 * and a button, and a switch between two background heights. Upgrade clicks run OnButtonClick and
 * then raise UpgradeClickEvent for the owning state to handle.
 */
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using PrineFen.Foundation.Audio;

namespace Garrolor.Game
{
    public class UnitInfoDialogNewStateBehaviour : InfoDialogStateBehaviour<UnitInfoDialogNewState>
    {
        public event Action UpgradeClickEvent;

        #region Protected Fields

        [SerializeField, Header("Warning message")]
        private GameObject _warningRoot;
        [SerializeField]
        private Text _warningText;

        [SerializeField, Header("Down panel")]
        public GameObject _upgradeRoot;
        [SerializeField]
        public Text _upgradeText;
        [SerializeField]
        public Text _upgradeCostText;
        [SerializeField]
        private Button _upgradeButton;

        [SerializeField]
        private RectTransform _backgroundTransform;

        /// <summary>
        /// Background heights; the serialized values may replace these defaults.
        /// </summary>
        [SerializeField]
        private float _infoHeigth = 800;

        [SerializeField]
        private float _normalHeigth = 955;

        #endregion

        #region Public

        public void SetHeight(bool infoOnly)
        {
            // Keeps the width and sets only the height, so true gives the info height and false
            // gives the taller normal height.
            _backgroundTransform.sizeDelta = new Vector2(_backgroundTransform.sizeDelta.x, infoOnly ? _infoHeigth : _normalHeigth);
        }

        public void SetWarningMessage(string value)
        {
            // Null or empty text hides the whole warning panel.
            _warningRoot.SetActive(!string.IsNullOrEmpty(value));
            _warningText.text = value;
        }

        public void SetUpgradeInfo(bool activeFlag, bool interactable, string text, string cost)
        {
            _upgradeRoot.SetActive(activeFlag);

            _upgradeButton.interactable = interactable;
            _upgradeText.text = text;
            _upgradeCostText.text = cost;
        }

        public void EnableUpgradeButton(bool isEnabled)
        {
            // Using &= means this can only turn the button off, and it stays off until
            // SetUpgradeInfo sets interactable again.
            _upgradeButton.interactable &= isEnabled;
        }

        #endregion

        #region MonoBehaviour

        protected override void Awake()
        {
            // Calling the base first keeps the close button wired as well.
            base.Awake();

            _upgradeButton.onClick.AddListener(OnButtonClick);
            _upgradeButton.onClick.AddListener(OnUpgradeClick);
        }

        protected override void LocalizeStaticText()
        {
            base.LocalizeStaticText();

            // Puts the localized upgrade label in upper case.
            _upgradeText.text = ("buttons.upgrade").Localized().ToUpper();
        }

        #endregion

        #region Events

        private void OnUpgradeClick()
        {
            // With no subscriber a click does nothing.
            if (UpgradeClickEvent != null)
                UpgradeClickEvent.Invoke();
        }

        #endregion
    }
}
