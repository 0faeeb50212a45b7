/*
 * Makes the realm upgrades screen a tutorial step that points only at the Walls upgrade. Opening
 * an upgrade pushes the tutorial realm info dialog; when this state is activated again and the
 * building has a task assigned, it exits.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    public class RealmUpgradesStateWithTutorial : RealmUpgradesState
    {
        IGameHintService _gameHints;

        public RealmUpgradesStateWithTutorial()
            : base()
        {
        }

        public override void OpenUpgradeDialog(RealmUpgradeId upgradeId)
        {
            // The analytics screen is logged before the dialog is pushed; then the mask is left
            // with no hole and the arrow hidden while the dialog is on top.
            _analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_2_wall_4");
            StateManager.PushState<RealmInfoDialogStateWithTutorial>(_gameCommands, _tile, upgradeId);
            _gameHints.Mask.ShowEmpty();
            _gameHints.Arrow.Hide();
        }

        protected override void OnPush(params object[] args)
        {
            base.OnPush(args);
        }

        protected override void OnActivate(bool firstActivate)
        {
            base.OnActivate(firstActivate);

            //if successfully upgraded
            if (Building.IsTaskAssigned)
            {
                Exit();
            }
        }

        protected override void OnPop()
        {
            base.OnPop();
            _gameHints.Mask.Hide();
            _gameHints.Arrow.Hide();
            _gameHints = null;
        }

        protected override void OnLevelLoaded()
        {
            base.OnLevelLoaded();
            StartCoroutine(ShowTutorial());
        }

        protected override void OnInitDependencies()
        {
            base.OnInitDependencies();
            _gameHints = this.ResolveDependency<IGameHintService>();
        }

        private IEnumerator ShowTutorial()
        {
            var endOfFrame = new WaitForEndOfFrame();
            // Waits each frame for the appear animation; if there is no Walls click area, no hint
            // appears.
            while (!_behaviour.IsAppearAnimationFinished)
            {
                yield return endOfFrame;
            }

            var clickArea = _behaviour.GetClickAreaForUpgrade(RealmUpgradeId.Walls);

            if (clickArea != null)
            {
                _gameHints.Mask.Show(clickArea, 55f);
                _gameHints.Arrow.Show(clickArea.gameObject.GetComponent<RectTransform>(), HintArrowAnchorId.Left);
            }
        }
    }
}
