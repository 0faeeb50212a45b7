/*
 * Walls upgrade tutorial. A Molly hint waits for a tap, then the arrow points at AddResource,
 * first asking for the tile to be selected unless it already is. Once the dialog closes, the arrow
 * moves to Boost. Besides the base's level check, removing any realm upgrade task deselects the
 * tile and finishes.
 */
using Foundation;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
  internal class UpgradeWallsTutorialScenario : UpgradeBuildingTutorialScenario
  {
    protected override void OnUpgradeDialogClosed()
    {
      _analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_2_wall_5");
      StartCoroutine(ShowArrowOnButton(SubtileButtonId.Boost, "Tutorial_world_2_wall_6"));
    }

    protected override void OnFirstTimeLaunched()
    {
      _hints.CharacterHint.Show(HintCharacterId.Molly, "tutorial.scenario.third.molly_say_upgrade_walls".Localized());
      _hints.TapWaiter.Show();
      _hints.TapWaiter.Tap += OnFirstHintShown;
    }

    public override void Play()
    {
      base.Play();
      // Subscribed after base.Play, so it works alongside the building-change handler.
      _gameInfo.TaskManager.RealmUpgrades.ObjectRemoved += OnRealmUpgradeFinished;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing) {
        _hints.TapWaiter.Tap -= OnFirstHintShown;

        _gameInfo.TaskManager.RealmUpgrades.ObjectRemoved -= OnRealmUpgradeFinished;
      }

      base.Dispose(disposing);
    }

    private void OnFirstHintShown(object sender, System.EventArgs e)
    {
      _analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_2_wall_1");
      _hints.TapWaiter.Tap -= OnFirstHintShown;
      _hints.TapWaiter.Hide();
      _hints.CharacterHint.HideAsync();

      var mapView = _helpTools.MapView as IGarrolorMapView;
      var tileView = mapView.GetView(TargetTilePosition);
      // A missing or unselected tile view falls back to the full select-then-arrow flow.
      if (tileView != null && tileView.IsSelected) {
        StartCoroutine(ShowArrowOnButton(SubtileButtonId.AddResource, "Tutorial_world_2_wall_3"));
      } else {
        StartCoroutine(WaitForTileSelectedAndShowArrowOnButton(SubtileButtonId.AddResource, "Tutorial_world_2_wall_2", "Tutorial_world_2_wall_3"));
      }
    }

    private void OnRealmUpgradeFinished(object sender, RemoteObjectEventArgs<RealmUpgrade> e)
    {
      // Which upgrade was removed is not checked, so any removal ends the scenario.
      _helpTools.DeselectTile();
      Finish();
    }
  }
}
