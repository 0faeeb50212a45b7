/*
 * Controller for the start screen: it logs the screen to analytics and sets up the start view
 * without the tutorial highlight. On the world button it switches to world selection, passing
 * GameResources along so that substate can return here later.
 */
using PrineFen.Foundation;

namespace Garrolor.Game
{
    public class GarrolorStartSubstate : MainMenuSubstateBase<GarrolorStartBehaviour>
    {
        protected override void OnPush(params object[] args)
        {
            _analyticsGameEvents.LogScreenToGoogleAnalytics("Main_menu");
            base.OnPush(args);
            var user = GameInfo.GlobalPlayer;
            SubstateBehaviour.Initialize(false);
            SubstateBehaviour.ChooseWorldButtonClicked += OnChooseWorldButtonClicked;
            UpdatePlayerInfo(user);
        }

        protected override void OnPop()
        {
            base.OnPop();
            SubstateBehaviour.ChooseWorldButtonClicked -= OnChooseWorldButtonClicked;
        }
                
        protected override void OnInitDependencies()
        {
            base.OnInitDependencies();
        }

        void OnChooseWorldButtonClicked()
        {
            StateManager.SetState<GarrolorWorldSelectionSubstate>(GameResources);
        }
    }
}
