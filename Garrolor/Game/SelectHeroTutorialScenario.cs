/*
 * Teaches selecting a hero group: two Molly hints are advanced by taps, the camera moves to the
 * group, and an arrow over the group's head stays up until the player selects that group, after
 * which the scenario finishes. Tap handlers are chained, each detaching itself before the next is
 * attached, so one tap advances exactly one step. TargetTilePosition reports the group's current
 * tile to code that asks which tile this scenario targets.
 */
using System.Collections;
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game {
	/// <summary>
	/// Tutorial about group selection.
	/// </summary>
	class SelectHeroTutorialScenario : TutorialScenarioBase, ITileSelectionTutorialScenario {
		UnitGroup _unitGroup;
		
		/// <summary>
		/// Create object.
		/// </summary>
		public SelectHeroTutorialScenario() {
		}

	    #region ITileSelectionTutorialScenario Members

        /// <summary>
        /// Read live from the group, so it follows the group if it moves.
        /// </summary>
        public TileId TargetTilePosition {
	        get { return _unitGroup.Position;}
	    }
        
	    #endregion

		internal void Initialize(ITutorialHelpTools helpTools, UnitGroup unitGroup) {
			base.Initialize(helpTools);
			_unitGroup = unitGroup;
		}

        /// <summary>
        /// Method performs scenario step.
        /// </summary>
        public override void Play() {		
			_hints.CharacterHint.Show(HintCharacterId.Molly, "tutorial.scenario.second.molly_say_capture_new_territories".Localized());
			_hints.TapWaiter.Show();
			_hints.TapWaiter.Tap += this.OnFirstHintShown;
        }

		/// <summary>
		/// Detaches both tap handlers, because disposal can come while either hint is waiting.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if(disposing) {
				_hints.TapWaiter.Tap -= OnFirstHintShown;
				_hints.TapWaiter.Tap -= OnSecondHintShown;
			}
			
			base.Dispose(disposing);
		}

		void OnFirstHintShown(object sender, System.EventArgs e) {
			_analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_1_capture_1");
			
			_hints.TapWaiter.Tap -= OnFirstHintShown;
			// The tap waiter stays visible; only the hint text changes for the second step.
			_hints.CharacterHint.Show(HintCharacterId.Molly, "tutorial.scenario.second.molly_say_heroes_can_capture".Localized());
			_hints.TapWaiter.Tap += OnSecondHintShown;
		}

		void OnSecondHintShown(object sender, System.EventArgs e) {
			_analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_1_capture_2");
			
			_hints.TapWaiter.Tap -= OnSecondHintShown;
			_hints.TapWaiter.Hide();
			_hints.CharacterHint.HideAsync();
			
			StartCoroutine(MoveCameraOnTile());
		}

		IEnumerator MoveCameraOnTile() {
			// Completes the camera move to the group's tile before the arrow is placed.
			yield return _helpTools.MapNavigationTools.MoveCameraOnTile(_unitGroup.Position, 0.5f);
			StartCoroutine(SelectGroup());
		}

		IEnumerator SelectGroup() {
			// Locks the map before the arrow position is computed once from the main camera.
			_helpTools.LockMapMovement();
			
			var viewManager = _helpTools.GroupViewManager;
			var groupView = viewManager.GetView(_unitGroup.Id);
			var worldPos = groupView.OnHeadWorldPosition;
			// Converts the head position to viewport coordinates, which is the space the arrow is
			// shown in.
			var viewportPos = Camera.main.WorldToViewportPoint(worldPos);
			_hints.Arrow.Show(viewportPos, HintArrowAnchorId.Top);
			
			// Polls each frame until the group view manager reports this group as selected.
			while(viewManager.SelectedGroupId != _unitGroup.Id) {
				yield return null;
			}
			
			// Waits five more frames after selection before the tap waiter is shown and the
			// scenario finishes.
			for(int i=0; i<5; ++i) {
				yield return null;
			}
			
			_hints.TapWaiter.Show();
			_hints.Arrow.Hide();
			_analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_1_capture_3");
			Finish();
		}
	}
}
