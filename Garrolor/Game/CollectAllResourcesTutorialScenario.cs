/*
 * Teaches collecting all resources in three tap-driven steps that end the world. First, a Molly
 * hint appears and resource boxes are enabled. The first tap starts a coroutine that, once the
 * collect-all button's scale animation is done, masks that button and points an arrow at it.
 * Clicking inside the mask removes the highlight and shows the tap waiter again. After two seconds
 * a King hint appears, and the next tap ends the world. Each handler unsubscribes itself, and
 * Dispose repeats all three unsubscriptions, so cleanup works from any step.
 */
using UnityEngine;
using System.Collections;
using System;
using PrineFen.Foundation;
using Garrolor.Game;
using PrineFen.Foundation.Unity;
using UnityEngine.UI;

namespace Garrolor.Game
{
	class CollectAllResourcesTutorialScenario : TutorialScenarioBase
	{
		#region Constructors

		public CollectAllResourcesTutorialScenario()
		{
		}

		#endregion

		internal void Initialize(ITutorialHelpTools helpTools)
		{
			base.Initialize(helpTools);
		}

		public override void Play()
		{
			_hints.CharacterHint.Show(HintCharacterId.Molly, "tutorial.scenario.second.molly_say_collect_all_resources".Localized());
			_hints.TapWaiter.Show();
			_hints.TapWaiter.Tap += OnFirstTapWaiterTap;

			_helpTools.MapObjectsManager.ResourceBoxes.Enabled = true;
			_helpTools.MapObjectsManager.Enabled = true;
			_helpTools.MapObjectsManager.UpdateView();
			_helpTools.MapObjectsManager.ResourceBoxes.UpdateView();

			// The HUD's collect-all button is set locked while the tutorial drives this step.
			_helpTools.GameUi.Hud.IsCollectAllButtonLocked = true;
		}

		private void OnFirstTapWaiterTap(object sender, EventArgs e)
		{
			_analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_1_collect_1");
			_hints.TapWaiter.Tap -= OnFirstTapWaiterTap;
			_hints.TapWaiter.Hide();
			_hints.CharacterHint.HideAsync();
			StartCoroutine(SelectCollectAllButton());
		}

		public IEnumerator SelectCollectAllButton()
		{
			var button = _helpTools.GameUi.Hud.GetCollectAllResourcesButton();
			// The button's scale animation is read so that the mask and arrow are placed only
			// after it has reached its final size.
			var scaleAnimation = button.gameObject.GetComponent<ScaleUiAnimation>();
			//wait if scale up animation active
			while (!scaleAnimation.IsFinished)
				yield return null;
			_hints.Mask.Show(button, 100);
			_hints.Mask.HoleAreaClicked += MaskHoleAreaClicked;
			_hints.Arrow.Show(button.transform.GetComponent<RectTransform>(), HintArrowAnchorId.Left);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_hints.TapWaiter.Tap -= OnFirstTapWaiterTap;
				_hints.Mask.HoleAreaClicked -= MaskHoleAreaClicked;
				_hints.TapWaiter.Tap -= OnSecondTapWaiterTap;
			}
			base.Dispose(disposing);
		}
		#region Non-Public Methods

		private void MaskHoleAreaClicked(object sender, EventArgs e)
		{
			_hints.Mask.HoleAreaClicked -= MaskHoleAreaClicked;
			_hints.Mask.Hide();
			_hints.Arrow.Hide();
			// The tap waiter is visible during the two-second wait, but no tap handler is attached
			// yet, so taps in that time do nothing for this scenario.
			_hints.TapWaiter.Show();
			StartCoroutine(WaitForCollectResourcesAndShowHint());
		}

		private IEnumerator WaitForCollectResourcesAndShowHint()
		{
			yield return new WaitForSeconds(2);

			_analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_1_collect_2");
			_hints.CharacterHint.Show(HintCharacterId.King, "tutorial.scenario.second.king_say_keep_your_reward".Localized());
			// The second tap handler is attached only after the King hint is shown, so the final
			// tap always follows that message.
			_hints.TapWaiter.Tap += OnSecondTapWaiterTap;
		}

		private void OnSecondTapWaiterTap(object sender, EventArgs e)
		{
			_analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_1_finish");
			_hints.CharacterHint.Hide();
			_hints.TapWaiter.Tap -= OnSecondTapWaiterTap;
			_hints.TapWaiter.Hide();
			
			// Ends the whole world with a hero type and an analytics screen name, instead of
			// calling Finish like the other steps.
			FinishWorld(HeroTypeId.Ghoul, "Tutorial_world_1_win");
		}
		#endregion
	}
}
