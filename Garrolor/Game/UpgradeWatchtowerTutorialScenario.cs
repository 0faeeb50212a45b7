/*
 * Watchtower upgrade tutorial. A King hint waits for a tap, then the player selects the tower and
 * is pointed at ClaimResource; once the upgrade dialog closes, the arrow moves to Boost.
 * Completion uses the base's target-level check, deselection and finish.
 */
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
  internal class UpgradeWatchtowerTutorialScenario : UpgradeBuildingTutorialScenario
  {
    protected override void OnUpgradeDialogClosed()
    {
      _analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_2_tower_3");
      StartCoroutine(ShowArrowOnButton(SubtileButtonId.Boost, "Tutorial_world_2_tower_4"));
    }

    protected override void OnFirstTimeLaunched()
    {
      _hints.CharacterHint.Show(HintCharacterId.King, "tutorial.scenario.third.king_say_upgrade_watchtower".Localized());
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
      _analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_2_enemy_2");

      // Detached on the first tap so the tile flow starts only once.
      _hints.TapWaiter.Tap -= OnFirstHintShown;
      _hints.TapWaiter.Hide();
      _hints.CharacterHint.HideAsync();
      StartCoroutine(WaitForTileSelectedAndShowArrowOnButton(SubtileButtonId.ClaimResource, "Tutorial_world_2_tower_1", "Tutorial_world_2_tower_2"));
    }
  }
}
