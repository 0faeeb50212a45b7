/*
 * Runs the base level-load handling, then turns the state's close button off.
 */
namespace Garrolor.Game
{
  public class GameAutoBattleStateWithTutorial : GameAutoBattleState
  {
    protected override void OnLevelLoaded()
    {
      base.OnLevelLoaded();
      _stateBehaviour.EnableCloseButton(false);
    }
  }
}
