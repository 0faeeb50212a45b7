/*
 * Runs the tutorial step that shows bandits attacking a watchtower. The view is placed at the
 * entrance tile, a battle is started if the bandits have none, and the camera then travels slowly
 * to the watchtower. The step ends one second after the first battle is removed from the task
 * manager, when the map is unlocked and Finish is called. Play subscribes to ObjectRemoved after
 * the coroutine has run up to its first yield, which comes before StartBattle on both branches.
 * Dispose unsubscribes and unlocks the map as well.
 */
using System.Collections;
using UnityEngine;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;


namespace Garrolor.Game
{
    internal class AttackWithBanditsOnWatchtowerTutorialScenario : TutorialScenarioBase
    {
        private GameInfo _gameInfo;
        private UnitGroup _bandits;
        private ITileBuilding _watchtower;
        private TileId _entrancePivot;
        #region Public Interface
        
        public AttackWithBanditsOnWatchtowerTutorialScenario() { }

        internal void Initialize(ITutorialHelpTools helpTools, UnitGroup bandits, ITileBuilding watchtower, TileId entrancePivot, GameInfo gameInfo)
        {
            base.Initialize(helpTools);
            _bandits = bandits;
            _watchtower = watchtower;
            _gameInfo = gameInfo;
            _entrancePivot = entrancePivot;
        }

        public override void Play()
        {
            _helpTools.LockMapMovement();
            _hints.TapWaiter.Show();
            StartCoroutine(ShowKingdom());
            _gameInfo.TaskManager.Battles.ObjectRemoved += BattleFinished;
        }
        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                _gameInfo.TaskManager.Battles.ObjectRemoved -= BattleFinished;
                 _helpTools.UnlockMapMovement();
            }
            base.Dispose(disposing);
        }
        #endregion //Public Interface

        #region Private
        
        private IEnumerator ShowKingdom()
        {
            // With a task already assigned, the camera just moves to the watchtower in half a
            // second. Otherwise the view snaps to the entrance tile by setting the map offset to
            // the negated tile position and redrawing, then waits one frame before logging the
            // start screen.
            if (_bandits.IsTaskAssigned)
            {
                yield return _helpTools.MapNavigationTools.MoveCameraOnTile(_watchtower.Position, 0.5f);
            }
            else
            {
                float x, y;
                _gameInfo.Map.CalcTilePosition(_entrancePivot, out x, out y);
                _helpTools.MapView.Offset = new Vector2(-x, -y);
                _helpTools.MapView.UpdateView(Camera.main, true);
                yield return null;
                _analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_3_start");
            }
            // StartBattle does nothing when the bandits already have a task, so both branches
            // reach this line. The 7-second camera move then runs while the battle proceeds.
            StartBattle();
            yield return _helpTools.MapNavigationTools.MoveCameraOnTile(_watchtower.Position, 7.0f);
        }

        private void StartBattle()
        {
            if (_bandits.IsTaskAssigned == false)
            {
                _gameCommands.Tutorial.CreateBattle(_bandits.Id, _watchtower.Position);
            }
        }

        /// <summary>
        /// Any removed battle ends the step. The one-second delay comes before unlocking the map
        /// and finishing.
        /// </summary>
        private void BattleFinished(object sender, RemoteObjectEventArgs<UnitBattle> e)
        {
            _gameInfo.TaskManager.Battles.ObjectRemoved -= BattleFinished;
            StartCoroutine(WaitForGroupViewAnimationOver());
        }

        private IEnumerator WaitForGroupViewAnimationOver()
        {
            yield return new WaitForSeconds(1);

            _helpTools.UnlockMapMovement();
            Finish();
        }
        #endregion //Private
    }
}
