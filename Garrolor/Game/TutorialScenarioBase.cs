/*
 * Base for tutorial scenarios that run as components. Initialize resolves the hint, command and
 * analytics services and records the player's level; a subclass's Play then drives the steps, and
 * Finish raises Finished. Helpers push a level-up dialog only when the level has changed and
 * follow a moving unit group with the camera. Another helper runs the finish-world command and
 * then routes to a reward dialog or the main menu. Dispose detaches handlers, hides the arrow,
 * character hint, mask and tap catcher, clears Finished and destroys the component.
 */
using System;
using System.Collections;
using Foundation;
using Foundation.Tasks;
using Foundation.Unity;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
  internal abstract class TutorialScenarioBase : UnityDisposableBehaviour, ITutorialScenario
  {
    public event EventHandler Finished;

    protected IGameHintService _hints;
    protected ITutorialHelpTools _helpTools;
    protected IGameEvents _analyticsGameEvents;
    protected IGameCommands _gameCommands;

    //Parameters value for UserLevelUpDialog
    private int _initialPlayerLevel;

    internal virtual void Initialize(ITutorialHelpTools helpTools)
    {
      _hints = ResolveDependency<IGameHintService>();
      _gameCommands = ResolveDependency<IGameCommands>();
      _analyticsGameEvents = ResolveDependency<IGameEvents>();
      _helpTools = helpTools;
      // The level is captured once here and ShowLevelUpDialog compares against it, so Initialize
      // must run before that call.
      _initialPlayerLevel = GameInfo.Instance.Player.Level.Level;
    }

    public abstract void Play();

    protected void Finish()
    {
      if (Finished != null) {
        Finished(this, EventArgs.Empty);
      }
    }

    protected void FinishWorld(HeroTypeId unlockedHero, string finishWorldAnalyticScreen)
    {
      StartCoroutine(FinishWorldInternal(unlockedHero, finishWorldAnalyticScreen));
    }

    protected void ShowLevelUpDialog(int level)
    {
      // If the level equals the starting level, no level-up happened, so the closed callback runs
      // at once without any dialog.
      if (_initialPlayerLevel != level) {
        AppTools.StateManager.PushState<UserLevelUpDialogWithTutorial>(new object[] { new UserLevelUpDialog.PushParams(level) });
        AppTools.StateManager.StatePopped += OnStatePopped;
      } else {
        OnLevelUpDialogClosed();
      }
    }

    protected virtual void OnLevelUpDialogClosed()
    {

    }

    protected IEnumerator FollowGroup(UnitGroup group)
    {
      TileId currentPosition = group.Position;
      yield return _helpTools.MapNavigationTools.MoveCameraOnTile(group.Position, 0.5f);

      // Loops, yielding either a camera move or one frame each turn, until the group no longer has
      // a Move task.
      while (group.IsTaskAssigned && group.Task.Type == UnitTaskTypeId.Move) {
        if (currentPosition != group.Position) {
          yield return _helpTools.MapNavigationTools.MoveCameraOnTile(group.Position, 1);
        } else {
          yield return null;
        }
      }
    }

    /// <summary>
    /// Subclasses remove their own handlers before calling this, because it hides the hints and
    /// destroys the component.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing) {
        StopAllCoroutines();
        _analyticsGameEvents = null;
        AppTools.StateManager.StatePopped -= OnStatePopped;
        _hints.Arrow.Hide();
        _hints.CharacterHint.Hide();
        _hints.Mask.Hide();
        _hints.TapWaiter.Hide();
        Finished = null;
        Destroy(this);
      }
    }

    private void OnStatePopped(object sender, StateManagerEventArgs e)
    {
      // Detaches on the first pop notification of any state. The callback fires only if that pop
      // was the level-up dialog and not a stack clear.
      AppTools.StateManager.StatePopped -= OnStatePopped;
      if (e.State is UserLevelUpDialogWithTutorial && e.OpType != PdaStackOperationId.Clear) {
        OnLevelUpDialogClosed();
      }
    }

    private IEnumerator FinishWorldInternal(HeroTypeId unlokedHero, string finishWorldAnalyticScreen)
    {
      var waitBox = AppTools.WaitBox();
      var op = _gameCommands.Tutorial.FinishWorld();

      yield return op.WaitHandle;

      // The wait box is closed only if a message box is the active state once the command
      // completes.
      if (AppTools.StateManager.ActiveState is MessageBoxState) {
        waitBox.Close();
      }

      // Positive progress requires World.Rewards to hold at least one entry. Otherwise the whole
      // stack is popped and the main menu is pushed.
      if (GameInfo.GlobalPlayer.TutorialProgress > 0) {
        AppTools.StateManager.PushState<WorldFinishDialogState>(new WorldFinishDialogState.PushParams(GameInfo.Instance.World.Rewards[0].Rewards, unlokedHero, finishWorldAnalyticScreen));
      } else {
        AppTools.StateManager.PopAll();
        AppTools.StateManager.PushState<MainMenuState>();
      }

      // Finished is raised after either route has been pushed.
      Finish();
    }
  }
}
