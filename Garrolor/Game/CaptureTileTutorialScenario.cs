/*
 * Walks the player through capturing one tile with one unit group. Play selects the group and
 * starts a coroutine that blocks map input, focuses the camera on the group, and highlights the
 * group's capture-tile button with an arrow and a mask. The coroutine then polls every frame and
 * ends only when the target tile belongs to the current player. The click handler only logs and
 * removes the highlight; the coroutine alone decides when the scenario finishes. Dispose removes
 * the click handler in case the scenario ends before the button is pressed.
 */
using System;
using PrineFen.Foundation;
using Garrolor.Game;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
	class CaptureTileTutorialScenario : TutorialScenarioBase
	{
		#region Fields

		private TileId _needCaptureTileId;
		private UnitGroup _unitGroup;
		
		#endregion
		
		#region Constructors

		public CaptureTileTutorialScenario()
		{
		}

		#endregion

		internal void Initialize(ITutorialHelpTools helpTools, UnitGroup unitGroup, TileId needTakeTileId)
		{
			base.Initialize(helpTools);

			_needCaptureTileId = needTakeTileId;
			_unitGroup = unitGroup;
		}
		
		public override void Play()
		{
			_hints.TapWaiter.Hide();
			// The group is made the selected one and the views are refreshed before the coroutine
			// starts, so the coroutine can read the group's frame.
			_helpTools.GroupViewManager.SelectedGroupId = _unitGroup.Id;
			_helpTools.GroupViewManager.UpdateView();

			StartCoroutine(SelectTileaAndMoveHero());
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_hints.Mask.HoleAreaClicked -= OnMaskHoleAreaClicked;
			}
			base.Dispose(disposing);
		}
		#region Non-Public Methods

		private IEnumerator SelectTileaAndMoveHero()
		{
			IGarrolorMapView mapView = _helpTools.MapView as IGarrolorMapView;
			_helpTools.GameUi.MapView.Enabled = false;
			yield return null;

			var unitView = _helpTools.GroupViewManager.GetView(_unitGroup.Id);
			yield return _helpTools.MapNavigationTools.FocusOnGroup(_unitGroup, 0.5f);

			// If the frame is not a GameUnitGroupFrame, no hint is shown and nothing is awaited,
			// so map input is turned back on and the scenario finishes at once.
			var unitFrame = _helpTools.GroupViewManager.GetView(_unitGroup.Id).UiFrame as GameUnitGroupFrame;
			if (unitFrame != null)
			{
				Button captureTileButton = unitFrame.GetButton(UnitGroupFrameModeId.CaptureTile);
				_hints.Arrow.Show((RectTransform)captureTileButton.transform, HintArrowAnchorId.Top);
				_hints.Mask.Show(captureTileButton, 30);
				_hints.Mask.HoleAreaClicked += OnMaskHoleAreaClicked;
				// Both conditions must clear: the tile must be owned by the player and the group's
				// view must no longer be in the Jump state.
				while (mapView.GetView(_needCaptureTileId).Model.UserId != GameInfo.Instance.Player.Id ||
					unitView.CurrentAnimationState == UnitAnimationStates.Jump)
				{
					yield return null;
				}
			}
			_helpTools.GameUi.MapView.Enabled = true;

			_analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_1_capture_7");
			Finish();
		}

		private void OnMaskHoleAreaClicked(object sender, EventArgs e)
		{
			_analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_1_capture_6");
			_hints.Mask.HoleAreaClicked -= OnMaskHoleAreaClicked;
			_hints.Mask.Hide();
			_hints.Arrow.Hide();
		}
		#endregion

	}
}
