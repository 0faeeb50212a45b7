/*
 * Main-menu start view with a single world button. It localizes the button label, shows or hides a
 * tutorial highlight on it, and turns clicks into the ChooseWorldButtonClicked event, whose
 * subscribers are released in OnDestroy.
 */
using System;
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    public class GarrolorStartBehaviour : MainMenuSubtateBehaviourBase
    {
        [SerializeField]
        [Header("Buttons")]
        Button _worldButton;

        [SerializeField]
        [Header("Static Text")]
        Text _worldButtonText;

        [SerializeField]
        [Header("Tutorial highlight")]
        GameObject _worldButtonHighlight;

        Action _chooseWorldButtonClicked;

        public event Action ChooseWorldButtonClicked
        {
            add
            {
                _chooseWorldButtonClicked += value;
            }
            remove
            {
                _chooseWorldButtonClicked -= value;
            }
        }

        [Tutorial]
        public Button WorldButon
        {
            get { return _worldButton; }
        }
    
        public void Initialize(bool isHighlight)
        {
            Initialize();
            // The controlling substate decides whether the tutorial highlight is shown when the
            // view is set up.
            _worldButtonHighlight.SetActive(isHighlight);
        }

        protected override void Start()
        {
            base.Start();
            _worldButtonText.text = "buttons.world".Localized();
            _worldButton.onClick.AddListener(OnChooseWorldButtonClicked);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _worldButton.onClick.RemoveAllListeners();
            _chooseWorldButtonClicked = null;
        }

        void OnChooseWorldButtonClicked()
        {
            // The highlight is hidden only when someone handled the click. With no subscriber the
            // click does nothing and the highlight stays.
            if (_chooseWorldButtonClicked != null) 
            {
                _chooseWorldButtonClicked();
                _worldButtonHighlight.SetActive(false);
            }
        }
    }
}
