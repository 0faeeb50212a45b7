/*
 * Popup state listing the tutorial hints the service reports as enabled. OnPush resolves
 * TutorialService and calls LockHint, which OnPop pairs with UnlockHint. OnLevelLoaded filters the
 * fixed hint list through the service and passes the result to TutorialInfoDialogBehaviour.
 */
using System.Collections.Generic;
using Garrolor.Common;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
	public class TutorialInfoDialogState : GarrolorState
	{
		private TutorialService _tutorialService;
		private TutorialInfoDialogBehaviour _stateBehaviour;

		/// <summary>
		/// Display order of hints in the dialog; filtering keeps this order, and hints left out
		/// here never appear.
		/// </summary>
		private static readonly TutorialHintId[] _hintsList = new[]
		{
			TutorialHintId.WelcomeWorld, TutorialHintId.BuildCapital, TutorialHintId.HeroSelection, TutorialHintId.CaptureTile,
			TutorialHintId.CaptureTilePart2, TutorialHintId.BuildStorage, TutorialHintId.CaptureTileNearEnemy,
			TutorialHintId.NoAction, TutorialHintId.StepOutRealm, TutorialHintId.OpenWorldMap, TutorialHintId.BuildGarrison,
			TutorialHintId.NeutralCamp, TutorialHintId.NoAction2
		};

		public override StatePresentationModeId PresentationMode { get { return StatePresentationModeId.Popup; } }

		protected override void OnPush(params object[] args)
		{
			base.OnPush(args);
			_tutorialService = this.ResolveDependency<TutorialService>();
			_tutorialService.LockHint();
		}

		protected override void OnPop()
		{
			base.OnPop();
			_tutorialService.UnlockHint();
			// Cleared on pop; OnPush resolves the service again on the next push.
			_tutorialService = null;
			_stateBehaviour = null;
		}

		protected override void OnLevelLoaded()
		{
			base.OnLevelLoaded();
			var hints = TutoriaEnabledlHints();
			_stateBehaviour = ContentManager.GetComponent<TutorialInfoDialogBehaviour>();
			_stateBehaviour.Initialize(hints);
		}

		private TutorialHintId[] TutoriaEnabledlHints()
		{
			// Capacity is the full list length, the most entries that can pass the filter.
			var list = new List<TutorialHintId>(_hintsList.Length);
			foreach (var item in _hintsList)
			{
				if (_tutorialService.IsEnabledTutorialHints(item))
				{
					list.Add(item);
				}
			}
			return list.ToArray();
		}
	}
}
