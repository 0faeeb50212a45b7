/*
 * Opens the user profile with its behaviour switched to Tutorial2 mode once the level has loaded.
 */
using PrineFen.Foundation;

namespace Garrolor.Game
{
    public class UserProfileStateWithTutorial2 : UserProfileState
    {
        public UserProfileStateWithTutorial2()
            : base()
        {
        }

        protected override void OnLevelLoaded()
        {
            base.OnLevelLoaded();

            _stateBehaviour.SetTutorial2Mode();
        }
    }
}
