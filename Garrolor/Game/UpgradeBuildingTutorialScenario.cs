/*
 * Shared flow for tutorials that guide the player to upgrade one building to a target level. Play
 * subscribes to building changes and to state stack events. It then either resumes at the
 * post-dialog step, when the building already has a task, or starts the first-launch hints.
 * Subclasses turn hint taps into coroutines that point at the building and then at a subtile
 * button through a masked hole; the click handler reads the button id and analytics screen stored
 * by ShowArrowOnButton. Reaching the target level, after any running task ends, finishes the
 * scenario.
 */
using System.Collections;
using Foundation;
using Foundation.Tasks;
using Foundation.Unity;
using Game.UserInterface;
using Game.UserInterface.VillageMapScene;
using Game.Views;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{

  internal abstract class UpgradeBuildingTutorialScenario : TutorialScenarioBase, ITileSelectionTutorialScenario
  {
    protected GameInfo _gameInfo;
    protected ITileBuilding _targetBuilding;
    private int _targetLevel;

    private string _currentAnalyticClickButtonScreen;
    private SubtileButtonId _currentButtonId;

    /// <summary>
    /// Reads _targetBuilding, so it is valid only after Initialize.
    /// </summary>
    public TileId TargetTilePosition {
      get {
        return _targetBuilding.Position;
      }
    }

    protected abstract void OnUpgradeDialogClosed();
    protected abstract void OnFirstTimeLaunched();

    internal void Initialize(ITutorialHelpTools helpTools, ITileBuilding targetBuilding, int targetLevel, GameInfo gameInfo)
    {
      base.Initialize(helpTools);
      _targetBuilding = targetBuilding;
      _gameInfo = gameInfo;
      _targetLevel = targetLevel;
    }

    public override void Play()
    {
      _gameInfo.Map.Buildings.ObjectChanged += OnBuildingChanged;

      AppTools.StateManager.StatePopped += OnStatePopped;
      AppTools.StateManager.StatePushed += OnStatePushed;

      // An assigned task means the upgrade has already started, so the tile is reselected and the
      // first-launch hints are skipped.
      if (_targetBuilding.IsTaskAssigned) {
        _helpTools.SelectTile(TargetTilePosition);
        OnUpgradeDialogClosed();
      } else {
        OnFirstTimeLaunched();
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing) {
        // These handlers are removed before base.Dispose hides the hints and destroys the
        // component.
        _gameInfo.Map.Buildings.ObjectChanged -= OnBuildingChanged;

        _hints.Mask.HoleAreaClicked -= OnHoleAreaClicked;
        AppTools.StateManager.StatePopped -= OnStatePopped;
        AppTools.StateManager.StatePushed -= OnStatePushed;
      }

      base.Dispose(disposing);
    }

    protected virtual void OnBuildingUpgraded()
    {
      _helpTools.DeselectTile();
      Finish();
    }

    private void OnBuildingChanged(object sender, RemoteObjectEventArgs<ITileBuilding> e)
    {
      var building = e.Object;
      // Only the target building at exactly _targetLevel counts. The handler then detaches so the
      // finish path runs once.
      if (building.Id == _targetBuilding.Id && building.Level == _targetLevel) {
        _gameInfo.Map.Buildings.ObjectChanged -= OnBuildingChanged;

        // If a task is still assigned, finishing waits for it to clear in WaitFortaskEnded.
        if (_targetBuilding.IsTaskAssigned) {
          StartCoroutine(WaitFortaskEnded());
        } else {
          OnBuildingUpgraded();
        }
      }
    }

    private void OnStatePopped(object sender, StateManagerEventArgs e)
    {
      // Stack clears are ignored. Any other pop of one of the three tutorial dialog states counts
      // as closing the upgrade dialog.
      if (e.OpType != PdaStackOperationId.Clear) {
        if (e.State is BuildingInfoDialogWithTutorial || e.State is ChooseResourceStateWithTutorial || e.State is RealmUpgradesStateWithTutorial) {
          OnUpgradeDialogClosed();
        }
      }
    }

    private void OnStatePushed(object sender, StateManagerEventArgs e)
    {
      // Any pushed state hides the tap catcher.
      _hints.TapWaiter.Hide();
    }

    private void OnHoleAreaClicked(object sender, System.EventArgs e)
    {
      var upgradeButton = _helpTools.GameUi.SubtileView.GetButton(_currentButtonId);
      // While the button is not interactable, the mask and this handler stay in place. The
      // analytics screen is still logged on every click.
      if (upgradeButton.interactable) {
        _hints.Mask.HoleAreaClicked -= OnHoleAreaClicked;

        _hints.Mask.Hide();
        _hints.Arrow.Hide();

        // The tap catcher is shown again while the upgrade task runs.
        if (_targetBuilding.IsTaskAssigned) {
          _hints.TapWaiter.Show();
        }
      }
      _analyticsGameEvents.LogTutorialScreenToGoogleAnalytics(_currentAnalyticClickButtonScreen);
    }

    private IEnumerator WaitFortaskEnded()
    {
      while (_targetBuilding.IsTaskAssigned) {
        yield return null;
      }

      OnBuildingUpgraded();
    }

    protected IEnumerator WaitForTileSelectedAndShowArrowOnButton(SubtileButtonId buttonId, string analyticSelectTileScreen = "", string analyticClickButtonScreen = "")
    {
      _helpTools.LockMapMovement();
      yield return _helpTools.MapNavigationTools.MoveCameraOnTile(TargetTilePosition, 0.5f);

      // MapView must implement IGarrolorMapView for the cast result to be usable.
      var mapView = _helpTools.MapView as IGarrolorMapView;
      var tileView = mapView.GetView(TargetTilePosition);
      var buildingView = tileView.Building;

      // The arrow targets a point above the building, raised by its roof offset and converted to
      // main-camera viewport coordinates.
      var worldPos = buildingView.WorldPosition + new Vector3(0, buildingView.RoofOffset, 0);
      var viewportPos = Camera.main.WorldToViewportPoint(worldPos);

      _hints.Arrow.Show(viewportPos, HintArrowAnchorId.Top);

      // Polls each frame until the player selects the target tile, with map movement locked until
      // then.
      while (!tileView.IsSelected) {
        yield return null;
      }

      _analyticsGameEvents.LogTutorialScreenToGoogleAnalytics(analyticSelectTileScreen);
      _hints.Arrow.Hide();

      _helpTools.UnlockMapMovement();
      yield return ShowArrowOnButton(buttonId, analyticClickButtonScreen);
    }

    protected IEnumerator ShowArrowOnButton(SubtileButtonId buttonId, string analyticClickButtonScreen = "")
    {
      // Both values are stored for OnHoleAreaClicked, which reads them when the masked hole is
      // clicked.
      _currentAnalyticClickButtonScreen = analyticClickButtonScreen;
      _currentButtonId = buttonId;
      _hints.TapWaiter.Show();

      // Waits five frames with the tap catcher shown before fetching the button from the subtile
      // view.
      for (var i = 0; i < 5; i++) {
        yield return null;
      }

      var upgradeButton = _helpTools.GameUi.SubtileView.GetButton(buttonId);

      _hints.Mask.Show(upgradeButton, 65);
      _hints.Arrow.Show(upgradeButton.transform as RectTransform, HintArrowAnchorId.Top);
      _hints.TapWaiter.Hide();

      // Subscribed last, after the mask and arrow are shown. OnHoleAreaClicked removes it once the
      // button is interactable.
      _hints.Mask.HoleAreaClicked += OnHoleAreaClicked;
    }
  }
}
