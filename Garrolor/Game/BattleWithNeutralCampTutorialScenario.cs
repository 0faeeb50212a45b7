/*
 * Runs the tutorial step in which the player's group marches to a neutral camp and fights it. A
 * coroutine follows the group with the map and tile views disabled, creates a paused battle if the
 * group has no task, and waits for preparation to end. If the battle already counts as executed,
 * the player is pointed at the battle frame through a mask hole, and tapping it resumes the
 * battle; otherwise the auto-battle view opens directly. Closing the auto-battle state shows the
 * level-up dialog, whose closing finishes the step. Every group view added meanwhile has its UI
 * frame hidden.
 */
using System;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    internal class BattleWithNeutralCampTutorialScenario : TutorialScenarioBase
    {
        private UnitGroup _group;
        private ITileBuilding _neutralCamp;
        private IUserInfo _player;

        #region Public Interface

        public BattleWithNeutralCampTutorialScenario() { }

        internal void Initialize(ITutorialHelpTools helpTools, UnitGroup group, ITileBuilding neutralCamp, IUserInfo player)
        {

            base.Initialize(helpTools);
            _group = group;
            _neutralCamp = neutralCamp;
            _player = player;
        }

        public override void Play()
        {
           
            // MapFrames is enabled here and disabled again by the coroutine before Play returns,
            // because StartCoroutine runs it synchronously up to its first yield.
            _helpTools.GameUi.MapFrames.Enabled = true;
            
            _helpTools.LockMapMovement();
            _hints.TapWaiter.Show();
            StartCoroutine(WaitForBattleSatrts());
            _helpTools.GroupViewManager.ViewAdded += OnGroupViewAdded;
        }

        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                _helpTools.UnlockMapMovement();
                _hints.Mask.HoleAreaClicked -= OnBattleFrameClicked;
                _helpTools.GroupViewManager.ViewAdded -= OnGroupViewAdded;
                AppTools.StateManager.StatePopped -= OnBattleDialogClosed;
            }
            base.Dispose(disposing);
        }

        #endregion //Public Interface

        #region Private

        private IEnumerator WaitForBattleSatrts()
        {
            // Fires four seconds later, independently of this coroutine.
            StartCoroutine(LogAnalyticScreenWhenGroupMoving("Tutorial_world_3_cavalry_4"));
            _helpTools.GameUi.MapView.Enabled = false;
            _helpTools.GameUi.TileView.Enabled = false;
            _helpTools.GameUi.MapFrames.Enabled = false;
            yield return FollowGroup(_group);

            yield return _helpTools.MapNavigationTools.MoveCameraOnTile(_neutralCamp.Position, 0.5f);
            // A battle is created only when the group has no task. The coroutine resumes only
            // after the command's wait handle completes, before Task is read below.
            if(!_group.IsTaskAssigned)
            {
                yield return _gameCommands.Tutorial.CreatePausedBattle(_group.Id, _neutralCamp.Position).WaitHandle;
            }
            var battle = _group.Task as UnitBattle;
            while (battle.PreparationEnded == false)
            {
                yield return null;
            }
            // Checked every two seconds. The loop ends once the battle is executed or its elapsed
            // time moves away from the preparation time.
            while (battle.Status != TaskStatusId.Executed && battle.ElapsedTime == battle.PreparationTime)
            {
                yield return new WaitForSeconds(2f);
            }
            _helpTools.GameUi.MapView.Enabled = true;
            _helpTools.GameUi.MapFrames.Enabled = true;
            _hints.TapWaiter.Show();
            // An executed battle requires a tap on its frame. The frame button is polled each
            // frame until the map frames provide one, then the mask (smoothing radius 65) and a
            // top arrow mark it.
            if (battle.Status == TaskStatusId.Executed)
            {
                Button battleFrame = null;
                while (battleFrame == null)
                {
                    battleFrame = _helpTools.GameUi.MapFrames.FirstBattleFrameButton;
                    yield return null;
                }
                _hints.Mask.Show(battleFrame, 65f);
                _hints.Arrow.Show(battleFrame.GetComponent<RectTransform>(), HintArrowAnchorId.Top);
                _hints.TapWaiter.Hide();
                _hints.Mask.HoleAreaClicked += OnBattleFrameClicked;
            }
            else
            {
                // Otherwise the auto-battle view opens without any tap.
                _helpTools.OpenAutoBattleView(battle);
            }
            yield return null;
           
            _hints.TapWaiter.Hide();
            // Both branches end here after one more frame, so the level-up dialog follows
            // whichever way the auto-battle view was reached.
            AppTools.StateManager.StatePopped += OnBattleDialogClosed;
        }

        /// <summary>
        /// Raised by HintMask after it has invoked the battle frame's own onClick, so the frame's
        /// action runs before the battle is resumed by its task id.
        /// </summary>
        private void OnBattleFrameClicked(object sender, EventArgs e)
        {
            _analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_3_battle_1");
            StartCoroutine(LogAnalyticScreenWhenGroupMoving("Tutorial_world_3_battle_2"));
            _hints.Mask.HoleAreaClicked -= OnBattleFrameClicked;
            _hints.Mask.Hide();
            _hints.Arrow.Hide();
            _gameCommands.Tutorial.ResumePausedBattle(_group.Task.Id);
        }

        private void OnBattleDialogClosed(object sender, StateManagerEventArgs e)
        {
            if(e.State is GameAutoBattleStateWithTutorial && e.OpType != PdaStackOperationId.Push)
            {
                _analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_3_battle_3");
                AppTools.StateManager.StatePopped -= OnBattleDialogClosed;
                ShowLevelUpDialog(_player.Level.Level);
            }
        }

        /// <summary>
        /// The cast uses as, so this handler expects every added view to be an IUnitMapView.
        /// </summary>
        private void OnGroupViewAdded(object sender, GameViewEventArgs<IGameView> e)
        {
            var mapView = e.View as IUnitMapView;
            mapView.UiFrame.Visible = false;
        }

        protected override void OnLevelUpDialogClosed()
        {
            Finish();
        }

        /// <summary>
        /// Delays the log by four seconds. It runs as a separate coroutine and does not hold up its
        /// caller.
        /// </summary>
        IEnumerator LogAnalyticScreenWhenGroupMoving(string screenName)
        {
            yield return new WaitForSeconds(4);
            _analyticsGameEvents.LogTutorialScreenToGoogleAnalytics(screenName);
        }

        #endregion //Private
    }
}
