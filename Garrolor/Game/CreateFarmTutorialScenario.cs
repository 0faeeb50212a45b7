/*
 * Guides the player to build a farm on one given tile. It exposes the building type, analytics
 * screen names and the target tile through the building and tile-selection interfaces, for other
 * code to read. After the first hint is tapped, a coroutine moves the camera to the tile, points
 * an arrow above it and locks map movement. It waits until the tile is selected, then highlights
 * the Build button. It finishes once the tile holds a farm with no task assigned. Clicking the
 * Build button logs the step, clears the highlight, deselects the tile and sets the exposed target
 * tile to Invalid.
 */
using PrineFen.Foundation;
using UnityEngine;
using Garrolor.Game;
using System.Collections;
using PrineFen.Foundation.Unity;
using UnityEngine.UI;

namespace Garrolor.Game
{
	class CreateFarmTutorialScenario : TutorialScenarioBase, ICreateBuildingTutorialScenario, ITileSelectionTutorialScenario
	{
		#region Fields

		private TileId _needFarmTileId;

		#endregion

		#region Constructors

		public CreateFarmTutorialScenario()
		{
		}

		#endregion

		#region Properties

		public TileBuildingId TargetBuilding
		{
			get;
			private set;
		}

		public BuildingAnalyticsMonitorParameter AnalyticsMonitor
		{
			get;
			private set;
		}

		public TileId TargetTilePosition
		{
			get;
			private set;
		}

		#endregion

		internal void Initialize(ITutorialHelpTools helpTools, TileId needFarmTileId)
		{
			base.Initialize(helpTools);
			_needFarmTileId = needFarmTileId;
			// The building type and the analytics screen names are fixed here, and readers see
			// them through the interface properties.
			TargetBuilding = TileBuildingId.Farm;
			AnalyticsMonitor = new BuildingAnalyticsMonitorParameter
			{
				ScreenNameAfterSelectBuilding = "Tutorial_world_1_farm_4",
				ScreenNameAfterCreateBuilding = "Tutorial_world_1_farm_5",
			};
			TargetTilePosition = _needFarmTileId;
		}

		public override void Play()
		{
			_hints.CharacterHint.Show(HintCharacterId.Molly, "tutorial.scenario.second.molly_say_build_farm".Localized());
			_hints.TapWaiter.Show();
			_hints.TapWaiter.Tap += OnFirstHintShown;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_hints.TapWaiter.Tap -= OnFirstHintShown;
				_hints.Mask.HoleAreaClicked -= MaskHoleAreaClicked;
			}
			base.Dispose(disposing);
		}

		#region Non-Public Methods
		private void OnFirstHintShown(object sender, System.EventArgs e)
		{
			_analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_1_farm_1");
			_hints.CharacterHint.HideAsync();
			_hints.TapWaiter.Tap -= OnFirstHintShown;
			_hints.TapWaiter.Hide();
			StartCoroutine(ShowArrawAboveTile(_needFarmTileId));
		}

		private IEnumerator ShowArrawAboveTile(TileId tileId)
		{
			// The tap waiter is shown while the camera moves and hidden once the arrow is in
			// place.
			_hints.TapWaiter.Show();

			yield return _helpTools.MapNavigationTools.MoveCameraOnTile(tileId, 0.5f);

			IGarrolorMapView mapView = _helpTools.MapView as IGarrolorMapView;

			var tileView = mapView.GetView(_needFarmTileId);
			// The offset is in viewport units, where 0 is the bottom and 1 the top of the screen.
			// So 0.35 raises the arrow by about a third of the screen height above the tile's
			// projected point.
			const float verticalOffset = 0.35f;
			var viewportPos = UnityEngine.Camera.main.WorldToViewportPoint(tileView.WorldPosition) + new Vector3(0, verticalOffset, 0);
			_hints.Arrow.Show(viewportPos, HintArrowAnchorId.Top);
			_hints.TapWaiter.Hide();

			_helpTools.LockMapMovement();
			while (!tileView.IsSelected)
			{
				yield return null;
			}

			_analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_1_farm_2");

			_hints.TapWaiter.Show();
			// Three frames pass after selection, with the tap waiter up, before the Build button
			// is read from the subtile view.
			for (int i=0;i<3;i++)
			{
				yield return null;
			}
			
			Button buildBuildingButton = _helpTools.GameUi.SubtileView.GetButton(SubtileButtonId.Build);
			_hints.Arrow.Show(buildBuildingButton.GetComponent<RectTransform>(), HintArrowAnchorId.Top);
			_hints.Mask.Show(buildBuildingButton, 100);

			_hints.TapWaiter.Hide();
			_hints.Mask.HoleAreaClicked += MaskHoleAreaClicked;
			// Waiting continues while the tile has no building model, has a building of another
			// type, or has a farm whose IsTaskAssigned is still true.
			while (tileView.Building.Model == null || 
				tileView.Building.Model.Type != TileBuildingId.Farm ||
				tileView.Building.Model.IsTaskAssigned)
			{
				yield return null;
			}

			_analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_1_farm_6");

			Finish();
		}

		private void MaskHoleAreaClicked(object sender, System.EventArgs e)
		{
			_analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_1_farm_3");
			_hints.Mask.HoleAreaClicked -= MaskHoleAreaClicked;
			_hints.Mask.Hide();
			_hints.Arrow.Hide();
			// Deselecting the tile after the Build button is clicked, together with clearing
			// TargetTilePosition, leaves tile-selection readers with no target.
			_helpTools.DeselectTile();

			TargetTilePosition = TileId.Invalid;
		}
		#endregion
	}
}
