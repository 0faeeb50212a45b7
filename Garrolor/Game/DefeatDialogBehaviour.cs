/*
 * Fills the defeat dialog's header, body text, button captions and killer name from localization
 * keys, and wires its two buttons so each runs the shared base OnButtonClick first and then its
 * own action. The main-menu button closes the dialog and asks the owning DefeatDialogState to open
 * the main menu. The reset button asks that state to reset the world and leaves the dialog open.
 * Initialize must run before the buttons do anything, and OnDestroy removes the listeners again.
 */
using UnityEngine;
using UnityEngine.UI;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    /// <summary>
    /// Поведение диалога поражения
    /// </summary>
    public class DefeatDialogBehaviour : GarrolorBehaviour<DefeatDialogState>
    {
        [SerializeField]
        private Text _headerText;

        // Отображается имя перего убившего колдуна 
        [SerializeField]
        private Text _killerNameText;
        [SerializeField]
        private Text _defeatText;
        [SerializeField]
        private Button _mainMenuButton;
        [SerializeField]
        private Text _mainMenuButtonText;
        [SerializeField]
        private Button _resetButton;
        [SerializeField]
        private Text _resetButtonText;

        /// <summary>
        /// Call only once per instance: each call adds another copy of every listener, so a second
        /// call would run each handler twice per click.
        /// </summary>
        public void Initialize(string enemyPlayerName)
        {
            _defeatText.text = "defeat_dialog.defeat_text".Localized();
            _headerText.text = "defeat_dialog.header".Localized();

            _mainMenuButtonText.text = "buttons.menu".Localized().ToUpper();
            _resetButtonText.text = "buttons.reset".Localized().ToUpper();

            // A null or empty name falls back to the localized default killer name; any other
            // value is shown as given, without localization.
            _killerNameText.text = string.IsNullOrEmpty(enemyPlayerName) ? "defeat_dialog.defoult_killer_name".Localized() : enemyPlayerName;

            // UnityEvent invokes listeners in the order they were added, so the base OnButtonClick
            // runs before the button-specific handler.
            _mainMenuButton.onClick.AddListener(OnButtonClick);
            _mainMenuButton.onClick.AddListener(OnMainMenuClicked);
            _resetButton.onClick.AddListener(OnButtonClick);
            _resetButton.onClick.AddListener(OnResetClicked);
        }

        private void OnDestroy()
        {
            // The null checks let teardown pass when a button is unassigned; RemoveAllListeners
            // also drops listeners added by any other code.
            if (_mainMenuButton != null)
            {
                _mainMenuButton.onClick.RemoveAllListeners();
                _mainMenuButton = null;
            }
            if (_resetButton != null)
            {
                _resetButton.onClick.RemoveAllListeners();
                _resetButton = null;
            }
        }
        
        private void OnMainMenuClicked()
        {
            // The dialog closes itself before asking its state to push the main menu.
            OnClose();
            ParentState.OpenMainMenu();
        }

        private void OnResetClicked()
        {
            ParentState.ResetWorld();
        }
    }
}
