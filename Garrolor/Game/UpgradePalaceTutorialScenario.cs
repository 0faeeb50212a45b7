/*
 * Palace upgrade tutorial built on a chain of taps. A King greeting is followed by a Molly hint
 * about the palace, after which the player selects the palace and presses ClaimResource. When the
 * upgrade dialog closes, another Molly hint waits for a tap before the arrow points at Boost.
 */
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
  internal class UpgradePalaceTutorialScenario : UpgradeBuildingTutorialScenario
  {
    protected override void OnUpgradeDialogClosed()
    {
      _analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_2_palace_4");

      _hints.CharacterHint.Show(HintCharacterId.Molly, "tutorial.scenario.third.molly_say_boot_building".Localized());
      _hints.TapWaiter.Show();
      _hints.TapWaiter.Tap += OnThirdHintShown;
    }

    protected override void OnFirstTimeLaunched()
    {
      _hints.CharacterHint.Show(HintCharacterId.King, "tutorial.scenario.third.king_say_help_with_resources".Localized());
      _hints.TapWaiter.Show();
      _hints.TapWaiter.Tap += OnFirstHintShown;
    }

    protected override void Dispose(bool disposing)
    {
      // Any of the three handlers may still be attached at disposal, so all three are removed.
      if (disposing) {
        _hints.TapWaiter.Tap -= OnFirstHintShown;
        _hints.TapWaiter.Tap -= OnSecondHintShown;
        _hints.TapWaiter.Tap -= OnThirdHintShown;
      }

      base.Dispose(disposing);
    }

    private void OnFirstHintShown(object sender, System.EventArgs e)
    {
      _analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_2_hello");
      _hints.TapWaiter.Tap -= OnFirstHintShown;
      // The tap catcher is not hidden here, so the same catcher stays up to wait for the second
      // tap.
      _hints.CharacterHint.Show(HintCharacterId.Molly, "tutorial.scenario.third.molly_say_upgrade_palace".Localized());
      _hints.TapWaiter.Tap += OnSecondHintShown;
    }

    private void OnSecondHintShown(object sender, System.EventArgs e)
    {
      _analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_2_palace_1");
      _hints.TapWaiter.Tap -= OnSecondHintShown;

      _hints.TapWaiter.Hide();
      _hints.CharacterHint.HideAsync();
      StartCoroutine(WaitForTileSelectedAndShowArrowOnButton(SubtileButtonId.ClaimResource, "Tutorial_world_2_palace_2", "Tutorial_world_2_palace_3"));
    }

    private void OnThirdHintShown(object sender, System.EventArgs e)
    {
      _analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_2_palace_5");
      _hints.TapWaiter.Tap -= OnThirdHintShown;

      _hints.TapWaiter.Hide();
      _hints.CharacterHint.HideAsync();
      // Unlike the first pass, there is no wait for tile selection: the arrow goes straight to
      // Boost.
      StartCoroutine(ShowArrowOnButton(SubtileButtonId.Boost, "Tutorial_world_2_palace_6"));
    }
  }
}
