/*
 * Fills and guards the welcome dialog view. Initialize writes the localized caption, the message
 * with the given name inserted and the uppercase button labels, and re-enables both buttons. A
 * menu click disables the buttons before handing control to the parent state, which blocks
 * repeated clicks while the main menu is pushed.
 */
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
	public class WelcomeDialogBehaviour : GarrolorBehaviour<WelcomeDialogSate>
	{
		[SerializeField][Header("Text")]
		private Button _restartButton = null;
		[SerializeField]
		private Button _menuButton = null;
		[SerializeField][Header("Text")]
		private Text _headr = null;
		[SerializeField]
		private Text _messages = null;
		[SerializeField]
		private Text _restartButtonText = null;
		[SerializeField]
		private Text _menuButtonText = null;

		public void OnMenuClicked()
		{
			SetActiveButtons(false);
			ParentState.OnMenuCliced();

		}

		public void Initialize(string killerName)
		{
			SetActiveButtons(true);
			_headr.text = "welcome_dialog.message_title".Localized();
			_messages.text = string.Format("welcome_dialog.message_text".Localized(), killerName);
			_restartButtonText.text = "buttons.reset".Localized().ToUpper();
			_menuButtonText.text = "buttons.main_menu".Localized().ToUpper();
		}

		private void SetActiveButtons(bool active)
		{
			_restartButton.interactable = active;
			_menuButton.interactable = active;
		}
	}
}
