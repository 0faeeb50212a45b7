/*
 * Runs the tutorial step in which the king asks for the player's name, the user-info dialog
 * collects it, the king thanks the player by that name, and the world is finished. Control moves
 * through a tap, a state pop and a second tap. Each handler removes itself before the next one is
 * added, and Dispose removes all three.
 */
using System;

using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    internal class EnterYourNameAndFinishTutorialScenario : TutorialScenarioBase
    {
        IUserInfo _player;

        #region Public Interface
        
        public EnterYourNameAndFinishTutorialScenario() { }

        internal void Initialize(ITutorialHelpTools helpTools, IUserInfo player)
        {
            base.Initialize(helpTools);
            _player = player;
            // The player's name is cleared as soon as the step is initialized, before Play runs.
            _player.Name = string.Empty;
        }

        public override void Play()
        {
            _hints.CharacterHint.Show(HintCharacterId.King, "tutorial.scenario.first.king_say_what_is_name".Localized());
            _hints.TapWaiter.Show();
            _hints.TapWaiter.Tap += OnFirstMessageShown;
            _helpTools.MapNavigationTools.FocusOnGroup(null, 0.5f);
        }
        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                AppTools.StateManager.StatePopped -= OnStatePopped;
                _hints.TapWaiter.Tap -= OnFirstMessageShown;
                _hints.TapWaiter.Tap -= OnLastMessageShown;
            }
            base.Dispose(disposing);
        }

        #endregion //Public Interface

        #region Private
        
        private void OnFirstMessageShown(object sender, EventArgs e)
        {
            _analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_3_name_1");
            _hints.TapWaiter.Tap -= OnFirstMessageShown;
            _hints.TapWaiter.Hide();
            _hints.CharacterHint.HideAsync();
            _helpTools.OpenUserInfoDialog(_player);
            AppTools.StateManager.StatePopped += OnStatePopped;
        }
        private void OnStatePopped(object sender, StateManagerEventArgs e)
        {
            // Only a non-push operation on the tutorial user-profile state moves the step on;
            // other state changes are ignored.
            if(e.State is UserProfileStateWithTutorial && e.OpType != PdaStackOperationId.Push)
            {
                _analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_3_name_2");
                AppTools.StateManager.StatePopped -= OnStatePopped;
                // The localized thanks text is used as a format string with the player's name as
                // its first argument, so the name shown is the one present after the dialog
                // closed.
                string text = string.Format("tutorial.scenario.first.king_say_thanks".Localized(), _player.Name);
                _hints.CharacterHint.Show(HintCharacterId.King, text);
                _hints.TapWaiter.Show();
                _hints.TapWaiter.Tap += OnLastMessageShown;
            }
        }

        private void OnLastMessageShown(object sender, EventArgs e)
        {
            _analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_3_finish");
            _hints.TapWaiter.Tap -= OnLastMessageShown;
            _hints.TapWaiter.Hide();
            _hints.CharacterHint.HideAsync();
            // Finishes the world with no hero type and the given screen name.
            FinishWorld(HeroTypeId.None, "Tutorial_world_3_win");
        }

        #endregion //Private
    }
}
