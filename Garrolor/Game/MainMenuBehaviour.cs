namespace Garrolor.Game
{
    // View of the main menu scene; its buttons shared by the main menu pages (settings, rating) call these methods.
    public class MainMenuBehaviour : GarrolorBehaviour<MainMenuState>
    {
        public void OnSettingsClicked()
        {
            // The shared click handling runs before the settings state is pushed.
            OnButtonClick();
            ParentState.OpenSettings();
        }

        public void OnRatingClicked()
        {
            // The shared click handling runs before the rating dialog is pushed.
            OnButtonClick();
            ParentState.OpenRating();
        }
    }
}
