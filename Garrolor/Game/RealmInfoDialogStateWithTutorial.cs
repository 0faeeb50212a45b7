/*
 * Makes the realm info dialog a tutorial step: while it is active, the hint mask and an arrow on
 * the left point at the confirm button, and both hide on deactivation.
 */
using UnityEngine;
using UnityEngine.UI;
using PrineFen.Foundation;

namespace Garrolor.Game
{
    public class RealmInfoDialogStateWithTutorial : RealmInfoDialogState
    {
        private IGameHintService _gameHints;
        public RealmInfoDialogStateWithTutorial()
            : base()
        {
        }

        protected override void OnInitDependencies()
        {
            base.OnInitDependencies();
            _gameHints = this.ResolveDependency<IGameHintService>();
        }

        protected override void OnDeactivate()
        {
            base.OnDeactivate();
            _gameHints.Arrow.Hide();
            _gameHints.Mask.Hide();
        }

        protected override void OnPop()
        {
            base.OnPop();
            _gameHints = null;
        }

        protected override void OnActivate(bool firstActivate)
        {
            base.OnActivate(firstActivate);
            // The dialog behaviour is looked up on each activation, so the hints show again every
            // time the state is activated.
            var diologActivity = ContentManager.GetComponent<RealmInfoDialogBehaviour>();
            var button = diologActivity.ConfirmButton;
            _gameHints.Mask.Show(diologActivity.ConfirmButton, 95f);
            _gameHints.Arrow.Show(button.gameObject.GetComponent<RectTransform>(), HintArrowAnchorId.Left);
        }
    }
}
