/*
 * Shows an enemy approaching. After the player taps away a King hint, the enemy group is ordered
 * along a route ending one tile short of its target. The camera then moves to the enemy palace and
 * on to the group, and the scenario finishes. The tap catcher shown at the start of ShowPalace
 * stays shown for the rest of the sequence.
 */
using System.Collections;
using Foundation;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
  internal class WeAreNotAloneTutorialScenario : TutorialScenarioBase
  {
    private UnitGroup _enemyGroup;
    private ITileBuilding _enemyPalace;
    private TileId _enemyTargetTile;

    internal void Initialize(ITutorialHelpTools helpTools, UnitGroup enemyUnits, ITileBuilding enemyPalace, TileId enemyTragetPosition)
    {
      base.Initialize(helpTools);

      _enemyGroup = enemyUnits;
      _enemyPalace = enemyPalace;
      _enemyTargetTile = enemyTragetPosition;
    }

    public override void Play()
    {
      _helpTools.DeselectTile();

      _hints.CharacterHint.Show(HintCharacterId.King, "tutorial.scenario.third.king_say_we_are_no_alone".Localized());
      _hints.TapWaiter.Show();
      _hints.TapWaiter.Tap += OnFirstHintShown;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing) {
        _hints.TapWaiter.Tap -= OnFirstHintShown;
      }

      base.Dispose(disposing);
    }

    private void OnFirstHintShown(object sender, System.EventArgs e)
    {
      _analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_2_enemy_1");
      _hints.TapWaiter.Tap -= OnFirstHintShown;

      _hints.TapWaiter.Hide();
      _hints.CharacterHint.HideAsync();
      StartCoroutine(ShowPalace());
    }

    private IEnumerator ShowPalace()
    {
      _hints.TapWaiter.Show();

      var path = _gameCommands.Pathfinder.GetPath(_enemyGroup, _enemyTargetTile, default(PathfinderFlags));
      // Drops the last tile, so a path [A, B, C, T] becomes [A, B, C]. GetPath must return at
      // least one tile for the array length to be valid.
      var pathToClosest = new TileId[path.Length - 1];
      for (var i = 0; i < path.Length - 1; i++) {
        pathToClosest[i] = path[i];
      }

      // Waits for the route command to complete before any camera move.
      yield return _gameCommands.Tutorial.CreateRoute(_enemyGroup, pathToClosest).WaitHandle;

      yield return _helpTools.MapNavigationTools.MoveCameraOnTile(_enemyPalace.Position, 3);
      yield return ShowEnemyGroupMoving();
    }

    private IEnumerator ShowEnemyGroupMoving()
    {
      yield return _helpTools.MapNavigationTools.MoveCameraOnTile(_enemyGroup.Position, 1);
      Finish();
    }
  }
}
