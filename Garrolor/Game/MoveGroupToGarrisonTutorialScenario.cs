/*
 * Guides the player to put a group into the garrison. A welcome hint leads to a coroutine that
 * waits for the hint to hide, then moves the camera to the group. A Molly hint follows, and its
 * tap starts a coroutine that locks the map and points at the group until it is selected. Next the
 * Garrison button is masked. Clicking it subscribes to the state manager's StatePopped event. The
 * scenario finishes only when a GarrisonDialogWithTutorial state is popped by an operation other
 * than Break. TargetTilePosition follows the group's current position.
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
	class MoveGroupToGarrisonTutorialScenario : TutorialScenarioBase, ITileSelectionTutorialScenario
	{
		#region Fields

		private UnitGroup _group;
		#endregion
		

		#region Constructors

		public MoveGroupToGarrisonTutorialScenario()
		{
		}
		
		#endregion
		
		#region Properties

		#endregion

		#region Public Methods

		internal void Initialize(ITutorialHelpTools helpTools, UnitGroup group)
		{
			base.Initialize(helpTools);

			_group = group;
		}

		public override void Play()
		{
			_hints.CharacterHint.Show(HintCharacterId.King, "tutorial.scenario.first.king_say_welcome".Localized());
			_hints.TapWaiter.Show();
			_hints.TapWaiter.Tap += OnFirstMessageShown;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Map movement is unlocked on dispose whether or not this scenario locked it, so a
				// lock left by an unfinished step is released.
				_helpTools.UnlockMapMovement();

				_hints.TapWaiter.Tap -= OnFirstMessageShown;
				_hints.TapWaiter.Tap -= OnSecondMessageShown;
				_hints.Mask.HoleAreaClicked -= OnGarrisonButtonClickedClicked;
				// The state manager is reached through AppTools and outlives this component, so
				// the handler must be removed here or it could fire after disposal.
				AppTools.StateManager.StatePopped -= OnStatePopped;
			}
			base.Dispose(disposing);
		}

		#endregion

		#region Non-Public Methods

		#region Navigation & UI

		public TileId TargetTilePosition
		{
			get { return _group.Position; }
		}

		void OnFirstMessageShown(object sender, EventArgs e)
		{
			_analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_3_hello");
			_hints.TapWaiter.Tap -= OnFirstMessageShown;
			_hints.TapWaiter.Hide();
			StartCoroutine(MoveToGroup());
		}

		private IEnumerator MoveToGroup()
		{
			// Waiting on the hide handle makes the camera move start only after the King hint is
			// fully gone.
			yield return _hints.CharacterHint.HideAsync().WaitHandle;

			yield return _helpTools.MapNavigationTools.MoveCameraOnTile(_group.Position, 0.5f);

			_hints.CharacterHint.Show(HintCharacterId.Molly, "tutorial.scenario.first.molly_say_put_to_garrison".Localized());
			_hints.TapWaiter.Show();
			_hints.TapWaiter.Tap += OnSecondMessageShown;
		}

		private void OnSecondMessageShown(object sender, EventArgs e)
		{
			_analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_3_garrison_1");
			_hints.TapWaiter.Tap -= OnSecondMessageShown;
			_hints.TapWaiter.Hide();
			_hints.CharacterHint.HideAsync();
			StartCoroutine(ShowArrawOnGroup());
		}

		private IEnumerator ShowArrawOnGroup()
		{
			_helpTools.LockMapMovement();
			_helpTools.GameUi.TileView.Enabled = false;

			IUnitMapViewManager viewManager = _helpTools.GroupViewManager;
			var groupView = viewManager.GetView(_group.Id);
			var worldPos = groupView.OnHeadWorldPosition;
			// The arrow position is computed once, so it does not follow the group if the group's
			// view moves before selection.
			var viewportPos = UnityEngine.Camera.main.WorldToViewportPoint(worldPos);
			_hints.Arrow.Show(viewportPos, HintArrowAnchorId.Top);
			while (viewManager.SelectedGroupId != _group.Id)
				yield return null;

			_analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_3_garrison_2");
			_hints.TapWaiter.Show();
			// The tap waiter stays up for five frames after selection before the Garrison button
			// is highlighted.
			for (int i = 0; i < 5; i++)
			{
				yield return null;
			}
			
			_hints.TapWaiter.Hide();
			_hints.Arrow.Hide();
			_helpTools.UnlockMapMovement();
			ShowArrowOnGarrisonButton();
		}

		private void ShowArrowOnGarrisonButton()
		{
			Button button = _helpTools.GameUi.UnitView.GarrisonButton;
			_hints.Mask.Show(button, 100);
			_hints.Arrow.Show(button.gameObject.GetComponent<RectTransform>(), HintArrowAnchorId.Top);
			_hints.Mask.HoleAreaClicked += OnGarrisonButtonClickedClicked;
		}

		private void OnGarrisonButtonClickedClicked(object sender, EventArgs e)
		{
			_analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_3_garrison_3");
			_hints.Mask.HoleAreaClicked -= OnGarrisonButtonClickedClicked;
			_hints.Mask.Hide();
			_hints.Arrow.Hide();
			AppTools.StateManager.StatePopped += OnStatePopped;
		}

		private void OnStatePopped(object sender, StateManagerEventArgs e)
		{
			var state = e.State as GarrisonDialogWithTutorial;
			// Pops of other states, or pops of this dialog by a Break operation, are ignored and
			// the handler stays attached for the next pop.
			if (state != null && e.OpType != PdaStackOperationId.Break)
			{
				_analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_3_garrison_4");
				AppTools.StateManager.StatePopped -= OnStatePopped;
				_helpTools.DeselectTile();
				Finish();
			}
		}

		#endregion

		#endregion
	}
}
