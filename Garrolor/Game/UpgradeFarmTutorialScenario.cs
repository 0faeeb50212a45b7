/*
 * Farm upgrade tutorial. A Molly hint waits for a tap, then the player is led to select the farm
 * and press ClaimResource; once the upgrade dialog closes, the arrow moves to Boost. Finishing
 * only raises Finished and skips the base's tile deselection.
 */
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
  internal class UpgradeFarmTutorialScenario : UpgradeBuildingTutorialScenario
  {
    protected override void OnUpgradeDialogClosed()
    {
      _analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_2_farm_4");
      StartCoroutine(ShowArrowOnButton(SubtileButtonId.Boost, "Tutorial_world_2_farm_5"));
    }

    protected override void OnBuildingUpgraded()
    {
      Finish();
    }

    protected override void OnFirstTimeLaunched()
    {
      _hints.CharacterHint.Show(HintCharacterId.Molly, "tutorial.scenario.third.molly_say_upgrade_farm".Localized());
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
      _analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_2_farm_1");
      // Detached first so that a second tap does not restart the tile flow.
      _hints.TapWaiter.Tap -= OnFirstHintShown;

      _hints.TapWaiter.Hide();
      _hints.CharacterHint.HideAsync();
      StartCoroutine(WaitForTileSelectedAndShowArrowOnButton(SubtileButtonId.ClaimResource, "Tutorial_world_2_farm_2", "Tutorial_world_2_farm_3"));
    }
  }
}
