/*
 * Adds a tutorial step to choosing a resource. On activation a hint mask and an arrow above it
 * point at the state's click area, and a click inside the mask's hole leaves the state.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using PrineFen.Foundation.Unity;
using PrineFen.Foundation;

namespace Garrolor.Game
{
    public class ChooseResourceStateWithTutorial : ChooseResourceState
    {
        private IGameHintService _hints;

        public ChooseResourceStateWithTutorial()
            : base()
        {
        }

        protected override void OnInitDependencies()
        {
            base.OnInitDependencies();
            _hints = this.ResolveDependency<IGameHintService>();
        }

        protected override void OnActivate(bool firstActivate)
        {
            base.OnActivate(firstActivate);

            var anchor = _stateBehaviour.GetClickArea();

            _hints.Mask.Show(anchor, 20f);
            _hints.Arrow.Show(anchor.transform as RectTransform, HintArrowAnchorId.Top);
            _hints.Mask.HoleAreaClicked += OnMaskHoleAreaClicked;
        }

        protected override void OnDeactivate()
        {
            base.OnDeactivate();
            _hints.Mask.Hide();
            _hints.Arrow.Hide();
        }

        protected override void OnPop()
        {
            base.OnPop();
            // Removing the handler again on pop covers the case where the state is popped before
            // the hole was clicked.
            _hints.Mask.HoleAreaClicked -= OnMaskHoleAreaClicked;
            _hints = null;
        }

        private void OnMaskHoleAreaClicked(object sender, EventArgs e)
        {
            // Unsubscribes before exiting, so a further click cannot call Exit again.
            _hints.Mask.HoleAreaClicked -= OnMaskHoleAreaClicked;
            Exit();
        }
    }
}
