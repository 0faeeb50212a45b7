/*
 * Modal state for the welcome dialog. On level load it fetches the dialog view once and
 * initializes it with an empty name; on pop it drops the view so a later load initializes it
 * again. The menu click pushes the main menu without requiring login.
 */
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
	public class WelcomeDialogSate : GarrolorState
	{
		private WelcomeDialogBehaviour _stateBehaviour;

		public void OnMenuCliced()
		{
			StateManager.PushState<MainMenuState>(new MainMenuState.PushParams() { IsLoginRequired = false });
		}

		public override string Name
		{
			get { return "WelcomeDialog"; }
		}

		public override StatePresentationModeId PresentationMode
		{
			get
			{
				return StatePresentationModeId.Modal;
			}
		}

		protected override void OnPop()
		{
			base.OnPop();
			_stateBehaviour = null;
		}

		protected override void OnLevelLoaded()
		{
			base.OnLevelLoaded();

			if (_stateBehaviour == null)
			{
				_stateBehaviour = ContentManager.GetComponent<WelcomeDialogBehaviour>();
				_stateBehaviour.Initialize(string.Empty);
			}
		}

	}
}
