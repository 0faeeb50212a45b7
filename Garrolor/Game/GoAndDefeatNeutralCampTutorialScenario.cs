/*
 * Shows the player a neutral camp and has them send a group to it. Three tap-driven King hints
 * come first. The second pans the camera to the camp and back to the group, and the third starts a
 * coroutine that tracks the group with an arrow until the player selects it. Another coroutine
 * then locks the map, points at the camp's roof, and enables only the map frames. It waits until
 * the group has a task, then restores the UI and map movement and finishes. TargetMapPosition is
 * the camp's tile, exposed through IGroupNavigationTutorialScenario.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PrineFen.Foundation;
using Garrolor.Game;
using UnityEngine;
using UnityEngine.UI;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
	class GoAndDefeatNeutralCampTutorialScenario : TutorialScenarioBase, IGroupNavigationTutorialScenario
	{
		#region Fields

		private UnitGroup _group;
		private ITileBuilding _neutralCamp;
		
		#endregion
		
		
		#region Constructors

		public GoAndDefeatNeutralCampTutorialScenario()
		{
		}
		
		#endregion
		

		#region Public Methods

		internal void Initialize(ITutorialHelpTools helpTools, UnitGroup group, ITileBuilding neutralCamp)
		{
			base.Initialize(helpTools);
			_neutralCamp = neutralCamp;
			_group = group;
		}
		
		public override void Play()
		{
			_hints.CharacterHint.Show(HintCharacterId.King, "tutorial.scenario.first.king_say_about_abilities".Localized());
			_hints.TapWaiter.Show();
			_hints.TapWaiter.Tap += OnFirstHintShown;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_hints.TapWaiter.Tap -= OnFirstHintShown;
				_hints.TapWaiter.Tap -= OnSecondHintShown;
				// All three tap handlers are removed because the scenario may be disposed while
				// waiting on any of them. This scenario attaches no mask handler.
				_hints.TapWaiter.Tap -= OnThirdHintShown;
			}
			base.Dispose(disposing);
		}

		#endregion

		#region Non-Public Methods

		#region Navigation & UI

		public TileId TargetMapPosition
		{
			get { return _neutralCamp.Position; }
		}

		private void OnFirstHintShown(object sender, EventArgs e)
		{
			_analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_3_help_1");
			_hints.TapWaiter.Tap -= OnFirstHintShown;
			_hints.CharacterHint.ShowWithoutBackground(HintCharacterId.King, "tutorial.scenario.first.king_say_backup".Localized());
			// The second hint uses the no-background variant, so the mask over the group in the
			// screen centre stays visible alongside it.
			_hints.Mask.ShowOnGroupInCreenCenter();
			_hints.TapWaiter.Tap += OnSecondHintShown;
		}
        
        private void OnSecondHintShown(object sender, EventArgs e)
        {
			_analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_3_help_2");
			_hints.TapWaiter.Tap -= OnSecondHintShown;
			_hints.CharacterHint.HideAsync();
			_hints.Mask.Hide();
            StartCoroutine(ShowBanditsPositionAndReturn());
		}  
        
        private void OnThirdHintShown(object sender, EventArgs e)
        {
			_analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_3_cavalry_1");
			_hints.TapWaiter.Tap -= OnThirdHintShown;
			_hints.CharacterHint.HideAsync();
			_hints.TapWaiter.Hide();
            StartCoroutine(ShowArrawAboveGroup());
		}  
        
		private IEnumerator ShowBanditsPositionAndReturn()
        {
			// The pan to the camp is not yielded on. Instead the coroutine waits a fixed three
			// seconds before logging and panning back to the group.
			_helpTools.MapNavigationTools.MoveCameraOnTile(TargetMapPosition, 2);
			yield return new WaitForSeconds(3);

			_analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_3_help_3");
			yield return _helpTools.MapNavigationTools.MoveCameraOnTile(_group.Position, 2);
            _hints.CharacterHint.Show(HintCharacterId.King, "tutorial.scenario.first.king_say_take_army_and_go_defeat_bandits".Localized());
			// The third tap handler is attached only after the camera is back on the group and the
			// King hint is shown.
			_hints.TapWaiter.Tap += OnThirdHintShown;
        }    
        
        private IEnumerator ShowArrawAboveGroup()
		{
			yield return _helpTools.MapNavigationTools.MoveCameraOnTile(_group.Position, 0.5f);

			// The current TileView state is saved so it can be restored once the group is
			// selected.
			bool wasMapUiEnabled = _helpTools.GameUi.TileView.Enabled;

			IUnitMapViewManager viewManager = _helpTools.GroupViewManager;
			// The arrow is re-placed only when the group's head position differs from the last one
			// used, starting from Vector3.zero. This lets it follow a moving group without
			// re-showing it every frame.
			var oldWorldPos = Vector3.zero;
			while (viewManager.SelectedGroupId != _group.Id)
			{
				var groupView = viewManager.GetView(_group.Id);
				if (groupView != null)
				{
					var worldPos = groupView.OnHeadWorldPosition;
					if (oldWorldPos != worldPos)
					{
						var viewportPos = UnityEngine.Camera.main.WorldToViewportPoint(worldPos);
						oldWorldPos = worldPos;
						_hints.Arrow.Show(viewportPos, HintArrowAnchorId.Top);
					}
				}
				else
					_hints.Arrow.Hide();

				// TileView is switched off on every frame of the loop, so anything that turns it
				// back on is overridden until the group is selected.
				_helpTools.GameUi.TileView.Enabled = false;
				yield return null;
			}

			_analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_3_cavalry_2");
			_hints.Arrow.Hide();

			_helpTools.GameUi.TileView.Enabled = wasMapUiEnabled;

			StartCoroutine(GoToNeutralCamp());
		}

		private IEnumerator GoToNeutralCamp()
		{
			_helpTools.GameUi.MapView.Enabled = false;
			_helpTools.GameUi.TileView.Enabled = false;

			_helpTools.LockMapMovement();

			yield return _helpTools.MapNavigationTools.MoveCameraOnTile(TargetMapPosition, 0.5f);

			IGarrolorMapView mapView = _helpTools.MapView as IGarrolorMapView;

			IGarrolorSubtileView neutralCampView = mapView.GetView(TargetMapPosition).Building;

			// The zero height puts the arrow exactly at the camp view's roof offset.
			const float heightOverNeutralCamp = 0;
			Vector3 worldPos = neutralCampView.WorldPosition + new Vector3(0, neutralCampView.RoofOffset + heightOverNeutralCamp, 0);
			Vector3 viewportPos = UnityEngine.Camera.main.WorldToViewportPoint(worldPos);
			_hints.Arrow.Show(viewportPos, HintArrowAnchorId.Top);
			_helpTools.GameUi.MapFrames.Enabled = true;
			// Waiting ends only when the group gets any task.
			while (!_group.IsTaskAssigned)
				yield return null;

			_analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_3_cavalry_3");

			_hints.Arrow.Hide();
			_helpTools.GameUi.MapView.Enabled = true;
			_helpTools.GameUi.TileView.Enabled = true;
			_helpTools.GameUi.MapFrames.Enabled = false;
			_helpTools.UnlockMapMovement();

			Finish();
		}

		#endregion

		#endregion
	}

}
